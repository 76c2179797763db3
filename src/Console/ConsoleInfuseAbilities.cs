/*
 * Console cheat command that adds the infused-abilities attribute to the local demigod, provided
 * that attribute is not already in effect.
 */
using Jotunn.Entities;
using NorseDemigods.Attributes;

namespace NorseDemigods.Console
{
    public class ConsoleInfuseAbilities : ConsoleCommand
    {
        public override string Name => "InfuseAbilities";

        public override string Help => "Infuses your abilities.";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            // The || chain short-circuits, so the attribute is added only after the
            // already-infused check passes, and the log line is written only if adding it
            // succeeded.
            if (Player.m_localPlayer == null ||
                !Helper.TryGetDemigod<Demigod>(Player.m_localPlayer, out var demigod) ||
                Helper.AreAbilitiesInfused(Player.m_localPlayer) ||
                !demigod.AddDynamicAttribute(typeof(AttributeInfusedAbilities), out _))
            {
                return;
            }

            Jotunn.Logger.LogInfo(
                $"Command '{Name}' executed by player '{Player.m_localPlayer.GetPlayerName()}'.");
        }
    }
}
