/*
 * The Demigod skill (XP from combat events, the console command, the cap by boss trophies, the loss
 * on death), passive attributes of each kind, attack speed, and Kvasir's infusion, all through the
 * host. The Demigod skill shows in `status` as "Demigod <level> +<accumulated XP>".
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorseDemigods.Tests
{
    public class SkillAttributeTests
    {
        private const string Skill = "Demigod";

        private static string Repeat(string line, int times) => string.Concat(Enumerable.Repeat(line + "; ", times));

        /// <summary>Writes one setting of the .cfg that a first run created.</summary>
        private static void SetConfig(HostSession session, string key, string value)
        {
            string text = File.ReadAllText(session.ConfigFile);
            File.WriteAllText(session.ConfigFile, Regex.Replace(text, "^" + Regex.Escape(key) + " = .*$", key + " = " + value, RegexOptions.Multiline));
        }

        [Fact]
        public void DamageTakenAndBlockedGiveDemigodExperience()
        {
            string thor = new HostSession().Run("use DemigodRunestone; click Thor; hit 10; status");
            string eir = new HostSession().Run("use DemigodRunestone; click Eir; block on; hit 10; status");

            // Thor: 2 XP per 100 damage taken; Eir: 3 per 100 damage blocked.
            Assert.Contains($"skills: {Skill} 0 +0.2", thor);
            Assert.Contains("Player takes 4 damage", eir);
            Assert.Contains($"skills: {Skill} 0 +0.3", eir);
        }

        [Fact]
        public void BackstabAndTreeHitReachTheDemigod()
        {
            // An unaware creature is backstabbed: Ullr gets 0.75 per 100 dealt plus 2.25 per 100 backstabbed (15 damage before the bonus).
            string ullr = new HostSession().Run("use DemigodRunestone; click Ullr; give SwordBronze; equip SwordBronze; spawn Skeleton_Friendly 1.5; attack; wait 1; status");
            // Fenrir punching a tree trains Unarmed through the tree event.
            string fenrir = new HostSession().Run("use DemigodRunestone; click Fenrir; spawn Beech1 1.5; attack; wait 1; status");

            Assert.Contains("takes 59.9 damage", ullr);
            Assert.Contains($"skills: {Skill} 0 +0.4491", ullr);
            Assert.Matches(@"skills: Unarmed 0 \+0\.\d+", fenrir);
        }

        [Fact]
        public void GiveDemigodExperienceNeedsADemigodAndOneWholeNumber()
        {
            string output = new HostSession().Run("GiveDemigodExperience 50; use DemigodRunestone; click Thor; GiveDemigodExperience; GiveDemigodExperience 1 2; GiveDemigodExperience abc; GiveDemigodExperience 1.5; status; GiveDemigodExperience 50; status");

            Assert.Single(Regex.Matches(output, "Command 'GiveDemigodExperience' executed").Cast<Match>());
            Assert.Contains("Parameter = '50'", output);
            Assert.Contains("demigod: Thor energy 0/2 skill 0", output);
            Assert.Contains("demigod: Thor energy 0/2 skill 1", output);
        }

        [Fact]
        public void TheStrongestTrophyHeldCapsTheSkillWithAMessage()
        {
            // Without a trophy the cap is 10: reaching it shows the message and combat XP stops; Eikthyr's trophy lifts the cap to 25.
            string output = new HostSession().Run("use DemigodRunestone; click Thor; " + Repeat("GiveDemigodExperience 1000", 10) + "wait 1; hit 5; status; give TrophyEikthyr; hit 5; status");

            Assert.Contains("[Center] Your demigod skill has reached its limit.", output);
            Assert.Contains($"skills: {Skill} 10\n", output.Replace("\r", ""));
            Assert.Contains($"skills: {Skill} 10 +0.1", output);
        }

        [Fact]
        public void DeathLosesDemigodLevelsOnlyWhenTheConfigSaysSo()
        {
            var session = new HostSession();
            string kept = session.Run("use DemigodRunestone; click Thor; " + Repeat("GiveDemigodExperience 1000", 7) + "hit 30; status");
            SetConfig(session, "Enable Skill Loss On Death", "true");
            SetConfig(session, "Levels Lost On Death", "4");
            string lost = session.Run("wait 4; hit 30; status");

            Assert.Contains($"skills: {Skill} 7", kept);
            Assert.Contains("dead", kept);
            Assert.Contains($"skills: {Skill} 3", lost);
        }

        [Fact]
        public void LumberjackSpeedsUpAxeAttacksOnly()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Ullr; give AxeBronze; give SwordBronze; equip AxeBronze; attack; status; wait 1; equip SwordBronze; attack; status");

            var speeds = Regex.Matches(output, @"animation speed ([\d.]+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(new[] { "1.2", "1" }, speeds);
        }

        [Fact]
        public void PassiveAttributesChangeHealthSpeedCarryWeightDamageAndEquipment()
        {
            string none = new HostSession().Run("status");
            string eir = new HostSession().Run("use DemigodRunestone; click Eir; wait 1; status");
            string thor = new HostSession().Run("use DemigodRunestone; click Thor; " + Repeat("GiveDemigodExperience 100", 3) + "give SwordBronze; equip SwordBronze; spawn Boar 1.5; attack; wait 1; status");
            string ullr = new HostSession().Run("use DemigodRunestone; click Ullr; " + Repeat("GiveDemigodExperience 100", 5) + "hit 10");
            string fenrir = new HostSession().Run("use DemigodRunestone; click Fenrir; give SwordBronze; equip SwordBronze; status");
            string punch = HostSession.WithConfig("Display Natural Claws When Unarmed = false").Run("use DemigodRunestone; click Fenrir; spawn Deer 1.5; attack; wait 1");

            Assert.Contains("health 25/25", none);
            Assert.Contains("carry weight 300 speed 4 ", none);
            // Maximum health (Eir), speed and carry weight per level (Thor's legs and Bear Strength).
            Assert.Contains("health 25/40", eir);
            Assert.Contains("carry weight 306 speed 4.4 ", thor);
            // Damage dealt: Static Body adds lightning to Thor's sword.
            Assert.Contains("Boar takes 15 damage (slash 14.3, lightning 0.7)", thor);
            // Damage taken: Wolf Fur takes a share off per level.
            Assert.Contains("Player takes 8.9 damage", ullr);
            // Forbidden equipment.
            Assert.Contains("[Center] Your titan arms cannot wield this weapon.", fenrir);
            Assert.DoesNotContain("SwordBronze x1 (equipped)", fenrir);
            // Titan Arms: without the natural claws a punch stays blunt and frost.
            Assert.Matches(@"Deer takes [\d.]+ damage \(blunt [\d.]+, frost [\d.]+\)", punch);
        }

        [Fact]
        public void KvasirKillingTheNamedCreatureInfusesHisAbilitiesOnce()
        {
            // Brenna carries the default token; two Blood Slashes at the highest base damage kill her.
            string output = HostSession.WithConfig("Base Damage = 500").Run("use DemigodRunestone; click Kvasir; RestoreEnergy; NoAbilityCooldown; spawn Skeleton_Hildir 5; hit 10; "
                + "secondary; wait 0.5; secondary; wait 1; status; InfuseAbilities; status");

            Assert.Contains("Brenna died", output);
            Assert.Single(Regex.Matches(output, @"\[Center\] Your abilities are now infused!").Cast<Match>());
            Assert.Equal(2, Regex.Matches(output, "attribute InfusedAbilities").Count);
            Assert.DoesNotContain("Command 'InfuseAbilities' executed", output);
            // The kill also reaches Thirsty, which heals 3% of maximum health (10 damage taken before).
            Assert.Contains("health 15.8/25", output);
        }

        [Fact]
        public void InfuseAbilitiesAddsTheAttributeOnlyOnce()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Thor; InfuseAbilities; InfuseAbilities; status");

            Assert.Single(Regex.Matches(output, "Command 'InfuseAbilities' executed").Cast<Match>());
            Assert.Single(Regex.Matches(output, "attribute InfusedAbilities").Cast<Match>());
        }
    }
}
