/*
 * Console cheat command that switches the global no-ability-cooldown flag on or off for a player
 * who has the demigod status effect.
 */
using Jotunn.Entities;

namespace NorseDemigods.Console
{
    public class ConsoleNoAbilityCooldown : ConsoleCommand
    {
        public override string Name => "NoAbilityCooldown";

        public override string Help => "Abilities have no cooldown.";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null ||
                !Helper.TryGetDemigodStatusEffect<SE_Demigod>(Player.m_localPlayer, out _))
            {
                return;
            }

            // Each run flips the shared flag, so running the command twice restores the previous
            // behaviour.
            NorseDemigods.Instance.NoAbilityCooldown = !NorseDemigods.Instance.NoAbilityCooldown;
            Jotunn.Logger.LogInfo(
                $"Command '{Name}' executed by player '{Player.m_localPlayer.GetPlayerName()}'. Value = '{NorseDemigods.Instance.NoAbilityCooldown}'.");
        }
    }
}
