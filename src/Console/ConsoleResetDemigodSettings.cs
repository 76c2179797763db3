/*
 * Console cheat command that resets the mod's advanced settings through Configs.ResetMainSettings;
 * the only requirement is a local player.
 */
using Jotunn.Entities;

namespace NorseDemigods.Console
{
    public class ConsoleResetDemigodSettings : ConsoleCommand
    {
        public override string Name => "ResetDemigodSettings";

        public override string Help =>
            "Reset advanced mod settings, " +
            "such as ability, attribute and demigod configs " +
            "(no data/progress will be lost).";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                return;
            }

            Configs.ResetMainSettings();
            Jotunn.Logger.LogInfo(
                $"Command '{Name}' executed by player '{Player.m_localPlayer.GetPlayerName()}'.");
        }
    }
}
