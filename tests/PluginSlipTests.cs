/*
 * The plug-in's own slips seen from the host: Restoration's energy blast with its energy bonus,
 * MakeMeSaiyan twice, the status tooltips' texts, and the abilities' and attributes' descriptions
 * in the runestone menu.
 */
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// Each test starts a fresh HostSession, runs one semicolon-separated script of host commands
    /// and checks substrings of what the host printed.
    /// </summary>
    public class PluginSlipTests
    {
        [Fact]
        public void RestorationBlastCountsTheEnergyItSpends()
        {
            // Blast: 20 base at skill 0, +5% per energy point: 2 points give 22.
            string output = new HostSession().Run("use DemigodRunestone; click Thor; RestoreEnergy; spawn Deer 3; block on; key Mouse3 11; block off");

            // Traced: 20 × (1 + 0.05 × 2) = 22, all of it lightning, so a different count of spent
            // energy points would change both numbers in this line.
            Assert.Contains("Deer takes 22 damage (lightning 22)", output);
        }

        [Fact]
        public void MakeMeSaiyanTwiceKeepsTheDemigodAndStatusTooltipsAreTranslated()
        {
            // Njord's tooltip is printed before the two MakeMeSaiyan calls and the Saiyan's after
            // them, so both demigods' texts end up in one output.
            string output = new HostSession().Run("use DemigodRunestone; click Njord; tooltip SE_DemigodNjord; MakeMeSaiyan; MakeMeSaiyan; status; tooltip SE_DemigodSaiyan");

            Assert.Contains("Lightning Bolt » Damage: 5, ❄ Crush » Damage: 0, ❄ Water Sphere » Damage: 5, ❄ Tornado » Damage per second: 2", output);
            // After the second MakeMeSaiyan the status line must still name a demigod, the Saiyan,
            // with energy 0 of 2.
            Assert.Contains("demigod: Saiyan energy 0/2", output);
            Assert.Contains("Arcane Bolt » Damage: 5, ❄ Blink", output);
            // Neither tooltip may contain "[Missing", so every key both of them print must have a
            // text.
            Assert.DoesNotContain("[Missing", output);
        }

        [Fact]
        public void RunestoneMenuShowsEachAbilityAndAttributeDescription()
        {
            string output = new HostSession().Run("use DemigodRunestone; ui");

            Assert.Contains("Dash » Mouse4 | Dashes in a flash of lightning forward, damaging the enemies along the way. | Teleport range at base level: 12 | Teleport range at max level: 18 | Hit enemies base damage: 10 | Hit enemies damage per level: 1.4 | Infused: Second dash deadline: 1.5 | ", output);
            Assert.Contains("Static Body » Your body is charged with static. | Damage reflected per level: 0.25", output);
            Assert.Contains("Tornado » Mouse3 | Creates a tornado that pulls in and damages enemies. | Base damage: 1 | Damage per level: 0.39 | Tick interval: 0.5 | Infused: Stagger chance: 10% every 0.5 s", output);
            // The pattern looks at each "text:" line up to its newline for a literal "$",
            // "[Missing" or "{" followed by a digit, so any description that kept such a mark
            // fails the test.
            Assert.DoesNotMatch(@"text: [^\n]*(\$|\[Missing|\{\d)", output);
        }
    }
}
