/*
 * The jobs that reach the members written for the plug-in's own classes: Surtr healed by his own
 * Burning Ground through Cold Blood, Hraesvelgr's infused Wind Shield handed to another player by
 * its routed call, Kvasir's Corruption duplicating wood in a chest beside his ward, and Fenrir
 * picking up a sword without equipping it, and the energy wisp mining the ore vein its caster hit, run from the host as a player does them.
 */
using System.IO;
using Xunit;

namespace NorseDemigods.Tests
{
    public class MemberJobTests
    {
        /// <summary>A session whose Demigods.yaml is the shipped roster with Hraesvelgr no longer hidden.</summary>
        private static HostSession Hraesvelgr()
        {
            var session = new HostSession();
            Directory.CreateDirectory(session.PluginFolder);
            using (var reader = new StreamReader(typeof(NorseDemigods).Assembly.GetManifestResourceStream("NorseDemigods.DefaultDemigods.yaml")))
            {
                File.WriteAllText(Path.Combine(session.PluginFolder, "Demigods.yaml"), reader.ReadToEnd().Replace("\r\n", "\n").Replace("  - id: Hraesvelgr\n    hidden: true", "  - id: Hraesvelgr\n    hidden: false"));
            }
            return session;
        }

        [Fact]
        public void SurtrStandingInHisBurningGroundIsHealedByColdBlood()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Surtr; RestoreEnergy; hit 20; key Mouse4; wait 7; status");

            // 2 fire a second for 6 seconds, half of it back as health: 5 + 6 * 1.
            Assert.Contains("Player takes 20 damage (blunt 20), health 5/25", output);
            Assert.Contains("health 11/25", output);
            Assert.DoesNotContain("Player takes 2 damage", output);
        }

        [Fact]
        public void TheEnergyWispMinesTheOreVeinItsCasterHit()
        {
            const string wisp = "use DemigodRunestone; click Hraesvelgr; InfuseAbilities; spawn MineRock_Copper 1.5; block on; key Mouse4; block off; ";
            string hit = Hraesvelgr().Run(wisp + "attack; wait 60; status");
            string left = Hraesvelgr().Run(wisp + "wait 60; status");

            Assert.Contains("objects: CopperOre(Clone)", hit);
            Assert.DoesNotContain("MineRock_Copper(Clone)", hit.Substring(hit.IndexOf("objects:")));
            Assert.Contains("objects: MineRock_Copper(Clone)", left);
        }

        [Fact]
        public void InfusedWindShieldAimedAtAnotherPlayerShieldsThatPlayer()
        {
            string output = Hraesvelgr().Run("use DemigodRunestone; click Hraesvelgr; RestoreEnergy; InfuseAbilities; spawn Player 4; look 15; block on; key Mouse3; block off; wait 1; status");

            Assert.Contains("nearby: Player(Clone) (Players) health 25/25 at 4m SE_WindShield", output);
            // The caster keeps no shield of his own: only the cooldown.
            Assert.Matches(@"status effects: SE_DemigodHraesvelgr, Rested [\d.]+s, AbilityWindShieldCooldown [\d.]+s\r?\n", output);
        }

        [Fact]
        public void CorruptionDuplicatesWoodInAChestBesideTheWard()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Kvasir; spawn guard_stone 2; spawn piece_chest_wood 3; give Wood 3; store Wood; status; wait 8; status");

            // Scanned every 2 s, a wood stack is duplicated 5 s after it is found.
            Assert.Contains("piece_chest_wood(Clone): Wood x3", output);
            Assert.Contains("piece_chest_wood(Clone): Wood x4", output);
        }

        [Fact]
        public void FenrirPicksUpASwordWithoutEquippingIt()
        {
            const string pickup = "spawn SwordBronze 1; interact; wait 0.5; status";
            string fenrir = new HostSession().Run("use DemigodRunestone; click Fenrir; " + pickup);
            string thor = new HostSession().Run("use DemigodRunestone; click Thor; " + pickup);

            Assert.Contains("inventory: DemigodRunestone x1, SwordBronze x1\n", fenrir.Replace("\r", ""));
            Assert.DoesNotContain("titan arms cannot wield", fenrir);
            Assert.Contains("inventory: DemigodRunestone x1, SwordBronze x1 (equipped)", thor);
        }
    }
}
