/*
 * Abilities of Hraesvelgr, Kvasir, Njord, Ullr and Saiyan, and Fire Aura and Tar Bomb given to a
 * demigod through a Demigods.yaml in the plug-in folder, run from the host as a player uses them.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace NorseDemigods.Tests
{
    public class AbilityKitMoreTests
    {
        private const string Cheats = "GiveDemigodExperience 100; NoAbilityCooldown; RestoreEnergy";

        [Fact]
        public void FireAuraAndTarBombGivenByDemigodsYamlHitCreaturesAndKeepTheirRules()
        {
            var session = new HostSession();
            string roster = "schemaVersion: 1\ndemigods:\n  - id: Fenrir\n    abilities:\n      - id: FireAura\n        input: SLOT_1\n      - id: TarBomb\n        input: SLOT_2\n    attributes: []\n";
            Directory.CreateDirectory(session.PluginFolder);
            File.WriteAllText(Path.Combine(session.PluginFolder, "Demigods.yaml"), roster);

            // Tar Bomb is refused in the air, then hits on the ground; Fire Aura burns a deer, drains
            // the last energy, stops, and is refused without energy.
            string output = session.Run("use DemigodRunestone; click Fenrir; " + Cheats + "; status; spawn Boar 3; jump; key Mouse3; wait 2; key Mouse3; spawn Deer 2; key Mouse4; wait 8; key Mouse4");

            Assert.Contains("ability AbilityFireAura (SLOT_1)", output);
            Assert.Contains("ability AbilityTarBomb (SLOT_2)", output);
            Assert.Single(Regex.Matches(output, @"Boar takes 11\.4 damage \(blunt 11\.4\)"));
            Assert.Contains("Deer takes 0.6 damage (fire 0.6)", output);
            Assert.Contains("Not enough energy for Fire Aura (0/1).", output);
        }

        [Fact]
        public void NjordRestorationHealsWhileHeldAndLightningBoltNeedsEitr()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Njord; " + Cheats + "; secondary; hit 10; block on; key Mouse3 4; block off; status");

            Assert.Contains("Not enough eitr", output);
            Assert.Contains("Player takes 10 damage (blunt 10), health 15/25", output);
            Assert.Contains("health 25/25", output.Substring(output.LastIndexOf("player Player:")));
        }

        [Fact]
        public void SaiyanFromTheConsoleBlinksForwardAndShieldsItself()
        {
            string output = new HostSession().Run("MakeMeSaiyan; " + Cheats + "; key Mouse4; key Mouse3; status");

            Assert.Contains("demigod: Saiyan", output);
            Assert.Contains("position (0, 0, 12.1)", output);
            Assert.Matches(@"status effects: .*SE_ElementalShield", output);
        }
    }
}
