/*
 * The kits of Eir, Fenrir, Freyja and Hel used as a player does: a heal, a spear's stagger, a
 * summon with its limit, a sacrifice of the summons, a poison that a projectile leaves on its
 * target, a melee special that spares its caster, a wisp that gathers wood, and the refusals of
 * their own checks.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorseDemigods.Tests
{
    public class AbilityKitTests
    {
        /// <summary>
        /// Removes carriage returns first so that lines compared whole with Assert.Equal carry no
        /// trailing \r, then keeps the lines that begin with the prefix in output order, so index 0
        /// comes from the first status report and index 1 from the second.
        /// </summary>
        private static string[] Lines(string output, string start)
        {
            return output.Replace("\r", "").Split('\n').Where(l => l.StartsWith(start)).ToArray();
        }

        [Fact]
        public void HolyHealHealsTheWoundedCaster()
        {
            // The commands run in order: hit 15 takes the player from 25 to 10 health before block
            // on plus Mouse4 casts the heal.
            string output = new HostSession().Run("use DemigodRunestone; click Eir; RestoreEnergy; hit 15; block on; key Mouse4; status");

            Assert.Contains("Player takes 15 damage (blunt 15), health 10/25", output);
            // Health is back at 25/25 and energy has gone from full to 0 of 2; NoEnergyCost is not
            // used, so the heal's own cost is what empties the pool.
            Assert.Contains("player Player: health 25/25", output);
            Assert.Contains("demigod: Eir energy 0/2", output);
        }

        [Fact]
        public void StaggerStrikesWithSeventyPercentOfTheSpearsDamageEachTime()
        {
            // NoEnergyCost and NoAbilityCooldown let the second Mouse2 press strike again three
            // seconds later, and the hare is spawned 1.5 m away so that it is within the spear's
            // reach.
            string output = new HostSession().Run("use DemigodRunestone; click Eir; RestoreEnergy; NoEnergyCost; NoAbilityCooldown; give SpearFlint; equip SpearFlint; spawn Hare 1.5; block on; key Mouse2; wait 3; key Mouse2; wait 3");

            // The flint spear's 20 pierce at 70 % and the random skill factor of 0.4 to 0.5 at level 0.
            MatchCollection hits = Regex.Matches(output, @"Hare takes [\d.]+ damage \(pierce ([\d.]+)");
            // One pierce hit per press, so two in all.
            Assert.Equal(2, hits.Count);
            foreach (Match hit in hits)
                Assert.InRange(double.Parse(hit.Groups[1].Value, CultureInfo.InvariantCulture), 5.5, 7.0);
        }

        [Fact]
        public void MinionsSummonFollowingSkeletonsUpToTheLimit()
        {
            // The first summon is cast on full energy and reported; then NoEnergyCost is turned on
            // and three more presses follow before the second report.
            string output = new HostSession().Run("use DemigodRunestone; click Hel; RestoreEnergy; block on; key Mouse4; wait 2; status; NoEnergyCost; key Mouse4; wait 2; key Mouse4; wait 2; key Mouse4; status");

            string[] nearby = Lines(output, "nearby:");
            Assert.Contains("Skeleton_Friendly(Clone) (Players) health 25/25", nearby[0]);
            Assert.Contains("following", nearby[0]);
            Assert.Contains("SE_Minion", nearby[0]);
            // Energy falls from 2 to 1, so one summon costs one point.
            Assert.Equal("demigod: Hel energy 1/2 skill 0", Lines(output, "demigod:")[0]);
            Assert.Contains("You cannot control any more minions.", output);
            // Four presses give three skeletons and the limit message, so the fourth press is
            // refused; splitting the second nearby line on commas counts each skeleton entry once.
            Assert.Equal(3, nearby[1].Split(',').Count(s => s.Contains("Skeleton_Friendly")));
        }

        [Fact]
        public void SacrificeTradesMinionsForHealthAndEnergyAndRefusesOnLowHealthWithoutThem()
        {
            // NoAbilityCooldown lets the second Mouse3 press run straight after the first, so any
            // refusal it gets comes from the ability's own checks.
            string output = new HostSession().Run("use DemigodRunestone; click Hel; RestoreEnergy; NoAbilityCooldown; hit 10; block on; key Mouse4; wait 2; status; key Mouse3; wait 0.5; status; key Mouse3");

            string[] players = Lines(output, "player Player:");
            Assert.StartsWith("player Player: health 20/25", players[0]);
            Assert.StartsWith("player Player: health 25/25", players[1]);
            // The sacrifice lifts health from 20 to 25 and energy from 1 to 2, while the skeleton
            // leaves the nearby list.
            Assert.Equal(new[] { "demigod: Hel energy 1/2 skill 0", "demigod: Hel energy 2/2 skill 0" }, Lines(output, "demigod:"));
            Assert.Contains("Skeleton_Friendly", Lines(output, "nearby:")[0]);
            Assert.DoesNotContain("Skeleton_Friendly", Lines(output, "nearby:")[1]);
            // Searching only the text after the last player status line ties the refusal to the
            // final press, which is made with no skeleton left.
            Assert.Contains("[Center] Your health is too low.", output.Substring(output.LastIndexOf("player Player:")));
        }

        [Fact]
        public void PoisonJavelinFliesToTheBoarAndPoisonsIt()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Freyja; RestoreEnergy; wait 10; spawn Boar 6; secondary; wait 2; status");

            Assert.Contains("Boar takes", output);
            Assert.Contains("damage (pierce", output);
            // The javelin's pierce hit and the poison damage must both appear, and two seconds
            // later the boar's nearby entry must still show the Poison effect.
            Assert.Contains("damage (poison", output);
            string boar = Lines(output, "nearby:")[0];
            Assert.Contains("Boar(Clone)", boar);
            Assert.Contains(" Poison", boar);
        }

        [Fact]
        public void SlashHitsAroundTheCasterButNotTheCaster()
        {
            // No creature is spawned, so any damage in the output could only land on the caster.
            string output = new HostSession().Run("use DemigodRunestone; click Fenrir; RestoreEnergy; wait 5; secondary; wait 1; status");

            // Energy goes from 2 to 1; health stays at 25/25 and no "Player takes" line appears
            // anywhere in the output.
            Assert.Equal("demigod: Fenrir energy 1/2 skill 0", Lines(output, "demigod:")[0]);
            Assert.StartsWith("player Player: health 25/25", Lines(output, "player Player:")[0]);
            Assert.DoesNotContain("Player takes", output);
        }

        [Fact]
        public void NatureWispGathersWoodAtALoreStone()
        {
            // The wisp is summoned with a lore stone 3 m away, and block is released before the 12
            // s wait; the first objects line must then list wood.
            string output = new HostSession().Run("use DemigodRunestone; click Freyja; RestoreEnergy; spawn RuneStone_Boars 3; block on; key Mouse4; block off; wait 12; status");

            Assert.Contains("Wood(Clone)", Lines(output, "objects:")[0]);
        }

        [Fact]
        public void EirRefusesASunWithNothingInRangeAndAFourthShieldStack()
        {
            // With energy cost and cooldown turned off, the only refusals left come from the range
            // and stack checks; the first Mouse4 press is made before any creature exists, and
            // look 20 then aims at the boar.
            string output = new HostSession().Run("use DemigodRunestone; click Eir; RestoreEnergy; NoEnergyCost; NoAbilityCooldown; key Mouse4; spawn Boar 5; look 20; key Mouse4; wait 1; key Mouse3; wait 0.5; key Mouse3; status");

            Assert.Contains("The target is out of range.", output);
            Assert.Contains("Boar takes", output);
            Assert.Contains("damage (fire", output);
            Assert.Contains("Your shield cannot grow any stronger.", output);
            // The status line reports the shield at 3 stacks next to the refusal message.
            Assert.Contains("SE_ElementalShield 3", output);
        }
    }
}
