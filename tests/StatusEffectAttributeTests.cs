/*
 * The attributes that block, keep or change the world's status effects, through the host: a campfire
 * (fire_pit) warms within 3 m and smokes within 1.5 m, the lake wets, the night (after ~810 s) is cold
 * away from a fire, and the sit key (X) rests a player sitting by a fire. `status` lists the effects
 * with their time left, one "status effects:" line per call.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorseDemigods.Tests
{
    public class StatusEffectAttributeTests
    {
        private static string[] Effects(string output) => Regex.Matches(output, @"status effects: (.*)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void ColdBloodKeepsSurtrFromTheSmokeOfAFire()
        {
            const string fire = "spawn fire_pit 1; wait 1; status";
            string[] thor = Effects(new HostSession().Run("use DemigodRunestone; click Thor; " + fire));
            string[] surtr = Effects(new HostSession().Run("use DemigodRunestone; click Surtr; " + fire));

            Assert.Contains("Smoked", thor[0]);
            Assert.Contains("CampFire", surtr[0]);
            Assert.DoesNotContain("Smoked", surtr[0]);
        }

        [Fact]
        public void ColdBloodDriesSurtrWhenHisOwnFireHurtsHim()
        {
            const string burn = "spawn Lake 0; wait 1; goto 20 0; hit 10 fire; status";
            string[] thor = Effects(new HostSession().Run("use DemigodRunestone; click Thor; " + burn));
            string[] surtr = Effects(new HostSession().Run("use DemigodRunestone; click Surtr; " + burn));

            Assert.Contains("Wet", thor[0]);
            Assert.DoesNotContain("Wet", surtr[0]);
        }

        [Fact]
        public void GourmandKeepsBrokkrFromTheColdOfTheNight()
        {
            string[] thor = Effects(new HostSession().Run("use DemigodRunestone; click Thor; wait 820; status"));
            string[] brokkr = Effects(new HostSession().Run("use DemigodRunestone; click Brokkr; wait 820; status"));

            Assert.Contains("Cold", thor[0]);
            Assert.DoesNotContain("Cold", brokkr[0]);
        }

        [Fact]
        public void BoilingBloodKeepsFenrirRestingWhileHeSitsAwayFromAFire()
        {
            string[] thor = Effects(new HostSession().Run("use DemigodRunestone; click Thor; key X; wait 2; status"));
            string[] fenrir = Effects(new HostSession().Run("use DemigodRunestone; click Fenrir; key X; wait 2; status; hit 20 fire; status; wait 6; status; key W 0.1; wait 1; status"));

            Assert.DoesNotContain("Resting", thor[0]);
            Assert.Contains("Resting", fenrir[0]);
            // Burning is active damage: the rest ends, and comes back once the fire is out.
            Assert.Contains("Burning", fenrir[1]);
            Assert.DoesNotContain("Resting", fenrir[1]);
            Assert.Contains("Resting", fenrir[2]);
            // Standing up ends it.
            Assert.DoesNotContain("Resting", fenrir[3]);
        }

        [Fact]
        public void AquaticBodyTakesTheRegenerationPenaltiesOffNjordsWetness()
        {
            const string swim = "spawn Lake 0; wait 1; tooltip Wet";
            string thor = new HostSession().Run("use DemigodRunestone; click Thor; " + swim);
            string njord = new HostSession().Run("use DemigodRunestone; click Njord; " + swim);

            Assert.Contains("Wet: Health regen -25%, Stamina regen -15%", thor);
            Assert.Matches(new Regex(@"^Wet\r?$", RegexOptions.Multiline), njord);
        }

        [Fact]
        public void ChildOfDarknessRestsHelThroughTheNight()
        {
            string[] hel = Effects(new HostSession().Run("use DemigodRunestone; click Hel; wait 5; status; wait 815; status; wait 10; status"));

            Assert.DoesNotContain("Rested", hel[0]);
            // Three seconds more each second at night, against the one second that runs down.
            float first = Rested(hel[1]), later = Rested(hel[2]);
            Assert.InRange(later - first, 19f, 21f);
        }

        private static float Rested(string effects) => float.Parse(Regex.Match(effects, @"Rested ([\d.]+)s").Groups[1].Value, CultureInfo.InvariantCulture);
    }
}
