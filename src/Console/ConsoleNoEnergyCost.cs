/*
 * Console cheat command that switches the global infinite-energy flag on or off for a player who
 * has the demigod status effect.
 */
using Jotunn.Entities;

namespace NorseDemigods.Console
{
    public class ConsoleNoEnergyCost : ConsoleCommand
    {
        public override string Name => "NoEnergyCost";

        public override string Help => "Abilities do not cost any energy.";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null ||
                !Helper.TryGetDemigodStatusEffect<SE_Demigod>(Player.m_localPlayer, out _))
            {
                return;
            }

            // Each run flips the flag, and the log line shows its new value.
            NorseDemigods.Instance.InfiniteEnergy = !NorseDemigods.Instance.InfiniteEnergy;
            Jotunn.Logger.LogInfo(
                $"Command '{Name}' executed by player '{Player.m_localPlayer.GetPlayerName()}'. Value = '{NorseDemigods.Instance.InfiniteEnergy}'.");
        }
    }
}
