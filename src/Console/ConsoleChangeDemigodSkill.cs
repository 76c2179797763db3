/*
 * ChangeDemigodSkill <levels> <player name>: asks the server to change the demigod skill of an
 * online player by that many levels (RemoteDemigodSkill; the server lets admins only).
 */
using Jotunn.Entities;

namespace NorseDemigods.Console
{
    public class ConsoleChangeDemigodSkill : ConsoleCommand
    {
        public override string Name => "ChangeDemigodSkill";

        public override string Help => "Changes the demigod skill of an online player by the given number of levels (admins only): <levels> <player name>.";

        public override void Run(string[] args)
        {
            if (args.Length < 2 ||
                !int.TryParse(args[0], out var levels))
            {
                return;
            }

            RemoteDemigodSkill.Request(levels, string.Join(" ", args, 1, args.Length - 1));
        }
    }
}
