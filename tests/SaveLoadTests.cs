/*
 * Saving and loading a demigod: `save` writes the demigod package and the player's save data
 * into the profile, and a new start on the same game folder loads them back.
 */
using System.IO;
using Xunit;

namespace NorseDemigods.Tests
{
    /// <summary>
    /// Each test reuses one HostSession for two Run calls, so the second run starts on the profile
    /// the first one saved.
    /// </summary>
    public class SaveLoadTests
    {
        [Fact]
        public void ANewStartLoadsTheSameDemigodWithWhatItGainedInPlay()
        {
            var session = new HostSession();
            // Two 300-XP grants must reach skill 2, and the Mouse4 use after RestoreEnergy must
            // leave energy at 1 of 2.
            string first = session.Run("use DemigodRunestone; click Thor; InfuseAbilities; GiveDemigodExperience 300; GiveDemigodExperience 300; RestoreEnergy; key Mouse4; status; save");
            Assert.Contains("demigod: Thor energy 1/2 skill 2", first);
            Assert.Contains("Custom player data saved successfully for player named 'Player'.", first);

            // There is no use or click in this script, so the demigod, its attribute, status
            // effect, slotted ability and menu energy can only come from the loaded save.
            string second = session.Run("status; ui");

            Assert.Contains("Custom player data loaded successfully for player named 'Player'.", second);
            Assert.Contains("demigod: Thor energy 1/2 skill 2", second);
            Assert.Contains("attribute InfusedAbilities", second);
            Assert.Contains("SE_DemigodThor", second);
            Assert.Contains("ability AbilityDash (SLOT_1)", second);
            Assert.Contains("text: Thor » Energy: 1/2", second);
        }

        [Fact]
        public void ARevokedDemigodStaysRevokedAfterLoading()
        {
            var session = new HostSession();
            // The second save, made after RevokeDemigod, replaces the first one, so loading must
            // not bring Thor back.
            session.Run("use DemigodRunestone; click Thor; save; RevokeDemigod; save");

            string second = session.Run("status");

            // The second start must not even begin loading player data.
            Assert.DoesNotContain("Loading custom player data", second);
            Assert.Contains("demigod: none", second);
        }

        [Fact]
        public void APackageNamingNoKnownDemigodLoadsAPlainPlayer()
        {
            var session = new HostSession();
            session.Run("use DemigodRunestone; click Thor; save");
            // The replacement roster holds only Brokkr, so the saved package names Thor, whom this
            // roster does not know.
            File.WriteAllText(Path.Combine(session.PluginFolder, "Demigods.yaml"), "schemaVersion: 1\ndemigods:\n  - id: Brokkr\n    abilities:\n      - id: Bomb\n        input: SLOT_1\n    attributes:\n      - id: SturdyLegs\n");

            string second = session.Run("status");

            Assert.Contains("Could not load custom player data for player named 'Player'.", second);
            Assert.Contains("demigod: none", second);
            // The failure must show only as the load message, with no exception text printed.
            Assert.DoesNotContain("Exception", second);
        }
    }
}
