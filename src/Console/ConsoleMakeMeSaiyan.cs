/*
 * Console cheat command that revokes the local player's demigod and makes them the demigod whose
 * defaults are named "Saiyan".
 */
using Jotunn.Entities;

namespace NorseDemigods.Console
{
    public class ConsoleMakeMeSaiyan : ConsoleCommand
    {
        public override string Name => "MakeMeSaiyan";

        public override string Help =>
            "Revokes your demigod powers, " +
            "clears all associated saved data, " +
            "and makes you a Saiyan (a demigod used for testing purposes).";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                return;
            }

            // Looks up the defaults entry named "Saiyan"; if there is no such entry, the command
            // does nothing at all.
            foreach (var demigodDefaults in Demigod.DemigodDefaults)
            {
                if (demigodDefaults.Name != "Saiyan")
                {
                    continue;
                }

                // The current component is captured before revoking, so that it can still be
                // destroyed afterwards.
                Helper.TryGetDemigod(Player.m_localPlayer, out Demigod current);
                Demigod.RevokeDemigod(Player.m_localPlayer);
                if (current != null)
                {
                    UnityEngine.Object.DestroyImmediate(current); // At once, so that SetupDemigod doesn't find it
                }
                Demigod.SetupDemigod(Player.m_localPlayer, demigodDefaults, true);
                Jotunn.Logger.LogInfo(
                    $"Command '{Name}' executed by player '{Player.m_localPlayer.GetPlayerName()}'.");
                // Stops after the first matching entry, so a duplicate name cannot set the player
                // up twice.
                break;
            }
        }
    }
}
