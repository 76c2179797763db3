/*
 * World settings run from the host: difficulty (creature weapons, final damage, damage over time),
 * world creature spawns (amount, frequency, exempt list), deer run speed, feather drops, ammo
 * consumption, enemies ignoring chop damage, ward protection of pieces, protection of resources from
 * collateral ability damage, the Fenring, Deathsquito (root) and Troll set changes with the set
 * tooltip, and the sound effects played through the AudioPlayer prefabs made from SFX.json.
 * Settings are changed by writing the .cfg between two runs on the same game folder.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorseDemigods.Tests
{
    public class WorldSettingsTests
    {
        /// <summary>
        /// Returns the last line that starts with the prefix, with a trailing CR removed, so it
        /// reads the final status call. Enumerable.Last throws if no line matches.
        /// </summary>
        private static string Line(string output, string start) =>
            output.Split('\n').Select(l => l.TrimEnd('\r')).Last(l => l.StartsWith(start));

        [Fact]
        public void DifficultyRaisesCreatureWeaponsFinalDamageAndDamageOverTime()
        {
            const string run = "spawn Deer 3; hit 8 fire; wait 2; hit 4 poison; wait 2; spawn Skeleton 1; wait 3; spawn Skeleton 1; wait 3";
            string vanilla = new HostSession().Run(run);
            Assert.Contains("Player takes 4 damage (fire 4)", vanilla);
            Assert.Contains("Player takes 0.8 damage (fire 0.8)", vanilla);
            Assert.Matches(@"Player takes [\d.]+ damage \(poison [\d.]+\)", vanilla);
            Assert.Contains("Player takes 25 damage (slash 25)", vanilla);

            // Insane: weapons of creatures x1.5 when they get them, every hit and its burning x2 at the end.
            string insane = HostSession.WithConfig("Difficulty = Insane").Run(run);
            Assert.Contains("Player takes 8 damage (fire 8)", insane);
            Assert.Contains("Player takes 1.6 damage (fire 1.6)", insane);
            // Had the 1.5 been applied twice, the hit would read 25 x 1.5 x 1.5 x 2 = 112.5.
            Assert.Equal(2, HostSession.Count(insane, "Player takes 75 damage (slash 75)")); // the second skeleton's sword too, not 1.5 x 1.5
            string poisonVanilla = Regex.Match(vanilla, @"Player takes ([\d.]+) damage \(poison").Groups[1].Value;
            string poisonInsane = Regex.Match(insane, @"Player takes ([\d.]+) damage \(poison").Groups[1].Value;
            // The poison amounts are parsed from the first poison line of each run. xUnit compares
            // them after rounding to one decimal place, so the Insane tick must be twice the
            // vanilla one.
            Assert.Equal(2 * float.Parse(poisonVanilla, CultureInfo.InvariantCulture), float.Parse(poisonInsane, CultureInfo.InvariantCulture), 1);
        }

        [Fact]
        public void WorldCreatureSpawnsGrowAndComeOftenerExceptForExemptCreatures()
        {
            // The player moves to 192,192 and waits 30 s, then status lists what spawned and what
            // is nearby.
            const string run = "goto 192 192; wait 30; status";
            // Deer and hares are exempt by default: groups of 2, once in 30 s (every 120 s).
            string exempt = HostSession.WithConfig("World Creatures Spawn Amount (%) = 300", "World Creatures Spawn Frequency (%) = 500").Run(run);
            Assert.Equal(1, HostSession.Count(exempt, "Spawned Deer x2"));
            Assert.Equal(1, HostSession.Count(exempt, "Spawned Hare x2"));

            // Deer no longer exempt: groups of 6 (up to 12 alive), every 24 s.
            string scaled = HostSession.WithConfig("World Creatures Spawn Amount (%) = 300", "World Creatures Spawn Frequency (%) = 500", "World Creatures Exempt = Hare").Run(run);
            // With a spawn every 24 s, two groups of 6 deer fall inside the 30 s wait.
            Assert.Equal(2, HostSession.Count(scaled, "Spawned Deer x6"));
            Assert.Equal(1, HostSession.Count(scaled, "Spawned Hare x2"));
            // The last "nearby:" line must name 12 deer, which is both groups still alive.
            Assert.Equal(12, HostSession.Count(Line(scaled, "nearby:"), "Deer(Clone)"));
        }

        [Fact]
        public void DeerRunFasterByTheConfiguredModifier()
        {
            const string run = "spawn Deer 20; wait 1; status";
            // A deer is spawned 20 m away, and the distance is read from the last "nearby:" line
            // one second later. For example, if vanilla ends at 15 m (5 m run), the 200% run must
            // end between 9 and 11 m (9 to 11 m run).
            float before = float.Parse(Regex.Match(Line(new HostSession().Run(run), "nearby:"), @"at ([\d.]+)m").Groups[1].Value, CultureInfo.InvariantCulture);
            float after = float.Parse(Regex.Match(Line(HostSession.WithConfig("Deer Run Speed Modifier (%) = 200").Run(run), "nearby:"), @"at ([\d.]+)m").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.InRange(20f - after, 1.8f * (20f - before), 2.2f * (20f - before));
        }

        [Fact]
        public void FeathersMultiplyAndAmmoIsSpentByTheConfiguredShare()
        {
            // The sword kills a crow 1.5 m away and interact picks up its feathers. The bow then
            // fires two shots from ten arrows.
            const string run = "give SwordBronze; equip SwordBronze; spawn Crow 1.5; look 30; attack; wait 2; interact; give Bow; give ArrowWood 10; equip Bow; attack; wait 2; attack; wait 2; status";
            string vanilla = new HostSession().Run(run);
            // Vanilla yields 1 or 2 feathers and spends one arrow per shot, leaving 8. The \b
            // keeps counts such as x12 from matching.
            Assert.Matches(@"Feathers x[12]\b", Line(vanilla, "inventory:"));
            Assert.Contains("ArrowWood x8", Line(vanilla, "inventory:"));

            string changed = HostSession.WithConfig("Feather Drop Multiplier = 3", "Ammo Consumption (%) = 0").Run(run);
            // Tripled, 1 or 2 feathers become 3 to 6. At 0% ammo consumption all 10 arrows stay.
            Assert.Matches(@"Feathers x[3-6]\b", Line(changed, "inventory:"));
            Assert.Contains("ArrowWood x10", Line(changed, "inventory:"));
        }

        [Fact]
        public void EnemiesHitByAPlayerIgnoreChopDamageUnlessDisabled()
        {
            const string run = "give AxeBronze; equip AxeBronze; spawn Greyling 1.5; attack; wait 1";
            // The comma right after the closing parenthesis means slash is the only damage type in
            // the list.
            Assert.Matches(@"Greyling takes [\d.]+ damage \(slash [\d.]+\),", new HostSession().Run(run));
            Assert.Matches(@"Greyling takes [\d.]+ damage \(slash [\d.]+, chop [\d.]+\),", HostSession.WithConfig("Enemies Ignore Chop Damage = false").Run(run));
        }

        [Fact]
        public void WardProtectsPiecesFromPlayersWhenEnabled()
        {
            // A ward is spawned at 6 m and a wooden chest at 1.5 m, and the chest is then struck
            // four times with an axe.
            const string run = "give AxeBronze; equip AxeBronze; spawn guard_stone 6; spawn piece_chest_wood 1.5; look 30; attack; wait 2; attack; wait 2; attack; wait 2; attack; wait 2; status";
            string open = new HostSession().Run(run);
            Assert.DoesNotContain("shield flashes", open);
            // Without protection the four blows destroy the chest, so it no longer appears among
            // the objects.
            Assert.DoesNotContain("piece_chest_wood", Line(open, "objects:"));

            string warded = HostSession.WithConfig("Protect Pieces Covered By Ward = true").Run(run);
            // With protection, each of the four blows flashes the ward's shield and the chest
            // survives.
            Assert.Equal(4, HostSession.Count(warded, "Guardstone: the ward's shield flashes"));
            Assert.Contains("piece_chest_wood", Line(warded, "objects:"));
        }

        [Fact]
        public void AbilitiesSpareResourcesWhileAnEnemyIsCloseUnlessDisabled()
        {
            // Hraesvelgr's Whirlwind (un-hidden by a Demigods.yaml) beside a tree and a hare.
            string Run(params string[] settings)
            {
                // Each call makes a new session with the given settings and writes its own
                // Demigods.yaml before running.
                HostSession session = HostSession.WithConfig(settings);
                // The default file is read from the plug-in assembly's embedded resource. CRLF is
                // turned into LF so the replace pattern, written with "\n", can match.
                using (var reader = new StreamReader(typeof(NorseDemigods).Assembly.GetManifestResourceStream("NorseDemigods.DefaultDemigods.yaml")))
                {
                    File.WriteAllText(Path.Combine(session.PluginFolder, "Demigods.yaml"), reader.ReadToEnd().Replace("\r\n", "\n").Replace("  - id: Hraesvelgr\n    hidden: true", "  - id: Hraesvelgr\n    hidden: false"));
                }
                return session.Run("use DemigodRunestone; click Hraesvelgr; RestoreEnergy; give SwordBronze; equip SwordBronze; spawn Beech1 3; spawn Hare 2; block on; secondary; wait 1; block off; status");
            }

            // With the default settings the hare still dies, but the beech stands as
            // Beech1(Clone).
            string kept = Run();
            Assert.Contains("Hare died", kept);
            Assert.Contains("Beech1(Clone)", Line(kept, "objects:"));

            // With the protection off, the tree is felled and a beech_log is left in its place.
            string felled = Run("Protect Resources From Collateral Damage = false");
            Assert.Contains("Hare died", felled);
            Assert.Contains("beech_log(Clone)", Line(felled, "objects:"));
        }

        [Fact]
        public void SetChangesAndTheDemigodSetBonusShowWornAndInTheTooltip()
        {
            // The legs tooltip is shown before anything is worn. The pieces are then put on two
            // first and the third last, with a status call after each step.
            string fenring = HostSession.WithConfig("Fenris Armor Set Granted Armor = 20").Run("give HelmetFenring; give ArmorFenringChest; give ArmorFenringLegs; use DemigodRunestone; click Fenrir; "
                + "tooltip ArmorFenringLegs; equip HelmetFenring; equip ArmorFenringChest; status; equip ArmorFenringLegs; status");
            // The two "carry weight" lines come from the two status calls, first with two pieces
            // worn and then with the full set.
            string[] worn = fenring.Split('\n').Where(l => l.StartsWith("carry weight")).ToArray();
            Assert.Contains("body armor 14", worn[0]); // hood 6 and coat 8
            Assert.Contains("body armor 42", worn[1]); // and leggings 8, and the set's 20
            Assert.Contains("SetEffect_FenringArmor", Line(fenring, "status effects:"));
            // The tooltip adds the configured 20 armor as the demigod set bonus.
            Assert.Contains("Demigod set bonus: armor +20", fenring);
            Assert.Contains("Resistant Fire", fenring);

            // The root set is worn and its tooltip read, then the troll cape's tooltip is read.
            string sets = new HostSession().Run("give HelmetRoot; give ArmorRootChest; give ArmorRootLegs; equip HelmetRoot; equip ArmorRootChest; equip ArmorRootLegs; status; tooltip HelmetRoot; "
                + "give CapeTrollHide; tooltip CapeTrollHide");
            Assert.Contains("carry weight 300 speed 4 ", sets); // the root set no longer slows
            // Both set tooltips list their skill bonuses on separate lines after the set name.
            Assert.Contains("Root set\nBows +15\nCrossbows +15", sets.Replace("\r", ""));
            Assert.Contains("Troll set\nBows +15\nKnives +15", sets.Replace("\r", ""));
        }

        [Fact]
        public void AbilitiesPlayTheirSoundsAndAClipWithoutPropertiesIsReported()
        {
            string played = new HostSession().Run("use DemigodRunestone; click Thor; status");
            Assert.Contains("sounds: SfxHorn(Clone) sfx_horn", played);
            Assert.DoesNotContain("Properties not found", played);

            var session = new HostSession();
            // A first run in this session leaves SFX.json in the plug-in folder so that it can be
            // edited.
            session.Run("status");
            string sfx = File.ReadAllText(Path.Combine(session.PluginFolder, "SFX.json"));
            // [^{}]* keeps the match inside one flat object, the one naming SfxBirdsFlapping, and
            // the optional comma is removed with it. The other entries stay valid.
            File.WriteAllText(Path.Combine(session.PluginFolder, "SFX.json"), Regex.Replace(sfx, @"\{[^{}]*""SfxBirdsFlapping""[^{}]*\},?", ""));
            string missing = session.Run("use DemigodRunestone; click Thor; status");
            // The missing clip is reported exactly once, and other sounds such as the horn still
            // play.
            Assert.Contains("Properties not found for audio clip 'SfxBirdsFlapping'.", missing);
            Assert.Equal(1, HostSession.Count(missing, "Properties not found"));
            Assert.Contains("sounds: SfxHorn(Clone) sfx_horn", missing);
        }
    }
}
