/*
 * Console command that revokes the local player's demigod and clears its saved data.
 */
using Jotunn.Entities;

namespace NorseDemigods.Console
{
    /// <summary>
    /// Unlike the other commands in this folder, this one does not override IsCheat.
    /// </summary>
    public class ConsoleRevokeDemigod : ConsoleCommand
    {
        public override string Name => "RevokeDemigod";

        public override string Help => "Revokes your demigod powers and clears all associated saved data.";

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                return;
            }

            Demigod.RevokeDemigod(Player.m_localPlayer);
            Jotunn.Logger.LogInfo(
                $"Command '{Name}' executed by player '{Player.m_localPlayer.GetPlayerName()}'.");
        }
    }
}
