/*
 * The config file: written on the first start, read at the next, reloaded on a dedicated server
 * when it changes on disk, and reset by ResetDemigodSettings or a new mod version.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// Each test makes its own HostSession, so each starts from an empty temporary game folder. The
    /// first Run writes the .cfg file. Set and Get then edit or read that file between runs, or
    /// while a server session is still running.
    /// </summary>
    public class ConfigTests
    {
        /// <summary>
        /// This is the line the host logs after a reload. The tests count it to learn how many
        /// reloads took place.
        /// </summary>
        private const string Reloaded = "Config file reloaded after a change on disk.";

        /// <summary>The line of the key in the section of the .cfg file.</summary>
        private static int Find(string[] lines, string section, string key)
        {
            // The search starts at the section's header line and returns the first "key = " line
            // at or after it. A key missing from its section therefore matches in a later section,
            // or gives -1. A missing header makes the start index -1, which Array.FindIndex
            // rejects with an exception.
            return Array.FindIndex(lines, Array.IndexOf(lines, "[" + section + "]"), l => l.StartsWith(key + " = "));
        }

        private static void Set(HostSession session, string section, string key, string value)
        {
            string[] lines = File.ReadAllLines(session.ConfigFile);
            // Only the matched line is replaced; every other line is written back unchanged. A key
            // that is not found gives index -1, and the assignment throws.
            lines[Find(lines, section, key)] = key + " = " + value;
            File.WriteAllLines(session.ConfigFile, lines);
        }

        private static string Get(HostSession session, string section, string key)
        {
            string[] lines = File.ReadAllLines(session.ConfigFile);
            // The added 3 skips the " = " separator. For example, "Mod Version = 1.8.0" has a key
            // of 11 characters, so the substring starts at 14 and yields "1.8.0".
            return lines[Find(lines, section, key)].Substring(key.Length + 3);
        }

        [Fact]
        public void FirstStartWritesEveryEntryAndNextStartUsesEditedValues()
        {
            var session = new HostSession();
            // The folder is empty at this point, so this run writes the default file that the
            // asserts below read.
            session.Run("status");
            string file = File.ReadAllText(session.ConfigFile);
            foreach (string section in new[] { "(Configs)", "(Hotkeys)", "Energy", "Skills", "User Interface", "Ability Dash", "Attribute Titan Legs", "Demigod Thor" })
            {
                Assert.Contains("[" + section + "]\n", file);
            }
            Assert.Contains("## Determines the maximum energy the player will have at demigod skill level zero.\n# Setting type: Int32\n# Default value: 2\n# Acceptable value range: From 0 to 100\nEnergy At Base Level = 2\n", file);
            Assert.Contains("Hotkey Ability A = Mouse4\n", file);

            Set(session, "Energy", "Energy At Base Level", "5");
            Set(session, "(Hotkeys)", "Hotkey Ability A", "K");
            // Mouse4 no longer triggers the first ability after the hotkey change, so only K asks
            // for Dash. Thor starts with 0 energy, so that one request is refused, and the count
            // of exactly 1 shows that Mouse4 did nothing.
            string output = session.Run("use DemigodRunestone; click Thor; status; key Mouse4; key K");

            Assert.Contains("demigod: Thor energy 0/5 ", output);
            Assert.Equal(1, HostSession.Count(output, "Not enough energy for Dash (0/1)."));
        }

        [Fact]
        public void OutOfRangeValuesAreClamped()
        {
            var session = new HostSession();
            // The empty run exists only to write the file, so that Set finds the lines to change.
            session.Run("");
            Set(session, "Energy", "Energy At Base Level", "500");
            Set(session, "(Difficulty)", "Difficulty", "Impossible");

            string output = session.Run("use DemigodRunestone; click Thor; status");

            // The value 500 is outside the range 0 to 100 written in the file, so it is used as
            // 100. The unknown "Impossible" falls back to "Vanilla", and both corrected values are
            // saved to disk.
            Assert.Contains("demigod: Thor energy 0/100 ", output);
            Assert.Equal("100", Get(session, "Energy", "Energy At Base Level"));
            Assert.Equal("Vanilla", Get(session, "(Difficulty)", "Difficulty"));
        }

        [Fact]
        public void ServerReloadsOnceAboutASecondAfterTheLastWrite()
        {
            var session = new HostSession();
            session.Start("--server");
            session.Send("status");
            session.WaitFor("no local player");

            Set(session, "(General)", "Disabled Demigods List", "Thor");
            // The half-second sleep plus the in-game "wait 0.6" puts this status about 1.1 s after
            // the write. The reload has not happened yet at that point.
            Thread.Sleep(500);
            session.Send("wait 0.6; status");
            Assert.DoesNotContain(Reloaded, session.WaitFor("no local player", 2));
            // This second write comes before the first one is reloaded and starts the wait again.
            // The two edits therefore end in a single reload.
            Set(session, "Energy", "Energy At Base Level", "7");
            Thread.Sleep(500);
            session.Send("wait 0.6; status");
            Assert.DoesNotContain(Reloaded, session.WaitFor("no local player", 3));
            // The final wait gives the pending reload time to happen before quitting.
            session.Send("wait 0.6; wait 3");
            string output = session.Stop();

            Assert.Equal(1, HostSession.Count(output, Reloaded));
            // The list is parsed twice: once at start and once at the single reload.
            Assert.Equal(2, HostSession.Count(output, "Config entry 'DisabledDemigodsList' parsed successfully."));
        }

        [Fact]
        public void MalformedFileIsReportedAndAnUnparsableListLogsItsError()
        {
            var session = new HostSession();
            session.Start("--server");
            session.Send("status");
            session.WaitFor("no local player");

            // The appended line opens a section header without closing it, so the next reload
            // fails and keeps the values already loaded.
            File.AppendAllText(session.ConfigFile, "[Energy = 5\n");
            Thread.Sleep(500);
            session.Send("wait 1.5; status");
            string output = session.WaitFor("no local player", 2);
            Assert.Contains("Could not reload the config file.", output);
            Assert.DoesNotContain(Reloaded, output);

            Set(session, "Ability Wolf", "Hits Required Per Star", "100, 40");
            // Removing the broken line makes the file readable again, so this reload succeeds. The
            // Set just before it put a two-number value into the Wolf list, and only that entry
            // reports a parse error.
            File.WriteAllLines(session.ConfigFile, File.ReadAllLines(session.ConfigFile).Where(l => l != "[Energy = 5"));
            Thread.Sleep(500);
            session.Send("wait 1.5");
            output = session.Stop();

            Assert.Equal(1, HostSession.Count(output, "Could not reload the config file."));
            Assert.Equal(1, HostSession.Count(output, Reloaded));
            Assert.Contains("Could not parse config entry 'HitsRequiredPerStar' for entity 'AbilityWolf'.", output);
        }

        [Fact]
        public void ClientDoesNotWatchTheFile()
        {
            var session = new HostSession();
            session.Start();
            session.Send("status");
            session.WaitFor("demigod: none");

            Set(session, "(General)", "Disabled Demigods List", "Thor");
            Thread.Sleep(500);
            session.Send("wait 2");
            string output = session.Stop();

            Assert.DoesNotContain(Reloaded, output);
            // The list is parsed once, only at start, because a session without --server does not
            // reload the file.
            Assert.Equal(1, HostSession.Count(output, "Config entry 'DisabledDemigodsList' parsed successfully."));
        }

        [Fact]
        public void ResetDemigodSettingsRestoresAdvancedEntriesOnly()
        {
            var session = new HostSession();
            session.Run("");
            Set(session, "Ability Dash", "Ability Cooldown (seconds)", "9");
            Set(session, "Ability Wolf", "Infused Damage Reflected (%)", "50");
            Set(session, "Energy", "Energy At Base Level", "5");

            // The first status shows the edited cooldown of 9 s. Revoking and choosing Thor again
            // lets the second status show the cooldown restored by ResetDemigodSettings.
            string output = session.Run("use DemigodRunestone; click Thor; status; ResetDemigodSettings; RevokeDemigod; use DemigodRunestone; click Thor; status");

            Assert.Contains("ability AbilityDash (SLOT_1) energy 1 cooldown 9s", output);
            Assert.Contains("ability AbilityDash (SLOT_1) energy 1 cooldown 3s", output);
            // Only the Dash cooldown returns to its default of 3. The Wolf and Energy edits stay
            // in the file.
            Assert.Equal("3", Get(session, "Ability Dash", "Ability Cooldown (seconds)"));
            Assert.Equal("50", Get(session, "Ability Wolf", "Infused Damage Reflected (%)"));
            Assert.Equal("5", Get(session, "Energy", "Energy At Base Level"));
        }

        [Fact]
        public void NewModVersionResetsAdvancedEntriesWhenAutomaticUpdateIsOn()
        {
            var session = new HostSession();
            session.Run("");
            // A stored version that differs from the running 1.8.0 makes the next start treat the
            // file as coming from another mod version.
            Set(session, "(Configs)", "Mod Version", "1.7.0");
            Set(session, "Ability Dash", "Ability Cooldown (seconds)", "9");
            session.Run("");
            Assert.Equal("3", Get(session, "Ability Dash", "Ability Cooldown (seconds)"));
            Assert.Equal("1.8.0", Get(session, "(Configs)", "Mod Version"));

            Set(session, "(Configs)", "Mod Version", "1.7.0");
            Set(session, "(Configs)", "Automatically Update Configs", "false");
            Set(session, "Ability Dash", "Ability Cooldown (seconds)", "9");
            // With automatic updates off, the edited cooldown of 9 survives. The stored version is
            // still rewritten to 1.8.0.
            session.Run("");
            Assert.Equal("9", Get(session, "Ability Dash", "Ability Cooldown (seconds)"));
            Assert.Equal("1.8.0", Get(session, "(Configs)", "Mod Version"));
        }
    }
}
