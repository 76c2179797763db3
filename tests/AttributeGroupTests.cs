/*
 * The Demigod skill XP each demigod earns in its own way (Surtr's fire, Njord's frost and lightning,
 * Ullr's bows, Hel's minions, Hraesvelgr's time in the air) and the passive attribute groups that
 * change the world around the player: crafting level, comfort, sailing, drops, returning spears and
 * sneaking up for a backstab, all through the host. The Demigod skill shows in `status` as
 * "Demigod <level> +<accumulated XP>".
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorseDemigods.Tests
{
    public class AttributeGroupTests
    {
        private const string Skill = "Demigod";

        private static float Xp(string output) => float.Parse(Regex.Match(output, $@"skills: {Skill} 0 \+([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

        [Fact]
        public void SurtrAndNjordEarnMoreForElementalDamage()
        {
            // Fireball: 2.5 blunt + 2.5 fire; lightning bolt: 2.5 blunt + 2.5 lightning.
            string surtr = new HostSession().Run("use DemigodRunestone; click Surtr; wait 20; spawn Lox 6; secondary; wait 2; status");
            string njord = new HostSession().Run("use DemigodRunestone; click Njord; wait 20; spawn Lox 6; secondary; wait 2; status");

            // 0.75 per 100 dealt plus 0.5 per 100 of the element: 5 * 0.0075 + 2.5 * 0.005 = 0.05 a hit.
            Assert.Contains("Lox takes 3.8 damage (blunt 2.5, fire 1.3)", surtr);
            Assert.Contains($"skills: {Skill} 0 +0.05\n", surtr.Replace("\r", ""));
            Assert.Equal(1, Regex.Matches(njord, @"Lox takes 5 damage \(blunt 2.5, lightning 2.5\)").Count);
            Assert.Contains($"skills: {Skill} 0 +0.05\n", njord.Replace("\r", ""));
        }

        [Fact]
        public void UllrEarnsABonusForBowDamage()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Ullr; give Bow; give ArrowWood 10; equip Bow; spawn Lox 6; attack; wait 0.8; status");

            // The arrow's pierce and Hunter's poison (6% of it) both count: 0.75 + 0.5 per 100.
            float pierce = float.Parse(Regex.Match(output, @"Lox takes [\d.]+ damage \(pierce ([\d.]+)\)").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.InRange(Xp(output), pierce * 1.06f * 0.0125f - 0.002f, pierce * 1.06f * 0.0125f + 0.002f);
            Assert.Contains("ArrowWood x9", output);
        }

        [Fact]
        public void HelEarnsExperienceFromHisMinionsHits()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Hel; RestoreEnergy; block on; key Mouse4; wait 2; block off; spawn Greyling 8; wait 6; status");

            // 1.5 per 100 damage the skeleton deals; Hel herself dealt none.
            float dealt = Regex.Matches(output, @"Greyling takes ([\d.]+) damage").Cast<Match>().Sum(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
            Assert.True(dealt > 0);
            Assert.Equal(dealt * 0.015f, Xp(output), 3);
        }

        [Fact]
        public void HraesvelgrUnhiddenByDemigodsYamlEarnsExperienceWhileAirborne()
        {
            var session = new HostSession();
            Directory.CreateDirectory(session.PluginFolder);
            File.WriteAllText(Path.Combine(session.PluginFolder, "Demigods.yaml"), "schemaVersion: 1\ndemigods:\n  - id: Hraesvelgr\n    hidden: false\n    abilities:\n      - id: Telekinesis\n        input: SLOT_1\n    attributes: []\n");
            string output = session.Run("use DemigodRunestone; click Hraesvelgr; wait 2; status; jump; wait 3; status");

            Assert.Contains("demigod: Hraesvelgr", output);
            Assert.Contains("skills: \n", output.Replace("\r", ""));
            // 0.25% of the next level per second in the air: the jump lasts about a second.
            Assert.Contains($"skills: {Skill} 0 +0.0025", output);
        }

        [Fact]
        public void CorruptionAddsComfortInsideAWard()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Kvasir; RestoreEnergy; wait 0.1; status; spawn guard_stone 2; wait 6; status");

            // Rested lasts 300 s plus 60 s a comfort level above 1; the ward's Corruption adds 3.
            Assert.Contains("Rested 299.9s", output);
            Assert.Matches(@"Rested 47\d.\ds", output);
        }

        [Fact]
        public void RaiderSpeedsUpTheShip()
        {
            const string sail = "spawn Karve 2; interact; interact; wait 2; status";
            string njord = new HostSession().Run("use DemigodRunestone; click Njord; " + sail);
            string thor = new HostSession().Run("use DemigodRunestone; click Thor; " + sail);

            Assert.Contains("aboard Karve(Clone): sail Half force 0.075", njord);
            Assert.Contains("aboard Karve(Clone): sail Half force 0.05", thor);
        }

        [Fact]
        public void HunterMultipliesSkinDrops()
        {
            const string hunt = "give SwordBronze; equip SwordBronze; spawn Deer 1.5; attack; wait 1; attack; wait 1; goto 0 1.5; interact; status";
            string ullr = new HostSession().Run("use DemigodRunestone; click Ullr; " + hunt);
            string thor = new HostSession().Run("use DemigodRunestone; click Thor; " + hunt);

            Assert.Contains("Deer died", ullr);
            Assert.Contains("SwordBronze x1 (equipped), DeerHide x2", ullr);
            Assert.Contains("SwordBronze x1 (equipped), DeerHide x1", thor);
        }

        [Fact]
        public void ValkyrieBringsAThrownSpearBack()
        {
            const string thrown = "give SpearFlint; equip SpearFlint; spawn Deer 8; secondary; wait 0.3; status; wait 3; status";
            string eir = new HostSession().Run("use DemigodRunestone; click Eir; " + thrown);
            string thor = new HostSession().Run("use DemigodRunestone; click Thor; " + thrown);

            Assert.Contains("inventory: DemigodRunestone x1\n", eir.Replace("\r", ""));
            Assert.Contains("inventory: DemigodRunestone x1, SpearFlint x1 (equipped)", eir);
            Assert.DoesNotContain("SpearFlint(Clone)", eir);
            Assert.Contains("SpearFlint(Clone)", thor);
            Assert.DoesNotContain("SpearFlint x1", thor);
        }

        [Fact]
        public void SneakyLetsACrouchedPlayerBackstabAHostileCreature()
        {
            const string sneak = "give SwordBronze; equip SwordBronze; key LeftControl; spawn Greyling 6; goto 0 4.3; wait 1.5; attack; wait 1; status";
            string ullr = new HostSession().Run("use DemigodRunestone; click Ullr; " + sneak);
            string thor = new HostSession().Run("use DemigodRunestone; click Thor; " + sneak);

            // Crouched, the player makes 2 m of noise; Sneaky halves it, so the greyling 1.7 m away
            // does not hear Ullr: his hit is a backstab (x4), earns 2.25 per 100 and 2 energy.
            Assert.Contains("Greyling takes 59.9 damage (slash 59.9)", ullr);
            Assert.DoesNotContain("Player takes", ullr);
            Assert.Contains($"skills: {Skill} 0 +0.4491", ullr);
            Assert.Contains("demigod: Ullr energy 2/2", ullr);
            // Thor is heard and attacked: no backstab.
            Assert.Contains("Player takes 8 damage", thor);
            Assert.DoesNotContain("takes 59.9", thor);
        }
    }
}
