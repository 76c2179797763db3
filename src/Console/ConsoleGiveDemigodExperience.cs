/*
 * Console cheat command that raises the local demigod's demigod skill by a whole-number amount
 * taken from its single argument.
 */
using Jotunn.Entities;

namespace NorseDemigods.Console
{
    public class ConsoleGiveDemigodExperience : ConsoleCommand
    {
        public override string Name => "GiveDemigodExperience";

        public override string Help => "Increases the number of demigod skill points by the given amount.";

        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            // Returns without any message unless there is a local demigod player and exactly one
            // integer argument; "GiveDemigodExperience 50" raises SkillDemigod by 50.
            if (Player.m_localPlayer == null ||
                !Helper.TryGetDemigod<Demigod>(Player.m_localPlayer, out _) ||
                args.Length != 1 ||
                !int.TryParse(args[0], out var xp))
            {
                return;
            }

            Player.m_localPlayer.RaiseSkill(NorseDemigods.Instance.SkillDemigod, xp);
            Jotunn.Logger.LogInfo(
                $"Command '{Name}' executed by player '{Player.m_localPlayer.GetPlayerName()}'. Parameter = '{xp}'.");
        }
    }
}
