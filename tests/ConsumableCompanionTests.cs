/*
 * Infused consumables (Consumables.json): granting and levelling attributes, the refusals, sweet
 * foods and Saiyan Body; and the summoned companions with SE_Minion's rules.
 */
using System.IO;
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// Each test starts its own host process. The asserts read the "[Center]" messages, the
    /// "attribute" lines and the inventory line of the printed status.
    /// </summary>
    public class ConsumableCompanionTests
    {
        /// <summary>
        /// This prefix makes the player Thor through the runestone menu before any infused item is
        /// used.
        /// </summary>
        private const string Thor = "use DemigodRunestone; click Thor; ";

        [Fact]
        public void ConsumablesGrantAndLevelTheirAttributes()
        {
            // Hard Antlers is used twice to reach level 2. Earthbreaker followed by its Grand
            // upgrade also reaches level 2. Bloodbag has no level at all.
            string output = new HostSession().Run(Thor +
                "give InfusedBloodbag; use InfusedBloodbag; give InfusedHardAntlers 2; use InfusedHardAntlers; use InfusedHardAntlers; " +
                "give InfusedEarthbreaker; use InfusedEarthbreaker; give InfusedEarthbreakerGrand; use InfusedEarthbreakerGrand; status");

            Assert.Contains("[Center] Your maximum health has increased.", output);
            Assert.Contains("[Center] Your strikes grow faster.", output);
            Assert.Contains("[Center] The power of the earth is yours.", output);
            // Carriage returns are removed so the check works on either line ending. The line
            // ending right after the name shows that no level is printed.
            Assert.Contains("attribute InfusedBloodbag\n", output.Replace("\r", ""));
            Assert.Contains("attribute InfusedHardAntlers level 2", output);
            Assert.Contains("attribute InfusedEarthbreaker level 2", output);
            // Only the runestone is left, so every infused item given here was consumed.
            Assert.Contains("inventory: DemigodRunestone x1\n", output.Replace("\r", ""));
        }

        [Fact]
        public void ConsumablesAreRefusedWithTheirMessagesAndKept()
        {
            // Chitin is used before the player is a demigod. Every refused use keeps its item. The
            // kept items are Chitin 1, Grand 2−1, Earthbreaker 2−1, Hard Antlers 6−5 and Eitr 2−1,
            // which gives the one of each asserted below.
            string output = new HostSession().Run(
                "give InfusedChitin; use InfusedChitin; " + Thor +
                "give InfusedEarthbreakerGrand 2; use InfusedEarthbreakerGrand; give InfusedEarthbreaker 2; use InfusedEarthbreaker; use InfusedEarthbreaker; " +
                "use InfusedEarthbreakerGrand; use InfusedEarthbreakerGrand; " +
                "give InfusedHardAntlers 6; use InfusedHardAntlers; use InfusedHardAntlers; use InfusedHardAntlers; use InfusedHardAntlers; use InfusedHardAntlers; use InfusedHardAntlers; " +
                "give InfusedEitr 2; use InfusedEitr; use InfusedEitr; status");

            Assert.Contains("[Center] Only demigods can use this.", output);
            // Grand before the first tier, then the first tier again: both at the wrong level.
            Assert.Equal(2, HostSession.Count(output, "[Center] You cannot use this upgrade yet."));
            // Earthbreaker past its last tier and Hard Antlers past level 5.
            Assert.Equal(2, HostSession.Count(output, "[Center] This attribute is already at its highest level."));
            // The second Eitr is refused because its attribute is already held.
            Assert.Contains("[Center] You already have this attribute.", output);
            Assert.Contains("inventory: DemigodRunestone x1, InfusedChitin x1, InfusedEarthbreakerGrand x1, InfusedEarthbreaker x1, InfusedHardAntlers x1, InfusedEitr x1", output);
            Assert.Contains("attribute InfusedHardAntlers level 5", output);
        }

        [Fact]
        public void ConsumableRestrictedToADemigodServesOnlyThatDemigod()
        {
            var session = new HostSession();
            Directory.CreateDirectory(session.PluginFolder);
            // The written file holds a single InfusedChitin entry whose RestrictedToDemigod is
            // "Hel".
            File.WriteAllText(Path.Combine(session.PluginFolder, "Consumables.json"),
                "[{\"OriginalPrefab\": \"Chitin\", \"Prefab\": \"InfusedChitin\", \"ItemName\": \"$item_infusedchitin\", \"ItemIcon\": \"IconInfusedChitin\"," +
                " \"Recipe\": {\"Amount\": 1, \"CraftingStation\": \"piece_cauldron\", \"MinStationLevel\": 1, \"Requirements\": [{\"Item\": \"Chitin\", \"Amount\": 10}]}," +
                " \"ItemSharedProperties\": {\"m_maxStackSize\": 10}," +
                " \"ItemCustomData\": {\"AttributeToGive\": \"AttributeInfusedChitin\", \"VisualEffectPrefab\": \"vfx_GodExplosion\", \"RestrictedToDemigod\": \"Hel\", \"IsUpgrade\": false}}]");

            // Thor's use is refused and the item kept. After RevokeDemigod and choosing Hel, the
            // same item is accepted.
            string output = session.Run(Thor + "give InfusedChitin; use InfusedChitin; RevokeDemigod; use DemigodRunestone; click Hel; use InfusedChitin; status");

            Assert.Contains("[Center] Only Hel can use this.", output);
            Assert.Contains("[Center] Your shields feel sturdier.", output);
            Assert.Contains("attribute InfusedChitin", output);
        }

        [Fact]
        public void SweetFoodsExcludeEachOtherAndSaiyanBodyForbidsFood()
        {
            // After the honey fish, the sushi is refused. MakeMeSaiyan then makes the carrot
            // refused too, so both stay in the inventory.
            string output = new HostSession().Run(
                "give FishWithHoney; give SweetSushi; use FishWithHoney; use SweetSushi; MakeMeSaiyan; give Carrot; use Carrot; status");

            Assert.Contains("Sweet Fish", output);
            Assert.Contains("[Center] You can only eat one sweet dish at a time.", output);
            Assert.Contains("[Center] Your body needs no food.", output);
            Assert.Contains("inventory: DemigodRunestone x1, SweetSushi x1, Carrot x1", output);
        }

        [Fact]
        public void HelMinionsAppearFightForThePlayerUpToTheCapThenTheGhostAndGoOnStop()
        {
            var session = new HostSession();
            // No run has happened yet, so the config folder is created before the file is written
            // by hand.
            Directory.CreateDirectory(Path.GetDirectoryName(session.ConfigFile));
            // These three values set the summon's damage and health to 7 and 40 and cap active
            // summons at 2. The asserts check those numbers.
            File.WriteAllText(session.ConfigFile, "[Ability Minions]\nDamage At Base Level = 7\nHealth At Base Level = 40\nMax Active Summons = 2\n");

            // The three cheats let every Mouse4 press cast. The Greyling spawned 8 m away and the
            // teleport to 10 0 set up the fight and the ending that are checked below.
            string output = session.Run("use DemigodRunestone; click Hel; RestoreEnergy; NoEnergyCost; NoAbilityCooldown; " +
                "block on; key Mouse4; wait 2; key Mouse4; wait 2; key Mouse4; wait 2; InfuseAbilities; key Mouse4; wait 2; key Mouse4; wait 2; block off; " +
                "status; spawn Greyling 8; wait 4; status; goto 10 0; wait 1; status");

            Assert.Contains("Skeleton_Friendly(Clone) (Players) health 40/40 at", output);
            Assert.Contains("Ghost_Friendly(Clone) (Players, tamed) health 40/40 at", output);
            Assert.Contains("following SE_Minion", output);
            // Two skeletons reach the cap; infused, one ghost more; then the limit again.
            Assert.Equal(2, HostSession.Count(output, "[Center] You cannot control any more minions."));
            Assert.Contains("Greyling takes 7 damage (slash 7)", output);
            Assert.Contains("Greyling died", output);
            // Teleporting stops the ability, which destroys every summon.
            Assert.Equal(2, HostSession.Count(output, "Skelett died"));
            Assert.Contains("Ghost died", output);
            // The last "nearby:" line has nothing after the prefix, so no summon remains.
            Assert.EndsWith("nearby:", Last(output, "nearby:"));
        }

        [Fact]
        public void MinionsGoWhenTheirMasterDies()
        {
            // A hit of 1000 kills the player, and the assert checks that the Surtling summoned
            // just before dies too.
            string output = new HostSession().Run("use DemigodRunestone; click Surtr; RestoreEnergy; block on; key Mouse4; wait 2; block off; status; hit 1000; wait 1; status");

            Assert.Contains("Surtling_Friendly(Clone) (Players, tamed)", output);
            Assert.Contains("Player died", output);
            Assert.Contains("Surtling died", output);
            Assert.EndsWith("nearby:", Last(output, "nearby:"));
        }

        [Fact]
        public void NjordNeckWorkerChopsATreeNearItsMaster()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Njord; RestoreEnergy; spawn Beech1 5; block on; key Mouse4; wait 1; block off; status; wait 12; status");

            Assert.Contains("Neck_Friendly(Clone) (Players) health 20/20", output);
            Assert.Contains("objects: Beech1(Clone)", output);
            // After 12 s the last objects line lists only Wood, so the Beech1 spawned 5 m away was
            // felled.
            Assert.Equal("objects: Wood(Clone)", Last(output, "objects:"));
        }

        /// <summary>The last line that starts with the prefix.</summary>
        private static string Last(string text, string prefix)
        {
            // A missing prefix makes LastIndexOf return -1, so start becomes 0 and the first line
            // is returned.
            int start = text.LastIndexOf("\n" + prefix) + 1;
            int end = text.IndexOf('\n', start);
            // Trimming '\r' and spaces makes an empty list read as the bare prefix. For example,
            // "nearby: \r" becomes "nearby:".
            return (end < 0 ? text.Substring(start) : text.Substring(start, end - start)).TrimEnd('\r', ' ');
        }
    }
}
