/*
 * Console cheat command that adds 1000 energy to the local player's demigod status effect and
 * applies the rested status effect.
 */
using Jotunn.Entities;

namespace NorseDemigods.Console
{
    public class ConsoleRestoreEnergy : ConsoleCommand
    {
        public override string Name => "RestoreEnergy";

        public override string Help => "Restores your energy and applies the rested buff.";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null ||
                !Helper.TryGetDemigodStatusEffect<SE_Demigod>(Player.m_localPlayer, out var seDemigod))
            {
                return;
            }

            // The fixed amount of 1000 is handed to AddEnergy, which receives the same value
            // however much energy is missing.
            seDemigod.AddEnergy(1000);
            Player.m_localPlayer.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested, false);
            Jotunn.Logger.LogInfo(
                $"Command '{Name}' executed by player '{Player.m_localPlayer.GetPlayerName()}'.");
        }
    }
}
