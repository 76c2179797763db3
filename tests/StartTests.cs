/*
 * The start: the host loads the plug-in as BepInEx does and boots the game with it.
 */
using Xunit;

namespace NorseDemigods.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginLoadsAndGameBootsWithoutErrors()
        {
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
    }
}
