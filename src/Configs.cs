/*
 * Declares the mod's BepInEx config entries and marks them admin-only, advanced or ordered with
 * Jotunn's ConfigurationManagerAttributes. It also turns two comma-separated entries into lists
 * that other code reads. SetupConfigs must run once before any entry is read. It binds the fixed
 * entries, makes one skill-cap entry per row of the boss table and parses the lists. It then calls
 * CustomUI.SetupConfigs and, through reflection, a SetupConfigs method on every top-level class in
 * the abilities, attributes and demigods namespaces. Only after those entries exist is the stored
 * version compared with the current one, which may reset every advanced entity entry to its
 * default; change listeners are attached last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using Jotunn;
using UnityEngine;

namespace NorseDemigods
{
    /// <summary>
    /// Holds only static state; every ConfigEntry field stays null until SetupConfigs binds it, so
    /// reading an entry's Value earlier throws a NullReferenceException.
    /// </summary>
    public static class Configs
    {
        /// <summary>
        /// SetupConfigs writes this into ModVersion at the end of setup. A stored value that
        /// differs from it triggers ResetMainSettings when AutomaticallyUpdateConfigs is on.
        /// </summary>
        public const string CurrentConfigVersion = "1.8.0";
        /// <summary>
        /// Unit label for GenerateConfigKey; a key built with it ends in " (%)", the same suffix
        /// the literal "%" arguments below produce.
        /// </summary>
        public const string PercentageKey = "%";
        /// <summary>
        /// Unit label for per-second rates; GenerateConfigKey appends " (%/s)" to a key built with
        /// it.
        /// </summary>
        public const string PercentagePerSecondKey = "%/s";

        // Configs
        public static ConfigEntry<bool> AutomaticallyUpdateConfigs;
        /// <summary>
        /// Its default is CurrentConfigVersion, so a newly created config file already holds the
        /// current version and causes no reset on its first run. Only a file written with a
        /// different version string can trigger one.
        /// </summary>
        public static ConfigEntry<string> ModVersion;
       
        // Difficulty (0), manager IsAdvanced = false
        public static ConfigEntry<string> Difficulty;
        public static ConfigEntry<int> AmmoConsumption;
        public static ConfigEntry<int> DeerRunSpeedModifier;
        public static ConfigEntry<int> FeatherDropMultiplier;
        public static ConfigEntry<int> WorldCreaturesSpawnAmount;
        public static ConfigEntry<int> WorldCreaturesSpawnFrequency;
        /// <summary>
        /// Raw comma-separated text; the parsed form that other code reads is
        /// ExemptWorldCreaturesListPrefabs.
        /// </summary>
        public static ConfigEntry<string> WorldCreaturesExempt;

        // General (1)
        public static ConfigEntry<bool> EnableMod;
        public static ConfigEntry<bool> EnableExperimentalFeatures;
        public static ConfigEntry<bool> EnablePassiveSpecialEffects;
        public static ConfigEntry<bool> EnhanceAttackAngle;
        public static ConfigEntry<bool> EnhanceCompatibilityWithModAgility;
        public static ConfigEntry<bool> EnhanceCompatibilityWithModWarfare;
        public static ConfigEntry<bool> FindClosestBosses;
        public static ConfigEntry<bool> FindClosestMerchants;
        public static ConfigEntry<bool> ProtectPiecesCoveredByWard;
        public static ConfigEntry<bool> ProtectResourcesFromCollateralDamage;
        /// <summary>
        /// Raw comma-separated text; the parsed form is DisabledDemigodsListNames, rebuilt whenever
        /// this entry changes.
        /// </summary>
        public static ConfigEntry<string> DisabledDemigodsList;

        // Hotkeys (2), manager IsAdvanced = false
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityA;
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityB;
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityC;
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityD;
        public static ConfigEntry<KeyboardShortcut> HotkeyAbilityTeleport;
        public static ConfigEntry<KeyboardShortcut> HotkeyIgnoreSpecialAttack;

        // Special Modifiers (4)
        public static ConfigEntry<int> SpecialAttackSpeedModifier;
        public static ConfigEntry<int> SpecialDamageModifier;
        public static ConfigEntry<int> SpecialDamageToResourcesModifier;
        public static ConfigEntry<int> SpecialHealingModifier;
        public static ConfigEntry<int> SpecialJumpForceModifier;
        public static ConfigEntry<int> SpecialMovementSpeedModifier;

        // Combat (5)
        public static ConfigEntry<bool> EnablePvpForAbilities;
        public static ConfigEntry<bool> EnemiesIgnoreChopDamage;
        public static ConfigEntry<bool> EnemiesIgnorePickaxeDamage;
        public static ConfigEntry<int> FollowerDamageFromBossModifier;
        
        // Energy (6)
        public static ConfigEntry<int> EnergyAtBaseLevel;
        public static ConfigEntry<int> EnergyAtMaxLevel;
        public static ConfigEntry<int> EnergyRegenerationPeriod;
        
        // Enhanced Armor Set: Berserker (7)
        public static ConfigEntry<int> BerserkerArmorSetGrantedArmor;

        // Enhanced Armor Set: Fenris (8)
        public static ConfigEntry<int> FenrisArmorBonusMovementSpeed;
        public static ConfigEntry<int> FenrisArmorSetGrantedArmor;

        // Enhanced Megingjord (9)
        public static ConfigEntry<string> InfusedMegingjordCostItemName;
        public static ConfigEntry<int> InfusedMegingjordCostItemQuantity;
        public static ConfigEntry<int> InfusedMegingjordIncreasedEnergy;
        public static ConfigEntry<int> InfusedMegingjordIncreasedMaxWeight;

        // Harpoon Fishing (10)
        public static ConfigEntry<bool> EnableHarpoonFishing;
        public static ConfigEntry<int> HarpoonMaxQuality;
        public static ConfigEntry<float> HarpoonProjectileCollisionRadius;
        public static ConfigEntry<int> HarpoonUpgradeChitinPerLevel;
        public static ConfigEntry<int> HarpoonUpgradeDurabilityPerLevel;

        // Honey (11)
        public static ConfigEntry<bool> IgnoreBeehiveProximityCheck;
        public static ConfigEntry<int> MaxHoneyProducedByBeehive;
        public static ConfigEntry<int> QueenBeeSpawnChance;

        // Merchant (12)
        public static ConfigEntry<bool> EnableCustomMerchantItems;
        public static ConfigEntry<int> AbyssalHarpoonPrice;
        public static ConfigEntry<int> QueenBeePrice;
        
        // Runestone (13)
        public static ConfigEntry<bool> RunestoneSpawnAtStart;
        public static ConfigEntry<bool> RunestoneConsumable;
        public static ConfigEntry<string> RunestoneCraftingRecipe;

        // Skills (14)
        public static ConfigEntry<int> SkillDemigodExperienceModifier;
        public static ConfigEntry<bool> EnableSkillDemigodCap;
        public static ConfigEntry<bool> EnableSkillLossOnDeath;
        public static ConfigEntry<int> LevelsLostOnDeath;
        public static ConfigEntry<int> LevelsLostWhenSwitchingDemigod;
        /// <summary>
        /// SetupConfigs appends one entry per row of SkillDemigodCapSettings in table order, so
        /// afterwards SkillDemigodCap[i] is the cap entry generated from
        /// SkillDemigodCapSettings[i].
        /// </summary>
        public static List<ConfigEntry<int>> SkillDemigodCap = new List<ConfigEntry<int>>();
        /// <summary>
        /// Each row's SkillCap is only the default of its generated entry. The defaults rise by 15
        /// per row from 10 to 85, and the last row defaults to 0, which the generated entry's
        /// description defines as no cap. The "None" row carries a null TrophyName.
        /// </summary>
        public static readonly SkillDemigodCapStruct[] SkillDemigodCapSettings =
        {
            new SkillDemigodCapStruct("None",       null,                   10),
            new SkillDemigodCapStruct("Eikthyr",   "TrophyEikthyr",         25),
            new SkillDemigodCapStruct("The Elder", "TrophyTheElder",        40),
            new SkillDemigodCapStruct("Bonemass",  "TrophyBonemass",        55),
            new SkillDemigodCapStruct("Moder",     "TrophyDragonQueen",     70),
            new SkillDemigodCapStruct("Yagluth",   "TrophyGoblinKing",      85),
            new SkillDemigodCapStruct("The Queen", "TrophySeekerQueen",      0)
        };

        // Teleportation (15)
        public static ConfigEntry<bool> EnableTeleportAbility;
        public static ConfigEntry<bool> IgnoreNonTeleportableItems;

        // Configuration manager attributes
        public static ConfigurationManagerAttributes IsAdminOnly = new ConfigurationManagerAttributes() { IsAdminOnly = true };
        /// <summary>
        /// Marks an entry as both admin-only and advanced; in this class only ModVersion uses it.
        /// ResetMainSettings scans only entity classes, so ModVersion is never reset by it.
        /// </summary>
        public static ConfigurationManagerAttributes IsAdminOnlyAndAdvanced = new ConfigurationManagerAttributes { IsAdvanced = true, IsAdminOnly = true };

        // Structure holding data for main boss skill cap settings
        public struct SkillDemigodCapStruct
        {
            /// <summary>
            /// Becomes the key suffix of the generated entry. Its spaces are removed and
            /// GenerateConfigKey re-spaces it at capitals, so "The Elder" yields "Skill Demigod Cap
            /// The Elder".
            /// </summary>
            public string BossName;
            /// <summary>
            /// Null in the "None" row.
            /// </summary>
            public string TrophyName;
            /// <summary>
            /// Only the default level of the generated entry; the user's chosen cap is read from
            /// SkillDemigodCap, not from here.
            /// </summary>
            public int SkillCap;

            public SkillDemigodCapStruct(string bossName, string trophyName, int skillCap)
            {
                BossName = bossName;
                TrophyName = trophyName;
                SkillCap = skillCap;
            }
        }

        // Collections
        public static List<string> ExemptWorldCreaturesListPrefabs;
        /// <summary>
        /// Filled by DisabledDemigodsSettingChanged, which SetupConfigs calls once directly and
        /// then on every change of DisabledDemigodsList. It is null before SetupConfigs runs.
        /// </summary>
        public static List<string> DisabledDemigodsListNames;

        // Method to configure settings and save them to config file
        public static void SetupConfigs(ConfigFile config)
        {
            // Read once, at the end of SetupConfigs after all entity entries are bound, to decide
            // whether ResetMainSettings runs; its key is "Automatically Update Configs".
            AutomaticallyUpdateConfigs = config.Bind(
                "(Configs)",
                GenerateConfigKey(nameof(AutomaticallyUpdateConfigs)),
                true,
                new ConfigDescription("Determines if your advanced settings (mainly abilities, attributes and demigods) will be automatically reset and updated after every mod upgrade to rebalance the game.", null, IsAdminOnly
                ));

            // Its value is overwritten with CurrentConfigVersion right after the version check, so
            // a reset can happen only on the first start after the constant changes.
            ModVersion = config.Bind(
                "(Configs)",
                GenerateConfigKey(nameof(ModVersion)),
                CurrentConfigVersion,
                new ConfigDescription("Please do not modify this value. This value will be automatically updated every time your mod version is upgraded, which is used for resetting and updating your advanced settings (mainly abilities, attributes and demigods) to rebalance the game (in case 'Automatically Update Configs' in this section is enabled).", null, IsAdminOnlyAndAdvanced
                ));
            
            // AcceptableValueList allows only the seven names given. SetOrder(1) lists it above
            // the other Difficulty entries, whose Order is unset or -1, because
            // ConfigurationManager lists higher Order values first.
            Difficulty = config.Bind(
                "(Difficulty)",
                GenerateConfigKey(nameof(Difficulty)),
                "Vanilla",
                new ConfigDescription("Base damage modifier from enemies (stacks with world and mod modifiers); and final damage modifier from enemies (only after applying resistances and armor, which works differently from a world modifier or typical mod modifier):\n\nVanilla: No changes (too easy for a demigod)\n\nNovice: Base damage = +0%\nFinal damage = +25% (+50% for bosses)\n\nAdept: Base damage = +0%\nFinal damage = +50% (+100% for bosses)\n\nExpert: Base damage = +0%\nFinal damage = +75% (+150% for bosses)\n\nElite: Base damage = +0%\nFinal damage = +100% (+200% for bosses)\n\nHardcore: Base damage = +25%\nFinal damage = +100% (+200% for bosses)\n\nInsane: Base damage = +50%\nFinal damage = +100% (+200% for bosses)",
                new AcceptableValueList<string>(new string[] { "Vanilla", "Novice", "Adept", "Expert", "Elite", "Hardcore", "Insane" }), SetOrder(1)
                ));

            // The key becomes "Ammo Consumption (%)"; the value is a whole percentage from 0 to
            // 100, not a fraction.
            AmmoConsumption = config.Bind(
                "(Difficulty)",
                GenerateConfigKey(nameof(AmmoConsumption), "%"),
                100,
                new ConfigDescription("Determines the percentage of ammo, such as arrows or bolts, that will be consumed when firing. A value of '50%' would mean that on average only 1 out of 2 shots will consume ammo. Default game value = 100%.", new AcceptableValueRange<int>(0, 100), IsAdminOnly
                ));

            // The range starts at 1, so the percentage can never reach zero; the key becomes "Deer
            // Run Speed Modifier (%)".
            DeerRunSpeedModifier = config.Bind(
                "(Difficulty)",
                GenerateConfigKey(nameof(DeerRunSpeedModifier), "%"),
                100,
                new ConfigDescription("Determines the speed at which deers will run to compensate for the increased mobility of demigods. Default game value = 100%.", new AcceptableValueRange<int>(1, 300), IsAdminOnly
                ));

            // A plain integer multiplier rather than a percentage, so no unit is passed and the
            // key is just "Feather Drop Multiplier".
            FeatherDropMultiplier = config.Bind(
                "(Difficulty)",
                GenerateConfigKey(nameof(FeatherDropMultiplier)),
                1,
                new ConfigDescription("Multiplies feather drops by this number.", new AcceptableValueRange<int>(1, 3), IsAdminOnly
                ));

            // The range starts at 100, so this entry can only raise creature counts above the
            // default, never lower them.
            WorldCreaturesSpawnAmount = config.Bind(
                "(Difficulty)",
                GenerateConfigKey(nameof(WorldCreaturesSpawnAmount), "%"), 
                100,
                new ConfigDescription("Determines the amount of spawned world creatures (excluding the ones from the list below).", new AcceptableValueRange<int>(100, 300), IsAdminOnly
                ));

            // Has the same lower bound of 100 as the amount entry above, but allows up to 500.
            WorldCreaturesSpawnFrequency = config.Bind(
                "(Difficulty)",
                GenerateConfigKey(nameof(WorldCreaturesSpawnFrequency), "%"),
                100,
                new ConfigDescription("Determines the frequency of spawned world creatures (excluding the ones from the list below).", new AcceptableValueRange<int>(100, 500), IsAdminOnly
                ));

            // Stored as one comma-separated string whose default is joined from two literals.
            // WeakerCreaturesListSettingChanged parses it at setup and on every change. Order -1
            // places it below the section's other entries, and TextAreaDrawer lets it be edited as
            // multi-line text.
            WorldCreaturesExempt = config.Bind(
                "(Difficulty)",
                GenerateConfigKey(nameof(WorldCreaturesExempt)), 
                "Boar,Deer,Neck,Seagal,Bear,Crow,Troll,Abomination,StoneGolem,Lox,Unbjorn,Dverger,DvergerMage,Gjall,Hare,AshCrow," +
                "BonemawSerpent,DvergerAshlands,FallenValkyrie,Morgen,Fish,Serpent",
                new ConfigDescription("Names of the prefabs separated by commas.", null, new ConfigurationManagerAttributes { IsAdminOnly = true, Order = -1, CustomDrawer = TextAreaDrawer }
                ));

            /* Start of general configs */
            EnableMod = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(EnableMod)),
                true,
                new ConfigDescription("Determines if the mod should run at all. The game (server/client) must be restarted in order for the settings to take effect.", null, SetOrder(1)));

            // Like most entries in this section, it is admin-only through the shared IsAdminOnly
            // attributes.
            EnableExperimentalFeatures = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(EnableExperimentalFeatures)),
                false,
                new ConfigDescription("Enables experimental features that are not fully tested yet. Disable in case of issues.", null, IsAdminOnly));
            
            // Uses the plain string-description overload, so it carries no
            // ConfigurationManagerAttributes tag and is not marked admin-only or ordered, unlike
            // its neighbours.
            EnablePassiveSpecialEffects = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(EnablePassiveSpecialEffects)),
                true,
                "Enables passive special effects on your character, such as continuous lightning effects on Thor or fire on Surtr. Does not apply to active effects or abilities.");

            // Also bound with a plain string description, so it has no admin-only tag.
            EnhanceAttackAngle = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(EnhanceAttackAngle)),
                true,
                "Allows your vertical looking angle (up and down) to affect the angle of your melee attacks, meaning that you can hit things slightly below or above you depending which angle you are facing. This is nearly a MUST for Fenrir to be able to hit logs. Inspired by the 'Slope Combat Fix' mod by examplemodder.");

            // The key becomes "Enhance Compatibility With Mod Agility", because GenerateConfigKey
            // splits at each capital.
            EnhanceCompatibilityWithModAgility = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(EnhanceCompatibilityWithModAgility)),
                true,
                new ConfigDescription("Enhance compatibility with the Agility mod by invalidating the jump force modifier from that mod. Without this option enabled, double jump will not work. Disable in case of issues.", null, IsAdminOnly));

            EnhanceCompatibilityWithModWarfare = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(EnhanceCompatibilityWithModWarfare)),
                true,
                new ConfigDescription("Enhance compatibility with the Warfare mod by rebalancing some overpowered special attacks from that mod, so that they do not make AoE abilities from Norse demigods practically obsolete. Disable in case of issues.", null, IsAdminOnly));

            // Off by default, as is the merchant variant below.
            FindClosestBosses = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(FindClosestBosses)),
                false,
                new ConfigDescription("Pins the closest bosses on the map on spawn (only up to Yagluth).", null, IsAdminOnly));

            FindClosestMerchants = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(FindClosestMerchants)),
                false,
                new ConfigDescription("Pins the closest merchants on the map on spawn.", null, IsAdminOnly));

            // Defaults to false, while the resource protection below defaults to true.
            ProtectPiecesCoveredByWard = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(ProtectPiecesCoveredByWard)),
                false,
                new ConfigDescription("Prevent damage caused by players to pieces (buildings) protected by a ward.", null, IsAdminOnly));

            ProtectResourcesFromCollateralDamage = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(ProtectResourcesFromCollateralDamage)),
                true,
                new ConfigDescription("Prevent unintended damage to resources (such as trees and ores) caused by special sources (such as abilities with a large radius) under certain circumstances, such as when being targeted by a close enemy.", null, IsAdminOnly));

            // Defaults to an empty string. Order -3 and TextAreaDrawer give it the same multi-line
            // editing as the exempt-creature list.
            DisabledDemigodsList = config.Bind(
                "(General)",
                GenerateConfigKey(nameof(DisabledDemigodsList)),
                string.Empty,
                new ConfigDescription("English names of disabled demigods separated by commas (e.g., 'Fenrir,Thor').", null, new ConfigurationManagerAttributes { IsAdminOnly = true, Order = -3, CustomDrawer = TextAreaDrawer }
                ));
            /* End of general configs */

            /* Start of hotkeys configs*/
            HotkeyAbilityA = config.Bind(
                "(Hotkeys)",
                GenerateConfigKey(nameof(HotkeyAbilityA)),
                new KeyboardShortcut(KeyCode.Mouse4),
                "Hotkey for the primary ability. Examples: Mouse 0, Mouse 1, Q, C, LeftShift + Q, LeftShift + Alpha1. It is recommended that you use a configuration manager mod to easily change the hotkey in-game.");

            // Hotkeys are BepInEx KeyboardShortcut values, a main key plus optional modifiers such
            // as LeftShift. Every hotkey uses the plain string-description overload, so none is
            // admin-only.
            HotkeyAbilityB = config.Bind(
                "(Hotkeys)",
                GenerateConfigKey(nameof(HotkeyAbilityB)),
                new KeyboardShortcut(KeyCode.Mouse3),
                "Hotkey for the secondary ability. Examples: Mouse 0, Mouse 1, Q, C, LeftShift + Q, LeftShift + Alpha1. It is recommended that you use a configuration manager mod to easily change the hotkey in-game.");

            // Defaults to KeyCode.None, so this shortcut has no key bound unless the user sets
            // one.
            HotkeyAbilityC = config.Bind(
                "(Hotkeys)",
                GenerateConfigKey(nameof(HotkeyAbilityC)),
                new KeyboardShortcut(KeyCode.None),
                "Hotkey for the tertiary ability. If none, the default hotkey will be set to 'Hotkey Ability A' + Blocking. It is recommended that you use a configuration manager mod to easily change the hotkey in-game.");

            // Also defaults to KeyCode.None, like the tertiary hotkey.
            HotkeyAbilityD = config.Bind(
                "(Hotkeys)",
                GenerateConfigKey(nameof(HotkeyAbilityD)),
                new KeyboardShortcut(KeyCode.None),
                "Hotkey for the quaternary ability. If none, the default hotkey will be set to 'Hotkey Ability B' + Blocking. It is recommended that you use a configuration manager mod to easily change the hotkey in-game.");

            // Defaults to the P key; this hotkey is separate from EnableTeleportAbility below.
            HotkeyAbilityTeleport = config.Bind(
                "(Hotkeys)",
                GenerateConfigKey(nameof(HotkeyAbilityTeleport)),
                new KeyboardShortcut(KeyCode.P),
                "Hotkey for the teleport ability. Examples: Mouse 0, Mouse 1, Q, C, LeftShift + Q, LeftShift + Alpha1. It is recommended that you use a configuration manager mod to easily change the hotkey in-game.");

            // Defaults to LeftAlt.
            HotkeyIgnoreSpecialAttack = config.Bind(
                "(Hotkeys)",
                GenerateConfigKey(nameof(HotkeyIgnoreSpecialAttack)),
                new KeyboardShortcut(KeyCode.LeftAlt),
                "Hotkey used to ignore the demigod's special attack, performing the original (game default) special attack instead. It is recommended that you use a configuration manager mod to easily change the hotkey in-game.");
            /* End of hotkey configs */

            /* Start of special configs */
            SpecialAttackSpeedModifier = config.Bind(
                "(Special Modifiers)",
                GenerateConfigKey(nameof(SpecialAttackSpeedModifier), "%"),
                100,
                new ConfigDescription("Modifier, as a percentage, to the attack speed increased by special sources from this mod (such as attributes). Does not affect punches or custom ability animation speeds.", new AcceptableValueRange<int>(0, 300), IsAdminOnly
                ));

            // The range 0–1000 allows up to ten times the mod's own damage, and 0 is allowed.
            SpecialDamageModifier = config.Bind(
                "(Special Modifiers)",
                GenerateConfigKey(nameof(SpecialDamageModifier), "%"),
                100,
                new ConfigDescription("Modifier, as a percentage, to the damage caused by special sources from this mod (such as abilities or attributes).", new AcceptableValueRange<int>(0, 1000), IsAdminOnly
                ));

            // The only modifier here with a getter in this class, which divides by 100f: 100 gives
            // 1.0 and 250 gives 2.5.
            SpecialDamageToResourcesModifier = config.Bind(
                "(Special Modifiers)",
                GenerateConfigKey(nameof(SpecialDamageToResourcesModifier), "%"),
                100,
                new ConfigDescription("Modifier, as a percentage, to the damage to resources (such as trees and ores) caused by special sources from this mod (such as abilities).", new AcceptableValueRange<int>(0, 500), IsAdminOnly
                ));

            // Shares the 0–1000 range of the damage modifier; the other modifiers in this section
            // stop at 300 or 500.
            SpecialHealingModifier = config.Bind(
                "(Special Modifiers)",
                GenerateConfigKey(nameof(SpecialHealingModifier), "%"),
                100,
                new ConfigDescription("Modifier, as a percentage, to healing from this mod, including abilities, attributes and summoned creatures. Applied after healing caps; only the bonus portion of food regeneration is modified.", new AcceptableValueRange<int>(0, 1000), IsAdminOnly
                ));

            // The key becomes "Special Jump Force Modifier (%)"; the range is 0–300.
            SpecialJumpForceModifier = config.Bind(
                "(Special Modifiers)",
                GenerateConfigKey(nameof(SpecialJumpForceModifier), "%"),
                100,
                new ConfigDescription("Modifier, as a percentage, to the jump force increased by special sources from this mod (such as attributes).", new AcceptableValueRange<int>(0, 300), IsAdminOnly
                ));

            // Also limited to 0–300, like the attack speed and jump force modifiers.
            SpecialMovementSpeedModifier = config.Bind(
                "(Special Modifiers)",
                GenerateConfigKey(nameof(SpecialMovementSpeedModifier), "%"),
                100,
                new ConfigDescription("Modifier, as a percentage, to the movement speed increased by special sources from this mod (such as attributes).", new AcceptableValueRange<int>(0, 300), IsAdminOnly
                ));
            /* End of special configs */

            /* Start of combat configs */
            EnablePvpForAbilities = config.Bind(
                "Combat",
                GenerateConfigKey(nameof(EnablePvpForAbilities)),
                true,
                new ConfigDescription("Offensive abilities will be taken into account in player-versus-player (PvP) combat.", null, IsAdminOnly));

            // Bound with a plain string description, so it is not tagged admin-only, and neither
            // is the pickaxe entry below.
            EnemiesIgnoreChopDamage = config.Bind(
                "Combat",
                GenerateConfigKey(nameof(EnemiesIgnoreChopDamage)),
                true,
                "Any enemy hit by a demigod will start ignoring chop damage until dead. This will prevent enemies that are weak against this damage type from being obliterated by certain abilities that are also used to damage and gather resources.");

            EnemiesIgnorePickaxeDamage = config.Bind(
                "Combat",
                GenerateConfigKey(nameof(EnemiesIgnorePickaxeDamage)),
                true,
                "Any enemy hit by a demigod will start ignoring pickaxe damage until dead. This will prevent enemies that are weak against this damage type from being obliterated by certain abilities that are also used to damage and gather resources.");

            // Defaults to 50. Following the entry's own example, a value of 20 means companions
            // take a fifth of the damage a boss deals.
            FollowerDamageFromBossModifier = config.Bind(
                "Combat",
                GenerateConfigKey(nameof(FollowerDamageFromBossModifier), "%"),
                50,
                new ConfigDescription("Determines the damage, as a percentage, a summoned companion would take from a boss. A value of '100%' would mean no changes to the damage taken, whereas a value of '20%' would mean an 80% reduction to the damage taken.", new AcceptableValueRange<int>(0, 500), IsAdminOnly
                ));
            /* End of combat configs */

            /* Start of energy configs */
            EnergyAtBaseLevel = config.Bind(
                "Energy",
                GenerateConfigKey(nameof(EnergyAtBaseLevel)),
                2,
                new ConfigDescription("Determines the maximum energy the player will have at demigod skill level zero.", new AcceptableValueRange<int>(0, 100), IsAdminOnly
                ));

            // The default is 12, against 2 at base level; the two energy entries are bound
            // independently, each with a range of 0–100.
            EnergyAtMaxLevel = config.Bind(
                "Energy",
                GenerateConfigKey(nameof(EnergyAtMaxLevel)),
                12,
                new ConfigDescription("Determines the maximum energy the player will have at the maximum demigod skill level.", new AcceptableValueRange<int>(0, 100), IsAdminOnly
                ));

            // The unit "seconds" makes the key "Energy Regeneration Period (seconds)". The range
            // includes 0, which the description defines as switching regeneration off.
            EnergyRegenerationPeriod = config.Bind(
                "Energy",
                GenerateConfigKey(nameof(EnergyRegenerationPeriod), "seconds"),
                10,
                new ConfigDescription("Determines how often, in seconds, one energy point is passively regenerated. Enter '0' in order to disable this feature.", new AcceptableValueRange<int>(0, 600), IsAdminOnly
                ));
            /* End of energy configs */

            /* Start of enhanced armor set: berserker configs */
            BerserkerArmorSetGrantedArmor = config.Bind(
                "Enhanced Armor Set Berserker",
                GenerateConfigKey(nameof(BerserkerArmorSetGrantedArmor)),
                12,
                new ConfigDescription("Provides additional armor to Fenrir when wearing the full set.", new AcceptableValueRange<int>(0, 500), IsAdminOnly
                ));
            /* End of enhanced armor set: berserker configs */

            /* Start of enhanced armor set: fenris configs */
            FenrisArmorBonusMovementSpeed = config.Bind(
                "Enhanced Armor Set Fenris",
                GenerateConfigKey(nameof(FenrisArmorBonusMovementSpeed), "%"),
                5,
                new ConfigDescription("Determines the additional movement speed granted by a single armor piece (excluding the helmet). Default game value = 3% per piece (including the helmet).", new AcceptableValueRange<int>(0, 100), IsAdminOnly
                ));

            // The key becomes "Fenris Armor Set Granted Armor"; it shares the 0–500 range of the
            // Berserker set entry.
            FenrisArmorSetGrantedArmor = config.Bind(
                "Enhanced Armor Set Fenris",
                GenerateConfigKey(nameof(FenrisArmorSetGrantedArmor)),
                18,
                new ConfigDescription("Provides additional armor to Fenrir when wearing the full set.", new AcceptableValueRange<int>(0, 500), IsAdminOnly
                ));
            /* End of enhanced armor set: fenris configs */

            /* Start of enhanced megingjord configs */
            InfusedMegingjordCostItemName = config.Bind(
                "Enhanced Megingjord",
                GenerateConfigKey(nameof(InfusedMegingjordCostItemName)),
                "Thunderstone",
                new ConfigDescription("The name of the required item to forge an Infused Megingjord.", null, IsAdminOnly
                ));

            // The minimum is 1, so the forging cost can never be zero items.
            InfusedMegingjordCostItemQuantity = config.Bind(
                "Enhanced Megingjord",
                GenerateConfigKey(nameof(InfusedMegingjordCostItemQuantity)),
                20,
                new ConfigDescription("The quantity of the item required to forge an Infused Megingjord.", new AcceptableValueRange<int>(1, 500), IsAdminOnly
                ));

            // Extra energy is an integer from 0 to 100, the same range as the base and maximum
            // energy entries.
            InfusedMegingjordIncreasedEnergy = config.Bind(
                "Enhanced Megingjord",
                GenerateConfigKey(nameof(InfusedMegingjordIncreasedEnergy)),
                3,
                new ConfigDescription("The amount of extra energy the wearer of an Infused Megingjord will have.", new AcceptableValueRange<int>(0, 100), IsAdminOnly
                ));

            // Allows up to 2000 extra carry weight.
            InfusedMegingjordIncreasedMaxWeight = config.Bind(
                "Enhanced Megingjord",
                GenerateConfigKey(nameof(InfusedMegingjordIncreasedMaxWeight)),
                300,
                new ConfigDescription("The amount of extra weight the wearer of an Infused Megingjord will be able to carry.", new AcceptableValueRange<int>(0, 2000), IsAdminOnly
                ));
            /* End of enhanced megingjord configs */

            /* Start of harpoon fishing configs */
            EnableHarpoonFishing = config.Bind(
                "Harpoon Fishing",
                GenerateConfigKey(nameof(EnableHarpoonFishing)),
                true,
                new ConfigDescription("Enables fishing with an Abyssal harpoon.", null, IsAdminOnly
                ));

            // Limited to 1–5 upgrade levels.
            HarpoonMaxQuality = config.Bind(
                "Harpoon Fishing",
                GenerateConfigKey(nameof(HarpoonMaxQuality)),
                3,
                new ConfigDescription("Abyssal harpoon's max quality, which can be upgraded at the crafting station. Game default value = 1.", new AcceptableValueRange<int>(1, 5), IsAdminOnly
                ));

            // The only float entry in this class; AcceptableValueRange<float> caps it at 0.5.
            HarpoonProjectileCollisionRadius = config.Bind(
                "Harpoon Fishing",
                GenerateConfigKey(nameof(HarpoonProjectileCollisionRadius)),
                0.3f,
                new ConfigDescription("Base collision radius of the Abyssal harpoon's projectile, making it easier to catch fish. Game default value = 0.", new AcceptableValueRange<float>(0f, 0.5f), IsAdminOnly
                ));

            // The range starts at 1, so an upgrade always costs some chitin.
            HarpoonUpgradeChitinPerLevel = config.Bind(
                "Harpoon Fishing",
                GenerateConfigKey(nameof(HarpoonUpgradeChitinPerLevel)),
                15,
                new ConfigDescription("Chitin required to upgrade an Abyssal harpoon. The amount doubles with every upgrade. Game default value = 0.", new AcceptableValueRange<int>(1, 500), IsAdminOnly
                ));

            // Unlike the chitin cost above, 0 is allowed here.
            HarpoonUpgradeDurabilityPerLevel = config.Bind(
                "Harpoon Fishing",
                GenerateConfigKey(nameof(HarpoonUpgradeDurabilityPerLevel)),
                25,
                new ConfigDescription("Abyssal harpoon's durability increase per upgrade. Game default value = 0.", new AcceptableValueRange<int>(0, 500), IsAdminOnly
                ));
            /* End of harpoon fishing configs */

            /* Start of honey configs */
            IgnoreBeehiveProximityCheck = config.Bind(
                "Honey",
                GenerateConfigKey(nameof(IgnoreBeehiveProximityCheck)),
                false,
                new ConfigDescription("Ignore beehive proximity check, meaning bees will not require any extra space to be happy. Disable in case of issues.", null, IsAdminOnly));

            // Limited to 1–50, so a beehive can always hold at least one unit of honey.
            MaxHoneyProducedByBeehive = config.Bind(
                "Honey",
                GenerateConfigKey(nameof(MaxHoneyProducedByBeehive)),
                4,
                new ConfigDescription("Determines the maximum amount of honey a beehive can produce before it becomes full. Default game value = 4.", new AcceptableValueRange<int>(1, 50), IsAdminOnly
                ));

            // A whole-number chance from 0 to 100, and 0 is the default.
            QueenBeeSpawnChance = config.Bind(
                "Honey",
                GenerateConfigKey(nameof(QueenBeeSpawnChance), "%"),
                0,
                new ConfigDescription("Determines the chance, as a percentage, of spawning a queen bee per honey extracted from a beehive. Default game value = 0%.", new AcceptableValueRange<int>(0, 100), IsAdminOnly
                ));
            /* End of honey configs */

            /* Start of merchant configs */
            EnableCustomMerchantItems = config.Bind(
                "Merchant",
                GenerateConfigKey(nameof(EnableCustomMerchantItems)),
                false,
                new ConfigDescription("Enables the selling of additional items by the merchant (Haldor).", null, SetOrder(1)));

            // The range includes 0, which the description defines as not selling the item.
            AbyssalHarpoonPrice = config.Bind(
                "Merchant",
                GenerateConfigKey(nameof(AbyssalHarpoonPrice)),
                350,
                new ConfigDescription("Number of coins required to buy an Abyssal Harpoon from the merchant. Enter '0' to disable trading this item.", new AcceptableValueRange<int>(0, 10000), IsAdminOnly
                ));

            // Uses the same 0–10000 coin range as the harpoon price, and 0 likewise turns off
            // selling.
            QueenBeePrice = config.Bind(
                "Merchant",
                GenerateConfigKey(nameof(QueenBeePrice)),
                150,
                new ConfigDescription("Number of coins required to buy a queen bee from the merchant. Enter '0' to disable trading this item.", new AcceptableValueRange<int>(0, 10000), IsAdminOnly
                ));
            /* End of merchant configs */

            /* Start of runestone configs */
            RunestoneSpawnAtStart = config.Bind(
                "Runestone",
                GenerateConfigKey(nameof(RunestoneSpawnAtStart)),
                true,
                new ConfigDescription("Place a runestone in the player's inventory at the start of the game. If disabled, the player will have to craft the item to pick a demigod.", null, SetOrder(0)));

            // SetOrder(-1) places it below spawn-at-start (0) and above the recipe (-2), so the
            // three Runestone entries keep their declared order. SetOrder's defaults make all
            // three admin-only and not advanced.
            RunestoneConsumable = config.Bind(
                "Runestone",
                GenerateConfigKey(nameof(RunestoneConsumable)),
                false,
                new ConfigDescription("Consume runestone when used.", null, SetOrder(-1)));
            
            // Stored as a "prefab:quantity" list in one string; this class does not parse it.
            RunestoneCraftingRecipe = config.Bind(
                "Runestone",
                GenerateConfigKey(nameof(RunestoneCraftingRecipe)),
                "Stone:1,Resin:1",
                new ConfigDescription("Resources and amounts required for crafting a runestone. Format: prefab1:quantity1,prefab2:quantity2,(...)", null, SetOrder(-2)));
            /* End of runestone configs */

            /* Start of skills configs */
            SkillDemigodExperienceModifier = config.Bind(
                "Skills",
                GenerateConfigKey(nameof(SkillDemigodExperienceModifier), "%"),
                100,
                new ConfigDescription("Modifier, as a percentage, to demigod skill points gained overall.", new AcceptableValueRange<int>(0, 1000), SetOrder(1)));

            // Turns the per-boss cap entries generated from SkillDemigodCapSettings on or off.
            EnableSkillDemigodCap = config.Bind(
                "Skills",
                GenerateConfigKey(nameof(EnableSkillDemigodCap)),
                true,
                new ConfigDescription("The demigod skill is capped based on the highest-level defeated boss.", null, IsAdminOnly));

            // Off by default; LevelsLostOnDeath below sets how many levels are lost when it is on.
            EnableSkillLossOnDeath = config.Bind(
                "Skills",
                GenerateConfigKey(nameof(EnableSkillLossOnDeath)),
                false,
                new ConfigDescription("Enable loss of the demigod skill (level) on death.", null, IsAdminOnly));

            // Ranges from 0 to 100 levels, and the default is 5.
            LevelsLostOnDeath = config.Bind(
                "Skills",
                GenerateConfigKey(nameof(LevelsLostOnDeath)),
                5,
                new ConfigDescription("Demigod skill levels lost on death.", new AcceptableValueRange<int>(0, 100), IsAdminOnly
                ));

            // The only entry here that sets ShowRangeAsPercent to false, so ConfigurationManager
            // is told not to show its 0–100 range as a percentage.
            LevelsLostWhenSwitchingDemigod = config.Bind(
                "Skills",
                GenerateConfigKey(nameof(LevelsLostWhenSwitchingDemigod)),
                5,
                new ConfigDescription("Demigod skill levels lost when switching demigods. Applies independently of skill loss on death.", new AcceptableValueRange<int>(0, 100), new ConfigurationManagerAttributes { IsAdminOnly = true, ShowRangeAsPercent = false }
                ));

            /* Skill demigod caps */
            for (int i = 0; i < SkillDemigodCapSettings.Length; i++)
            {
                // The order for row i is -(i+1): "None" gets -1, "Eikthyr" -2 and so on to "The
                // Queen" at -7. The caps therefore sort after the earlier Skills entries, whose
                // orders are 1 or unset, and keep the table's order.
                SkillDemigodCap.Add(GenerateDemigodSkillCapConfigEntry(config, SkillDemigodCapSettings[i], (-1*i)-1));
            }
            /* End of skills configs */

            /* Start of teleportation configs */
            EnableTeleportAbility = config.Bind(
                "Teleportation",
                GenerateConfigKey(nameof(EnableTeleportAbility)),
                true,
                new ConfigDescription("Enables the teleport ability for all demigods. Can be used to teleport the player to bed, and back to the location saved before teleporting to bed.", null, IsAdminOnly));

            IgnoreNonTeleportableItems = config.Bind(
                "Teleportation",
                GenerateConfigKey(nameof(IgnoreNonTeleportableItems)),
                false,
                new ConfigDescription("Ignore non-teleportable items such as ore, allowing them to be carried over. This setting has no effect if neither world modifiers nor other mods restrict teleportation.", null, IsAdminOnly));
            /* End of teleportation configs */

            /* Start of other setup actions */
            // Setup whitelist/blacklist collections based on those configs
            WeakerCreaturesListSettingChanged(null, null);
            // These direct calls fill both parsed lists from the values just loaded. The listeners
            // are attached only at the end of setup, so without these calls the lists would stay
            // null until the first edit.
            DisabledDemigodsSettingChanged(null, null);

            // Ability configs
            CustomUI.SetupConfigs(config, "User Interface");

            // Gets all entities with a SetupConfigs method and calls them to be initialized
            foreach (var entity in GetEntities())
                entity.GetMethod("SetupConfigs", BindingFlags.NonPublic | BindingFlags.Static).Invoke(entity, new object[] { config, GenerateConfigKey(entity.Name) });

            // Checks if the settings should be automatically updated in case of a mod update
            if (AutomaticallyUpdateConfigs.Value && ModVersion.Value != CurrentConfigVersion)
                ResetMainSettings();

            // Runs whether or not a reset happened, so a version is recorded even while automatic
            // updating is off. Turning updating on later does not reset for a version that has
            // already been stored.
            ModVersion.Value = CurrentConfigVersion;

            // Event listeners
            WorldCreaturesExempt.SettingChanged += WeakerCreaturesListSettingChanged;
            // Re-parses DisabledDemigodsListNames whenever the entry's value changes after setup.
            DisabledDemigodsList.SettingChanged += DisabledDemigodsSettingChanged;
            config.SettingChanged += Config_SettingChanged;
            /* End of other setup actions */
        }

        // Event listener to process list of weaker creatures
        static void WeakerCreaturesListSettingChanged(object sender, EventArgs e)
        {
            // Helper.StringToList fills the list through ref and returns success as a bool. On
            // failure only an error is logged, because this method does not clear or replace the
            // list itself. Sender and args are not used, which is why SetupConfigs can pass null,
            // null.
            if (!Helper.StringToList(WorldCreaturesExempt.Value, ref ExemptWorldCreaturesListPrefabs))
                Logger.LogError($"Could not parse config entry '{nameof(WorldCreaturesExempt)}'.");
            else
                Logger.LogInfo($"Config entry '{nameof(WorldCreaturesExempt)}' parsed successfully.");
        }

        // Event listener to process list of disabled demigods
        static void DisabledDemigodsSettingChanged(object sender, EventArgs e)
        {
            // Follows the same parse-and-log pattern as the creature list, writing into
            // DisabledDemigodsListNames.
            if (!Helper.StringToList(DisabledDemigodsList.Value, ref DisabledDemigodsListNames))
                Logger.LogError($"Could not parse config entry '{nameof(DisabledDemigodsList)}'.");
            else
                Logger.LogInfo($"Config entry '{nameof(DisabledDemigodsList)}' parsed successfully.");
        }

        // Get all entities (abilities, demigods and attributes) using reflection
        public static Type[] GetEntities()
        {
            // Keeps top-level classes whose namespace equals one of three exact strings, so nested
            // classes and classes in deeper namespaces are left out. Each returned type must
            // declare a non-public static SetupConfigs(ConfigFile, string), because SetupConfigs
            // looks it up by name and invokes it directly. Its static ConfigEntry fields are what
            // ResetMainSettings scans.
            return Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && !t.IsNested && (t.Namespace == "NorseDemigods.Abilities" || t.Namespace == "NorseDemigods.Attributes" || t.Namespace == "NorseDemigods.Demigods")).ToArray();
        }

        // Generates a better looking config key and optionally adds a measurement unit
        public static string GenerateConfigKey(string key)
        {
            // Forwards with a null unit, which adds no suffix.
            return GenerateConfigKey(key, null);
        }
        /// <summary>
        /// Also builds the section names of entity entries, since SetupConfigs passes
        /// GenerateConfigKey(entity.Name) as the second argument to each entity's SetupConfigs.
        /// </summary>
        public static string GenerateConfigKey(string key, string unit)
        {
            // Puts a space before every uppercase letter and trims the space added before the
            // first one. For example, "HotkeyAbilityA" becomes "Hotkey Ability A", and consecutive
            // capitals are split letter by letter.
            key = string.Concat(key.Select(x => Char.IsUpper(x) ? " " + x : x.ToString())).TrimStart(' ');

            // A null or empty unit leaves the key without parentheses; "seconds" turns "Energy
            // Regeneration Period" into "Energy Regeneration Period (seconds)".
            if (!string.IsNullOrEmpty(unit))
                key += $" ({unit})";
                
            return key;
        }

        // Generates skill demigod cap config entries dynamically
        public static ConfigEntry<int> GenerateDemigodSkillCapConfigEntry(ConfigFile config, SkillDemigodCapStruct skillDemigodCapSetting, int order)
        {
            // Spaces are stripped before re-spacing because a kept space would be followed by
            // another one inserted before the next capital. "The Queen" would become "The  Queen",
            // whereas stripping gives "Skill Demigod Cap The Queen".
            return config.Bind(
                "Skills",
                $"Skill Demigod Cap {GenerateConfigKey(skillDemigodCapSetting.BossName.Replace(" ", ""))}",
                skillDemigodCapSetting.SkillCap,
                new ConfigDescription($"Caps the demigod skill at the given level based on the highest-level boss defeated. Enter '0' to remove the cap.", new AcceptableValueRange<int>(0, 100), SetOrder(order)));
        }

        // Sets an order number to an entry so that it can be sorted in a certain way in the configuration manager (order numbers) without any conflicts
        public static ConfigurationManagerAttributes SetOrder(int order, bool isAdvanced = false, bool isAdminOnly = true)
        {
            // With the defaults every entry made this way is admin-only and not advanced, and none
            // of the calls in this class pass the optional arguments.
            return new ConfigurationManagerAttributes { Order = order, IsAdvanced = isAdvanced, IsAdminOnly = isAdminOnly };
        }

        // Resets settings that are not configurable in-game (IsAdvanced = true = advanced setting)
        // Only runs when auto update configs is enabled and the game detects a new mod version
        public static void ResetMainSettings()
        {
            // Goes through all entities
            foreach (var entity in GetEntities())
            {
                // Gets all static fields with config entries from each entity
                foreach (var field in entity.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                {
                    // A ConfigEntry<T> field has the type name "ConfigEntry`1", so this substring
                    // test matches every entry whatever T is and skips other static fields.
                    if (!field.FieldType.Name.Contains("ConfigEntry"))
                        continue;

                    // The field is static, so the target argument is ignored. The entry must
                    // already be bound by the entity's SetupConfigs, or GetType on null throws,
                    // which is why SetupConfigs runs entity setup before this reset.
                    var fieldValue = field.GetValue(entity);
                    // Description is read through reflection because T differs from field to
                    // field. The first tag whose exact type is ConfigurationManagerAttributes is
                    // taken, giving null when the entry has none.
                    var csa = (ConfigurationManagerAttributes)((ConfigDescription)fieldValue.GetType().GetProperty("Description", BindingFlags.Public | BindingFlags.Instance).GetValue(fieldValue)).Tags.FirstOrDefault(x => x.GetType() == typeof(ConfigurationManagerAttributes));
                    // IsAdvanced must be exactly true, so entries where it is false or unset keep
                    // their stored values. Value is set to DefaultValue through the entry's own
                    // setter, so the entry raises its change event like a user edit.
                    if (csa != null && csa.IsAdvanced == true)
                        fieldValue.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance).SetValue(fieldValue, fieldValue.GetType().GetProperty("DefaultValue", BindingFlags.Public | BindingFlags.Instance).GetValue(fieldValue));
                }
            }
        }

        // Custom drawer to allow the use of a textarea
        public static void TextAreaDrawer(ConfigEntryBase entry)
        {
            GUILayout.ExpandHeight(true);
            GUILayout.ExpandWidth(true);
            // Casts BoxedValue to string, so this drawer suits only string entries such as the two
            // list entries. Writing the text area's result back on every GUI pass is what stores
            // the user's edits.
            entry.BoxedValue = GUILayout.TextArea((string)entry.BoxedValue, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
        }

        // Getter for special damage to resources modifier (as a percentage)
        public static float GetSpecialDamageToResourcesModifier()
        {
            // Divides by 100f to get a percentage number (e.g., 100% becomes 1.0f)
            return Configs.SpecialDamageToResourcesModifier.Value / 100f;
        }

        // Event listener for setting changes
        private static void Config_SettingChanged(object sender, SettingChangedEventArgs e)
        {
        }
    }
}
