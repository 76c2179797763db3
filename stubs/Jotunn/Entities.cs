// Stand-in for Jotunn.Entities: console commands, custom items, recipes, creatures (clones of vanilla prefabs)
// and a plug-in's own translations.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Jotunn.Entities
{
    /// <summary>A console command; Run gets the words typed after the command name.</summary>
    public abstract partial class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
    }

    /// <summary>An item made by cloning a vanilla item prefab (or wrapping a given prefab), with an optional recipe.</summary>
    public partial class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public CustomRecipe Recipe { get; set; }

        /// <summary>
        /// This stub ignores fixReference and only wraps the prefab, while Jotunn uses that flag to
        /// replace the prefab's mock references with the matching vanilla objects when the item is
        /// registered.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
        }

        public CustomItem(string name, string basePrefabName) : this(name, basePrefabName, null) { }

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject basePrefab = PrefabManager.Instance.GetPrefab(basePrefabName);
            if (basePrefab == null || basePrefab.GetComponent<ItemDrop>() == null)
            {
                Logger.LogError("Could not create custom item '" + name + "': no item prefab named '" + basePrefabName + "'.");
                return;
            }

            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefab);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;

            if (itemConfig != null)
            {
                ApplyConfig(itemConfig);
            }
        }

        private void ApplyConfig(ItemConfig itemConfig)
        {
            ItemDrop.ItemData.SharedData shared = ItemDrop.m_itemData.m_shared;
            if (!string.IsNullOrEmpty(itemConfig.Name))
            {
                shared.m_name = itemConfig.Name;
            }
            if (!string.IsNullOrEmpty(itemConfig.Description))
            {
                shared.m_description = itemConfig.Description;
            }
            if (itemConfig.Icons != null && itemConfig.Icons.Length > 0)
            {
                shared.m_icons = itemConfig.Icons;
            }
            if (itemConfig.Requirements != null && itemConfig.Requirements.Length > 0)
            {
                Recipe = new CustomRecipe(itemConfig.GetRecipeConfig(ItemPrefab.name));
                Recipe.Recipe.m_item = ItemDrop;
            }
        }

        public override string ToString() => ItemPrefab != null ? ItemPrefab.name : "CustomItem";
    }

    /// <summary>
    /// A game Recipe built from a RecipeConfig. Item, station and requirement names are looked up in
    /// the game's registries (and the custom items) as soon as they exist, at the latest on registration.
    /// </summary>
    public partial class CustomRecipe
    {
        public Recipe Recipe { get; }
        public RecipeConfig Config { get; }
        private bool resourcesResolved;

        /// <summary>
        /// This stub ignores fixReference and fixRequirementReferences and marks the requirements
        /// as already resolved, while Jotunn uses the flags to replace mock references on the
        /// recipe and on its requirement items with vanilla ones.
        /// </summary>
        public CustomRecipe(Recipe recipe, bool fixReference, bool fixRequirementReferences)
        {
            Recipe = recipe;
            resourcesResolved = true;
        }

        public CustomRecipe(RecipeConfig recipeConfig)
        {
            Config = recipeConfig;
            Recipe = ScriptableObject.CreateInstance<Recipe>();
            Recipe.name = !string.IsNullOrEmpty(recipeConfig.Name) ? recipeConfig.Name : "Recipe_" + recipeConfig.Item;
            Recipe.m_amount = recipeConfig.Amount;
            Recipe.m_enabled = recipeConfig.Enabled;
            Recipe.m_minStationLevel = recipeConfig.MinStationLevel;
            Recipe.m_resources = new Piece.Requirement[0];
            Resolve(false);
        }

        /// <summary>Fills the references that are still missing; with warn set, names that can't be found are reported and left out.</summary>
        internal void Resolve(bool warn)
        {
            if (Config == null)
            {
                return;
            }

            if (Recipe.m_item == null && !string.IsNullOrEmpty(Config.Item))
            {
                Recipe.m_item = ItemManager.FindItemDrop(Config.Item);
                if (Recipe.m_item == null && warn)
                {
                    Logger.LogWarning("Recipe '" + Recipe.name + "': item '" + Config.Item + "' not found.");
                }
            }
            if (Recipe.m_craftingStation == null && !string.IsNullOrEmpty(Config.CraftingStation))
            {
                Recipe.m_craftingStation = FindStation(Config.CraftingStation, warn);
            }
            if (Recipe.m_repairStation == null && !string.IsNullOrEmpty(Config.RepairStation))
            {
                Recipe.m_repairStation = FindStation(Config.RepairStation, warn);
            }
            if (!resourcesResolved)
            {
                var requirements = new List<Piece.Requirement>();
                bool all = true;
                foreach (RequirementConfig requirement in Config.Requirements ?? new RequirementConfig[0])
                {
                    if (requirement == null || string.IsNullOrEmpty(requirement.Item))
                    {
                        continue;
                    }
                    ItemDrop item = ItemManager.FindItemDrop(requirement.Item);
                    if (item == null)
                    {
                        all = false;
                        if (warn)
                        {
                            Logger.LogWarning("Recipe '" + Recipe.name + "': requirement item '" + requirement.Item + "' not found, left out.");
                        }
                        continue;
                    }
                    requirements.Add(new Piece.Requirement
                    {
                        m_resItem = item,
                        m_amount = requirement.Amount,
                        m_amountPerLevel = requirement.AmountPerLevel,
                        m_recover = requirement.Recover
                    });
                }
                if (all || warn)
                {
                    Recipe.m_resources = requirements.ToArray();
                    resourcesResolved = true;
                }
            }
        }

        private CraftingStation FindStation(string name, bool warn)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(name);
            CraftingStation station = prefab != null ? prefab.GetComponent<CraftingStation>() : null;
            if (station == null && warn)
            {
                Logger.LogWarning("Recipe '" + Recipe.name + "': crafting station '" + name + "' not found.");
            }
            return station;
        }

        public override string ToString() => Recipe != null ? Recipe.name : "CustomRecipe";
    }

    /// <summary>A creature made by cloning a vanilla creature prefab, with faction and drops from its config.</summary>
    public partial class CustomCreature
    {
        public GameObject Prefab { get; }

        /// <summary>
        /// This stub ignores fixReference and only keeps the prefab, while Jotunn uses that flag to
        /// replace the creature prefab's mock references with vanilla objects on registration.
        /// </summary>
        public CustomCreature(GameObject creaturePrefab, bool fixReference)
        {
            Prefab = creaturePrefab;
        }

        public CustomCreature(string name, string basePrefabName, CreatureConfig creatureConfig)
        {
            GameObject basePrefab = PrefabManager.Instance.GetPrefab(basePrefabName);
            if (basePrefab == null || basePrefab.GetComponent<Character>() == null)
            {
                Logger.LogError("Could not create custom creature '" + name + "': no creature prefab named '" + basePrefabName + "'.");
                return;
            }

            Prefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefab);
            if (creatureConfig == null)
            {
                return;
            }

            Character character = Prefab.GetComponent<Character>();
            if (!string.IsNullOrEmpty(creatureConfig.Name))
            {
                character.m_name = creatureConfig.Name;
            }
            if (creatureConfig.Faction.HasValue)
            {
                character.m_faction = creatureConfig.Faction.Value;
            }
            // This stub reads only the name, faction and drops of the config and never uses
            // SpawnConfigs, while Jotunn turns those entries into spawn data so the creature
            // appears in the world.
            if (creatureConfig.DropConfigs != null && creatureConfig.DropConfigs.Length > 0)
            {
                CharacterDrop characterDrop = Prefab.GetComponent<CharacterDrop>() ?? Prefab.AddComponent<CharacterDrop>();
                characterDrop.m_drops.Clear();
                foreach (DropConfig drop in creatureConfig.DropConfigs)
                {
                    GameObject item = PrefabManager.Instance.GetPrefab(drop.Item);
                    if (item == null)
                    {
                        Logger.LogWarning("Creature '" + name + "': drop item '" + drop.Item + "' not found.");
                        continue;
                    }
                    characterDrop.m_drops.Add(new CharacterDrop.Drop
                    {
                        m_prefab = item,
                        m_amountMin = drop.MinAmount,
                        m_amountMax = drop.MaxAmount,
                        m_chance = drop.Chance / 100f,
                        m_onePerPlayer = drop.OnePerPlayer,
                        m_levelMultiplier = drop.LevelMultiplier
                    });
                }
            }
        }

        public override string ToString() => Prefab != null ? Prefab.name : "CustomCreature";
    }

    /// <summary>A plug-in's translations: language → token (without '$') → text.</summary>
    public partial class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>();

        public string SourceName { get; }

        public CustomLocalization(string sourceName = null)
        {
            SourceName = sourceName;
        }

        private static string Token(string word) => word.StartsWith("$") ? word.Substring(1) : word;

        public void AddTranslation(string language, string key, string value)
        {
            if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(key))
            {
                return;
            }
            if (!translations.TryGetValue(language, out Dictionary<string, string> words))
            {
                words = new Dictionary<string, string>();
                translations[language] = words;
            }
            words[Token(key)] = value;
        }

        public void AddTranslation(string language, Dictionary<string, string> values)
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                AddTranslation(language, pair.Key, pair.Value);
            }
        }

        /// <summary>Adds the words of a JSON object {"token": "text", ...} for the language.</summary>
        public void AddJsonFile(string language, string fileContent)
        {
            JObject json = JObject.Parse(fileContent);
            foreach (JProperty property in json.Properties())
            {
                AddTranslation(language, property.Name, property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString());
            }
        }

        public IEnumerable<string> GetLanguages() => translations.Keys.ToList();

        public Dictionary<string, string> GetTranslations(string language)
        {
            return translations.TryGetValue(language ?? string.Empty, out Dictionary<string, string> words)
                ? new Dictionary<string, string>(words)
                : new Dictionary<string, string>();
        }

        internal bool TryGet(string language, string token, out string text)
        {
            text = null;
            return translations.TryGetValue(language, out Dictionary<string, string> words) && words.TryGetValue(token, out text);
        }

        /// <summary>The word in the selected language, else in English, else "[token]".</summary>
        public string TryTranslate(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return word;
            }
            string token = Token(word);
            if (TryGet(LocalizationManager.SelectedLanguage, token, out string text) || TryGet(LocalizationManager.DefaultLanguage, token, out text))
            {
                return text;
            }
            // Not a word of this mod: the game's own words, "[token]" when the game has none either.
            return Localization.instance.Translate(token);
        }
    }
}
