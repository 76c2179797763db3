/*
 * Jobs that rest on the game's items and pieces: armour too heavy for the Saiyan and for Frost Body,
 * Blood Slash with a knife, and a beehive crowded by pieces.
 */
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// Each test checks one game rule against items or pieces that the script gives or spawns.
    /// </summary>
    public class StandInItemTests
    {
        [Fact]
        public void ArmourIsRefusedToTheSaiyanAndHeavyArmourTakesFrostBodysBonus()
        {
            string saiyan = new HostSession().Run("MakeMeSaiyan; give ArmorFenringChest; equip ArmorFenringChest; status");
            Assert.Contains("[Center] Your body needs no armor.", saiyan);
            Assert.DoesNotContain("(equipped)", saiyan);

            // Three grants of 1000 XP come before the first tooltip, so Fenrir's armour bonus is
            // already 1 when it is read.
            string fenrir = new HostSession().Run("use DemigodRunestone; click Fenrir; GiveDemigodExperience 1000; GiveDemigodExperience 1000; GiveDemigodExperience 1000; wait 1; "
                + "tooltip SE_DemigodFenrir; give ArmorIronChest; equip ArmorIronChest; wait 1; tooltip SE_DemigodFenrir; status");
            Assert.Contains("Bonus armor: 1, ❄ , ", fenrir);
            Assert.Contains("Bonus armor: 0, ❄ (reduced while wearing heavy armor)", fenrir);
            // Together with the second tooltip's 0, this shows that the iron chest removes the
            // bonus from the armour value and not only from the tooltip text.
            Assert.Contains("body armor 20 ", fenrir); // the iron chest's 20 and no bonus
        }

        [Fact]
        public void KvasirBloodSlashesWithAKnife()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Kvasir; RestoreEnergy; give KnifeFlint; equip KnifeFlint; spawn Greyling 5; secondary; wait 1; status");
            Assert.Contains("KnifeFlint x1 (equipped)", output);
            Assert.Contains("Greyling takes 5 damage (slash 5)", output);
            // The cooldown appearing in status shows that the secondary attack with the knife went
            // through Blood Slash.
            Assert.Contains("AbilityBloodSlashCooldown", output);
        }

        [Fact]
        public void ACrowdedBeehiveMakesHoneyOnlyWhenTheProximityCheckIsIgnored()
        {
            // Pieces are spawned at 3, 4 and 5 m, and the script waits 1300 before moving to the
            // hive and interacting; the same script runs twice, so only the setting decides
            // whether honey comes out.
            const string crowded = "spawn piece_beehive 4; spawn piece_chest_wood 3; spawn piece_chest_wood 5; wait 1300; goto 1.2 4; interact; status";
            string output = new HostSession().Run(crowded);
            Assert.Contains("[Center] Beehive is not ready", output);
            Assert.DoesNotContain("Honey(Clone)", output);

            // Same script, with only the proximity setting changed.
            output = HostSession.WithConfig("Ignore Beehive Proximity Check = true").Run(crowded);
            Assert.Contains("Honey(Clone)", output);
        }
    }
}
