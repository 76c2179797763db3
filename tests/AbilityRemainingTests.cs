/*
 * The abilities and companions that show their effect only with the stand-ins' physics, projectiles,
 * AI and animations: Hraesvelgr's Telekinesis, Vortex, Energy Wisp and Whirlwind (un-hidden by a
 * Demigods.yaml), Ullr's Blast, Sense Creatures and Infused Arrow, Kvasir's Charm, Freyja's Poison
 * Cloud and the Valkyrie's spear recall on logout, run from the host as a player uses them.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorseDemigods.Tests
{
    public class AbilityRemainingTests
    {
        /// <summary>A session whose Demigods.yaml is the default roster with Hraesvelgr no longer hidden.</summary>
        private static HostSession Hraesvelgr()
        {
            // The plugin folder may not exist yet, and File.WriteAllText does not create
            // directories; CreateDirectory does nothing if the folder is already there.
            var session = new HostSession();
            Directory.CreateDirectory(session.PluginFolder);
            // The resource name must match exactly; if it is missing, GetManifestResourceStream
            // returns null and the StreamReader constructor throws ArgumentNullException, which
            // fails every test that uses this helper.
            using (var reader = new StreamReader(typeof(NorseDemigods).Assembly.GetManifestResourceStream("NorseDemigods.DefaultDemigods.yaml")))
            {
                // CRLF is turned into LF so that the two-line search text, written with \n,
                // matches however the resource was saved; Replace is silent when nothing matches,
                // so a different indentation or key order writes the roster unchanged.
                string roster = reader.ReadToEnd().Replace("\r\n", "\n").Replace("  - id: Hraesvelgr\n    hidden: true", "  - id: Hraesvelgr\n    hidden: false");
                File.WriteAllText(Path.Combine(session.PluginFolder, "Demigods.yaml"), roster);
            }
            return session;
        }

        /// <summary>
        /// Splits on \n and trims \r from each line, then keeps the lines that begin with the
        /// prefix in output order.
        /// </summary>
        private static string[] Lines(string output, string start) =>
            output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(start)).ToArray();

        [Fact]
        public void TelekinesisLiftsTheAimedBoarAndPullsItToThePlayer()
        {
            // The boar is 8 m away, look 10 aims at it, and the status is taken 0.5 s after the
            // cast and again 3 s later.
            string output = Hraesvelgr().Run("use DemigodRunestone; click Hraesvelgr; RestoreEnergy; spawn Boar 8; look 10; key Mouse4; wait 0.5; status; wait 3; status");

            string[] nearby = Lines(output, "nearby: Boar");
            // The first report shows the boar lifted to a height of 4 or 5 m, with an optional
            // single decimal, such as "height 4.6m".
            Assert.Matches(@"height [45](\.\d)?m", nearby[0]);
            // The second report shows it 1 to 2 m away with no height part, pulled to the player
            // and back on the ground.
            Assert.Matches(@"at [12](\.\d)?m", nearby[1]);
            Assert.DoesNotContain("height", nearby[1]);
        }

        [Fact]
        public void VortexHarvestsAndExplodesAfterHalfASecondButAShortTapOnlyResetsItsCooldown()
        {
            // The first Mouse3 is a plain tap with the deer 4 m away; the second is held for 7 s
            // after the mushroom is spawned.
            string output = Hraesvelgr().Run("use DemigodRunestone; click Hraesvelgr; RestoreEnergy; spawn Deer 4; key Mouse3; status; spawn Pickable_Mushroom 5; key Mouse3 7; status");

            // The tap (under MinDurationForExplosion) damages nothing and leaves no cooldown.
            Assert.DoesNotContain("AbilityVortexCooldown", Lines(output, "status effects:")[0]);
            // Assert.Single over the MatchCollection demands exactly one deer hit in the whole
            // output, so the tap dealt nothing; that single hit takes the deer from 10 to 0 with
            // 15 blunt.
            Assert.Single(Regex.Matches(output, @"Deer takes"));
            Assert.Contains("Deer takes 15 damage (blunt 15), health 0/10", output);
            Assert.Contains("Mushroom(Clone)", Lines(output, "objects:")[1]);
            // Unlike the tap, the held cast leaves the cooldown in the second status report.
            Assert.Contains("AbilityVortexCooldown", Lines(output, "status effects:")[1]);
        }

        [Fact]
        public void EnergyWispRestsThenBeamsLightningAtTheNearestEnemyPastTenSeconds()
        {
            // RestoreEnergy is not used; the ability line below lists the wisp's energy cost as 0.
            string output = Hraesvelgr().Run("use DemigodRunestone; click Hraesvelgr; spawn Boar 8; block on; key Mouse4; block off; status; wait 22; status");

            Assert.Contains("ability AbilityEnergyWisp (SLOT_3) energy 0 cooldown 15s active", output);
            Assert.Contains("vfx_energy_wisp(Clone)", Lines(output, "effects:")[0]);
            // Each beam deals 1 lightning, so 9/10 is the first beam, and reaching 5/10 within the
            // 22 s wait takes at least five beams.
            Assert.Contains("Boar takes 1 damage (lightning 1), health 9/10", output);
            Assert.Contains("Boar takes 1 damage (lightning 1), health 5/10", output);
            Assert.Contains("vfx_energy_wisp(Clone)", Lines(output, "effects:")[1]);
        }

        [Fact]
        public void WhirlwindDealsTheWholeWeaponDamageHalfBluntHalfSlash()
        {
            // A plain sword swing at the hare 2 m away comes first; after 1.5 s, block on plus
            // secondary casts the whirlwind.
            string output = Hraesvelgr().Run("use DemigodRunestone; click Hraesvelgr; RestoreEnergy; give SwordBronze; equip SwordBronze; spawn Hare 2; attack; wait 1.5; block on; secondary; wait 1; block off; status");

            // The plain swing deals slash only, out of the hare's 20 health.
            Assert.Matches(@"Hare takes [\d.]+ damage \(slash [\d.]+\), health [\d.]+/20", output);
            // The weapon's whole damage is split evenly: 17.5 blunt + 17.5 slash = 35.
            Assert.Contains("Hare takes 35 damage (blunt 17.5, slash 17.5)", output);
            Assert.Contains("AbilityWhirlwindCooldown", Lines(output, "status effects:")[0]);
        }

        [Fact]
        public void UllrSensesOnlyPreyAndBlastsTheCreaturesInFront()
        {
            // Mouse3 senses with the boar at 12 m and the greyling at 8 m, and status follows 0.3
            // s later; look 10 and Mouse4 then cast the blast.
            string output = new HostSession().Run("use DemigodRunestone; click Ullr; RestoreEnergy; spawn Boar 12; spawn Greyling 8; key Mouse3; wait 0.3; status; look 10; key Mouse4; wait 0.5; status");

            string effects = Lines(output, "effects:")[0];
            Assert.Contains("vfx_stars_red(Clone)", effects);
            // Status adds " x<count>" to repeated entries, as in "ArrowWood x9", so the missing
            // suffix means exactly one red marker, and there is no purple one, for the two
            // creatures.
            Assert.DoesNotContain("vfx_stars_red(Clone) x", effects);
            Assert.DoesNotContain("vfx_stars_purple", effects);
            Assert.Contains("Boar takes 5 damage (blunt 5), health 5/10", output);
            // The blast deals 5 blunt to each creature: the boar goes from 10 to 5, the greyling
            // from 20 to 15.
            Assert.Contains("Greyling takes 5 damage (blunt 5), health 15/20", output);
        }

        [Fact]
        public void InfusedArrowTogglesOnTheSecondaryInputAndFreezesOneArrow()
        {
            // The first hare is shot with a plain arrow. For the second, secondary toggles the
            // infusion on and attack shoots; then secondary is pressed twice, 1.2 s apart.
            string output = new HostSession().Run("use DemigodRunestone; click Ullr; RestoreEnergy; give Bow; give ArrowWood 20; equip Bow; equip ArrowWood; look 5; " +
                "spawn Hare 8; attack; wait 1.5; spawn Hare 8; secondary; wait 0.5; status; attack; wait 1.5; status; secondary; wait 1.2; secondary; wait 0.3; status");

            // In the regex, . stops at \n but keeps \r, hence the TrimEnd; the hits stay in output
            // order.
            string[] hits = Regex.Matches(output, @"Hare takes .*").Cast<Match>().Select(m => m.Value.TrimEnd('\r')).ToArray();
            Assert.DoesNotContain("frost", hits[0]);
            Assert.Matches(@"\(pierce [\d.]+, frost [\d.]+\)", hits[1]);
            // The three status reports give three ability lines, in order.
            string[] arrow = Lines(output, "  ability AbilityInfusedArrow");
            Assert.EndsWith("active", arrow[0]);
            Assert.Contains("vfx_frost_hand(Clone)", Lines(output, "effects:")[0]);
            Assert.DoesNotContain("active", arrow[1]); // one infused shot ends the buff
            Assert.DoesNotContain("active", arrow[2]); // the second input toggles it off
            // The first report already shows 1 of 2 energy, so toggling the infusion on spent one
            // point.
            Assert.Equal("demigod: Ullr energy 1/2 skill 0", Lines(output, "demigod:")[0]);
        }

        [Fact]
        public void CharmRefusesACreatureAboveTheHealthLimitThenTurnsItToFightForThePlayer()
        {
            // The first cast at the greyling 5 m away is refused. After GiveDemigodExperience 100
            // and RestoreEnergy the same cast succeeds, and a second greyling is then spawned 15 m
            // away.
            string output = new HostSession().Run("use DemigodRunestone; click Kvasir; RestoreEnergy; spawn Greyling 5; look 12; block on; key Mouse4; block off; " +
                "GiveDemigodExperience 100; RestoreEnergy; block on; key Mouse4; block off; wait 2; status; spawn Greyling 15; wait 2; status");

            Assert.Contains("This creature is too strong to be charmed.", output);
            Assert.Matches(@"nearby: Greyling\(Clone\) \(Players\) health 20/20", Lines(output, "nearby:")[0]);
            Assert.Contains("vfx_boar_love(Clone)", Lines(output, "effects:")[0]);
            // The charmed greyling may have lost health in the fight, hence [\d.]+ in place of a
            // fixed value.
            Assert.Matches(@"Greyling\(Clone\) \(Players\) health [\d.]+/20 at [\d.]+m fighting Greyling\(Clone\)", Lines(output, "nearby:")[1]);
        }

        [Fact]
        public void PoisonCloudPoisonsAroundAndSummonsDeathsquitosThatKillTheEnemy()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Freyja; RestoreEnergy; spawn Greyling 3; key Mouse3; wait 0.5; status; wait 2; status");

            Assert.Contains("Greyling takes 1.7 damage (poison 1.7)", output);
            // The first nearby line must hold three deathsquito entries, each tamed, at full
            // health, fighting the greyling and carrying SE_Minion; the height part is optional,
            // so entries with or without a reported height both match.
            Assert.Equal(3, Regex.Matches(Lines(output, "nearby:")[0], @"Deathsquito_Friendly\(Clone\) \(Players, tamed\) health 10/10 at [\d.]+m( height [\d.]+m)? fighting Greyling\(Clone\) SE_Minion").Count);
            Assert.Contains("Greyling died", output);
        }

        [Fact]
        public void ValkyrieCallsBackASpearStillInFlightOnLogout()
        {
            // One session serves both Run calls, so the second sees the state the first left
            // behind.
            var session = new HostSession();
            string thrown = session.Run("use DemigodRunestone; click Eir; give SpearFlint; equip SpearFlint; look -20; secondary; wait 0.5; status");
            string after = session.Run("status");

            Assert.Contains("projectile_spear_flint(Clone)", Lines(thrown, "effects:")[0]);
            // Comparing the whole line shows the thrown spear has left the inventory while it is
            // still in flight.
            Assert.Equal("inventory: DemigodRunestone x1", Lines(thrown, "inventory:")[0]);
            // By the second Run on the same session, the spear is back in the inventory.
            Assert.Contains("SpearFlint x1", Lines(after, "inventory:")[0]);
        }
    }
}
