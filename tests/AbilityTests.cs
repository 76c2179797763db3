/*
 * Abilities as a player uses them: slot hotkeys (with and without blocking, and a bound slot key),
 * buffs that drain energy, channelled abilities held on their key, special attacks on the
 * secondary attack (unarmed, with a weapon, airborne, or skipped with the ignore key), summons and
 * projectiles; energy and cooldown refusals, regeneration; teleport to bed and back; the cheat
 * console commands.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace NorseDemigods.Tests
{
    public class AbilityTests
    {
        /// <summary>
        /// Returns the text from the first occurrence of the marker to the end, without \r; if the
        /// marker is missing, IndexOf gives -1 and Substring throws ArgumentOutOfRangeException, so
        /// the test errors instead of failing an assert.
        /// </summary>
        private static string From(string output, string marker) => output.Substring(output.IndexOf(marker)).Replace("\r", "");

        /// <summary>
        /// Returns the text before the first occurrence of the marker and fails the same way when
        /// the marker is missing.
        /// </summary>
        private static string Until(string output, string marker) => output.Substring(0, output.IndexOf(marker)).Replace("\r", "");

        [Fact]
        public void DashNeedsEnergyThenMovesHitsOnTheWayAndGoesOnCooldown()
        {
            // The first Mouse4 comes before RestoreEnergy, to reach the energy check; the second
            // dash follows right after the status, inside the cooldown.
            string output = new HostSession().Run("use DemigodRunestone; click Thor; key Mouse4; RestoreEnergy; spawn Greyling 6; key Mouse4; status; key Mouse4");

            // Cutting at the RestoreEnergy confirmation ties the refusal to the first press;
            // "(0/1)" reads current energy against the cost.
            Assert.Contains("Not enough energy for Dash (0/1).", Until(output, "Command 'RestoreEnergy'"));
            string dashed = From(output, "spawned Greyling");
            Assert.Contains("Greyling takes 10 damage (lightning 10)", dashed);
            // The dash ends at z 12, past the greyling spawned at 6.
            Assert.Contains("position (0, 0, 12)", dashed);
            Assert.Contains("AbilityDashCooldown 3s", dashed);
            Assert.Contains("demigod: Thor energy 1/2", dashed);
            // The second press, inside the 3 s cooldown, is refused with the seconds left.
            Assert.Contains("Dash is not ready yet (3 s).", dashed);
        }

        [Fact]
        public void ABuffDrainsOneEnergyPerPeriodStopsAtZeroAndEnergyRegenerates()
        {
            // Lightning Aura: 1 energy per 4 s; energy comes back one point per 10 s.
            string output = new HostSession().Run("use DemigodRunestone; click Thor; RestoreEnergy; key Mouse3; status; wait 4.1; status; wait 4; status; wait 10; status");

            // Removes \r so that Assert.Equal compares exact lines.
            string[] lines = output.Replace("\r", "").Split('\n');
            // Trace: 2 when cast, 1 after 4.1 s, 0 after 8.1 s, and 10 s later regeneration has
            // restored 1.
            Assert.Equal(new[] { "demigod: Thor energy 2/2 skill 0", "demigod: Thor energy 1/2 skill 0", "demigod: Thor energy 0/2 skill 0", "demigod: Thor energy 1/2 skill 0" }, lines.Where(l => l.StartsWith("demigod:")).ToArray());
            // Only the first two reports show the aura active, so it ends at zero energy and
            // regeneration does not restart it.
            Assert.Equal(2, lines.Count(l => l.StartsWith("  ability AbilityLightningAura") && l.EndsWith(" active")));
            Assert.Contains("speed 5.2", output);
        }

        [Fact]
        public void AChannelledAbilityHealsWhileItsKeyIsHeldAndStopsOnRelease()
        {
            // Restoration is slot 4: slot 2's key while blocking.
            string output = new HostSession().Run("use DemigodRunestone; click Thor; hit 15; block on; key Mouse3 2.5; status; wait 1; status; block off");

            string held = From(output, "Player takes 15 damage");
            Assert.Contains("health 10/25", held);
            Assert.Contains("health 25/25", held);
            Assert.Contains("AbilityRestorationCooldown", held);
            // The exact active line must be gone: the channel stops when the key is released.
            Assert.DoesNotContain("AbilityRestoration (SLOT_4) energy 0 cooldown 30s active", held);
        }

        [Fact]
        public void BoundSlotKeysReplaceTheBlockingCombination()
        {
            var session = new HostSession();
            session.Run("use DemigodRunestone; click Thor");
            // The config is edited between the two Run calls; if the exact "Not set" text is
            // absent, Replace writes the file back unchanged and the asserts below fail.
            File.WriteAllText(session.ConfigFile, File.ReadAllText(session.ConfigFile).Replace("Hotkey Ability C = Not set", "Hotkey Ability C = G"));

            string output = session.Run("RestoreEnergy; spawn Greyling 5; key G; block on; key Mouse4; block off; status");

            // G now casts the slot 3 ability.
            Assert.Contains("AbilityLightningStorm (SLOT_3) energy 0 cooldown 10s active", output);
            // With slot 3 bound to G, block plus Mouse4 triggers Dash, the ability Mouse4 casts
            // without blocking.
            Assert.Contains("AbilityDashCooldown", output);
        }

        [Fact]
        public void UnarmedSecondaryCastsLightningStrikeUnlessTheIgnoreKeyIsHeld()
        {
            // The 30 s wait fills eitr; LeftAlt is held only around the first secondary, and the
            // second is made with a greyling 5 m away.
            string output = new HostSession().Run("use DemigodRunestone; click Thor; wait 30; key LeftAlt on; secondary; key LeftAlt off; status; spawn Greyling 5; secondary; wait 1; status");

            // Eitr still at 50/50 before the spawn shows the held key skipped the strike.
            Assert.Contains("eitr 50/50", Until(output, "spawned Greyling"));
            Assert.Contains("Greyling takes 10 damage (lightning 10)", output);
            Assert.DoesNotContain("eitr 50/50", From(output, "spawned Greyling"));
        }

        [Fact]
        public void WeaponAndAirborneSecondaryAttacksRunTheirOwnAbilities()
        {
            // Surtr: Slash with swords, Crush when airborne.
            string output = new HostSession().Run("use DemigodRunestone; click Surtr; RestoreEnergy; give SwordBronze; equip SwordBronze; spawn Boar 2; secondary; wait 1; status; RestoreEnergy; jump; secondary; status");

            // The sword's Slash adds fire damage to 26.3 slash.
            Assert.Contains("damage (slash 26.3, fire ", output);
            Assert.Contains("AbilitySlashCooldown", Until(output, "Skill improved Jump"));
            string air = From(output, "Skill improved Jump");
            Assert.Contains("AbilityCrushCooldown", air);
            // Crush spends one of the two energy points just restored.
            Assert.Contains("demigod: Surtr energy 1/2", air);
        }

        [Fact]
        public void TheTorpedoFliesToAFarCreatureAndTheGolemIsSummoned()
        {
            // The 30 s wait fills eitr for the torpedo at a deer 35 m away; block on plus Mouse4
            // then summons the golem.
            string output = new HostSession().Run("use DemigodRunestone; click Brokkr; wait 30; spawn Deer 35; secondary; wait 3; status; block on; key Mouse4; block off; status");

            // 20 blunt + 20 lightning = 40, which takes the deer from 10 to 0.
            Assert.Contains("Deer takes 40 damage (blunt 20, lightning 20), health 0/10", output);
            string summoned = From(output, "Deer died");
            Assert.Contains("StoneGolem_Friendly(Clone) (Players, tamed) health 50/50", summoned);
            Assert.Contains("AbilityElementalGolemCooldown", summoned);
            Assert.Contains("demigod: Brokkr energy 0/3", summoned);
        }

        [Fact]
        public void TeleportNeedsABedThenGoesThereAndBackWithinTheSavedTime()
        {
            // The first P has no bed to use. After the bed is spawned 3 m away and used, goto
            // moves the player to (40, 40); P then teleports to the bed, and after 275 s a second
            // P returns.
            string output = new HostSession().Run("use DemigodRunestone; click Thor; key P; spawn bed 3; interact; goto 40 40; key P; wait 3.5; status; wait 275; key P; wait 3.5; status");

            Assert.Contains("You have no bed to teleport to.", Until(output, "spawned bed"));
            // The goto teleport message serves as the start marker; everything after it must
            // include the jump to the bed at (0, 0, 3).
            string there = From(output, "Player teleported to (40.00, 0.00, 40.00)");
            Assert.Contains("Player teleported to (0.00, 0.00, 3.00)", there);
            Assert.Contains("SE_TeleportLocationExpiration 299.5s", there);
            // The fade warning comes before the return; after it the player is back at (40, 40)
            // and the saved location timer is gone.
            string back = From(there, "Your teleport location is about to fade.");
            Assert.Contains("Player teleported to (40.00, 0.00, 40.00)", back);
            Assert.Contains("position (40, 0, 40)", back);
            Assert.DoesNotContain("SE_TeleportLocationExpiration", back);
        }

        [Fact]
        public void TeleportIsRefusedWithNonTeleportableItems()
        {
            string output = new HostSession().Run("use DemigodRunestone; click Thor; spawn bed 3; interact; goto 40 40; give CopperOre; key P; wait 3.5; status");

            Assert.Contains("You can't teleport with some of the items you carry", output);
            Assert.Contains("position (40, 0, 40)", output);
            // A refused teleport leaves no cooldown behind.
            Assert.DoesNotContain("AbilityTeleportCooldown", output);
        }

        [Fact]
        public void CheatCommandsToggleAndRestoreForADemigodOnly()
        {
            // The three cheats run once before and once after the player becomes a demigod; two
            // dashes follow, then the two toggles again turn them off.
            string output = new HostSession().Run("NoAbilityCooldown; NoEnergyCost; RestoreEnergy; use DemigodRunestone; click Thor; NoAbilityCooldown; NoEnergyCost; RestoreEnergy; key Mouse4; key Mouse4; status; NoAbilityCooldown; NoEnergyCost; key Mouse4; key Mouse4");

            // Before the player is a demigod, the commands print no confirmation lines.
            string plain = Until(output, "You are now a demigod.");
            Assert.DoesNotContain("executed by", plain);
            string demigod = From(output, "You are now a demigod.");
            Assert.Contains("Command 'NoAbilityCooldown' executed by player 'Player'. Value = 'True'.", demigod);
            Assert.Contains("Command 'NoEnergyCost' executed by player 'Player'. Value = 'True'.", demigod);
            Assert.Contains("Command 'RestoreEnergy' executed by player 'Player'.", demigod);
            // The window runs from the RestoreEnergy confirmation to the first "Value = 'False'",
            // so it covers the two dashes made with the cheats on.
            string free = Until(From(demigod, "Command 'RestoreEnergy'"), "Value = 'False'");
            Assert.Contains("Rested", free);
            // Two dashes of 12 m each, as in the dash test, reach z 24.
            Assert.Contains("position (0, 0, 24)", free);
            Assert.Contains("demigod: Thor energy 2/2", free);
            Assert.DoesNotContain("not ready", free);
            // Once the cheats are off, the second dash meets the 3 s cooldown again.
            Assert.Contains("Dash is not ready yet (3 s).", From(demigod, "Command 'NoEnergyCost' executed by player 'Player'. Value = 'False'."));
        }
    }
}
