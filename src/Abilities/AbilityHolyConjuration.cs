/*
 * Conjures items in front of the player: a fish that depends on the biome, sometimes a special
 * item for that biome, and, when the owner's abilities are infused, a further configured item,
 * followed by the cast animation, auras and sounds. Settings are bound once into static config
 * entries that every instance shares. The comma-separated special item list is parsed into a
 * static list right after binding and again on each later change, and Execute reads it through
 * GetSpecialItemPrefab. Execute stops before spawning anything when no spawn point is found.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NorseDemigods.Abilities
{
    public class AbilityHolyConjuration : DemigodAbility
    {
        #region Configs

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> ChanceForSpecialItem;
        private static ConfigEntry<string> SpecialItemsList;
        private static ConfigEntry<string> InfusedAdditionalItem;
        private static ConfigEntry<int> InfusedAdditionalItemCount;

        /// <summary>
        /// Parsed form of SpecialItemsList, indexed by biome in the order the setting description
        /// gives, Meadows at 0 through Deep North at 7; GetSpecialItemPrefab treats null as having
        /// no special items.
        /// </summary>
        private static List<string> SpecialItemsListPrefabs;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 300, new ConfigDescription(
                "Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            ChanceForSpecialItem = config.Bind(category, Configs.GenerateConfigKey("ChanceForSpecialItem", "%"), 30, new ConfigDescription(
                "Determines the chance, as a percentage, that a special item will be dropped (in addition to fish).",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            SpecialItemsList = config.Bind(category, Configs.GenerateConfigKey("SpecialItemsList"), "QueenBee,CarrotSeeds,TurnipSeeds,OnionSeeds", new ConfigDescription(
                "Names of the special prefabs per biome (Meadows, Black Forest, Swamp, Mountain, Plains, Mistlands, Ashlands, Deep North), " +
                "separated by commas.", null, new ConfigurationManagerAttributes
                {
                    IsAdminOnly = true,
                    IsAdvanced = true,
                    CustomDrawer = Configs.TextAreaDrawer
                }));

            InfusedAdditionalItem = config.Bind(category, Configs.GenerateConfigKey("InfusedAdditionalItem"), "SurtlingCore", new ConfigDescription(
                "Name of the prefab to be spawned in addition to all others. Only applicable once the ability has been infused.", null,
                Configs.SetOrder(-1, true, true)));

            InfusedAdditionalItemCount = config.Bind(category, Configs.GenerateConfigKey("InfusedAdditionalItemCount"), 2, new ConfigDescription(
                "Determines the quantity of the spawned additional item. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 20), Configs.SetOrder(-2, true, true)));

            SpecialItemsList.SettingChanged += SpecialItemsPrefabListSettingChanged;
            // Called once directly so the list is parsed from the value loaded at startup, since
            // SettingChanged only fires on later changes.
            SpecialItemsPrefabListSettingChanged(null, null);
        }

        /// <summary>
        /// Re-parses the setting into SpecialItemsListPrefabs through the ref argument and logs the
        /// outcome; the sender and event arguments are never read, which is why the null call above
        /// works.
        /// </summary>
        private static void SpecialItemsPrefabListSettingChanged(object sender, EventArgs e)
        {
            if (Helper.StringToList(SpecialItemsList.Value, ref SpecialItemsListPrefabs))
            {
                Jotunn.Logger.LogInfo($"Config entry '{nameof(SpecialItemsList)}' for entity '{nameof(AbilityHolyConjuration)}' parsed successfully.");
            }
            else
            {
                Jotunn.Logger.LogError($"Could not parse config entry '{nameof(SpecialItemsList)}' for entity '{nameof(AbilityHolyConjuration)}'.");
            }
        }

        #endregion

        #region Constants

        private const float SpawnDistance = 3f;

        #endregion

        public AbilityHolyConjuration(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        public AbilityHolyConjuration(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityHolyConjuration;
            // The cooldown is read from the setting once, when the instance is built.
            Cooldown = AbilityCooldown.Value;
        }

        public override string GetTooltip()
        {
            // Fills the base tooltip's placeholder with the special item chance, for example 30
            // with the default setting.
            return Helper.SafeFormat(base.GetTooltip(), ChanceForSpecialItem.Value);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, false, false)) { return false; }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Get spawn point and spawn game objects if spawn point was found successfully
            if (!Helper.GetSpawnPoint(Owner.GetCenterPoint(), Owner.transform.forward, SpawnDistance, 0.1f, float.MaxValue, out var spawnPoint)) { return; }

            spawnPoint += new Vector3(0, 0.2f, 0); // Offset height a bit because of uneven terrain

            // Spawn fish
            var fish = Helper.SpawnGameObject(GetFishPrefab(), spawnPoint, Owner.transform.rotation);
            // A failed fish spawn ends Execute here, so the special item, the infused item, the
            // effects and base.Execute all do not run.
            if (fish == null) { return; }
            // Unity's integer Random.Range excludes its upper bound, so the fish gets quality 2 or
            // 3.
            fish.GetComponent<Fish>().m_itemDrop.SetQuality(Random.Range(2, 4));

            // Spawn special item
            if (ChanceForSpecialItem.Value > 0 && Random.Range(0f, 1f) < ChanceForSpecialItem.Value / 100f)
            {
                // Reached when the roll in [0,1] is below the percentage over 100, for example
                // below 0.3 at the default 30; a setting of 0 skips the roll. A null name, from a
                // biome without an entry or a list that is too short, spawns nothing.
                var specialItemPrefabName = GetSpecialItemPrefab();
                if (specialItemPrefabName != null)
                {
                    // Crop-like items come as a bundle of seven: any name ending in Seeds, plus
                    // Barley, Flax and RoyalJelly. Every other item spawns once. With the default
                    // list, Black Forest gives seven CarrotSeeds and Meadows gives one QueenBee.
                    int spawnCount = specialItemPrefabName.EndsWith("Seeds") || specialItemPrefabName == "Barley" || specialItemPrefabName == "Flax" || specialItemPrefabName == "RoyalJelly" ? 7 : 1;
                    for (int i = 0; i < spawnCount; i++)
                    {
                        Helper.SpawnGameObject(specialItemPrefabName, spawnPoint, Owner.transform.rotation);
                    }
                }
            }

            // Spawn infused additional item if abilities are infused
            if (!string.IsNullOrEmpty(InfusedAdditionalItem.Value) && Helper.AreAbilitiesInfused(Owner))
            {
                // Runs InfusedAdditionalItemCount times, two SurtlingCore by default; a count of 0
                // spawns none.
                for (var i = 0; i < InfusedAdditionalItemCount.Value; i++)
                {
                    Helper.SpawnGameObject(InfusedAdditionalItem.Value, spawnPoint, Owner.transform.rotation);
                }
            }

            // Holy Cast Animation and Aura/VFX/SFX
            Owner.HideHandItems();
            Helper.TriggerAnim(Owner, "staff_summon");

            // Stacks two aura components on the player, each with its own value rolled between 0.5
            // and 0.75.
            for (var i = 0; i < 2; i++)
            {
                Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxHolyAura, Random.Range(0.5f, 0.75f));
            }

            // The conjuration effect appears at the item spawn point, and both sounds play at its
            // position before the effect is passed to DestroyFx.
            var effect = Helper.SpawnGameObject(Resources.FxHolyConjuration, spawnPoint, Owner.transform.rotation);
            Helper.PlaySoundEffect(Resources.SfxHolyHeal, effect.transform.position);
            Helper.PlaySoundEffect(Resources.SfxHolyConjuration, effect.transform.position);
            Helper.DestroyFx(effect);

            // Base execute method
            base.Execute();
        }

        /// <summary>
        /// Maps the owner's current biome to a fish prefab name; any biome without a case here gets
        /// Fish2.
        /// </summary>
        private string GetFishPrefab()
        {
            switch (Owner.GetCurrentBiome())
            {
                default: return "Fish2";
                case Heightmap.Biome.Meadows: return "Fish1";
                case Heightmap.Biome.BlackForest: return "Fish5";
                case Heightmap.Biome.Swamp: return "Fish6";
                case Heightmap.Biome.Mountain: return "Fish4_cave";
                case Heightmap.Biome.Plains: return "Fish7";
                case Heightmap.Biome.Mistlands: return "Fish9";
                case Heightmap.Biome.AshLands: return "Fish11";
                case Heightmap.Biome.DeepNorth: return "Fish10";
                case Heightmap.Biome.Ocean: return "Fish8";
            }
        }

        /// <summary>
        /// Returns the list entry at the biome's index, or null when the list is unparsed or too
        /// short, or when the biome has no case (Ocean, for example). A four-entry list therefore
        /// yields nothing in the Plains.
        /// </summary>
        private string GetSpecialItemPrefab()
        {
            if (SpecialItemsListPrefabs == null) { return null; }

            switch (Owner.GetCurrentBiome())
            {
                default: return null;
                case Heightmap.Biome.Meadows: return SpecialItemsListPrefabs.Count > 0 ? SpecialItemsListPrefabs[0] : null;
                case Heightmap.Biome.BlackForest: return SpecialItemsListPrefabs.Count > 1 ? SpecialItemsListPrefabs[1] : null;
                case Heightmap.Biome.Swamp: return SpecialItemsListPrefabs.Count > 2 ? SpecialItemsListPrefabs[2] : null;
                case Heightmap.Biome.Mountain: return SpecialItemsListPrefabs.Count > 3 ? SpecialItemsListPrefabs[3] : null;
                case Heightmap.Biome.Plains: return SpecialItemsListPrefabs.Count > 4 ? SpecialItemsListPrefabs[4] : null;
                case Heightmap.Biome.Mistlands: return SpecialItemsListPrefabs.Count > 5 ? SpecialItemsListPrefabs[5] : null;
                case Heightmap.Biome.AshLands: return SpecialItemsListPrefabs.Count > 6 ? SpecialItemsListPrefabs[6] : null;
                case Heightmap.Biome.DeepNorth: return SpecialItemsListPrefabs.Count > 7 ? SpecialItemsListPrefabs[7] : null;
            }
        }
    }
}
