/*
 * The roster: the shipped defaults, a Demigods.yaml in the plug-in folder that replaces them, and a
 * broken one that falls back to the defaults with the loader's warning naming the problem, each
 * shown by the runestone menu (`use DemigodRunestone; ui`) of a host started on that file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// Each test writes its own Demigods.yaml into a new session's plug-in folder, so the roster
    /// file is the only thing that differs between runs.
    /// </summary>
    public class RosterTests
    {
        /// <summary>
        /// AssertFallsBack requires this sentence on the warning line of every refused file.
        /// </summary>
        private const string Fallback = "Using shipped defaults; the file has not been changed.";

        /// <summary>
        /// Reads the roster embedded in the plug-in assembly under this resource name, so the tests
        /// edit the same text the plug-in carries.
        /// </summary>
        private static string ShippedRoster()
        {
            using (var reader = new StreamReader(typeof(NorseDemigods).Assembly.GetManifestResourceStream("NorseDemigods.DefaultDemigods.yaml")))
            {
                // Line endings become "\n" because every Replace in
                // ADemigodsYamlInThePluginFolderReplacesTheRoster matches on "\n"; with "\r\n"
                // those Replace calls would match nothing and the test would run on the unchanged
                // roster.
                return reader.ReadToEnd().Replace("\r\n", "\n");
            }
        }

        /// <summary>A roster of Hraesvelgr alone (not hidden), with the given ability and attribute entries.</summary>
        private static string Hraesvelgr(string abilities = "      - id: Telekinesis\n        input: SLOT_1\n", string attributes = "      - id: Sneaky\n") =>
            "schemaVersion: 1\ndemigods:\n  - id: Hraesvelgr\n    abilities:\n" + abilities + "    attributes:\n" + attributes;

        /// <summary>Starts a host on each Demigods.yaml (at once) and returns what each printed for the runestone menu.</summary>
        private static string[] MenuWith(params string[] rosters)
        {
            // One Task per roster, all run concurrently; Task.WhenAll keeps the order of the
            // rosters array rather than completion order, so result i belongs to roster i. Result
            // blocks, and a failure in any run surfaces wrapped in an AggregateException.
            return Task.WhenAll(rosters.Select(roster => Task.Run(() =>
            {
                var session = new HostSession();
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(session.PluginFolder);
                File.WriteAllText(Path.Combine(session.PluginFolder, "Demigods.yaml"), roster);
                // The file is written before Run, so this run's host loads it.
                return session.Run("use DemigodRunestone; ui");
            }))).Result;
        }

        /// <summary>Each file is refused with the warning naming its fault, and the menu is the shipped roster's.</summary>
        private static void AssertFallsBack(string[] outputs, string[] faults)
        {
            // The loop is driven by faults, not outputs, so both arrays must be in the same order
            // and outputs must have at least as many entries.
            for (int i = 0; i < faults.Length; i++)
            {
                // Only the first line containing "Could not load" is checked; FirstOrDefault gives
                // null when none exists, and the next assertion then reports the whole output.
                string warning = outputs[i].Split('\n').FirstOrDefault(line => line.Contains("Could not load"));
                Assert.True(warning != null, faults[i] + ": no warning in " + outputs[i]);
                Assert.Contains("[Warning:", warning);
                // The fault must follow the file name's closing quote and colon directly, as in
                // "Demigods.yaml': Unknown Demigods ID: Loki". Because Contains is used, a fault
                // may be only the start of the message, as with the ones ending in "expected one
                // of".
                Assert.Contains("Demigods.yaml': " + faults[i], warning);
                Assert.Contains(Fallback, warning);
                // Brokkr and Ullr present and Hraesvelgr absent show that the menu came from the
                // shipped roster and not from the refused file.
                Assert.Contains("button: Brokkr", outputs[i]);
                Assert.Contains("button: Ullr", outputs[i]);
                Assert.DoesNotContain("button: Hraesvelgr", outputs[i]);
            }
        }

        [Fact]
        public void ADemigodsYamlInThePluginFolderReplacesTheRoster()
        {
            // The shipped file itself, with Hraesvelgr shown and Thor hidden.
            string roster = ShippedRoster().Replace("  - id: Hraesvelgr\n    hidden: true", "  - id: Hraesvelgr\n    hidden: false").Replace("  - id: Thor\n", "  - id: Thor\n    hidden: true\n");
            // The first Replace only takes effect if the shipped text has "hidden: true" right
            // after Hraesvelgr's id line; the second puts "hidden: true" after Thor's.
            string output = MenuWith(roster)[0];

            Assert.DoesNotContain("Could not load", output);
            Assert.DoesNotContain("[Error", output);
            Assert.Contains("button: Hraesvelgr", output);
            // Besides the button, a description line must be printed for the demigod that the
            // edited file made visible.
            Assert.Contains("text: Hraesvelgr: ", output);
            Assert.DoesNotContain("button: Thor", output);
            Assert.DoesNotContain("button: Saiyan", output);
            Assert.Contains("button: Brokkr", output);
        }

        [Fact]
        public void AnUnreadableDemigodsYamlFallsBackToTheShippedRoster()
        {
            // These messages pair by index with the rosters passed to MenuWith below: broken flow
            // syntax, a repeated id key, an unknown property, schemaVersion 2 and an empty list,
            // the last two giving the same message.
            string[] faults =
            {
                "While parsing a node, did not find expected node content.",
                "Encountered duplicate key id",
                "Property 'colour' not found on type 'NorseDemigods.DemigodDefinitions+Definition'.",
                "Expected schemaVersion: 1 and a nonempty demigods list.",
                "Expected schemaVersion: 1 and a nonempty demigods list.",
            };
            // Each broken roster but the last is the valid Hraesvelgr roster with one Replace, so
            // that edit alone causes the refusal.
            string[] outputs = MenuWith(
                Hraesvelgr().Replace("demigods:\n", "demigods: [\n"),
                Hraesvelgr().Replace("  - id: Hraesvelgr\n", "  - id: Hraesvelgr\n    id: Thor\n"),
                Hraesvelgr().Replace("  - id: Hraesvelgr\n", "  - id: Hraesvelgr\n    colour: white\n"),
                Hraesvelgr().Replace("schemaVersion: 1", "schemaVersion: 2"),
                "schemaVersion: 1\ndemigods: []\n");

            AssertFallsBack(outputs, faults);
        }

        [Fact]
        public void EachRuleOfTheRosterRefusesTheWholeFile()
        {
            // An input line already indented for an ability entry, reused to build most of the
            // ability entries below.
            const string slot1 = "        input: SLOT_1\n";
            // The fifteen messages pair by index with the fifteen rosters below and are matched as
            // prefixes, so the truncated ones match whatever list of values follows.
            string[] faults =
            {
                "Unknown Demigods ID: Loki",
                "Demigod IDs must be nonempty and unique.",
                "Demigod Hraesvelgr: abilities and attributes lists are required",
                "Unknown Abilities ID: Fly",
                "Demigod Hraesvelgr, ability Telekinesis: duplicate ability type.",
                "Demigod Hraesvelgr, ability Telekinesis input: expected one of NONE, SLOT_1,",
                "Demigod Hraesvelgr, ability Telekinesis: NONE and TELEPORT are reserved",
                "Demigod Hraesvelgr, ability Vortex: duplicate numbered input slot.",
                "Demigod Hraesvelgr, ability Telekinesis skills: expected one of",
                "Demigod Hraesvelgr, ability Telekinesis: skills must not be empty",
                "Demigod Hraesvelgr, ability ElementalShield: properties must contain exactly: AbilityTheme",
                "Demigod Hraesvelgr, ability ElementalShield property AbilityTheme: expected one of FIRE, HOLY, ARCANE.",
                "Demigod Hraesvelgr, ability Telekinesis: this type has no configurable properties.",
                "Unknown Attributes ID: Flying",
                "Demigod Hraesvelgr, attribute Sneaky: duplicate attribute type.",
            };
            // Traced examples: the second roster appends Hraesvelgr's entry again, giving two
            // demigods with one id; the third cuts everything from "    attributes:" on; the
            // Vortex roster gives two abilities the same SLOT_1 input.
            string[] outputs = MenuWith(
                Hraesvelgr().Replace("id: Hraesvelgr", "id: Loki"),
                Hraesvelgr() + Hraesvelgr().Substring(Hraesvelgr().IndexOf("  - id:")),
                Hraesvelgr().Substring(0, Hraesvelgr().IndexOf("    attributes:")),
                Hraesvelgr("      - id: Fly\n" + slot1),
                Hraesvelgr("      - id: Telekinesis\n" + slot1 + "      - id: Telekinesis\n        input: SLOT_2\n"),
                Hraesvelgr("      - id: Telekinesis\n        input: ONE\n"),
                Hraesvelgr("      - id: Telekinesis\n        input: TELEPORT\n"),
                Hraesvelgr("      - id: Telekinesis\n" + slot1 + "      - id: Vortex\n" + slot1),
                Hraesvelgr("      - id: Telekinesis\n" + slot1 + "        skills: [Sword]\n"),
                Hraesvelgr("      - id: Telekinesis\n" + slot1 + "        skills: []\n"),
                Hraesvelgr("      - id: ElementalShield\n" + slot1 + "        properties:\n          AttributeTheme: HOLY\n"),
                Hraesvelgr("      - id: ElementalShield\n" + slot1 + "        properties:\n          AbilityTheme: WIND\n"),
                Hraesvelgr("      - id: Telekinesis\n" + slot1 + "        properties:\n          AbilityTheme: HOLY\n"),
                Hraesvelgr(attributes: "      - id: Flying\n"),
                Hraesvelgr(attributes: "      - id: Sneaky\n      - id: Sneaky\n"));

            AssertFallsBack(outputs, faults);
        }
    }
}
