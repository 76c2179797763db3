/*
 * Becoming, switching and stopping being a demigod, through the runestone menu and the console;
 * getting a runestone; the demigod's spawn, death and teleport handlers.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// The checks run on text cut from the output at a command's echo, such as "Command
    /// 'RevokeDemigod'". This keeps the asserts limited to what was printed after that command.
    /// </summary>
    public class DemigodTests
    {
        [Fact]
        public void RunestoneMenuMakesThePlayerTheChosenDemigodAndRevokeUndoesIt()
        {
            // The experience given before RevokeDemigod lets the empty "skills:" line after it
            // show that revoking clears the skill.
            string output = new HostSession().Run("use DemigodRunestone; ui; click Thor; status; ui; GiveDemigodExperience 300; RevokeDemigod; status; ui");

            Assert.Contains("button: Thor", output);
            // Only choosable demigods get a button, so the Saiyan and Hraesvelgr buttons are
            // expected to be absent.
            Assert.DoesNotContain("button: Saiyan", output);
            Assert.DoesNotContain("button: Hraesvelgr", output);
            Assert.Contains("You are now a demigod.", output);
            Assert.Contains("demigod: Thor", output);
            Assert.Contains("SE_DemigodThor", output);
            Assert.Contains("ability AbilityDash (SLOT_1)", output);
            Assert.Contains("ability AbilityTeleport (TELEPORT)", output);
            Assert.Contains("attribute StaticBody", output);
            Assert.Contains("text: Thor » Energy: 0/2", output);
            string revoked = output.Substring(output.IndexOf("Command 'RevokeDemigod'"));
            Assert.Contains("skills: \n", revoked.Replace("\r", ""));
            Assert.Contains("status effects: \n", revoked.Replace("\r", ""));
            Assert.Contains("demigod: none", revoked);
            Assert.DoesNotContain("Energy:", revoked);
        }

        [Fact]
        public void SwitchingCostsLevelsAndKeepsTheInfusionWithItsDemigod()
        {
            // Seven grants of 300 experience bring Thor to skill 7.
            string levels = string.Concat(Enumerable.Repeat("GiveDemigodExperience 300; ", 7));
            string output = new HostSession().Run("use DemigodRunestone; click Thor; InfuseAbilities; " + levels + "status; use DemigodRunestone; ui; click Eir; status; use DemigodRunestone; click Thor; status");

            Assert.Contains("You are Thor. Switching demigods costs 5 demigod skill levels.", output);
            string[] demigods = output.Replace("\r", "").Split('\n').Where(l => l.StartsWith("demigod:") || l.Contains("attribute InfusedAbilities")).ToArray();
            // Switching costs 5 levels: Thor's 7 leaves Eir at 2, and Eir's 2 leaves Thor at 0,
            // not −3. InfusedAbilities is listed under Thor both times but never under Eir.
            Assert.Equal(new[] { "demigod: Thor energy 0/2 skill 7", "  attribute InfusedAbilities", "demigod: Eir energy 0/2 skill 2", "demigod: Thor energy 0/2 skill 0", "  attribute InfusedAbilities" }, demigods);
            int eir = output.IndexOf("demigod: Eir");
            // Searching back from the Eir line finds the start of that status block. Its effects
            // list only SE_DemigodEir, so Thor's effect is gone.
            Assert.Contains("status effects: SE_DemigodEir\n", output.Substring(output.LastIndexOf("player Player:", eir)).Replace("\r", ""));
        }

        [Fact]
        public void MakeMeSaiyanWorksFromAPlainPlayerAndFromAnotherDemigod()
        {
            string output = new HostSession().Run("MakeMeSaiyan; status; RevokeDemigod; use DemigodRunestone; click Thor; GiveDemigodExperience 300; MakeMeSaiyan; status; ui");

            string first = output.Substring(output.IndexOf("Command 'MakeMeSaiyan'"));
            Assert.Contains("demigod: Saiyan", first);
            // This text starts at the second MakeMeSaiyan, which was typed while the player was
            // Thor with experience.
            string second = output.Substring(output.LastIndexOf("Command 'MakeMeSaiyan'"));
            Assert.Contains("status effects: SE_DemigodSaiyan\n", second.Replace("\r", ""));
            Assert.Contains("demigod: Saiyan energy 0/2 skill 0", second);
            Assert.Contains("ability AbilityBlink (SLOT_1)", second);
            Assert.Contains("text: Saiyan » Energy:", second);
            // Nothing after the switch names Thor, including the ui text, and the Saiyan starts
            // again at skill 0.
            Assert.DoesNotContain("Thor", second);
        }

        [Fact]
        public void WithoutARunestoneAtStartOneIsCraftedFromTheConfiguredRecipe()
        {
            var session = new HostSession();
            Directory.CreateDirectory(Path.GetDirectoryName(session.ConfigFile));
            File.WriteAllText(session.ConfigFile, "[Runestone]\nRunestone Spawn At Start = false\nRunestone Crafting Recipe = Wood:2\n");

            string output = session.Run("status; give Stone; give Resin; craft DemigodRunestone; give Wood 2; craft DemigodRunestone; status");

            // With the start spawn turned off, the first status shows an empty inventory.
            Assert.Contains("inventory: \n", output.Replace("\r", ""));
            Assert.Contains("Missing requirements: Wood x2", output);
            // The Wood x2 is consumed by the craft while Stone and Resin stay. The first craft,
            // made without wood, only reports what is missing.
            Assert.Contains("inventory: Stone x1, Resin x1, DemigodRunestone x1\n", output.Replace("\r", ""));
        }

        [Theory]
        [InlineData("Wood:many")]
        [InlineData("Stone:1,Stone:2")]
        public void AnUnparsableRecipeFallsBackToStoneAndResin(string recipe)
        {
            var session = new HostSession();
            Directory.CreateDirectory(Path.GetDirectoryName(session.ConfigFile));
            File.WriteAllText(session.ConfigFile, "[Runestone]\nRunestone Crafting Recipe = " + recipe + "\n");

            string output = session.Run("give Stone; give Resin; craft DemigodRunestone; status");

            Assert.Contains("Could not parse config entry 'RunestoneCraftingRecipe'. Using fallback recipe.", output);
            // Two runestones are shown: one from the start spawn and one crafted from the
            // fallback. Stone and Resin are gone, consumed by that craft.
            Assert.Contains("inventory: DemigodRunestone x1, DemigodRunestone x1\n", output.Replace("\r", ""));
        }

        [Fact]
        public void DeathClosesTheMenuAndRespawnRestoresTheDemigod()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Thor; use DemigodRunestone; ui; hit 1000; ui; wait 5; status");

            // The menu text is searched only before the death line, where the menu is still open.
            Assert.Contains("text: Choose your demigod", output.Substring(0, output.IndexOf("Player died")));
            string dead = output.Substring(output.IndexOf("Player died"));
            // The ui printed after the death no longer shows the menu.
            Assert.DoesNotContain("Choose your demigod", dead);
            string respawned = output.Substring(output.IndexOf("Player respawned"));
            Assert.Contains("status effects: SE_DemigodThor", respawned);
            Assert.Contains("demigod: Thor", respawned);
        }

        [Fact]
        public void TeleportingDropsNjordsWaterShield()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Njord; wait 6; status; goto 30 0; status");

            // The fifth space-separated word of each "carry weight" line is the value compared.
            string[] speeds = output.Replace("\r", "").Split('\n').Where(l => l.StartsWith("carry weight")).Select(l => l.Split(' ')[4]).ToArray();
            Assert.Equal(2, speeds.Length);
            // Parsing uses the invariant culture so a '.' decimal reads the same in any locale. A
            // lower value after the goto shows that the water shield's effect was dropped.
            Assert.True(float.Parse(speeds[1], System.Globalization.CultureInfo.InvariantCulture) < float.Parse(speeds[0], System.Globalization.CultureInfo.InvariantCulture), string.Join(" ", speeds));
        }
    }
}
