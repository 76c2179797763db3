// Stand-in for Jotunn.Configs: the plain settings objects for custom items, recipes, skills and creatures.
using UnityEngine;

namespace Jotunn.Configs
{
    /// <summary>Item settings: its token name and description, icons, and the recipe parts (station, amount, requirements).</summary>
    public partial class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite[] Icons { get; set; }
        public string CraftingStation { get; set; }
        public string RepairStation { get; set; }
        public int MinStationLevel { get; set; } = 1;
        public int Amount { get; set; } = 1;
        public bool Enabled { get; set; } = true;
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];

        /// <summary>The recipe part of this config for the item with the given prefab name.</summary>
        public RecipeConfig GetRecipeConfig(string itemName)
        {
            return new RecipeConfig
            {
                Name = "Recipe_" + itemName,
                Item = itemName,
                Amount = Amount,
                Enabled = Enabled,
                CraftingStation = CraftingStation,
                RepairStation = RepairStation,
                MinStationLevel = MinStationLevel,
                Requirements = Requirements
            };
        }
    }

    /// <summary>A recipe by names: the item it makes, how many, at which station and level, and the items it takes.</summary>
    public partial class RecipeConfig
    {
        public string Name { get; set; }
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        public bool Enabled { get; set; } = true;
        public string CraftingStation { get; set; }
        public string RepairStation { get; set; }
        public int MinStationLevel { get; set; } = 1;
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public partial class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; } = true;

        public RequirementConfig() { }

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = true)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }

    /// <summary>A custom skill; its skill type is derived from the identifier.</summary>
    public partial class SkillConfig
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite Icon { get; set; }
        public float IncreaseStep { get; set; } = 1f;

        public Skills.SkillType UID => (Skills.SkillType)SkillTypeFromIdentifier(Identifier);

        /// <summary>A stable positive number from the identifier (same text, same number in every run).</summary>
        public static int SkillTypeFromIdentifier(string identifier)
        {
            unchecked
            {
                int hash1 = 5381;
                int hash2 = hash1;
                string text = identifier ?? string.Empty;
                for (int i = 0; i < text.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ text[i];
                    if (i + 1 < text.Length)
                    {
                        hash2 = ((hash2 << 5) + hash2) ^ text[i + 1];
                    }
                }
                int hash = hash1 + hash2 * 1566083941;
                // Small numbers are the game's own skill types; keep custom ones clear of them.
                return (hash & 0x7fffffff) | 0x1000;
            }
        }
    }

    public partial class CreatureConfig
    {
        public string Name { get; set; }
        public Character.Faction? Faction { get; set; }
        public SpawnConfig[] SpawnConfigs { get; set; } = new SpawnConfig[0];
        public DropConfig[] DropConfigs { get; set; } = new DropConfig[0];
    }

    public partial class DropConfig
    {
        public string Item { get; set; }
        public int MinAmount { get; set; } = 1;
        public int MaxAmount { get; set; } = 1;
        public float Chance { get; set; } = 100f;
        public bool OnePerPlayer { get; set; }
        public bool LevelMultiplier { get; set; } = true;
    }

    public partial class SpawnConfig
    {
        public string Name { get; set; }
        public float SpawnChance { get; set; } = 100f;
        public float SpawnInterval { get; set; } = 90f;
        public int MaxSpawned { get; set; } = 1;
    }
}
