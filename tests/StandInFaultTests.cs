/*
 * Jobs whose result rests on what the game stand-in computes for the plug-in: a summoned wolf's
 * health, Blink's box sweep for a target, and a creature's bite met by a block.
 */
using Xunit;

namespace NorseDemigods.Tests
{
    public class StandInFaultTests
    {
        [Fact]
        public void UllrsWolfStartsFullAtItsComputedMaximum()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Ullr; ChangeDemigodSkill 100 Player; RestoreEnergy; block on; key Mouse4; block off; status");

            Assert.Contains("Wolf_Friendly(Clone) (Players, tamed) health 3000/3000", output);
        }

        [Fact]
        public void SaiyansBlinkStrikesAGreylingInRangeOnly()
        {
            // 20 m ahead is out of Blink's range: a plain blink; then the Greyling, 7 m ahead, is struck.
            string output = new HostSession().Run("MakeMeSaiyan; GiveDemigodExperience 100; NoAbilityCooldown; RestoreEnergy; spawn Greyling 20; key Mouse4; status; key Mouse4; status");

            Assert.DoesNotContain("Greyling takes", output.Substring(0, output.IndexOf("position (0, 0, 12.1)")));
            Assert.Contains("Greyling takes 11.9 damage (lightning 11.9)", output);
        }

        [Fact]
        public void EirBlocksAGreylingsBiteAndHerSkillRises()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Eir; spawn Greyling 1; block on; wait 2; status");

            // The bite's 8 slash, blocked: 2 taken; Eir gets 3 XP per 100 blocked.
            Assert.Contains("Player takes 2 damage (slash 2)", output);
            Assert.Contains("skills: Demigod 0 +0.24", output);
        }
    }
}
