/*
 * The start: the host loads the plug-in as BepInEx does and boots the game with it.
 */
using System.IO;
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// Each test starts a fresh HostSession and checks only the text that its run prints.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void PluginLoadsAndGameBootsWithoutErrors()
        {
            // Help must list every console command the plug-in adds, written as its name followed
            // by " - ". Status must then show that no demigod is chosen, that the one runestone is
            // in the inventory and that the session logged out.
            string output = new HostSession().Run("help; status");

            Assert.Contains("Console commands loaded successfully.", output);
            Assert.DoesNotContain("Exception", output);
            Assert.DoesNotContain("[Error", output);
            foreach (string command in new[] { "GiveDemigodExperience", "InfuseAbilities", "MakeMeSaiyan", "NoAbilityCooldown", "NoEnergyCost", "ResetDemigodSettings", "RestoreEnergy", "RevokeDemigod" })
            {
                Assert.Contains(command + " - ", output);
            }
            Assert.Contains("demigod: none", output);
            Assert.Contains("DemigodRunestone x1", output);
            Assert.Contains("Logged out", output);
        }

        [Fact]
        public void AwakePatchesTheGameAndQuitUnpatchesIt()
        {
            string output = new HostSession().Run("status");

            int patched = output.IndexOf("methods patched by NorseDemigods");
            // The slice runs to ten characters past the first "methods patched by NorseDemigods",
            // so it includes the count reported on load. That count must not be 0, while the last
            // line, printed on quit, reports 0.
            Assert.DoesNotContain("Harmony: 0 methods", output.Substring(0, patched + 10));
            Assert.EndsWith("Harmony: 0 methods patched by NorseDemigods", output.TrimEnd());
        }

        [Fact]
        public void WithTheModDisabledOnlyTheConfigEntriesExist()
        {
            var session = new HostSession();
            Directory.CreateDirectory(Path.GetDirectoryName(session.ConfigFile));
            // This is written before the first run, so the plug-in starts disabled.
            File.WriteAllText(session.ConfigFile, "[(General)]\nEnable Mod = false\n");

            string output = session.Run("help; status; RevokeDemigod");

            Assert.DoesNotContain("RevokeDemigod - ", output);
            Assert.DoesNotContain("Console commands loaded", output);
            Assert.StartsWith("Harmony: 0 methods", output.Substring(output.IndexOf("Harmony:")));
            Assert.Contains("inventory: \n", output.Replace("\r", ""));
            Assert.Contains("unknown command or missing argument: RevokeDemigod", output);
            // Besides the disabled flag, the file holds the default recipe line, which the test
            // never wrote.
            string config = File.ReadAllText(session.ConfigFile);
            Assert.Contains("Enable Mod = false", config);
            Assert.Contains("Runestone Crafting Recipe = Stone:1,Resin:1", config);
        }

        [Fact]
        public void UnknownCommandsAndMissingArgumentsPrintUsageAndChangeNothing()
        {
            string output = new HostSession().Run("dance; give; use; click; key; wait; status");

            // Splitting gives one more piece than there are matches. "dance" is unknown, and give,
            // use, click, key and wait lack their argument, so the count is 6.
            Assert.Equal(6, output.Split(new[] { "unknown command or missing argument:" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("inventory: DemigodRunestone x1\n", output.Replace("\r", ""));
            Assert.Contains("demigod: none", output);
        }
    }
}
