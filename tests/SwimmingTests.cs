/*
 * Swimming in the lake, as the plug-in's rules see it: Fire Aura (given through a Demigods.yaml) is
 * refused while its owner swims, and starts once he is out of the water.
 */
using System.IO;
using Xunit;

namespace NorseDemigods.Tests
{
    public class SwimmingTests
    {
        [Fact]
        public void FireAuraIsRefusedWhileSwimmingInTheLakeAndStartsOnDryGround()
        {
            var session = new HostSession();
            Directory.CreateDirectory(session.PluginFolder);
            File.WriteAllText(Path.Combine(session.PluginFolder, "Demigods.yaml"), "schemaVersion: 1\ndemigods:\n  - id: Fenrir\n    abilities:\n      - id: FireAura\n        input: SLOT_1\n    attributes: []\n");

            string output = session.Run("use DemigodRunestone; click Fenrir; GiveDemigodExperience 100; NoAbilityCooldown; RestoreEnergy; spawn Lake 0; wait 1; key Mouse4; wait 1; status; goto 20 0; key Mouse4; wait 1; status");

            string[] statuses = output.Split(new[] { "player Player:" }, System.StringSplitOptions.None);
            Assert.Equal(3, statuses.Length);
            Assert.Contains("ability AbilityFireAura (SLOT_1) energy 0 cooldown 0s\n", statuses[1].Replace("\r", ""));
            Assert.Contains("ability AbilityFireAura (SLOT_1) energy 0 cooldown 0s active\n", statuses[2].Replace("\r", ""));
        }
    }
}
