/*
 * What the player reads through the host: the plug-in's tutorial once per character (across a death
 * and a new start), the Demigod skill by its name, and a refused equip showing only its refusal.
 */
using Xunit;

namespace NorseDemigods.Tests
{
    public class StandInTextTests
    {
        [Fact]
        public void TutorialShowsOncePerCharacterAcrossDeathAndANewStart()
        {
            var session = new HostSession();
            string first = session.Run("hit 1000; wait 5");
            string second = session.Run("texts");

            Assert.Contains("Player respawned", first);
            Assert.Contains("[TopLeft] Skills lowered", first);
            Assert.Equal(1, HostSession.Count(first, "[Tutorial] Demigods:"));
            Assert.DoesNotContain("[Tutorial]", second);
            Assert.Contains("text: Demigods", second);
        }

        [Fact]
        public void DemigodSkillIsNamedAndTitanArmsRefusalIsAllAnEquipPrints()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Fenrir; GiveDemigodExperience 300; give SwordBronze; equip SwordBronze");

            Assert.Contains("Skill Demigod raised from 0 to 1", output);
            Assert.Contains("Your titan arms cannot wield this weapon.", output);
            Assert.DoesNotContain("unknown command", output);
        }
    }
}
