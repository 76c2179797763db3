/*
 * Items and world changes: crafting the runestone and the Infused Megingjord, Haldor's extra stock,
 * harpoon fishing, beehives, the map pins and tutorial on spawn, the compendium's lore entries.
 * Settings are changed by writing the .cfg between two runs on the same game folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NorseDemigods.Tests
{
    public class WorldTests
    {
        [Fact]
        public void RunestoneRecipeTakesItsRequirementsOrRefuses()
        {
            // The first craft has only Stone and is refused for lacking Resin. The second
            // succeeds.
            string output = new HostSession().Run("give Stone 1; craft DemigodRunestone; give Resin 1; craft DemigodRunestone; status");

            Assert.Contains("Missing requirements: Resin x1", output);
            Assert.Contains("Crafted Demigod Runestone", output);
            // The inventory shows two separate single stacks: the runestone given at the start and
            // the crafted one.
            Assert.Contains("inventory: DemigodRunestone x1, DemigodRunestone x1\n", output.Replace("\r", ""));
        }

        [Fact]
        public void InfusedMegingjordNeedsForgeLevelSevenWhichBlacksmithReachesAndGivesWeightAndEnergy()
        {
            // The belt is made to cost 5 Wood, and the bonus station level is 6.
            var session = HostSession.WithConfig("Bonus Crafting Station Level = 6", "Infused Megingjord Cost Item Name = Wood", "Infused Megingjord Cost Item Quantity = 5");
            // Before a demigod is chosen, the craft at the spawned forge is refused for needing
            // level 7. After picking Brokkr it succeeds, so the bonus makes up the missing levels.
            // The belt is then used twice, to wear it and then to take it off.
            string output = session.Run("give BeltStrength; give Wood 5; spawn forge 2; craft InfusedBeltStrength; use DemigodRunestone; click Brokkr; craft InfusedBeltStrength; status; "
                + "use InfusedBeltStrength; wait 0.5; RestoreEnergy; status; use InfusedBeltStrength; wait 0.5; status").Replace("\r", "");

            Assert.Contains("Requires a crafting station Forge level 7", output);
            Assert.Contains("Crafted Infused Megingjord", output);
            Assert.Contains("inventory: DemigodRunestone x1, InfusedBeltStrength x1\n", output);
            // From the equip message on, the first status must show 600 carry weight and 6/6
            // energy while the belt is worn.
            string worn = output.Substring(output.IndexOf("The power of the gods flows through you."));
            Assert.Matches("carry weight 600 .*\n(.*\n)*demigod: Brokkr energy 6/6", worn);
            string off = worn.Substring(worn.IndexOf("Command 'RestoreEnergy'"));
            // Skipping one character past the first "demigod: Brokkr" after RestoreEnergy drops
            // the status that precedes it. The match must therefore come from the last status,
            // taken with the belt off: 300 weight and 3/3 energy.
            off = off.Substring(off.IndexOf("demigod: Brokkr") + 1);
            Assert.Matches("carry weight 300 .*\n(.*\n)*demigod: Brokkr energy 3/3", off);
        }

        [Fact]
        public void BlacksmithLeavesIgnoredStationsAtTheirLevel()
        {
            // With $piece_forge ignored, Brokkr's bonus does not lift the forge, so the craft is
            // refused.
            string output = HostSession.WithConfig("Bonus Crafting Station Level = 6", "Ignored Crafting Stations List = $piece_forge").Run("give BeltStrength; give Thunderstone 20; spawn forge 2; use DemigodRunestone; click Brokkr; craft InfusedBeltStrength");

            Assert.Contains("Requires a crafting station Forge level 7", output);
            Assert.DoesNotContain("Crafted Infused Megingjord", output);
        }

        [Fact]
        public void HaldorSellsTheCustomItemsWhenEnabledAndHidesThoseWithPriceZero()
        {
            // By default Haldor sells the claw at 620, and neither custom item is offered.
            string output = new HostSession().Run("spawn Haldor 2; trade");
            Assert.Contains("FistBjornClaw x1: 620 coins", output);
            Assert.DoesNotContain("SpearChitin", output);
            Assert.DoesNotContain("QueenBee x1", output);

            // A price of 0 hides the queen bee, while the harpoon is sold at its configured 275.
            // It appears once in each of the two trades.
            output = HostSession.WithConfig("Enable Custom Merchant Items = true", "Queen Bee Price = 0", "Abyssal Harpoon Price = 275").Run("spawn Haldor 2; trade; trade");
            Assert.Equal(2, HostSession.Count(output, "SpearChitin x1: 275 coins"));
            Assert.DoesNotContain("QueenBee x1", output);

            // With the harpoon hidden instead, the queen bee shows at its 150 coins.
            output = HostSession.WithConfig("Enable Custom Merchant Items = true", "Abyssal Harpoon Price = 0").Run("spawn Haldor 2; trade");
            Assert.Contains("QueenBee x1: 150 coins", output);
            Assert.DoesNotContain("SpearChitin", output);
        }

        [Fact]
        public void HarpoonCatchesAFishInWaterAndUpgradesForChitinOnlyUpToTheConfiguredQuality()
        {
            // Upgrades cost 10 Chitin per level, and the bonus station level is 3.
            string output = HostSession.WithConfig("Harpoon Upgrade Chitin Per Level = 10", "Bonus Crafting Station Level = 3").Run("use DemigodRunestone; click Brokkr; give SpearChitin; equip SpearChitin; spawn Lake 5; spawn Fish1 5; secondary; wait 2; "
                + "give Chitin 40; spawn forge 2; craft SpearChitin 2; craft SpearChitin 3; craft SpearChitin 4; craft FishCooked; status").Replace("\r", "");

            // Secondary attack with the harpoon in the lake catches the fish. Quality 2 and 3 are
            // bought, 4 is refused, and the fish is cooked.
            Assert.Contains("Added Fish (Fish1)", output);
            Assert.Contains("Upgraded Abyssal harpoon to quality 2 (durability 125)", output);
            Assert.Contains("Upgraded Abyssal harpoon to quality 3 (durability 150)", output);
            Assert.Contains("Can't upgrade Abyssal harpoon 4", output);
            Assert.Contains("Crafted Cooked fish", output);
            // The two upgrades used 30 of the 40 Chitin. The caught fish was used for the cooked
            // one, so no raw fish is left.
            Assert.Contains("inventory: DemigodRunestone x1, SpearChitin x1 (equipped), Chitin x10, FishCooked x1\n", output);
        }

        [Fact]
        public void WithoutHarpoonFishingTheFishStaysAndUpgradesCostEverything()
        {
            // With fishing disabled, the fish stays in the lake. The upgrade then asks for Wood
            // x5, which the player does not have.
            string output = HostSession.WithConfig("Enable Harpoon Fishing = false").Run("use DemigodRunestone; click Brokkr; give SpearChitin; equip SpearChitin; spawn Lake 5; spawn Fish1 5; secondary; wait 2; "
                + "give Chitin 40; spawn forge 2; craft SpearChitin 2; status").Replace("\r", "");

            Assert.DoesNotContain("Added Fish", output);
            Assert.Contains("objects: Fish1(Clone)", output);
            Assert.Contains("Missing requirements: Wood x5", output);
        }

        [Fact]
        public void HarpoonDoesNotCatchAFishOutOfTheWater()
        {
            // No lake is spawned, so the fish is out of the water and stays where it is.
            string output = new HostSession().Run("give SpearChitin; equip SpearChitin; spawn Fish1 5; secondary; wait 2; status");

            Assert.DoesNotContain("Added Fish", output);
            Assert.Contains("Fish1(Clone)", output);
        }

        [Fact]
        public void BeehiveHoldsTheConfiguredHoneyAndMaySpawnAQueenBee()
        {
            // The beehive is empty at first and yields 4 honey after 6000 s. Moving to 0,6 and
            // interacting finds no queen bee at the default chance.
            string output = new HostSession().Run("spawn piece_beehive 4; interact; wait 6000; interact; wait 1; goto 0 6; interact; status");
            Assert.Contains("Beehive is not ready", output);
            Assert.Contains("Added Honey x4", output);
            Assert.DoesNotContain("QueenBee(Clone)", output);

            // At a 100% chance a queen bee appears, and the hive holds only the configured 2
            // honey.
            output = HostSession.WithConfig("Max Honey Produced By Beehive = 2", "Queen Bee Spawn Chance (%) = 100").Run("spawn piece_beehive 4; wait 6000; interact; wait 1; goto 0 6; interact; status");
            Assert.Contains("Added Honey x2", output);
            Assert.Contains("QueenBee(Clone)", output);
        }

        [Fact]
        public void SpawnShowsTheTutorialAndTheConfiguredMapPins()
        {
            // The tutorial appears on spawn, but with both finders off no pins are placed.
            string output = new HostSession().Run("map");
            Assert.Contains("[Tutorial] Demigods:", output);
            Assert.DoesNotContain("pin ", output);

            // Each finder adds only its own kind of pin: bosses here, and the merchant with Icon3
            // in the next run.
            output = HostSession.WithConfig("Find Closest Bosses = true").Run("map");
            Assert.Contains("pin Eikthyr Boss", output);
            Assert.DoesNotContain("pin Haldor", output);

            output = HostSession.WithConfig("Find Closest Merchants = true").Run("map");
            Assert.Contains("pin Haldor Icon3", output);
            Assert.DoesNotContain(" Boss (", output);
        }

        [Fact]
        public void CompendiumListsEachShownDemigodsLoreOnce()
        {
            // Each of the ten shown demigods must appear exactly twice, once per "texts" call, so
            // no lore entry is listed twice. The hidden Hraesvelgr and Saiyan never appear.
            string output = new HostSession().Run("texts; texts").Replace("\r", "");

            foreach (string name in new[] { "Brokkr", "Eir", "Fenrir", "Freyja", "Hel", "Kvasir", "Njord", "Surtr", "Thor", "Ullr" })
            {
                Assert.Equal(2, HostSession.Count(output, "text: " + name + "\n"));
            }
            Assert.DoesNotContain("text: Hraesvelgr", output);
            Assert.DoesNotContain("text: Saiyan", output);
        }
    }
}
