/*
 * Hooks a demigod gameplay layer into the game through a BepInEx plugin and a large set of Harmony
 * patches. Awake reads the configuration and, only when the mod is enabled, registers console
 * commands, animation speed handlers, resources and Jotunn manager events, then applies every
 * patch class in this assembly. The Jotunn events add localization, the Demigod skill, custom
 * items, consumables read from Consumables.json, and creatures; the item and creature handlers
 * unsubscribe after their first run. The patches look up the player's Demigod component,
 * attributes and abilities through Helper and adjust damage, armor, stats, attacks, animations,
 * status effects, drops and items, sharing static state such as Instance, Localization and the
 * cached trade items.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using NorseDemigods.StatusEffects;
using SimpleJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static NorseDemigods.Abilities.AbilityBomb;

namespace NorseDemigods
{
    /// <summary>
    /// Jotunn's network check requires every client and the server to run this mod with versions
    /// that agree at least up to the minor number. The Jotunn dependency makes BepInEx load Jotunn
    /// before this plugin, so its managers exist when Awake subscribes to them.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class NorseDemigods : BaseUnityPlugin
    {
        // Mod general
        public const string PluginGUID = "NorseDemigods";
        /// <summary>
        /// Also used as the tutorial entry's name and label, so ShowTutorial in the spawn patch
        /// finds the entry by this same value.
        /// </summary>
        public const string PluginName = "NorseDemigods";
        public const string PluginVersion = "1.8.0";
        /// <summary>
        /// Key in Player.m_customData under which the demigod's ZPackage is stored as a base64
        /// string on save and read back on load; changing it would orphan existing saved data.
        /// </summary>
        public const string PlayerCustomDataKey = "NorseDemigod";
        /// <summary>
        /// Set as the first step of Awake. The static patch classes reach the Harmony instance and
        /// the registered skill type through it, so it must be assigned before any patch runs.
        /// </summary>
        public static NorseDemigods Instance;
        /// <summary>
        /// Created when the class is first initialized, before Awake runs. Every TryTranslate call
        /// in the patches goes through this Jotunn localization object.
        /// </summary>
        public static CustomLocalization Localization = LocalizationManager.Instance.GetLocalization();
        /// <summary>
        /// Localization version encoded as hundreds, tens and units. It stays at 100 unless a valid
        /// three-part $localization_version string is parsed in OnLocalizationLoaded.
        /// </summary>
        public static int LocalizationVersion = 100;
        /// <summary>
        /// Both trade items are built once on first use in the trader patch, so the same instance
        /// is reused and the trader list's Contains check can recognise it and avoid duplicates.
        /// </summary>
        public static Trader.TradeItem TradeItemQueenBee;
        public static Trader.TradeItem TradeItemSpearChitin;
        public bool InfiniteEnergy;
        public bool NoAbilityCooldown;
        /// <summary>
        /// Zero until OnLocalizationLoaded registers the skill. That zero check is the only thing
        /// that keeps the skill from being registered a second time on a later localization event.
        /// </summary>
        public Skills.SkillType SkillDemigod;

        // Harmony
        public Harmony MyHarmony;

        /// <summary>
        /// Initializes the mod by setting up configs, registering consoles,
        /// registering events and applying Harmony patches, all according to
        /// plugin configurations that can differ from one player to another.
        /// </summary>
        void Awake()
        {
            // Assigned before anything else because nested patch classes and the Jump unpatching
            // step read the plugin through Instance.
            Instance = this;

            // Setup and start to setup some configurations
            Configs.SetupConfigs(Config);
            // When the mod is disabled nothing below runs: no commands, events, resources or
            // patches, and MyHarmony stays null.
            if (Configs.EnableMod.Value)
            {
                // Commands and animation speed handlers are set up and resources loaded
                // immediately; the manager events subscribed below fire later, once Jotunn has the
                // relevant game data ready.
                SetupConsoleCommands();
                SetupAnimationSpeedManager();
                Resources.LoadResources();

                // Events subscription
                LocalizationManager.OnLocalizationAdded += OnLocalizationLoaded;
                // AddCustomItems and AddCustomCreatures unsubscribe themselves after one run. The
                // localization, GUI and piece handlers stay subscribed and run each time their
                // event is raised.
                GUIManager.OnCustomGUIAvailable += AddCustomUserInterface;
                PrefabManager.OnVanillaPrefabsAvailable += AddCustomItems;
                PieceManager.OnPiecesRegistered += CacheAndCustomizePieces;
                CreatureManager.OnVanillaCreaturesAvailable += AddCustomCreatures;

                // Patch the assigned methods on this Mod's assembly and enable other mods to compatibly follow suit
                MyHarmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), PluginGUID);
            }
        }

        /// <summary>
        /// Patches applied are removed. This makes the configs effect as consistent as possible
        /// since you revert the net state the game was in before the mod modified it.
        /// </summary>
        private void OnDestroy()
        {
            // Null-conditional because MyHarmony is only created when the mod is enabled.
            // UnpatchSelf removes only patches registered under this plugin's Harmony id.
            MyHarmony?.UnpatchSelf();
        }

        /// <summary>
        /// Registers console commands and their effects. They are called 'commands' but these
        /// are actually classes that extend Jotunn.Entities.ConsoleCommand in which some properties
        /// are used to define the command, like the already spoiled command name and some other options.
        /// </summary>
        private void SetupConsoleCommands()
        {
            // Dynamically find console command classes in the Console namespace and register them
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.Namespace == "NorseDemigods.Console").ToArray())
            {
                // Every class in the NorseDemigods.Console namespace must derive from
                // ConsoleCommand and have a public parameterless constructor; otherwise
                // CreateInstance or the cast throws and registration stops at that class.
                ConsoleCommand cc = (ConsoleCommand)Activator.CreateInstance(t);
                CommandManager.Instance.AddConsoleCommand(cc);
            }
            // Logged after the loop, so it only appears once every command class was instantiated
            // and added.
            Jotunn.Logger.LogInfo("Console commands loaded successfully.");
        }

        /// <summary>
        /// Registers handlers in a manager so that optional dependencies like 'Animation Speed Manager' are
        /// automatically called so that the attack animations are always in sync with the current attack speed.
        /// If this step would not be here, attacking animations would not be as fast as they should since many
        /// other modifications are done before the animation starts which would make the dependency be useless.
        /// </summary>
        private void SetupAnimationSpeedManager()
        {
            // Fenring's attack speed when unarmed or with axes (not Jotunn axes) or clubs (not two handed clubs)
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                // Every handler casts to Player and returns the incoming speed untouched for
                // anything else, so creatures are never affected by these multipliers.
                Player player = character as Player;
                // Applies only mid-attack, with the infused hard antlers attribute, a melee weapon
                // that is not the bare-hands item, and never while the electric wings status
                // effect is active; the same wings exclusion appears in every handler below.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeInfusedHardAntlers attribute) && Helper.IsPlayerUsingMeleeWeapon(player) && player.GetCurrentWeapon() != player.m_unarmedWeapon.m_itemData && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    // Speed is scaled by one plus the attribute factor times the shared modifier.
                    // With a factor of 0.2 and a modifier of 1, a speed of 1.0 becomes 1.0 × (0.2
                    // × 1 + 1) = 1.2.
                    return speed * (attribute.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);

            // Valkyrie's attack speed when attacking with polearms
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                // The attribute lookup comes before the weapon checks, so players without eagle
                // agility never read the weapon; a current weapon is required before its skill
                // type is read.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeEagleAgility attribute) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attribute.GetAttackSpeedIncreaseFactorPolearms() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);

            // Valkyrie's attack speed when attacking with one handed swords
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                // One-handed and two-handed swords are told apart by item type, so each size uses
                // its own factor from the same eagle agility attribute.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeEagleAgility attribute) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && player.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attribute.GetAttackSpeedIncreaseFactorOneHanded() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);

            // Valkyrie's attack speed when attacking with two handed swords
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeEagleAgility attribute) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && player.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attribute.GetAttackSpeedIncreaseFactorTwoHanded() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);

            // Lumberjack's attack speed when attacking with axes
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                // Any axe qualifies for the lumberjack bonus, with no check on one or two hands.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeLumberjack attribute) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attribute.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);

            // Raider's attack speed when attacking with polearms or two handed clubs
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                // The weapon is checked once and then branches: polearms and two-handed clubs each
                // get their own factor from the raider attribute, and any other weapon falls
                // through to the unchanged speed.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeRaider attribute) && player.GetCurrentWeapon() != null && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    if (player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms)
                    {
                        return speed * (attribute.GetAttackSpeedIncreaseFactorPolearms() * Helper.GetAttackSpeedModifier() + 1.0f);
                    }
                    else if (player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Clubs && player.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
                    {
                        return speed * (attribute.GetAttackSpeedIncreaseFactorTwoHandedClubs() * Helper.GetAttackSpeedModifier() + 1.0f);
                    }
                }
                return speed;
            }, 400);

            // Thor's attack speed when attacking with two handed weapons
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                // Any two-handed weapon qualifies, whatever its skill type.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeThunderForger attribute) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attribute.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);

            // Water shield attack speed when attacking with pickaxes
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                // Unlike the passive attributes above, water shield and wind aura count only while
                // their Activated flag is set.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeWaterShield attribute) && attribute.Activated && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Pickaxes && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attribute.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);

            // Wind aura attack speed when attacking with axes or pickaxes
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeWindAura attribute) && attribute.Activated && player.GetCurrentWeapon() != null && (player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes || player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Pickaxes) && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attribute.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);

            // Forseti's attack speed when unarmed
            AnimationSpeedManager.Add((Character character, double speed) =>
            {
                Player player = character as Player;
                // This bonus comes from an ability rather than an attribute and requires the
                // ability to be active and a melee weapon, without the bare-hands exclusion used
                // for the antlers.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAbility(player, out AbilityLightningAura attribute) && attribute.IsActive && Helper.IsPlayerUsingMeleeWeapon(player) && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attribute.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1.0f);
                }
                return speed;
            }, 400);
        }

        /// <summary>
        /// Loads or reloads what is necessary when localization data is added to the game.
        /// </summary>
        private void OnLocalizationLoaded()
        {
            // Load localizations manually if something went wrong while populating the root folder files from a Thunderstore package download
            if (Localization.TryTranslate("$demigod_surtr_name").StartsWith("[") && Localization.TryTranslate("$demigod_surtr_name").EndsWith("]"))
            {
                // A translation that comes back wrapped in square brackets is treated as missing,
                // which means the mod's language files were not picked up, so they are read by
                // hand from the mod folder.
                Jotunn.Logger.LogWarning("Could not load localization/translation files. Attempting to load files from the root folder as a workaround due to a bug with the Thunderstore mod manager...");

                // Load localization files somehow
                string[] files = Directory.GetFiles(Helper.GetModFolder(), "*.json");
                // Every .json in the mod folder is a candidate except these three;
                // Consumables.json among them holds the consumable definitions read in
                // AddCustomItems.
                string[] ignoredFiles = new string[] { "manifest.json", "Consumables.json", "SFX.json" };
                foreach (string file in files)
                {
                    // Ignore unecessary files for localization
                    bool foundValidTranslationKey = true;
                    // A match on the end of the path marks the file as ignored; the flag starts
                    // true, so any file absent from the list is kept.
                    foreach (string ignoredFile in ignoredFiles)
                    {
                        if (file.EndsWith(ignoredFile))
                        {
                            foundValidTranslationKey = false;
                            break;
                        }
                    }

                    // Check if contains any valid language key
                    if (foundValidTranslationKey)
                    {
                        // The first Resources.Languages entry whose key followed by a hyphen
                        // appears in the path wins, and the file is added under that entry's
                        // value; a file matching no key is skipped silently.
                        foreach (KeyValuePair<string, string> kvp in Resources.Languages)
                        {
                            if (file.Contains($"{kvp.Key}-"))
                            {
                                Localization.AddJsonFile(kvp.Value, File.ReadAllText(file));
                                Jotunn.Logger.LogInfo($"Loaded localization file: {file} ({kvp.Value})");
                                break;
                            }
                        }
                    }
                }

                // Unfortunate doubling which somehow is needed to fix the bug
                global::Localization instanceLocalization = global::Localization.instance;
                // The translations are also written straight into the game's own Localization
                // instance, English first so it forms the base layer.
                string defaultLanguage = "English";
                foreach (KeyValuePair<string, string> kvp in Localization.GetTranslations(ref defaultLanguage))
                {
                    instanceLocalization.AddWord(kvp.Key, kvp.Value);
                }
                // The language saved in PlayerPrefs, defaulting to English, is applied second so
                // its words replace the English ones just added; for English the second pass is
                // skipped.
                string currentLanguage = PlayerPrefs.GetString("language", "English");
                if (!string.Equals(currentLanguage, "English", StringComparison.Ordinal))
                {
                    foreach (KeyValuePair<string, string> kvp in Localization.GetTranslations(ref currentLanguage))
                    {
                        instanceLocalization.AddWord(kvp.Key, kvp.Value);
                    }
                }
            }
            // Get the localization version from the localizations I set officially even if overriden by other files
            if (!Localization.TryTranslate("$localization_version").StartsWith("[") && !Localization.TryTranslate("$localization_version").EndsWith("]"))
            {
                // The version string must have exactly three dot-separated integers weighted 100,
                // 10 and 1: '1.2.3' gives 100 + 20 + 3 = 123. A part of 10 or more carries into
                // the next place, so '1.10.0' gives 200.
                string[] parts = Localization.TryTranslate("$localization_version").Split('.');
                // A non-numeric part or a part count other than three sets this flag, leaving
                // LocalizationVersion at its previous value.
                bool hadInvalidData = false;
                int customLocalizationVersion = 0;
                if (parts.Length == 3)
                {
                    for (int i = 0; i < parts.Length; ++i)
                    {
                        if (int.TryParse(parts[i], out int number))
                        {
                            // Math.Pow returns a double and Convert.ToInt32 rounds the product
                            // back to an integer; for i = 1 and a part of 2 this adds 2 × 10 = 20.
                            customLocalizationVersion += Convert.ToInt32(number * Math.Pow(10, 2 - i));
                        }
                        else
                        {
                            hadInvalidData = true;
                            break;
                        }
                    }
                }
                else
                {
                    hadInvalidData = true;
                }
                if (!hadInvalidData)
                {
                    LocalizationVersion = customLocalizationVersion;
                }
            }

            // Register the Demigod skill now that the localization is available to the game
            if (SkillDemigod == 0)
            {
                // Registered only while SkillDemigod is still zero, so later localization events
                // do not add it again; the name and description come from the localization loaded
                // just above.
                SkillConfig skillConfig = new SkillConfig();
                skillConfig.Identifier = "Demigod";
                skillConfig.Name = Localization.TryTranslate("$skill_demigod_name");
                skillConfig.Description = Localization.TryTranslate("$skill_demigod_description");
                // The config is a percentage of the normal increase step: 150 becomes a step of
                // 1.5, 50 becomes 0.5.
                skillConfig.IncreaseStep = Configs.SkillDemigodExperienceModifier.Value / 100f;
                // The sprite covers the whole Valkyrie icon texture with its pivot at the
                // bottom-left corner.
                skillConfig.Icon = Sprite.Create(Resources.IconValkyrie, new Rect(0, 0, Resources.IconValkyrie.width, Resources.IconValkyrie.height), Vector2.zero);
                SkillDemigod = SkillManager.Instance.AddSkill(skillConfig);
            }

            // Setup default attributes of all demigods
            if (Demigod.DemigodDefaults == null)
            {
                // Defaults are built only once, guarded by the null check, and only after
                // localization is available.
                Demigod.SetupDefaults();
            }
        }

        /// <summary>
        /// Registers some commonly used panels so that other mods can compatibly
        /// use them to augment information available to the player through the UI
        /// while playing the game.
        /// </summary>
        private void AddCustomUserInterface()
        {
            // Runs each time Jotunn raises the custom GUI event, because this handler is never
            // unsubscribed.
            CustomUI.Awake();
        }

        /// <summary>
        /// Loads custom items from the mod's asset bundle, apply new values to
        /// base game field values, if applicable, and register the custom items
        /// to the game so that they are visible and usable in the game.
        /// </summary>
        private void AddCustomItems()
        {
            // Demigod runestone
            Sprite runestoneIcon = RenderManager.Instance.Render(new RenderManager.RenderRequest(Resources.RuneStone)
            {
                Rotation = RenderManager.IsometricRotation,
                TargetPlugin = Info.Metadata,
                UseCache = true
            });
            // The runestone icon above is rendered from the runestone model with an isometric
            // rotation and cached by Jotunn's render manager, so later renders reuse it.
            ItemConfig runestoneConfig = new ItemConfig();
            runestoneConfig.Name = "$item_demigodrunestone";
            runestoneConfig.Description = "$item_demigodrunestone_description";
            runestoneConfig.Icons = new Sprite[] { runestoneIcon };
            runestoneConfig.Amount = 1;
            // Filled by StringToRecipe when the config string parses; otherwise it stays null and
            // the hard-coded fallback recipe is used instead.
            Dictionary<string, int> runestoneRecipe = null;
            if (Helper.StringToRecipe(Configs.RunestoneCraftingRecipe.Value, ref runestoneRecipe))
            {
                runestoneConfig.Requirements = new RequirementConfig[runestoneRecipe.Count];
                int index = 0;
                foreach (KeyValuePair<string, int> requirement in runestoneRecipe)
                {
                    // Each parsed pair becomes a requirement of that item and amount, with no
                    // extra amount per upgrade level and the recover flag set to true.
                    runestoneConfig.Requirements[index] = new RequirementConfig(requirement.Key, requirement.Value, 0, true);
                    index++;
                }
                Jotunn.Logger.LogInfo("Config entry 'RunestoneCraftingRecipe' parsed successfully.");
            }
            else
            {
                // Fallback used whenever the config string cannot be parsed: one Stone and one
                // Resin.
                runestoneConfig.Requirements = new RequirementConfig[]
                {
                    new RequirementConfig() { Item = "Stone", Amount = 1 },
                    new RequirementConfig() { Item = "Resin", Amount = 1 }
                };
                Jotunn.Logger.LogWarning("Could not parse config entry 'RunestoneCraftingRecipe'. Using fallback recipe.");
            }
            // Cloned from the vanilla Stone prefab, then turned into a misc item that does not
            // stack and weighs 1.
            CustomItem runestoneItem = new CustomItem("DemigodRunestone", "Stone", runestoneConfig);
            runestoneItem.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Misc;
            runestoneItem.ItemDrop.m_itemData.m_shared.m_maxStackSize = 1;
            runestoneItem.ItemDrop.m_itemData.m_shared.m_weight = 1.0f;
            ItemManager.Instance.AddItem(runestoneItem);

            // Infused megingjord
            ItemConfig beltConfig = new ItemConfig();
            beltConfig.Name = "$item_infusedbeltstrength";
            beltConfig.Description = "$item_infusedbeltstrength_description";
            beltConfig.Icons = new Sprite[] { Sprite.Create(Resources.IconInfusedMegingjord, new Rect(0, 0, Resources.IconInfusedMegingjord.width, Resources.IconInfusedMegingjord.height), Vector2.zero) };
            // Crafted at the forge at station level 7 from a vanilla strength belt plus a
            // configurable item and quantity.
            beltConfig.CraftingStation = "forge";
            beltConfig.MinStationLevel = 7;
            beltConfig.Amount = 1;
            beltConfig.Requirements = new RequirementConfig[]
            {
                new RequirementConfig() { Item = "BeltStrength", Amount = 1 },
                new RequirementConfig() { Item = Configs.InfusedMegingjordCostItemName.Value, Amount = Configs.InfusedMegingjordCostItemQuantity.Value }
            };
            CustomItem beltItem = new CustomItem("InfusedBeltStrength", "BeltStrength", beltConfig);
            // A fresh SE_Infused_Belt_Strength instance becomes the equip status effect, so
            // wearing the belt applies it.
            beltItem.ItemDrop.m_itemData.m_shared.m_equipStatusEffect = ScriptableObject.CreateInstance<SE_Infused_Belt_Strength>();
            ItemManager.Instance.AddItem(beltItem);

            // Create demigod consumables through automatic file processing
            string modFolder = Helper.GetModFolder();
            // GetModFolder may return null, in which case no consumables are created and only an
            // error is logged.
            if (modFolder != null)
            {
                string consumablesPath = Path.Combine(modFolder, "Consumables.json");
                if (File.Exists(consumablesPath))
                {
                    // Each entry in Consumables.json becomes one custom item; SimpleJson
                    // deserializes the whole file into a list of CustomConsumable objects.
                    foreach (CustomConsumable consumable in SimpleJson.SimpleJson.DeserializeObject<List<CustomConsumable>>(File.ReadAllText(consumablesPath)))
                    {
                        // ItemIcon must name a public static Texture2D field on Resources; an
                        // unknown name makes GetField return null and this line throws, stopping
                        // the remaining consumables.
                        Texture2D iconTexture = (Texture2D)typeof(Resources).GetField(consumable.ItemIcon, BindingFlags.Static | BindingFlags.Public).GetValue(null);
                        Sprite icon = Sprite.Create(iconTexture, new Rect(0, 0, iconTexture.width, iconTexture.height), Vector2.zero);
                        ItemConfig consumableConfig = new ItemConfig();
                        consumableConfig.Name = consumable.ItemName;
                        // The description token is the name token plus '_description', so the
                        // language files must define both tokens.
                        consumableConfig.Description = consumable.ItemName + "_description";
                        consumableConfig.Icons = new Sprite[] { icon };
                        // The recipe's name and produced item are forced to the consumable's name
                        // token and prefab, so the JSON recipe does not need to repeat them.
                        consumable.Recipe.Name = consumable.ItemName;
                        consumable.Recipe.Item = consumable.Prefab;
                        // The item is cloned from OriginalPrefab under the new Prefab name and
                        // carries its own recipe built from the adjusted recipe config.
                        CustomItem consumableItem = new CustomItem(consumable.Prefab, consumable.OriginalPrefab, consumableConfig) { Recipe = new CustomRecipe(consumable.Recipe) };
                        // Each key must be a public instance field of the item's shared data;
                        // Convert.ChangeType turns the JSON value into the field's type, such as a
                        // JSON number into a float for a float field.
                        foreach (KeyValuePair<string, object> property in consumable.ItemSharedProperties)
                        {
                            FieldInfo fieldInfo = consumableItem.ItemDrop.m_itemData.m_shared.GetType().GetField(property.Key, BindingFlags.Instance | BindingFlags.Public);
                            fieldInfo.SetValue(consumableItem.ItemDrop.m_itemData.m_shared, Convert.ChangeType(property.Value, fieldInfo.FieldType));
                        }
                        // Only entries with ItemCustomData get a consume status effect, set up
                        // from that data; UseItem later inspects it to decide whether the player
                        // may consume the item.
                        if (consumable.ItemCustomData != null)
                        {
                            SE_CustomConsumable consumeStatusEffect = ScriptableObject.CreateInstance<SE_CustomConsumable>();
                            consumeStatusEffect.Setup(consumable.ItemCustomData);
                            consumableItem.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = consumeStatusEffect;
                        }
                        // The item type is forced to Consumable after the property loop, so no
                        // JSON property can change it.
                        consumableItem.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                        ItemManager.Instance.AddItem(consumableItem);
                    }
                }
                else
                {
                    Jotunn.Logger.LogError("Could not find the Consumables.json file. Please ensure that it is located in the same folder as NorseDemigods.dll.");
                }
            }
            else
            {
                Jotunn.Logger.LogError("Could not load custom consumables since the mod directory could not be found.");
            }
            // Unsubscribed so that vanilla prefab events raised later do not register the same
            // items a second time.
            PrefabManager.OnVanillaPrefabsAvailable -= AddCustomItems;
        }

        /// <summary>
        /// Populates runtime variables from game structures to be updated in the future.
        /// </summary>
        private void CacheAndCustomizePieces()
        {
            // Searches every piece of every piece table and stops at the first one named
            // guard_stone.
            foreach (GameObject piece in PieceManager.Instance.GetPieceTables().SelectMany(x => x.m_pieces))
            {
                if (piece.name == "guard_stone")
                {
                    // Kept in Cache for use elsewhere; the handler stays subscribed, so this runs
                    // again on each pieces-registered event.
                    Cache.PieceWard = piece.GetComponent<Piece>();
                    foreach (Piece.Requirement requirement in Cache.PieceWard.m_resources)
                    {
                        // With recovery turned off, deconstructing a ward returns none of its
                        // build materials.
                        requirement.m_recover = false;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sets up the use of new custom creatures and any new values to
        /// base game field values (e.g. new spawn rates), if applicable and
        /// register the custom items to the game so that they are visible
        /// and usable in the game.
        /// </summary>
        private void AddCustomCreatures()
        {
            // Creature setup runs once; the handler then removes itself from the event.
            Resources.CreateCustomCreatures();
            CreatureManager.OnVanillaCreaturesAvailable -= AddCustomCreatures;
        }

        /// <summary>
        /// Applies item modifications based on plugin configurations. This is done
        /// beyond data-driven item modification (e.g., YAML or JSON files) as it
        /// allows applying transformations that are not possible through data
        /// configuration alone, such as system-driven parameter adjustments.
        /// </summary>
        public static void ApplyItemCustomChanges(ItemDrop item)
        {
            // Called from ItemDrop Awake, every ItemDrop SlowUpdate and the ObjectDB patch, so
            // each branch must give the same result when run repeatedly; this guard covers items
            // with missing data.
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
            {
                return;
            }
            // Items are matched by name token or set name. The branches are exclusive, so the
            // compatibility branch at the end is reached only by items outside all the named
            // cases.
            if (item.m_itemData.m_shared.m_name == "$item_spear_chitin")
            {
                // Harpoon changes need fishing enabled and a max quality above 1; otherwise the
                // item keeps its vanilla values.
                if (Configs.EnableHarpoonFishing.Value && Configs.HarpoonMaxQuality.Value > 1)
                {
                    item.m_itemData.m_shared.m_maxQuality = Configs.HarpoonMaxQuality.Value;
                    item.m_itemData.m_shared.m_durabilityPerLevel = Configs.HarpoonUpgradeDurabilityPerLevel.Value;
                    // Takes the primary attack's projectile and falls back to the secondary
                    // attack's; null-conditional access turns a missing attack or projectile into
                    // null rather than an exception.
                    Projectile bestProjectile = item.m_itemData.m_shared.m_attack?.m_attackProjectile?.GetComponent<Projectile>() ?? item.m_itemData.m_shared.m_secondaryAttack?.m_attackProjectile?.GetComponent<Projectile>();
                    if (bestProjectile != null)
                    {
                        // Sets the collision ray radius on the projectile component referenced by
                        // the attack, making the thrown harpoon easier to land on fish.
                        bestProjectile.m_rayRadius = Configs.HarpoonProjectileCollisionRadius.Value;
                    }
                    else
                    {
                        Jotunn.Logger.LogWarning($"Item '{item.m_itemData.m_shared.m_name}' does not have an attack or " +
                            $"projectile. You probably have another mod installed which is suppressing the Abyssal Harpoon's " +
                            $"throwing attack. That will make catching fish more difficult, but should not break your game.");
                    }
                }
            }
            else if (item.m_itemData.m_shared.m_setName == "fenring_armor")
            {
                // Helmets get no movement bonus; other pieces use the config percentage, so 5
                // becomes a modifier of +0.05.
                item.m_itemData.m_shared.m_movementModifier = item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Helmet ? 0.0f : Configs.FenrisArmorBonusMovementSpeed.Value / 100.0f;
                // The cast assumes the set effect is an SE_Stats; the null check handles a set
                // that has no set effect at all.
                SE_Stats seStats = (SE_Stats)item.m_itemData.m_shared.m_setStatusEffect;
                if (seStats != null)
                {
                    // Clearing first keeps repeated calls from stacking duplicate entries: the
                    // list always ends as fire and slash resistant and pierce slightly resistant.
                    seStats.m_mods.Clear();
                    seStats.m_mods.Add(new HitData.DamageModPair() { m_type = HitData.DamageType.Fire, m_modifier = HitData.DamageModifier.Resistant });
                    seStats.m_mods.Add(new HitData.DamageModPair() { m_type = HitData.DamageType.Slash, m_modifier = HitData.DamageModifier.Resistant });
                    seStats.m_mods.Add(new HitData.DamageModPair() { m_type = HitData.DamageType.Pierce, m_modifier = HitData.DamageModifier.SlightlyResistant });
                    // Only the first skill modifier's amount is set, to 30; which skill it targets
                    // is left as the set defines it.
                    seStats.m_skillLevelModifier = 30.0f;
                }
                else
                {
                    Jotunn.Logger.LogError($"Set '{item.m_itemData.m_shared.m_setName}' does not have a set status effect.");
                }
            }
            else if (item.m_itemData.m_shared.m_setName == "root_armor")
            {
                // Root armor loses any movement modifier and its set bonus becomes +15 to bows and
                // +15 to crossbows.
                item.m_itemData.m_shared.m_movementModifier = 0.00f;
                SE_Stats seStats = (SE_Stats)item.m_itemData.m_shared.m_setStatusEffect;
                if (seStats != null)
                {
                    seStats.m_skillLevel = Skills.SkillType.Bows;
                    seStats.m_skillLevel2 = Skills.SkillType.Crossbows;
                    seStats.m_skillLevelModifier = 15.0f;
                    seStats.m_skillLevelModifier2 = 15.0f;
                }
                else
                {
                    Jotunn.Logger.LogError($"Set '{item.m_itemData.m_shared.m_setName}' does not have a set status effect.");
                }
            }
            else if (item.m_itemData.m_shared.m_setName == "troll")
            {
                SE_Stats seStats = (SE_Stats)item.m_itemData.m_shared.m_setStatusEffect;
                if (seStats != null)
                {
                    // The troll set bonus is redirected to bows and knives at +15 each; movement
                    // is left untouched here.
                    seStats.m_skillLevel = Skills.SkillType.Bows;
                    seStats.m_skillLevel2 = Skills.SkillType.Knives;
                    seStats.m_skillLevelModifier = 15.0f;
                    seStats.m_skillLevelModifier2 = 15.0f;
                }
                else
                {
                    Jotunn.Logger.LogError($"Set '{item.m_itemData.m_shared.m_setName}' does not have a set status effect.");
                }
            }
            else if (Configs.EnhanceCompatibilityWithModWarfare.Value)
            {
                // With compatibility enabled, any weapon whose secondary attack uses this
                // animation gets a secondary damage multiplier of 1.2.
                if (item.m_itemData.m_shared.m_secondaryAttack != null && item.m_itemData.m_shared.m_secondaryAttack.m_attackAnimation == "WarpikeSecondary_TW")
                {
                    item.m_itemData.m_shared.m_secondaryAttack.m_damageMultiplier = 1.2f;
                }
            }
        }

        /// <summary>
        /// Replaces the runestone model, removes the crafting station requirement of the first fish recipe
        /// and adjusts the harpoon upgrade requirements once the object database is awake.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        public static class ObjectDB_Awake_Patch
        {
            /// <summary>
            /// Runs after the object database wakes: the runestone's dropped model is replaced
            /// first, then each recipe that produces an item is inspected.
            /// </summary>
            public static void Postfix(ObjectDB __instance)
            {
                Helper.ReplaceItemDropModel("DemigodRunestone", "model", Resources.RuneStone);
                if (__instance != null && __instance.m_recipes != null)
                {
                    for (int i = 0; i < __instance.m_recipes.Count; i++)
                    {
                        if (__instance.m_recipes[i].m_item != null)
                        {                            
                            // The first fish recipe loses its crafting station and minimum level,
                            // so it can be crafted without a station.
                            if (__instance.m_recipes[i].name == "Recipe_Fish1")
                            {
                                __instance.m_recipes[i].m_craftingStation = null;
                                __instance.m_recipes[i].m_minStationLevel = 0;
                            }
                            else if (__instance.m_recipes[i].m_item.m_itemData.m_shared.m_name == "$item_spear_chitin" && Configs.EnableHarpoonFishing.Value)
                            {
                                // The harpoon item is customized here as well, so its raised max
                                // quality is in place when the upgrade costs are set below.
                                ApplyItemCustomChanges(__instance.m_recipes[i].m_item);
                                foreach (Piece.Requirement requirement in __instance.m_recipes[i].m_resources)
                                {
                                    // Chitin costs the configured amount per upgrade level and
                                    // every other material costs nothing extra per level; with a
                                    // config of 10, each upgrade needs only 10 chitin.
                                    if (requirement.m_resItem.m_itemData.m_shared.m_name == "$item_chitin")
                                    {
                                        requirement.m_amountPerLevel = Configs.HarpoonUpgradeChitinPerLevel.Value;
                                    }
                                    else
                                    {
                                        requirement.m_amountPerLevel = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Patch
        {
            /// <summary>
            /// Runs after each network scene wake: removes another mod's Jump patches when
            /// configured, creates the mocked asset, registers FX and sound prefabs, and strips
            /// camera shake from skeleton footsteps.
            /// </summary>
            public static void Postfix(ZNetScene __instance)
            {
                // Needs both the config and existing patches under that Harmony id; Character.Jump
                // is also patched by Character_Jump_Patch below.
                if (Configs.EnhanceCompatibilityWithModAgility.Value && Harmony.HasAnyPatches("examplemodder.Agility"))
                {
                    // Unpatch with a Harmony id removes only that id's patches of the given type,
                    // leaving this mod's own Jump prefix in place.
                    Instance.MyHarmony.Unpatch(AccessTools.Method(typeof(Character), "Jump"), HarmonyPatchType.Prefix, "examplemodder.Agility");
                    Instance.MyHarmony.Unpatch(AccessTools.Method(typeof(Character), "Jump"), HarmonyPatchType.Postfix, "examplemodder.Agility");
                    Jotunn.Logger.LogInfo($"Unpatched method '{"Jump"}' from '{"Character"}' used by mod 'Agility' by 'examplemodder'.");
                }
                
                // Mocked asset for skinned mesh renderers works better in another place
                Resources.CreateMockedAsset(__instance);

                // Adds FX prefabs to ZNet scene so that they can be available to be used with Jotunn's networked spawn calls
                foreach (FieldInfo fieldInfo in typeof(Resources).GetFields(BindingFlags.Static | BindingFlags.Public))
                {
                    // Public static fields of Resources whose names start with 'Fx' are treated as
                    // FX prefabs; names ending in 'Offline' are left out.
                    if (fieldInfo.Name.StartsWith("Fx") && !fieldInfo.Name.EndsWith("Offline"))
                    {
                        GameObject fxPrefab = (GameObject)fieldInfo.GetValue(null);
                        // Skipping prefabs already in m_namedPrefabs keeps later scene wakes from
                        // adding components or registering the same prefab twice.
                        if (fxPrefab != null && !__instance.m_namedPrefabs.ContainsValue(fxPrefab))
                        {
                            // Network components are added only to prefabs without a ZNetView;
                            // prefabs that already have one are registered as they are.
                            if (!fxPrefab.TryGetComponent<ZNetView>(out _))
                            {
                                // The added components sync scale, body velocity and character
                                // parenting over the network, TimedDestruction removes each
                                // instance after 10 seconds, and FxWatcher is attached alongside.
                                fxPrefab.AddComponent<ZNetView>();
                                ZSyncTransform zSyncTransform = fxPrefab.AddComponent<ZSyncTransform>();
                                zSyncTransform.m_syncScale = true;
                                zSyncTransform.m_syncBodyVelocity = true;
                                zSyncTransform.m_characterParentSync = true;
                                fxPrefab.AddComponent<TimedDestruction>().m_timeout = 10;
                                fxPrefab.AddComponent<FxWatcher>();
                            }
                            PrefabManager.Instance.RegisterToZNetScene(fxPrefab);
                            // Called once for each FX prefab registered in this pass, after the
                            // prefab is known to the scene.
                            Helper.GetOfflinePrefab(fxPrefab);
                        }
                    }
                }

                // Adds sound effect prefabs to ZNet scene so that they can be available to be used with Jotunn's networked spawn calls
                if (Resources.AudioClips != null)
                {
                    // Every audio clip prefab in Resources.AudioClips is registered on each scene
                    // wake, without the duplicate check used for FX.
                    foreach (GameObject audioClip in Resources.AudioClips.Values)
                    {
                        PrefabManager.Instance.RegisterToZNetScene(audioClip);
                    }
                }

                // Removes the camera shaker from the footstep sound thing for raised skeletons which is stable but triggers annoying warning logs
                GameObject skeletonPrefab = __instance.GetPrefab("Skeleton_Friendly");
                // Walks each footstep effect prefab of the friendly skeleton and destroys
                // CamShaker components on its direct children only; deeper descendants are not
                // searched.
                if (skeletonPrefab != null)
                {
                    FootStep footStep = skeletonPrefab.GetComponent<FootStep>();
                    if (footStep != null && footStep.m_effects != null)
                    {
                        foreach (FootStep.StepEffect stepEffect in footStep.m_effects)
                        {
                            if (stepEffect.m_effectPrefabs != null)
                            {
                                foreach (GameObject stepObject in stepEffect.m_effectPrefabs)
                                {
                                    foreach (Transform children in stepObject.transform)
                                    {
                                        CamShaker camShaker = children.GetComponent<CamShaker>();
                                        if (camShaker != null)
                                        {
                                            UnityEngine.Object.Destroy(camShaker);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(PlayerProfile), "LoadPlayerData")]
        public static class PlayerProfile_LoadPlayerData_Patch
        {
            /// <summary>
            /// Load demigod info from player custom data. May redefine what the player is.
            /// </summary>
            public static void Postfix(PlayerProfile __instance, Player player)
            {
                // Only players with a saved entry are set up; the stored base64 string is turned
                // back into a ZPackage for SetupDemigod, whose bool result chooses the log line.
                if (player.m_customData.ContainsKey(PlayerCustomDataKey))
                {
                    Jotunn.Logger.LogInfo($"Loading custom player data for player named '{__instance.m_playerName}'...");
                    if (Demigod.SetupDemigod(player, new ZPackage(player.m_customData[PlayerCustomDataKey])))
                    {
                        Jotunn.Logger.LogInfo($"Custom player data loaded successfully for player named '{__instance.m_playerName}'.");
                    }
                    else
                    {
                        Jotunn.Logger.LogInfo($"Could not load custom player data for player named '{__instance.m_playerName}'.");
                    }
                }
            }
        }
        [HarmonyPatch(typeof(PlayerProfile), "SavePlayerData")]
        public static class PlayerProfile_SavePlayerData_Patch
        {
            /// <summary>
            /// Save demigod info in player custom data.
            /// </summary>
            public static void Prefix(Player player)
            {
                // Runs before the game writes player data, so the fresh ZPackage from SaveData is
                // already in m_customData when it is saved; players without a Demigod component
                // are left untouched.
                if (player.gameObject.TryGetComponent<Demigod>(out var demigod))
                {
                    Jotunn.Logger.LogInfo($"Saving custom player data for player named '{player.GetPlayerName()}'...");
                    ZPackage package = demigod.SaveData();
                    if (player.m_customData.ContainsKey(PlayerCustomDataKey))
                    {
                        player.m_customData[PlayerCustomDataKey] = package.GetBase64();
                    }
                    else
                    {
                        player.m_customData.Add(PlayerCustomDataKey, package.GetBase64());
                    }
                    Jotunn.Logger.LogInfo($"Custom player data saved successfully for player named '{player.GetPlayerName()}'.");
                }
            }
        }
        [HarmonyPatch(typeof(Player), "Awake")]
        public class Player_Awake_Patch
        {
            /// <summary>
            /// Player awaken method registrations for server and client.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                // Registered on every Player's ZNetView so RPCs invoked by name from any client
                // find a handler; each name must match the string at its invoke site, such as
                // NorseDemigods-OnCharacterDeath in Character_OnDeath_Patch.
                __instance.m_nview.Register<Vector3, Vector3>("NorseDemigods-CreateLightningBeamEffects", AbilityLightningStrike.RPC_CreateLightningBeamEffects);
                __instance.m_nview.Register<int, Vector3, Vector3>("NorseDemigods-CreateDashEffect", AbilityDash.RPC_CreateDashEffect);
                __instance.m_nview.Register<string, Vector3>("NorseDemigods-OnCharacterDeath", Helper.RPC_OnCharacterDeath);
                __instance.m_nview.Register<ZDOID, Vector3>("NorseDemigods-TeleportCharacter", Helper.RPC_TeleportCharacter);
                __instance.m_nview.Register<ZDOID, int>("NorseDemigods-SetFaction", Helper.RPC_SetFaction);
                __instance.m_nview.Register<ZDOID, bool, bool>("NorseDemigods-DestroyFx", Helper.RPC_DestroyFx);
                __instance.m_nview.Register<ZDOID>("NorseDemigods-StopSfx", AudioPlayer.RPC_Stop);
            }

        }
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        public static class Player_OnSpawned_Patch
        {
            /// <summary>
            /// Called when the player is spawned after logging in for the first time or in a bed.
            /// Prepares the custom user interface, loads/creates the demigod and enables some
            /// compatibility related to the feeding food mechanic to this event.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                // Prepare the user interface
                if (Player.m_localPlayer != null && Player.m_localPlayer == __instance)
                {
                    // The custom UI is built only for the local player, not for other players
                    // spawning nearby.
                    CustomUI.Setup(__instance);
                }

                // Do some demigod setup
                if (Helper.TryGetDemigod(__instance, out Demigod demigod))
                {
                    // Existing demigods get their spawn hook; a player without one receives a
                    // runestone when configured and when none is already in the inventory.
                    demigod.OnPlayerSpawned();
                }
                else
                {
                    if (Configs.RunestoneSpawnAtStart.Value && !__instance.GetInventory().HaveItem("$item_demigodrunestone"))
                    {
                        __instance.GetInventory().AddItem("DemigodRunestone", 1, 1, 0, __instance.GetPlayerID(), __instance.GetPlayerName(), false);
                    }
                }

                // Modify tutorial keys for a smoother experience
                var tutorialMessage = new Tutorial.TutorialText
                {
                    m_name = PluginName,
                    m_label = PluginName,
                    m_topic = Localization.TryTranslate("$tutorial_topic"),
                    m_text = Localization.TryTranslate("$tutorial_text")
                };
                // The tutorial text is added only if no entry with the plugin name exists yet;
                // ShowTutorial then asks for it by that same name.
                if (!Tutorial.instance.m_texts.Any(x => x.m_name == tutorialMessage.m_name))
                {
                    Tutorial.instance.m_texts.Add(tutorialMessage);
                }
                __instance.ShowTutorial(PluginName, false);

                // Find some NPCs even if away from civilization
                if (Configs.FindClosestMerchants.Value)
                {
                    // Haldor
                    string nameHaldor = Localization.TryTranslate("$npc_haldor");
                    // Each NPC is discovered only if its localized name is non-empty and no
                    // minimap pin already carries that name, so marked locations are not searched
                    // again; the pin label is that localized name.
                    if (!string.IsNullOrEmpty(nameHaldor))
                    {
                        var pinData = Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == nameHaldor);
                        if (pinData == null)
                        {
                            // Searches for the closest location of that name measured from the
                            // world origin and pins it with the Icon3 pin type.
                            Game.instance.DiscoverClosestLocation("Vendor_BlackForest", Vector3.zero, nameHaldor, (int)Minimap.PinType.Icon3, false, false);
                        }
                    }
                    // Hildir
                    string nameHildir = Localization.TryTranslate("$npc_hildir");
                    if (!string.IsNullOrEmpty(nameHildir))
                    {
                        var pinData = Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == nameHildir);
                        if (pinData == null)
                        {
                            Game.instance.DiscoverClosestLocation("Hildir_camp", Vector3.zero, nameHildir, (int)Minimap.PinType.Icon3, false, false);
                        }
                    }
                    // Bog Witch
                    string nameBogWitch = Localization.TryTranslate("$npc_bogwitch");
                    if (!string.IsNullOrEmpty(nameBogWitch))
                    {
                        var pinData = Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == nameBogWitch);
                        if (pinData == null)
                        {
                            Game.instance.DiscoverClosestLocation("BogWitch_Camp", Vector3.zero, nameBogWitch, (int)Minimap.PinType.Icon3, false, false);
                        }
                    }
                }
                // Bosses follow the same pattern as the merchants, but their pins use the Boss pin
                // type.
                if (Configs.FindClosestBosses.Value)
                {
                    // Eikthyrnir
                    string nameEikthyr = Localization.TryTranslate("$enemy_eikthyr");
                    if (!string.IsNullOrEmpty(nameEikthyr))
                    {
                        var pinData = Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == nameEikthyr);
                        if (pinData == null)
                        {
                            Game.instance.DiscoverClosestLocation("Eikthyrnir", Vector3.zero, nameEikthyr, (int)Minimap.PinType.Boss, false, false);
                        }
                    }
                    // The Elder
                    string nameElder = Localization.TryTranslate("$enemy_gdking");
                    if (!string.IsNullOrEmpty(nameElder))
                    {
                        var pinData = Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == nameElder);
                        if (pinData == null)
                        {
                            Game.instance.DiscoverClosestLocation("GDKing", Vector3.zero, nameElder, (int)Minimap.PinType.Boss, false, false);
                        }
                    }
                    // Bonemass
                    string nameBonemass = Localization.TryTranslate("$enemy_bonemass");
                    if (!string.IsNullOrEmpty(nameBonemass))
                    {
                        var pinData = Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == nameBonemass);
                        if (pinData == null)
                        {
                            Game.instance.DiscoverClosestLocation("Bonemass", Vector3.zero, nameBonemass, (int)Minimap.PinType.Boss, false, false);
                        }
                    }
                    // Moder
                    string nameModer = Localization.TryTranslate("$enemy_dragon");
                    if (!string.IsNullOrEmpty(nameModer))
                    {
                        var pinData = Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == nameModer);
                        if (pinData == null)
                        {
                            Game.instance.DiscoverClosestLocation("Dragonqueen", Vector3.zero, nameModer, (int)Minimap.PinType.Boss, false, false);
                        }
                    }
                    // Yagluth
                    string nameYagluth = Localization.TryTranslate("$enemy_goblinking");
                    if (!string.IsNullOrEmpty(nameYagluth))
                    {
                        var pinData = Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == nameYagluth);
                        if (pinData == null)
                        {
                            Game.instance.DiscoverClosestLocation("GoblinKing", Vector3.zero, nameYagluth, (int)Minimap.PinType.Boss, false, false);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Player), "OnRespawn")]
        public static class Player_OnRespawn_Patch
        {
            /// <summary>
            /// Called when the player respawns after they die.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                // Revived players go through the same spawn hook as first spawns.
                if (Helper.TryGetDemigod(__instance, out Demigod demigod))
                {
                    demigod.OnPlayerSpawned();
                }
            }
        }
        [HarmonyPatch(typeof(Player), "OnDeath")]
        public static class Player_OnDeath_Patch
        {
            /// <summary>
            /// Called when the player completelly dies.
            /// </summary>
            public static void Postfix(Player __instance)
            {
                if (Helper.TryGetDemigod(__instance, out Demigod demigod))
                {
                    demigod.OnPlayerDeath();
                }
            }
        }
        [HarmonyPatch(typeof(Player), "TeleportTo")]
        public static class Player_TeleportTo_Patch
        {
            /// <summary>
            /// Called when the player teleports somewhere manually.
            /// </summary>
            public static void Prefix(Player __instance)
            {
                // The demigod looked up here is the local player's, not the instance that is
                // teleporting.
                if (Helper.TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
                {
                    demigod.OnPlayerTeleporting();
                }
            }
        }
        [HarmonyPatch(typeof(Menu), "OnLogout")]
        public static class Menu_OnLogoutYes_Patch
        {
            /// <summary>
            /// Called when the player logs out and it is certain that he will disconnect.
            /// </summary>
            public static void Prefix()
            {
                // A prefix, so the hook runs before the menu's own logout handling.
                if (Helper.TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
                {
                    demigod.OnPlayerDisconnecting();
                }
            }
        }
        [HarmonyPatch(typeof(Menu), "OnQuit")]
        public static class Menu_OnQuitYes_Patch
        {
            /// <summary>
            /// Called when the player exits the game and it is certain that he will disconnect.
            /// </summary>
            public static void Prefix()
            {
                // A prefix, so the hook runs before the menu's own quit handling.
                if (Helper.TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
                {
                    demigod.OnPlayerDisconnecting();
                }
            }
        }
        [HarmonyPatch(typeof(Character), "Damage")]
        public static class Character_Damage_Patch
        {
            /// <summary>
            /// Called when a character is attacked by a player. Since this intervenes as a hook to a character's
            /// damage method, it also allows for specific damage modifiers to be applied, being more flexible than
            /// the game's implementation.
            /// </summary>
            public static void Prefix(Character __instance, ref HitData hit)
            {
                // Only hits dealt by a player with a demigod reach this block; other attackers
                // leave both the victim and the hit alone.
                if (hit.GetAttacker() is Player player && Helper.TryGetDemigod(player, out var demigod))
                {
                    // The victim's own damage modifiers are changed and stay changed for that
                    // character, so chop and pickaxe damage remain ignored on later hits from any
                    // attacker.
                    if (Configs.EnemiesIgnoreChopDamage.Value && __instance.m_damageModifiers.m_chop != HitData.DamageModifier.Ignore)
                    {
                        __instance.m_damageModifiers.m_chop = HitData.DamageModifier.Ignore;
                    }
                    if (Configs.EnemiesIgnorePickaxeDamage.Value && __instance.m_damageModifiers.m_pickaxe != HitData.DamageModifier.Ignore)
                    {
                        __instance.m_damageModifiers.m_pickaxe = HitData.DamageModifier.Ignore;
                    }
                    // The demigod sees the hit before the game's Damage method runs.
                    demigod.OnVictimDamage(__instance, hit);
                }
            }
        }
        [HarmonyPatch(typeof(Character), "ApplyDamage")]
        public static class Character_ApplyDamage_Patch
        {
            /// <summary>
            /// Called when damage is applied to a character.
            /// </summary>
            public static void Prefix(Character __instance, ref HitData hit)
            {
                // Requires positive total damage, which also keeps the division below from
                // dividing by zero, a registered elemental shield hash, and that effect on the
                // character.
                if (hit.GetTotalDamage() > 0 && SE_ElementalShield.StatusEffectHash.HasValue && __instance.GetSEMan().HaveStatusEffect(SE_ElementalShield.StatusEffectHash.Value))
                {
                    var elementalShieldEffect = (SE_ElementalShield)__instance.GetSEMan().GetStatusEffect(SE_ElementalShield.StatusEffectHash.Value);
                    // The flat reduction is taken from the total and spread over physical damage:
                    // 100 total with 30 reduction gives a rate of 0.7, and a reduction of 120
                    // clamps to 0. Only blunt, slash and pierce are scaled.
                    float reductionRate = Mathf.Max(hit.GetTotalDamage() - elementalShieldEffect.Ability.GetDamageReduction(), 0) / hit.GetTotalDamage();
                    hit.m_damage.m_blunt *= reductionRate;
                    hit.m_damage.m_slash *= reductionRate;
                    hit.m_damage.m_pierce *= reductionRate;
                }
                // For players the difficulty modifier is applied first; each demigod reduction
                // then multiplies the previous result.
                if (__instance is Player player)
                {
                    hit.ApplyModifier(Helper.GetDifficultyDamageModifier(hit.GetAttacker(), __instance));
                    if (Helper.TryGetDemigod(player, out Demigod demigod))
                    {
                        if (Helper.TryGetDemigodAbility(player, out AbilityEnraged abilityEnraged) && abilityEnraged.IsActive)
                        {
                            hit.ApplyModifier(abilityEnraged.GetReducedDamageFactor());
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributePhantomShroud attributePhantomShroud))
                        {
                            // Phantom shroud scales only blunt, slash and pierce, while the
                            // enraged, regenerative flesh and wolf fur reductions go through
                            // ApplyModifier.
                            float reductionFactor = attributePhantomShroud.GetReducedDamageFactor();
                            hit.m_damage.m_blunt *= reductionFactor;
                            hit.m_damage.m_slash *= reductionFactor;
                            hit.m_damage.m_pierce *= reductionFactor;
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeRegenerativeFlesh attributeRegenerativeFlesh))
                        {
                            hit.ApplyModifier(attributeRegenerativeFlesh.GetReducedDamageFactor());
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeWolfFur attributeWolfFur))
                        {
                            hit.ApplyModifier(attributeWolfFur.GetReducedDamageFactor());
                        }
                        // OnTakingDamage sees the hit after every reduction above has been
                        // applied.
                        demigod.OnTakingDamage(hit);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
        public static class Humanoid_BlockAttack_Patch
        {
            /// <summary>
            /// Called when a player blocks an attack.
            /// </summary>
            public static void Prefix(Player __instance, ref HitData hit)
            {
                // A prefix, so OnBlocking sees the hit before the block is resolved.
                if (__instance != null && Helper.TryGetDemigod(__instance, out Demigod demigod))
                {
                    demigod.OnBlocking(hit);
                }
            }
        }
        [HarmonyPatch(typeof(Character), "OnDeath")]
        public static class Character_OnDeath_Patch
        {
            /// <summary>
            /// Called when a character dies using the game's original method.
            /// </summary>
            public static void Postfix(Character __instance)
            {
                // Runs wherever a character's OnDeath runs and a local player exists; the demigod
                // hook fires only for enemies of the local player.
                if (Player.m_localPlayer)
                {
                    if (Helper.TryGetDemigod(Player.m_localPlayer, out Demigod demigod) && Helper.AreCharactersEnemies(Player.m_localPlayer, __instance))
                    {
                        demigod.OnVictimDeath(__instance);
                    }
                    // Broadcast to everybody with the character's name and position, handled by
                    // Helper.RPC_OnCharacterDeath registered in Player_Awake_Patch.
                    Player.m_localPlayer.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-OnCharacterDeath", __instance.m_name, __instance.transform.position);
                }
            }
        }
        [HarmonyPatch(typeof(Character), "GetRunSpeedFactor")]
        public static class Character_GetRunSpeedFactor_Patch
        {
            public static void Postfix(Character __instance, ref float __result)
            {
                // The config is a percentage: 150 makes deer run 1.5 times faster, and at exactly
                // 100 the result is left as is.
                float deerFactor = Configs.DeerRunSpeedModifier.Value / 100.0f;
                if (deerFactor != 1.0f && __instance.m_name == "$enemy_deer")
                {
                    __result = __result * deerFactor;
                }
            }
        }
        [HarmonyPatch(typeof(Humanoid), "GiveDefaultItems")]
        public static class Humanoid_GiveDefaultItems_Patch
        {
            /// <summary>
            /// Called when characters spawn so that their items get adjusted.
            /// </summary>
            public static void Postfix(Humanoid __instance, Inventory ___m_inventory)
            {
                // Players, tamed creatures and the Vanilla difficulty keep their default items
                // unchanged.
                if (Configs.Difficulty.Value == "Vanilla" || __instance is Player || __instance.IsTamed())
                {
                    return;
                }
                if (___m_inventory != null && ___m_inventory.NrOfItems() > 0)
                {
                    // Get the weapon damage factor based on the set difficulty
                    float difficultyWeaponDamage = 1.0f;
                    // Only Hardcore (1.25) and Insane (1.5) change weapon damage; the lower levels
                    // and any unknown value stay at 1.0, which skips the loop.
                    switch (Configs.Difficulty.Value)
                    {
                        case "Novice":
                            difficultyWeaponDamage = 1.0f;
                            break;
                        case "Adept":
                            difficultyWeaponDamage = 1.0f;
                            break;
                        case "Expert":
                            difficultyWeaponDamage = 1.0f;
                            break;
                        case "Elite":
                            difficultyWeaponDamage = 1.0f;
                            break;
                        case "Hardcore":
                            difficultyWeaponDamage = 1.25f;
                            break;
                        case "Insane":
                            difficultyWeaponDamage = 1.5f;
                            break;
                    }
                    // Apply the chosen difficulty to the weapons in the inventory
                    if (difficultyWeaponDamage != 1.0f)
                    {
                        foreach (ItemDrop.ItemData weapon in ___m_inventory.GetAllItems())
                        {
                            if (weapon.IsWeapon())
                            {
                                // The shared data is cloned first, so the multiplier touches only
                                // this creature's copy and not every item sharing the prefab's
                                // data; a weapon dealing 20 slash deals 30 on Insane.
                                weapon.m_shared = Helper.CloneItemSharedData(weapon.m_shared);
                                weapon.m_shared.m_damages.Modify(difficultyWeaponDamage);
                            }
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Humanoid), "StartAttack")]
        [HarmonyPriority(Priority.First)]
        public static class Humanoid_StartAttack_Patch
        {
            /// <summary>
            /// Raised around the nested StartAttack call below so the recursive call passes
            /// straight to the game's method instead of re-entering this logic.
            /// </summary>
            private static bool callOriginalMethod;
            /// <summary>
            /// Called when players start an attack.
            /// </summary>
            public static bool Prefix(Humanoid __instance, Character target, bool secondaryAttack, ref bool __result, ItemDrop ___m_unarmedWeapon)
            {
                // Only players not already attacking and outside the nested call are handled;
                // everyone else goes straight to the original method.
                if (__instance is Player player && !player.InAttack() && !callOriginalMethod)
                {
                    // Restore original attack data to compare / parse to potentially modified item by mechanics
                    ItemDrop.ItemData weaponItemData = __instance.GetCurrentWeapon();
                    if (weaponItemData != null)
                    {
                        // Restores the original shared data cached under the item's name token,
                        // undoing any modified copy from a previous attack, so each modifier below
                        // starts from the original values.
                        if (Cache.OriginalItemSharedDataDictionary.ContainsKey(weaponItemData.m_shared.m_name))
                        {
                            weaponItemData.m_shared = Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name];
                        }
                        // Fireball animation events are restored from the copies cached by the
                        // iceshards ability, when both the saved events and the clip exist.
                        if (AbilityIceshards.CachedOriginalAnimationEvents1 != null && Cache.CachedAnimFireball1 != null)
                        {
                            Cache.CachedAnimFireball1.events = AbilityIceshards.CachedOriginalAnimationEvents1;
                        }
                        if (AbilityIceshards.CachedOriginalAnimationEvents2 != null && Cache.CachedAnimFireball2 != null)
                        {
                            Cache.CachedAnimFireball2.events = AbilityIceshards.CachedOriginalAnimationEvents2;
                        }

                        // Execute bow abilities if applicable and allowed, otherwise just accept the first primary normal attack
                        if (Helper.TryGetDemigodAbility(player, out AbilityInfusedArrow abilityInfusedArrow) && abilityInfusedArrow.IsActive && weaponItemData != null && (weaponItemData.m_shared.m_skillType == Skills.SkillType.Bows || weaponItemData.m_shared.m_skillType == Skills.SkillType.Crossbows))
                        {
                            // Each matching modifier swaps in its cached modified copy and then
                            // writes its changes relative to the original; the following lookup
                            // uses the copy's name token, so the copy must keep the original token
                            // for the dictionary lookup to succeed.
                            weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AbilityInfusedArrow));
                            abilityInfusedArrow.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeBloodyArcher attributeBloodyArcher) && weaponItemData != null && weaponItemData.m_shared.m_skillType == Skills.SkillType.Crossbows)
                        {
                            weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AttributeBloodyArcher));
                            attributeBloodyArcher.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeEaglePrecision attributeEaglePrecision) && weaponItemData != null && weaponItemData.m_shared.m_skillType == Skills.SkillType.Bows)
                        {
                            weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AttributeEaglePrecision));
                            attributeEaglePrecision.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeHunter attributeHunter) && weaponItemData != null && weaponItemData.m_shared.m_skillType == Skills.SkillType.Crossbows)
                        {
                            weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AttributeHunter));
                            attributeHunter.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributePiercingInstincts attributePiercingInstincts) && weaponItemData != null && weaponItemData.m_shared.m_skillType == Skills.SkillType.Knives)
                        {
                            weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AttributePiercingInstincts));
                            attributePiercingInstincts.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeSneaky attributeSneaky) && weaponItemData != null && weaponItemData.m_shared.m_skillType == Skills.SkillType.Knives)
                        {
                            weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AttributeSneaky));
                            attributeSneaky.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeThunderForger attributeThunderForger) && weaponItemData != null && weaponItemData.m_shared.m_skillType == Skills.SkillType.Crossbows)
                        {
                            weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AttributeThunderForger));
                            attributeThunderForger.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                        }
                        // Valkyrie also requires a spear whose secondary attack throws a
                        // projectile.
                        if (Helper.TryGetDemigodAttribute(player, out AttributeValkyrie attributeValkyrie) && weaponItemData != null && weaponItemData.m_shared.m_skillType == Skills.SkillType.Spears && weaponItemData.m_shared.m_secondaryAttack.m_attackProjectile != null)
                        {
                            weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AttributeValkyrie));
                            attributeValkyrie.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                        }

                        // Execute melee secondary abilities if applicable and allowed, or accept the first primary normal attach
                        if (secondaryAttack)
                        {
                            // The secondary melee ability is chosen by the weapon's skill type;
                            // without one the normal secondary attack proceeds.
                            if (Helper.TryGetSecondaryAttackAbility(player, weaponItemData.m_shared.m_skillType, out DemigodAbility demigodAbility))
                            {
                                // A busy player, an active channeled ability or an ability that
                                // cannot execute clears the queued secondary attack and skips the
                                // original method with a false result.
                                if (player.InAttack() || (demigodAbility.IsChanneled && demigodAbility.IsActive) || !demigodAbility.CanExecute())
                                {
                                    player.m_secondaryAttack = false;
                                    player.m_queuedSecondAttackTimer = 0.0f;
                                    return __result = false;
                                }
                                else
                                {
                                    weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, demigodAbility.GetType());
                                    demigodAbility.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                                    // With the flag raised, the nested call runs the full original
                                    // StartAttack using the modified data; the flag is cleared
                                    // right after, so the next real attack is handled again.
                                    callOriginalMethod = true;
                                    bool attack = __instance.StartAttack(target, secondaryAttack);
                                    callOriginalMethod = false;
                                    if (!attack)
                                    {
                                        return __result = false;
                                    }
                                    // The ability executes only after the game accepted the
                                    // attack.
                                    demigodAbility.Execute();
                                    // Sets the result to true and returns false, skipping the
                                    // original method because it already ran in the nested call.
                                    return !(__result = true);
                                }
                            }
                        }
                        else
                        {
                            // Titan arms modifies the unarmed weapon data on primary attacks only.
                            if (Helper.TryGetDemigodAttribute(player, out AttributeTitanArms attributeTitanArms) && Helper.IsPlayerUnarmed(player, true, true))
                            {
                                weaponItemData.m_shared = Helper.GetCachedModifiedItemSharedData(weaponItemData, typeof(AttributeTitanArms));
                                attributeTitanArms.ModifyWeaponSharedData(weaponItemData.m_shared, in Cache.OriginalItemSharedDataDictionary[weaponItemData.m_shared.m_name]);
                            }
                        }
                    }
                }
                // Returning true lets the game's StartAttack run with whatever shared data was set
                // above.
                return true;
            }
        }
        [HarmonyPatch(typeof(Character), "Jump")]
        public static class Character_Jump_Patch
        {
            /// <summary>
            /// Raised only while the nested Jump call runs; SEMan_RemoveStatusEffect_Patch reads it
            /// to keep gliding effects during that call.
            /// </summary>
            public static bool CallOriginalMethod { get; private set; }
            public static bool Prefix(Character __instance, ref float ___m_lastGroundTouch, ref float ___m_maxAirAltitude)
            {
                if (__instance is Player player && Helper.TryGetDemigodAttribute(player, out AttributeHareLegs attributeHareLegs) && !CallOriginalMethod)
                {
                    // Touching the ground re-arms the double jump.
                    if (__instance.IsOnGround())
                    {
                        attributeHareLegs.HasJustDoubleJumped = false;
                    }
                    // A second jump needs the player airborne, not looking steeply down (look
                    // direction y at least -0.8), no more than 3 units below the highest altitude
                    // reached in this flight, and no double jump used since landing.
                    if (!__instance.IsOnGround() && __instance.GetLookDir().y >= -0.8f && __instance.transform.position.y >= ___m_maxAirAltitude - 3.0f && !attributeHareLegs.HasJustDoubleJumped)
                    {
                        // m_lastGroundTouch is zeroed only for the nested Jump call and restored
                        // right after, so the game's method runs as though the character had just
                        // touched ground while the real timer is kept.
                        float old_m_lastGroundTouch = ___m_lastGroundTouch;
                        ___m_lastGroundTouch = 0.0f;
                        CallOriginalMethod = true;
                        __instance.Jump();
                        CallOriginalMethod = false;
                        ___m_lastGroundTouch = old_m_lastGroundTouch;
                        attributeHareLegs.HasJustDoubleJumped = true;
                        // The nested call already performed the jump, so the original is skipped
                        // for this call.
                        return false;
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Player), "PlayerAttackInput")]
        public static class Player_PlayerAttackInput_Patch
        {
            /// <summary>
            /// Handles player executing secondary attacks.
            /// </summary>
            public static void Prefix(Player __instance)
            {
                // Pressing secondary attack with a bow or crossbow toggles the infused arrow: an
                // inactive ability executes when allowed, an active one is stopped.
                if (__instance.m_secondaryAttack && __instance.GetCurrentWeapon() != null)
                {
                    if (__instance.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Bows || __instance.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Crossbows)
                    {
                        if (Helper.TryGetDemigodAbility(__instance, out AbilityInfusedArrow abilityInfusedArrow))
                        {
                            if (!abilityInfusedArrow.IsActive)
                            {
                                if (abilityInfusedArrow.CanExecute())
                                {
                                    abilityInfusedArrow.Execute();
                                }
                            }
                            else
                            {
                                abilityInfusedArrow.Stop();
                            }
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
        public static class Attack_FireProjectileBurst_Patch
        {
            public static void Prefix(Attack __instance)
            {
                // Before projectiles fire, any SE_Stats on the attacker with no attack skill and a
                // damage modifier of 0 has it set to 1.0; the change is made on the status effect
                // itself and persists.
                foreach (StatusEffect status in __instance.m_character.GetSEMan().m_statusEffects)
                {
                    if (status is SE_Stats seStats && (seStats.m_modifyAttackSkill == Skills.SkillType.None) && seStats.m_damageModifier == 0.0f)
                    {
                        seStats.m_damageModifier = 1.0f;
                    }
                }
            }
            public static void Postfix(Attack __instance)
            {
                if (__instance.m_character is Player player && __instance.m_weapon != null)
                {
                    // After firing, an active infused arrow attaches a blue trail to the last
                    // projectile, plays a fire sound, stops, and records that projectile so its
                    // hit is handled in Projectile_OnHit_Patch.
                    if (__instance.m_weapon.m_shared.m_skillType == Skills.SkillType.Bows || __instance.m_weapon.m_shared.m_skillType == Skills.SkillType.Crossbows)
                    {
                        if (Helper.TryGetDemigodAbility(player, out AbilityInfusedArrow abilityInfusedArrow) && abilityInfusedArrow.IsActive)
                        {
                            Helper.SpawnGameObject(Resources.FxArrowTrailBlue, __instance.m_weapon.m_lastProjectile.transform);
                            Helper.PlaySoundEffect(Resources.SfxFireBurst, player.gameObject.transform.position);
                            abilityInfusedArrow.Stop();
                            abilityInfusedArrow.AddInfusedArrow(__instance.m_weapon.m_lastProjectile);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Attack), "UseAmmo")]
        public static class Attack_UseAmmo_Patch
        {
            public static void Postfix(Attack __instance, ItemDrop.ItemData ammoItem)
            {
                // The config is the percentage of shots that consume ammo: at 75, a roll of 0.75
                // or higher, about one shot in four, returns the used ammo to the stack. Only
                // players count, and the stack must still hold at least one.
                if (Configs.AmmoConsumption.Value < 100 && ammoItem != null && ammoItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo && ammoItem.m_stack >= 1 && __instance.m_character is Player && UnityEngine.Random.Range(0.0f, 1.0f) >= Configs.AmmoConsumption.Value / 100.0f)
                {
                    // Do not make the game decrease the stack by adding a temporary one
                    ++ammoItem.m_stack;
                }
            }
        }
        [HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
        public static class Humanoid_GetAttackDrawPercentage_Patch
        {
            public static void Postfix(Humanoid __instance, ref float __result)
            {
                if (__instance is Player player)
                {
                    // Each attribute multiplies the draw percentage and caps it at 1: 0.6 with a
                    // factor of 1.5 gives 0.9, while 0.8 gives 1.0 instead of 1.2.
                    if (Helper.TryGetDemigodAttribute(player, out AttributeBloodyArcher attributeBloodyArcher))
                    {
                        __result = Mathf.Min(__result * attributeBloodyArcher.GetDrawSpeedFactor(), 1.0f);
                    }
                    if (Helper.TryGetDemigodAttribute(player, out AttributeHunter attributeHunter))
                    {
                        __result = Mathf.Min(__result * attributeHunter.GetDrawSpeedFactor(), 1.0f);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetBaseBlockPower", new Type[] { typeof(int) })]
        public static class ItemData_GetBaseBlockPower_Patch
        {
            public static bool Prefix(ItemDrop.ItemData __instance, ref float __result)
            {
                // Bonuses come from the local player's attributes. With titan arms while unarmed,
                // an unarmed-skill item gets a cached modified copy with a 1.5 timed block bonus,
                // and the attribute's block power replaces the game's value.
                if (Player.m_localPlayer != null && Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeTitanArms attributeTitanArms) && Helper.IsPlayerUnarmed(Player.m_localPlayer, true, false) && __instance.m_shared.m_skillType == Skills.SkillType.Unarmed)
                {
                    __instance.m_shared = Helper.GetCachedModifiedItemSharedData(__instance, typeof(AttributeTitanArms));
                    __instance.m_shared.m_timedBlockBonus = 1.5f;
                    __result = attributeTitanArms.GetBlockPower();
                    return false;
                }
                return true;
            }
            public static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (Player.m_localPlayer != null)
                {
                    // Shields add Valkyrie's flat bonus and two-handed weapons are scaled by
                    // blacksmith, so 40 with a 0.25 bonus gives 50; infused chitin then adds to
                    // any item type.
                    if (__instance.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                    {
                        if (Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeValkyrie attribute))
                        {
                            __result = __result + attribute.GetBonusBlockArmor();
                        }
                    }
                    else if (__instance.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
                    {
                        if (Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeBlacksmith attribute))
                        {
                            __result = __result * (attribute.GetBonusBlockArmor() + 1.0f);
                        }
                    }
                    if (Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeInfusedChitin attributeInfusedChitin))
                    {
                        __result = __result + attributeInfusedChitin.GetBonusBlockArmor(__instance);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Player), "GetBodyArmor")]
        public static class Player_GetBodyArmor_Patch
        {
            /// <summary>
            /// Order matters: saiyan replaces the value, frost and regenerative bonuses add, the
            /// static factor multiplies and rounds, then wolf fur and serpent scale add. With 40
            /// base, frost +10 and a factor of 1.2, the value before wolf fur is 60.
            /// </summary>
            public static void Postfix(Player __instance, ref float __result)
            {
                // Forces saiyan to use his body armor
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsArmorForbidden())
                {
                    __result = attributeSaiyanBody.GetBodyArmor();
                }
                // Applies frost armor bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeFrostBody attributeFrostBody))
                {
                    __result = __result + attributeFrostBody.GetBonusArmor();
                }
                // Gets Iluvatar's regen armor bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeRegenerativeFlesh attributeRegenerativeFlesh))
                {
                    __result = __result + attributeRegenerativeFlesh.GetBonusArmor();
                }
                // Gets Odin's static factor
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeStaticBody attributeStaticBody))
                {
                    __result = Mathf.Round(__result * attributeStaticBody.GetArmorFactor());
                }
                // Gets wolf fur armor bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeWolfFur attributeWolfFur))
                {
                    __result = __result + attributeWolfFur.GetBonusArmor();
                }
                // Gets Bjorn's serpent scale armor bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeInfusedSerpentScale attributeInfusedSerpentScale))
                {
                    __result = __result + attributeInfusedSerpentScale.GetBonusArmor();
                }
                // Apply bonus from status effect set
                if (__instance.GetSEMan().HaveStatusEffect(Cache.s_statusEffectFenringArmor) && Helper.TryGetDemigod(__instance, out DemigodFenrir demigodFenrir))
                {
                    // Both set bonuses require the Fenrir demigod as well as the set's status
                    // effect; the granted armor comes straight from config.
                    __result = __result + Configs.FenrisArmorSetGrantedArmor.Value;
                }
                // Apply bonus from status effect set
                if (__instance.GetSEMan().HaveStatusEffect(Cache.s_statusEffectBerserkerArmor) && Helper.TryGetDemigod(__instance, out DemigodFenrir demigodFenrir2))
                {
                    __result = __result + Configs.BerserkerArmorSetGrantedArmor.Value;
                }
            }
        }
        [HarmonyPatch(typeof(Player), "SetMaxHealth")]
        public static class Player_SetMaxHealth_Patch
        {
            /// <summary>
            /// Saiyan with food forbidden sets an absolute maximum first; the holy, thorn and
            /// bloodbag bonuses are still added on top of it.
            /// </summary>
            public static void Prefix(Player __instance, ref float health)
            {
                // Forces saiyan to use his body defense
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsFoodForbidden())
                {
                    health = attributeSaiyanBody.GetMaxHealth();
                }
                // Validates if character has holy body
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeHolyBody attributeHolyBody))
                {
                    health = health + attributeHolyBody.GetBonusHealth();
                }
                // Validates if character has thorn body
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeThornBody attributeThornBody))
                {
                    health = health + attributeThornBody.GetBonusHealth();
                }
                // Gets Bjorn's infused bloodbag fortitude bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeInfusedBloodbag attributeInfusedBloodbag))
                {
                    health = health + attributeInfusedBloodbag.GetBonusHealth();
                }
            }
        }
        [HarmonyPatch(typeof(Player), "SetMaxStamina")]
        public static class Player_SetMaxStamina_Patch
        {
            /// <summary>
            /// Eagle endurance adds first, so a saiyan with food forbidden then replaces the total
            /// and discards that bonus.
            /// </summary>
            public static void Prefix(Player __instance, ref float stamina)
            {
                // Eagle endurance
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeEagleEndurance attributeEagleEndurance))
                {
                    stamina = stamina + attributeEagleEndurance.GetBonusStamina();
                }
                // Forces saiyan to use his own specific food endurance
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsFoodForbidden())
                {
                    stamina = attributeSaiyanBody.GetMaxStamina();
                }
            }
        }
        [HarmonyPatch(typeof(Player), "SetMaxEitr")]
        public static class Player_SetMaxEitr_Patch
        {
            /// <summary>
            /// Saiyan either adds its bonus to the food-based eitr or, with food forbidden, sets a
            /// fixed base; every other attribute then adds its bonus, so they stack in both cases.
            /// </summary>
            public static void Prefix(Player __instance, ref float eitr)
            {
                // Saiyan max new Eitr value
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanBody attributeSaiyanBody))
                {
                    // Normal max Eitr value
                    if (!attributeSaiyanBody.IsFoodForbidden())
                    {
                        eitr = eitr + attributeSaiyanBody.GetBonusMaxEitr();
                    }
                    // Always max Eitr value
                    else
                    {
                        eitr = attributeSaiyanBody.GetMaxEitr();
                    }
                }
                // Aquatic max Eitr value
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeAquaticBody attributeAquaticBody))
                {
                    eitr = eitr + attributeAquaticBody.GetBonusMaxEitr();
                }
                // Infused eitr bonus max value
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeInfusedEitr attributeInfusedEitr))
                {
                    eitr = eitr + attributeInfusedEitr.GetBonusMaxEitr();
                }
                // Celestial max Eitr bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeCelestialBody attributeCelestialBody))
                {
                    eitr = eitr + attributeCelestialBody.GetBonusMaxEitr();
                }
                // Flame max Eitr bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeFlameBody attributeFlameBody))
                {
                    eitr = eitr + attributeFlameBody.GetBonusMaxEitr();
                }
                // Frost max Eitr bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeFrostBody attributeFrostBody))
                {
                    eitr = eitr + attributeFrostBody.GetBonusMaxEitr();
                }
                // Holy max Eitr bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeHolyBody attributeHolyBody))
                {
                    eitr = eitr + attributeHolyBody.GetBonusMaxEitr();
                }
                // Purity max Eitr bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributePurity attributePurity))
                {
                    eitr = eitr + attributePurity.GetBonusMaxEitr();
                }
                // Static max Eitr bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeStaticBody attributeStaticBody))
                {
                    eitr = eitr + attributeStaticBody.GetBonusMaxEitr();
                }
                // Thorn max Eitr bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeThornBody attributeThornBody))
                {
                    eitr = eitr + attributeThornBody.GetBonusMaxEitr();
                }
                // Thunder forger max Eitr bonus
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeThunderForger attributeThunderForger))
                {
                    eitr = eitr + attributeThunderForger.GetBonusMaxEitr();
                }
            }
        }
        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        [HarmonyPriority(Priority.First)]
        public static class Humanoid_UseItem_Patch
        {
            /// <summary>
            /// Runs first among prefixes and returns false to block the use entirely; each blocking
            /// case shows a centered message, except the runestone, which opens its menu instead of
            /// being used.
            /// </summary>
            public static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
            {
                if (__instance is Player player)
                {
                    // Check if is using demigod runestone here to avoid adding a whole patch method
                    if (item.m_shared.m_name == "$item_demigodrunestone" && player == Player.m_localPlayer)
                    {
                        // Only the local player opens the menu; other players using a runestone
                        // fall through to the remaining checks.
                        CustomUI.RunestoneMenuOpen();
                        return false;
                    }

                    // Check if food is unique based on config here to avoid adding a whole patch method
                    if (item.m_shared.m_name.StartsWith("$item_sweet"))
                    {
                        // Only one sweet food may be active: eating a different $item_sweet item
                        // is refused, while the same one passes on to the game's own food rules.
                        Player.Food food = player.m_foods.FirstOrDefault(x => x.m_item.m_shared.m_name.StartsWith("$item_sweet"));
                        if (food != null && food.m_item.m_shared.m_name != item.m_shared.m_name)
                        {
                            player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$item_sweet_fish_consumption_unique"), 0, null);
                            return false;
                        }
                    }

                    // Check if is trying to consume an item really relevant to the progression but should not be allowed based on conditions set
                    if (item.m_shared.m_consumeStatusEffect != null)
                    {
                        if (item.m_shared.m_consumeStatusEffect is SE_CustomConsumable se_CustomConsumable)
                        {
                            // Custom consumables require a demigod; the demigod found here is
                            // reused for the restriction check below.
                            if (!Helper.TryGetDemigod<Demigod>(player, out Demigod playerHasDemigod))
                            {
                                player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_only_for_demigods_message"), 0, null);
                                return false;
                            }

                            // An empty restriction means any demigod may consume the item.
                            if (!string.IsNullOrEmpty(se_CustomConsumable.CustomData.RestrictedToDemigod))
                            {
                                if (playerHasDemigod.DemigodName != se_CustomConsumable.CustomData.RestrictedToDemigod)
                                {
                                    player.Message(MessageHud.MessageType.Center, Helper.SafeFormat(Localization.TryTranslate("$attribute_demigod_restricted_message"), se_CustomConsumable.CustomData.RestrictedToDemigod), 0, null);
                                    return false;
                                }
                            }
                            if (se_CustomConsumable.AttributeToGiveOrLevel != null)
                            {
                                // If the player already has the attribute type, levelable ones
                                // must be below their max level, upgradable ones must match the
                                // next consumable in order, and any other kind cannot be taken
                                // twice.
                                if (Helper.TryGetDemigodAttribute(player, se_CustomConsumable.AttributeToGiveOrLevel.GetType(), out DemigodAttribute attributeFound))
                                {
                                    ILevelableAttribute levelableAttribute = attributeFound as ILevelableAttribute;
                                    if (levelableAttribute != null)
                                    {
                                        if (levelableAttribute.AttributeLevel >= levelableAttribute.AttributeMaxLevel)
                                        {
                                            player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_already_at_max_level_message"), 0, null);
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        IUpgradableAttribute upgradableAttribute = attributeFound as IUpgradableAttribute;
                                        if (upgradableAttribute != null)
                                        {
                                            // Consumables lists the upgrade item for each level,
                                            // indexed by the current level: at level 1 only the
                                            // prefab named in Consumables[1] is accepted, and a
                                            // level equal to the array length is already maxed.
                                            if (upgradableAttribute.AttributeLevel >= upgradableAttribute.Consumables.Length)
                                            {
                                                player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_already_at_max_level_message"), 0, null);
                                                return false;
                                            }
                                            if (item.m_dropPrefab.name != upgradableAttribute.Consumables[upgradableAttribute.AttributeLevel])
                                            {
                                                player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_upgrade_at_wrong_level_message"), 0, null);
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_already_possessed_message"), 0, null);
                                            return false;
                                        }
                                    }
                                }
                                else if (se_CustomConsumable.CustomData.IsUpgrade)
                                {
                                    // An upgrade for an attribute the player does not have yet is
                                    // refused as being at the wrong level.
                                    player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_upgrade_at_wrong_level_message"), 0, null);
                                    return false;
                                }
                            }
                        }
                    }

                    // Check if player is trying to eat food while having saiyan body demigod attribute
                    if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && item.m_shared.m_food > 0 && Helper.TryGetDemigodAttribute(player, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsFoodForbidden())
                    {
                        // Saiyan with food forbidden blocks any consumable that grants food;
                        // consumables without food still pass.
                        player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_saiyanbody_food_forbidden"), 0, null);
                        return false;
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Player), "SetControls")]
        public static class Player_SetControls_Patch
        {
            public static void Prefix(Player __instance, ref Vector3 movedir, ref bool attack, ref bool attackHold, ref bool secondaryAttack, ref bool secondaryAttackHold, ref bool block, ref bool blockHold, ref bool jump, ref bool crouch, ref bool dodge)
            {
                bool lockAction = false;
                bool lockMovement = false;
                // A demigod with locked movement loses movement, attacks, jump, dodge, crouch and
                // block; the gamepad ability modifier blocks the same actions but keeps movement
                // and block.
                if (Helper.TryGetDemigod(__instance, out Demigod demigod) && demigod.LockedMovement)
                {
                    movedir = Vector3.zero;
                    lockAction = true;
                    lockMovement = true;
                }
                else if (DemigodAbility.IsGamePadAbilityModifierActive)
                {
                    lockAction = true;
                }
                if (lockAction)
                {
                    attack = false;
                    attackHold = false;
                    secondaryAttack = false;
                    secondaryAttackHold = false;
                    jump = false;
                    dodge = false;
                    crouch = false;
                }
                if (lockMovement)
                {
                    block = false;
                    blockHold = false;
                }
            }
        }
        [HarmonyPatch(typeof(Player), "ActivateGuardianPower")]
        public static class Player_ActivateGuardianPower_Patch
        {
            public static bool Prefix(Humanoid __instance, ref bool __result)
            {
                // Guardian power is refused with a false result while restoration is active,
                // levitating or stopping, since the animation patch drives the same GuardianPower
                // clip for restoration.
                if (Helper.TryGetDemigodAbility(__instance as Player, out AbilityRestoration abilityRestoration))
                {
                    if (abilityRestoration.IsActive || abilityRestoration.IsAnimationLevitating() || abilityRestoration.IsAnimationStopping())
                    {
                        return __result = false;
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Humanoid), "EquipItem")]
        public static class Humanoid_EquipItem_Patch
        {
            public static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
            {
                if (__instance is Player player)
                {
                    // Forbidden weapons and equipment are refused with a message before the game
                    // equips them.
                    if (Helper.TryGetDemigodAttribute(player, out AttributeTitanArms attributeTitanArms) && attributeTitanArms.IsWeaponForbidden(item))
                    {
                        __instance.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_titanarms_weapon_forbidden"), 0, null);
                        return __result = false;
                    }
                    if (Helper.TryGetDemigodAttribute(player, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsEquipmentForbidden(item))
                    {
                        __instance.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_saiyanbody_armor_forbidden"), 0, null);
                        return __result = false;
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Player), "GetEquipmentMovementModifier")]
        public static class Player_UpdateMovementModifier_Patch
        {
            public static void Postfix(Player __instance, ref float __result)
            {
                // Bear, eagle, titan and celestial transform the running value; saiyan strength
                // replaces it with a value that ignores the input, dropping the bear and eagle
                // changes, though titan and celestial still apply afterwards.
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeBearStrength attributeBearStrength))
                {
                    __result = attributeBearStrength.GetUpdatedMovementModifier(__result);
                }
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeEagleStrength attributeEagleStrength))
                {
                    __result = attributeEagleStrength.GetUpdatedMovementModifier(__result);
                }
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanStrength attributeSaiyanStrength))
                {
                    __result = attributeSaiyanStrength.GetUpdatedMovementModifier();
                }
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeTitanStrength attributeTitanStrength))
                {
                    __result = attributeTitanStrength.GetUpdatedMovementModifier(__result);
                }
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeCelestialBody attributeCelestialBody))
                {
                    __result = attributeCelestialBody.GetUpdatedMovementModifier(__result);
                }
            }
        }
        [HarmonyPatch(typeof(Player), "GetRandomSkillFactor")]
        public static class Player_GetRandomSkillFactor_Patch
        {
            public static bool Prefix(Skills.SkillType skill, ref float __result)
            {
                // For SkillType.None the factor is fixed at 1.0 and the original method, with its
                // random part, is skipped.
                if (skill == Skills.SkillType.None)
                {
                    __result = 1.0f;
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(BaseAI), "MoveTo")]
        public static class BaseAI_MoveTo_Patch
        {
            public static bool Prefix(ref bool __result, Character ___m_character)
            {
                // Characters immobilized by telekinesis, tracked by instance id, get a false
                // result and do not move; UpdateFlying below is skipped for them too.
                if (AbilityTelekinesis.ImmobilizedCharacters.Contains(___m_character.GetInstanceID()))
                {
                    return __result = false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Character), "UpdateFlying")]
        public static class Character_UpdateFlying_Patch
        {
            public static bool Prefix(Character __instance)
            {
                if (AbilityTelekinesis.ImmobilizedCharacters.Contains(__instance.GetInstanceID()))
                {
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(WearNTear), "Damage")]
        public static class WearNTear_Damage_Patch
        {
            /// <summary>
            /// If there is any ward owned by this player and any constructed piece is covered by it, then it is immune to damage.
            /// </summary>
            public static bool Prefix(HitData hit)
            {
                // Player hits at a point inside any enabled ward of the player faction are
                // cancelled, whichever player owns that ward, and the ward flashes its shield;
                // other attackers are unaffected.
                if (Configs.ProtectPiecesCoveredByWard.Value && hit.GetAttacker() is Player)
                {
                    foreach (PrivateArea privateArea in PrivateArea.m_allAreas)
                    {
                        if (privateArea.IsEnabled() && privateArea.m_ownerFaction == Character.Faction.Players)
                        {
                            if (privateArea.IsInside(hit.m_point, 0))
                            {
                                privateArea.FlashShield(false);
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
        public static class Attack_DoMeleeAttack_Patch
        {
            public static void Prefix(Attack __instance, ref float ___m_maxYAngle, ref float ___m_attackOffset, ref float ___m_attackHeight)
            {
                // For the local player only, the melee check is widened to 180 degrees vertically,
                // with no offset and a height of 1, before the attack is evaluated.
                if (Configs.EnhanceAttackAngle.Value)
                {
                    Player player = __instance.m_character as Player;
                    if (player != null && player == Player.m_localPlayer)
                    {
                        ___m_maxYAngle = 180.0f;
                        ___m_attackOffset = 0.0f;
                        ___m_attackHeight = 1.0f;
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Attack), "ProjectileAttackTriggered")]
        public static class Attack_ProjectileAttackTriggered_Patch
        {
            public static bool Prefix(Attack __instance, Humanoid ___m_character)
            {
                // When unarmed with the lightning strike ability, the ability handles the
                // projectile trigger and the game's own projectile is never fired.
                if (___m_character is Player player && Helper.IsPlayerUnarmed(player, false, true) && Helper.TryGetDemigodAbility(player, out AbilityLightningStrike abilityLightningStrike))
                {
                    abilityLightningStrike.StartAttack(__instance);
                    return false;
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Attack), "GetAttackStamina")]
        public static class Attack_GetAttackStamina_Patch
        {
            public static void Postfix(ref float __result, Character ___m_character, ItemDrop.ItemData ___m_weapon)
            {
                // Applies only to unarmed-skill items other than the bare-hands item, so titan
                // arms fist weapons have their stamina cost scaled by
                // GetFistWeaponDamageMultiplier.
                if (___m_character is Player player && Helper.TryGetDemigodAttribute(player, out AttributeTitanArms attributeTitanArms) && ___m_weapon != null && ___m_weapon.m_shared.m_skillType == Skills.SkillType.Unarmed && ___m_weapon != player.m_unarmedWeapon.m_itemData)
                {
                    __result = __result * attributeTitanArms.GetFistWeaponDamageMultiplier();
                }
            }
        }
        [HarmonyPatch(typeof(CharacterAnimEvent), "CustomFixedUpdate")]
        public static class CharacterAnimEvent_CustomFixedUpdate_Patch
        {
            public static void Postfix(Character ___m_character, ref Animator ___m_animator)
            {
                // Runs every fixed update for every character but acts only for the local player
                // with a clip playing on layer 0; the first clip info is used.
                if (___m_character == Player.m_localPlayer && ___m_animator.GetCurrentAnimatorClipInfo(0).Length > 0)
                {
                    AnimationClip currentRunningAnimationClip = ___m_animator.GetCurrentAnimatorClipInfo(0)[0].clip;
                    if (Player.m_localPlayer.InAttack())
                    {
                        if (Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeTitanArms attributeTitanArms))
                        {
                            // Clips are cached by name the first time they are seen and then
                            // compared by reference; the else-if chain caches at most one clip per
                            // update.
                            if (Cache.CachedAnimPunch1 == null && currentRunningAnimationClip.name == "Punchstep 1")
                            {
                                Cache.CachedAnimPunch1 = currentRunningAnimationClip;
                            }
                            else if (Cache.CachedAnimPunch2 == null && currentRunningAnimationClip.name == "Punchstep 2")
                            {
                                Cache.CachedAnimPunch2 = currentRunningAnimationClip;
                            }
                            else if (Cache.CachedAnimSlash1 == null && currentRunningAnimationClip.name == "DualAxes Attack 1")
                            {
                                Cache.CachedAnimSlash1 = currentRunningAnimationClip;
                            }
                            else if (Cache.CachedAnimSlash2 == null && currentRunningAnimationClip.name == "DualAxes Attack 2 2")
                            {
                                Cache.CachedAnimSlash2 = currentRunningAnimationClip;
                            }
                            else if (Cache.CachedAnimSlash3 == null && currentRunningAnimationClip.name == "DualAxes Attack 3 2")
                            {
                                Cache.CachedAnimSlash3 = currentRunningAnimationClip;
                            }
                            else if (Cache.CachedAnimSlash4 == null && currentRunningAnimationClip.name == "DualAxes Attack 4")
                            {
                                Cache.CachedAnimSlash4 = currentRunningAnimationClip;
                            }
                            if (Helper.IsPlayerUnarmed(Player.m_localPlayer, true, false))
                            {
                                if (currentRunningAnimationClip == Cache.CachedAnimPunch1 || currentRunningAnimationClip == Cache.CachedAnimPunch2)
                                {
                                    // Punches play at twice the attribute speed factor and the
                                    // dual-axe slashes at 1.15 times; each return skips the later
                                    // ability checks for this update.
                                    ___m_animator.speed = attributeTitanArms.GetAttackSpeedFactor() * 2.0f;
                                    return;
                                }
                                else if (currentRunningAnimationClip == Cache.CachedAnimSlash1 || currentRunningAnimationClip == Cache.CachedAnimSlash2 || currentRunningAnimationClip == Cache.CachedAnimSlash3 || currentRunningAnimationClip == Cache.CachedAnimSlash4)
                                {
                                    ___m_animator.speed = attributeTitanArms.GetAttackSpeedFactor() * 1.15f;
                                    return;
                                }
                            }
                        }
                        if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityIceshards abilityIceshards))
                        {
                            if (Cache.CachedAnimFireball1 == null && currentRunningAnimationClip.name == "Fireball Staff Attacks (1)")
                            {
                                Cache.CachedAnimFireball1 = currentRunningAnimationClip;
                            }
                            else if (Cache.CachedAnimFireball2 == null && currentRunningAnimationClip.name == "Fireball Staff Attacks (2)")
                            {
                                Cache.CachedAnimFireball2 = currentRunningAnimationClip;
                            }
                            if (currentRunningAnimationClip == Cache.CachedAnimFireball1 || currentRunningAnimationClip == Cache.CachedAnimFireball2)
                            {
                                if (Helper.IsPlayerUnarmed(Player.m_localPlayer, false, true))
                                {
                                    // Unarmed fireball staff clips run at 3 times speed for the
                                    // iceshards ability.
                                    ___m_animator.speed = 3.0f;
                                    return;
                                }
                            }
                        }
                        if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityCleave abilityCleave))
                        {
                            if (Cache.CachedAnimSwordSecondary == null && currentRunningAnimationClip.name == "Sword-Attack-R4")
                            {
                                Cache.CachedAnimSwordSecondary = currentRunningAnimationClip;
                            }
                            var weapon = Player.m_localPlayer.GetCurrentWeapon();
                            // Cleave slows the sword secondary to half speed only when the current
                            // weapon's skill is in the ability's list, while lightning strike does
                            // the same when unarmed; both share the cached clip.
                            if (currentRunningAnimationClip == Cache.CachedAnimSwordSecondary && weapon != null && abilityCleave.AbilityParameters.SkillTypes.Contains(weapon.m_shared.m_skillType))
                            {
                                ___m_animator.speed = 0.5f;
                                return;
                            }
                        }
                        if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityLightningStrike abilityLightningStrike))
                        {
                            if (Cache.CachedAnimSwordSecondary == null && currentRunningAnimationClip.name == "Sword-Attack-R4")
                            {
                                Cache.CachedAnimSwordSecondary = currentRunningAnimationClip;
                            }
                            if (currentRunningAnimationClip == Cache.CachedAnimSwordSecondary && Helper.IsPlayerUnarmed(Player.m_localPlayer, false, true))
                            {
                                ___m_animator.speed = 0.5f;
                                return;
                            }
                        }
                        if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityLightningTorpedo abilityLightningTorpedo))
                        {
                            if (Cache.CachedAnimMaceSecondary == null && currentRunningAnimationClip.name == "MaceAltAttack")
                            {
                                Cache.CachedAnimMaceSecondary = currentRunningAnimationClip;
                            }
                            if (currentRunningAnimationClip == Cache.CachedAnimMaceSecondary && Helper.IsPlayerUnarmed(Player.m_localPlayer, false, true))
                            {
                                // Unarmed mace secondary clips play at 1.5 times speed for the
                                // lightning torpedo.
                                ___m_animator.speed = 1.5f;
                                return;
                            }
                        }
                    }
                    // Outside the attack checks: while restoration is active or stopping, the
                    // GuardianPower clip is frozen at speed 0 during levitation and set back to 1
                    // otherwise; once another clip plays, the ability is told its animation
                    // finished.
                    if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityRestoration abilityRestoration))
                    {
                        if (abilityRestoration.IsActive || abilityRestoration.IsAnimationStopping())
                        {
                            if (Cache.CachedAnimGuardianPower == null && currentRunningAnimationClip.name == "GuardianPower")
                            {
                                Cache.CachedAnimGuardianPower = currentRunningAnimationClip;
                            }
                            if (currentRunningAnimationClip == Cache.CachedAnimGuardianPower)
                            {
                                if (abilityRestoration.IsActive && abilityRestoration.IsAnimationLevitating())
                                {
                                    ___m_animator.speed = 0.0f;
                                }
                                else
                                {
                                    ___m_animator.speed = 1.0f;
                                }

                                return;
                            }
                            else
                            {
                                abilityRestoration.OnAnimationFinished();
                            }
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Skills), "LowerAllSkills")]
        public static class Skills_LowerAllSkills_Patch
        {
            /// <summary>
            /// Snapshot of the Demigod skill taken in the prefix and consumed in the postfix; valid
            /// only between those two calls.
            /// </summary>
            private static float skillLevel;
            private static float skillAccumulator;
            /// <summary>
            /// Called when all skills are lowered on death. Disabling skill loss still makes the game use this lower and the compensate method. The problem is we can't just let them add some levels and not lose it and then add some levels back because they would already be the same amount of levels due to the lost that never came. Instead we can try to make it not lose any levels and if it could, we re-add the levels lost without having the game to subtract it in the first place. Perhaps it's impossible to achieve this without making more patches, so this is what we have for now.
            /// </summary>
            public static void Prefix(Dictionary<Skills.SkillType, Skills.Skill> ___m_skillData)
            {
                foreach (KeyValuePair<Skills.SkillType, Skills.Skill> keyValuePair in ___m_skillData)
                {
                    if (keyValuePair.Key == Instance.SkillDemigod)
                    {
                        skillLevel = keyValuePair.Value.m_level;
                        skillAccumulator = keyValuePair.Value.m_accumulator;
                    }
                }
            }
            public static void Postfix(Dictionary<Skills.SkillType, Skills.Skill> ___m_skillData)
            {
                foreach (KeyValuePair<Skills.SkillType, Skills.Skill> keyValuePair in ___m_skillData)
                {
                    if (keyValuePair.Key == Instance.SkillDemigod)
                    {
                        // The postfix overrides whatever the game did to this skill: with loss
                        // enabled, the saved level minus the configured levels, floored at 0, with
                        // progress reset, so 20 with 5 lost gives 15; otherwise the saved level
                        // and progress are restored exactly.
                        if (Configs.EnableSkillLossOnDeath.Value)
                        {
                            keyValuePair.Value.m_level = Mathf.Max(skillLevel - Configs.LevelsLostOnDeath.Value, 0);
                            keyValuePair.Value.m_accumulator = 0f;
                        }
                        else
                        {
                            keyValuePair.Value.m_level = skillLevel;
                            keyValuePair.Value.m_accumulator = skillAccumulator;
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
        public static class CharacterDrop_GenerateDropList_Patch
        {
            /// <summary>
            /// Called when characters are about to drop items.
            /// </summary>
            public static void Postfix(CharacterDrop __instance, ref List<KeyValuePair<GameObject, int>> __result)
            {
                // Uses the closest player within 50 units who has the attribute, not necessarily
                // the killer.
                if (Helper.FindClosestPlayerWithAttribute(__instance.transform.position, maxDistance: 50, out Player player, out AttributeHunter attributeHunter))
                {
                    List<string> skinDropListPrefabName = attributeHunter.GetSkinDropListPrefabs();
                    for (int i = 0; i < __result.Count; ++i)
                    {
                        if (skinDropListPrefabName.Contains(__result[i].Key.name))
                        {
                            // Listed skin drops have their amount multiplied, so 2 hides with a
                            // multiplier of 3 become 6; the pair is rebuilt because KeyValuePair
                            // cannot be changed in place.
                            __result[i] = new KeyValuePair<GameObject, int>(__result[i].Key, __result[i].Value * attributeHunter.GetSkinDropMultiplier());
                        }
                    }
                }
                if (Helper.FindClosestPlayerWithAttribute(__instance.transform.position, maxDistance: 50, out Player player2, out AttributeRaider attributeRaider))
                {
                    // Raider coins need the victim to be a humanoid holding a weapon, a positive
                    // chance and a successful roll against it.
                    if (__instance.m_character is Humanoid humanoid && humanoid.GetCurrentWeapon() != null && attributeRaider.GetChanceToObtainCoins() > 0.0f && UnityEngine.Random.Range(0.0f, 1.0f) <= attributeRaider.GetChanceToObtainCoins())
                    {
                        // Coins scale with the victim's max health: 0.05 per point on 200 health
                        // gives 10 coins; fractions are floored and amounts under 1 add nothing.
                        float dropCoins = attributeRaider.GetCoinPerHealthPoint() * __instance.m_character.GetMaxHealth();
                        if (dropCoins >= 1.0f)
                        {
                            __result.Add(new KeyValuePair<GameObject, int>(ZNetScene.instance.GetPrefab("Coins"), Mathf.FloorToInt(dropCoins)));
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(DropOnDestroyed), "OnDestroyed")]
        public static class DropOnDestroyed_OnDestroyed_Patch
        {
            /// <summary>
            /// Called when characters are about to drop items.
            /// </summary>
            public static void Prefix(DropOnDestroyed __instance)
            {
                // Birds matched by name prefix get their drop stacks multiplied by the feather
                // config, when above 1, times the nearest hunter's multiplier.
                if (__instance.name.StartsWith("Seagal") || __instance.name.StartsWith("Crow") || __instance.name.StartsWith("AshCrow"))
                {
                    int factor = 1;
                    if (Configs.FeatherDropMultiplier.Value > 1)
                    {
                        factor *= Configs.FeatherDropMultiplier.Value;
                    }
                    if (Helper.FindClosestPlayerWithAttribute(__instance.transform.position, maxDistance: 50, out Player player, out AttributeHunter attribute))
                    {
                        factor *= attribute.GetSkinDropMultiplier();
                    }
                    if (factor > 1)
                    {
                        DropTable dropWhenDestroyed = __instance.m_dropWhenDestroyed;
                        List<DropTable.DropData> drops = dropWhenDestroyed.m_drops;
                        for (int i = 0; i < drops.Count; ++i)
                        {
                            // DropData is a struct, so each entry is copied, changed and written
                            // back; with a factor of 6, a stack range of 1 to 2 becomes 6 to 12 on
                            // this instance's drop table.
                            DropTable.DropData drop = drops[i];
                            drop.m_stackMin *= factor;
                            drop.m_stackMax *= factor;
                            drops[i] = drop;
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Beehive), "RPC_Extract")]
        public static class Beehive_RPC_Extract_Patch
        {
            /// <summary>
            /// Called when a player extract honey from the bee hive.
            /// </summary>
            public static void Prefix(Beehive __instance)
            {
                // The chance grows with honey level: a config of 5 with 4 honey gives 0.05 × 4 =
                // 0.2.
                if (Configs.QueenBeeSpawnChance.Value > 0 && UnityEngine.Random.Range(0.0f, 1.0f) <= Configs.QueenBeeSpawnChance.Value / 100.0f * __instance.GetHoneyLevel())
                {
                    Vector2 circle = UnityEngine.Random.insideUnitCircle * 0.5f;
                    // Spawned within 0.5 units horizontally of the spawn point and 0.25 units
                    // higher per honey level, so 1 unit up at level 4.
                    Vector3 position = __instance.m_spawnPoint.position + new Vector3(circle.x, 0.25f * __instance.GetHoneyLevel(), circle.y);
                    UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("QueenBee"), position, Quaternion.identity);
                }
            }
        }

        [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
        public static class TreeBase_RPC_Damage_Patch
        {
            /// <summary>
            /// Hand-off from the prefix to the postfix of the same call; the postfix clears
            /// eventFenrir, so it is set only while a local Fenrir player's unarmed hit is
            /// processed.
            /// </summary>
            private static DemigodFenrir eventFenrir;
            private static float eventTreeHealth;

            /// <summary>
            /// Called when a tree is damaged.
            /// </summary>
            public static void Prefix(TreeBase __instance, ref HitData hit, ZNetView ___m_nview)
            {
                Character attacker = hit.GetAttacker();
                if (attacker != null)
                {
                    if (attacker is Player player && player == Player.m_localPlayer && Helper.TryGetDemigod(player, out DemigodFenrir demigodFenrir) && Helper.IsPlayerUnarmed(player, false, false))
                    {
                        eventFenrir = demigodFenrir;
                        // Health is read from the tree's ZDO; a stored 0 is taken as not yet saved
                        // and replaced by the component's starting health.
                        eventTreeHealth = ___m_nview.GetZDO().GetFloat("health", 0);
                        if (eventTreeHealth == 0)
                        {
                            eventTreeHealth = __instance.m_health;
                        }
                    }
                }
            }

            public static void Postfix(TreeBase __instance, ref HitData hit, ZNetView ___m_nview)
            {
                Character attacker = hit.GetAttacker();
                if (attacker != null)
                {
                    if (attacker is Player player && player == Player.m_localPlayer && Helper.TryGetDemigodAttribute(player, out AttributeCursedHands attributeCursedHands))
                    {
                        attributeCursedHands.OnTreeBaseDamaged(__instance, hit);
                    }
                }
                if (eventFenrir != null)
                {
                    // Damage is health before minus health after, so 100 down to 60 gives 40; if
                    // the view or ZDO is gone, the full recorded health counts as dealt.
                    float damage = (__instance != null && ___m_nview != null && ___m_nview.GetZDO() != null) ? (eventTreeHealth - ___m_nview.GetZDO().GetFloat("health", 0)) : eventTreeHealth;
                    if (damage > 0)
                    {
                        // Only positive damage is converted into unarmed experience for the Fenrir
                        // demigod.
                        eventFenrir.DemigodStatusEffect.RaiseSkill(Skills.SkillType.Unarmed, eventFenrir.GetSkillUnarmedExperiencePerPunchedTree(damage));
                    }
                    eventFenrir = null;
                }
            }
        }

        [HarmonyPatch(typeof(TreeLog), "Damage")]
        public static class TreeLog_RPC_Damage_Patch
        {
            private static DemigodFenrir eventFenrir;
            private static float eventLogHealth;

            /// <summary>
            /// Called when a tree log is damaged.
            /// </summary>
            public static void Prefix(TreeLog __instance, ref HitData hit, ZNetView ___m_nview)
            {
                Character attacker = hit.GetAttacker();
                if (attacker != null)
                {
                    if (attacker is Player player && player == Player.m_localPlayer && Helper.TryGetDemigod(player, out DemigodFenrir demigodFenrir) && Helper.IsPlayerUnarmed(player, false, false))
                    {
                        eventFenrir = demigodFenrir;
                        // Same before-and-after health capture as the tree patch, read from the
                        // log's ZDO with the same fallback for a stored 0.
                        eventLogHealth = ___m_nview.GetZDO().GetFloat("health", 0);
                        if (eventLogHealth == 0)
                        {
                            eventLogHealth = __instance.m_health;
                        }
                    }
                }
            }

            public static void Postfix(TreeLog __instance, ref HitData hit, ZNetView ___m_nview)
            {
                Character attacker = hit.GetAttacker();
                if (attacker != null)
                {
                    if (attacker is Player player && player == Player.m_localPlayer && Helper.TryGetDemigodAttribute(player, out AttributeCursedHands attributeCursedHands))
                    {
                        attributeCursedHands.OnTreeLogDamaged(__instance, hit);
                    }
                }
                if (eventFenrir != null)
                {
                    float damage = (__instance != null && ___m_nview != null && ___m_nview.GetZDO() != null) ? (eventLogHealth - ___m_nview.GetZDO().GetFloat("health", 0)) : eventLogHealth;
                    if (damage > 0)
                    {
                        eventFenrir.DemigodStatusEffect.RaiseSkill(Skills.SkillType.Unarmed, eventFenrir.GetSkillUnarmedExperiencePerPunchedTree(damage));
                    }
                    eventFenrir = null;
                }
            }
        }

        [HarmonyPatch(typeof(MineRock5), "DamageArea")]
        public static class MineRock5_DamageArea_Patch
        {
            /// <summary>
            /// Called when a vein of minerals is damaged.
            /// </summary>
            public static void Postfix(MineRock5 __instance, HitData hit)
            {
                if (hit.GetAttacker() is Player player && Helper.TryGetDemigodAbility(player, out AbilityEnergyWisp wispAbility) && wispAbility.IsActive)
                {
                    // Only hits with a defined hit type and positive damage record the vein for an
                    // active energy wisp.
                    if (hit.m_hitType != HitData.HitType.Undefined && hit.GetTotalDamage() > 0)
                    {
                        wispAbility.SetLastVeinDamaged(__instance);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(SEMan), "AddStatusEffect", new Type[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        public static class SEMan_AddStatusEffect_Patch
        {
            /// <summary>
            /// Called when adding a status effect to something.
            /// </summary>
            public static bool Prefix(SEMan __instance, int nameHash, Character ___m_character)
            {
                if (___m_character is Player player)
                {
                    // Returning false skips adding the effect: cold blood blocks smoke and
                    // gourmand blocks cold.
                    if (nameHash == SEMan.s_statusEffectSmoked && Helper.TryGetDemigodAttribute(player, out AttributeColdBlood attributeColdBlood))
                    {
                        return false;
                    }
                    if (nameHash == SEMan.s_statusEffectCold && Helper.TryGetDemigodAttribute(player, out AttributeGourmand attributeGourmand))
                    {
                        return false;
                    }
                }
                return true;
            }
            public static void Postfix(SEMan __instance, int nameHash, Character ___m_character)
            {
                if (___m_character is Player player)
                {
                    if (nameHash == SEMan.s_statusEffectWet)
                    {
                        if (Helper.TryGetDemigodAttribute(player, out AttributeAquaticBody attributeAquaticBody))
                        {
                            // With aquatic body, the wet effect just added has its eitr, health
                            // and stamina regen multipliers set to 1, so it no longer changes
                            // regeneration.
                            SE_Stats seStats = (SE_Stats)__instance.GetStatusEffect(nameHash);
                            seStats.m_eitrRegenMultiplier = 1.00f;
                            seStats.m_healthRegenMultiplier = 1.00f;
                            seStats.m_staminaRegenMultiplier = 1.00f;
                        }                        
                    }
                }
            }
        }
        [HarmonyPatch(typeof(SEMan), "AddStatusEffect", new Type[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        [HarmonyPriority(Priority.Last)]
        public static class SEMan_AddStatusEffect2_Patch
        {
            /// <summary>
            /// Called when adding a status effect to something.
            /// </summary>
            public static void Postfix(SEMan __instance, StatusEffect statusEffect, Character ___m_character)
            {
                if (___m_character is Player player)
                {
                    int nameHash = statusEffect.NameHash();
                    // Runs last among postfixes: gliding or dark wings added while crush is
                    // activated are removed again immediately.
                    if (nameHash == Cache.s_statusEffectJCGliding || nameHash == Cache.s_statusEffectDarkWings)
                    {
                        if (Helper.TryGetDemigodAbility(player, out AbilityCrush abilityCrush) && abilityCrush.Activated)
                        {
                            __instance.RemoveStatusEffect(nameHash);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(SEMan), "RemoveStatusEffect", new Type[] { typeof(int), typeof(bool) })]
        public static class SEMan_RemoveStatusEffect_Patch
        {
            /// <summary>
            /// Called when removing a status effect from something.
            /// </summary>
            public static bool Prefix(SEMan __instance, int nameHash, Character ___m_character)
            {
                if (___m_character is Player player)
                {
                    // Resting is kept for a boiling blood player who is sitting, not sensed by
                    // enemies and not taking damage.
                    if (nameHash == SEMan.s_statusEffectResting && Helper.TryGetDemigodAttribute(player, out AttributeBoilingBlood attributeBoilingBlood) && player.IsSitting() && !player.IsSensed() && !Helper.IsPlayerTakingActiveDamage(player))
                    {
                        return false;
                    }
                    if (nameHash == Cache.s_statusEffectJCGliding || nameHash == Cache.s_statusEffectDarkWings)
                    {
                        if (Helper.TryGetDemigodAttribute(player, out AttributeHareLegs attributeHareLegs) && !attributeHareLegs.HasJustDoubleJumped)
                        {
                            // Gliding effects are kept for hare legs while the nested double-jump
                            // call runs, or while airborne before the double jump is used.
                            if (Character_Jump_Patch.CallOriginalMethod || !___m_character.IsOnGround())
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(SE_Stats), "GetTooltipString")]
        public static class SE_Stats_GetTooltipString_Patch
        {
            public static void Postfix(SE_Stats __instance, ref string __result)
            {
                // Both set effects reuse the same fenring tooltip line, each formatted with its
                // own configured armor value.
                if (__instance.m_nameHash == Cache.s_statusEffectFenringArmor)
                {
                    __result = __result + Helper.SafeFormat(Localization.TryTranslate("$item_set_fenring_enhanced_armor_additional_tooltip"), Configs.FenrisArmorSetGrantedArmor.Value);
                }
                else if (__instance.m_nameHash == Cache.s_statusEffectBerserkerArmor)
                {
                    __result = __result + Helper.SafeFormat(Localization.TryTranslate("$item_set_fenring_enhanced_armor_additional_tooltip"), Configs.BerserkerArmorSetGrantedArmor.Value);
                }
            }
        }

        [HarmonyPatch(typeof(SE_Rested), "CalculateComfortLevel", new Type[] { typeof(Player) })]
        public static class SE_Rested_CalculateComfortLevel_Patch
        {
            /// <summary>
            /// Called when comfort level is calculated to rest or to gain experience.
            /// </summary>
            public static void Postfix(ref int __result, Player player)
            {
                // Corruption adds its bonus directly to the comfort level the game computed.
                if (Helper.TryGetDemigodAttribute(player, out AttributeCorruption attributeCorruption))
                {
                    __result = __result + attributeCorruption.GetBonusComfortLevel();
                }
            }
        }

        [HarmonyPatch(typeof(Ship), "GetSailForce")]
        public static class Ship_GetSailForce_Patch
        {
            /// <summary>
            /// Called when direct forces are applied to the ship (sailing). Movement speed bonus due to the Raider attribute.
            /// </summary>
            private static void Postfix(Ship __instance, ref Vector3 __result, List<Player> ___m_players)
            {
                // The first raider found aboard multiplies the sail force once; further raiders do
                // not stack.
                foreach (Player player in ___m_players)
                {
                    if (Helper.TryGetDemigodAttribute(player, out AttributeRaider attributeRaider))
                    {
                        __result = __result * attributeRaider.GetSailingSpeedModifier();
                        break;
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Ship), "IsWindControllActive")]
        public static class Ship_IsWindControllActive_Patch
        {
            /// <summary>
            /// Force windmills to be always on due to the Raider attribute.
            /// </summary>
            public static bool Prefix(Ship __instance, ref bool __result, List<Player> ___m_players)
            {
                // Any raider aboard makes wind control active and skips the game's own check.
                foreach (Player player in ___m_players)
                {
                    if (Helper.TryGetDemigodAttribute(player, out AttributeRaider attributeRaider))
                    {
                        __result = true;
                        return false;
                    }
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Projectile), "Setup")]
        public static class Projectile_Setup_Patch
        {
            /// <summary>
            /// Called when a projectile is spawned.
            /// </summary>
            public static void Postfix(Projectile __instance, Character ___m_owner, ItemDrop.ItemData ___m_spawnItem)
            {
                // Only spear projectiles thrown by the local player are tracked for Valkyrie.
                if (___m_owner == Player.m_localPlayer && ___m_spawnItem != null && ___m_spawnItem.m_shared.m_skillType == Skills.SkillType.Spears)
                {
                    if (___m_owner is Player player && Helper.TryGetDemigodAttribute(player, out AttributeValkyrie attributeValkyrie))
                    {
                        attributeValkyrie.TrackSpear(__instance);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Projectile), "OnHit")]
        public static class Projectile_OnHit_Patch
        {
            /// <summary>
            /// Called when projectile hits some collider.
            /// </summary>
            public static void Prefix(Projectile __instance, Collider collider, Vector3 hitPoint, ref Character ___m_owner)
            {
                if (___m_owner is Player player)
                {
                    // A missing collider gives no hit object; hits on the owner's own object are
                    // ignored.
                    GameObject hitObject = (collider) ? Projectile.FindHitObject(collider) : null;
                    if (hitObject != player.gameObject)
                    {
                        // A harpoon projectile striking a fish still in water picks the fish up
                        // for the owner, with a death effect at the fish when Pickup succeeds.
                        if (Configs.EnableHarpoonFishing.Value && hitObject != null && hitObject.TryGetComponent<Fish>(out Fish fish) && !fish.IsOutOfWater() && __instance.name.StartsWith("projectile_chitinharpoon") && fish.Pickup((Humanoid)___m_owner))
                        {
                            Helper.SpawnGameObject("fx_deatsquito_death", fish.transform.position, Quaternion.identity);
                        }
                        // Abilities are told about hits by projectile name prefix; the infused
                        // arrow is told about any projectile with ammo.
                        if (Helper.TryGetDemigodAbility(player, out AbilityInfusedArrow abilityInfusedArrow) && __instance.m_ammo != null)
                        {
                            abilityInfusedArrow.OnProjectileHit(__instance, collider);
                        }
                        if (Helper.TryGetDemigodAbility(player, out AbilityBomb abilityBomb) && __instance.name.StartsWith("vfx_bomb_projectile"))
                        {
                            abilityBomb.OnProjectileHit(hitPoint);
                        }

                        IDestructible destructible = (hitObject) ? hitObject.GetComponent<IDestructible>() : null;
                        // Enemy callbacks run only for characters the projectile may validly
                        // target.
                        if (destructible != null && destructible is Character enemy && __instance.IsValidTarget(destructible))
                        {
                            if (Helper.TryGetDemigodAbility(player, out AbilityAcidBolt abilityAcidBolt) && __instance.name.StartsWith("vfx_dark_bolt"))
                            {
                                abilityAcidBolt.OnProjectileHitEnemy();
                            }
                            if (Helper.TryGetDemigodAbility(player, out AbilityFireball abilityFireball) && __instance.name.StartsWith("staff_fireball_projectile"))
                            {
                                abilityFireball.OnProjectileHitEnemy();
                            }
                            if (Helper.TryGetDemigodAbility(player, out AbilityIceshards abilityIceshards) && __instance.name.StartsWith("staff_iceshard_projectile"))
                            {
                                abilityIceshards.OnProjectileHitEnemy();
                            }
                            if (Helper.TryGetDemigodAbility(player, out AbilityLightningTorpedo abilityLightningTorpedo) && __instance.name.StartsWith("vfx_lightning_torpedo"))
                            {
                                abilityLightningTorpedo.OnProjectileHitEnemy();
                            }
                            if (Helper.TryGetDemigodAbility(player, out AbilityMeteor abilityMeteor) && __instance.name.StartsWith("projectile_meteor"))
                            {
                                abilityMeteor.OnProjectileHitEnemy();
                            }
                            if (Helper.TryGetDemigodAbility(player, out AbilityPoisonJavelin abilityPoisonJavelin) && __instance.name.StartsWith("vfx_elemental_spear"))
                            {
                                abilityPoisonJavelin.OnProjectileHitEnemy();
                            }
                            if (Helper.TryGetDemigodAttribute(player, out AttributeValkyrie attributeValkyrie) && __instance.m_spawnItem != null && __instance.m_spawnItem.m_shared.m_skillType == Skills.SkillType.Spears)
                            {
                                attributeValkyrie.OnProjectileHitEnemy(enemy, hitPoint);
                            }
                            if (Helper.TryGetDemigodAttribute(player, out AttributeBloodyArcher attributeBloodyArcher) && __instance.m_ammo != null)
                            {
                                attributeBloodyArcher.OnProjectileHitEnemy(enemy, __instance.m_damage);
                            }
                            if (Helper.TryGetDemigodAttribute(player, out AttributeHunter attributeHunter) && __instance.m_ammo != null)
                            {
                                attributeHunter.OnProjectileHitEnemy();
                            }
                        }
                    }
                }

            }
        }

        [HarmonyPatch(typeof(Aoe), "OnHit")]
        public static class Aoe_OnHit_Patch
        {
            /// <summary>
            /// Called when an aoe hits a collider.
            /// </summary>
            public static void Prefix(Aoe __instance, Collider collider, List<GameObject> ___m_hitList)
            {
                // Only area effects owned by a player and allowed to hit their owner are
                // considered.
                if (__instance.m_owner is Player player && __instance.m_hitOwner)
                {
                    if (Helper.TryGetDemigodAttribute(player, out AttributeColdBlood attributeColdBlood) && Helper.TryGetDemigodAbility(player, out AbilityBurningGround abilityBurningGround) && __instance == abilityBurningGround.AoeDamage)
                    {
                        GameObject hitObject = Projectile.FindHitObject(collider);
                        // When the burning ground hits its own caster for the first time in this
                        // area effect, a hit built from its damage is passed to the ability and to
                        // cold blood.
                        if (!___m_hitList.Contains(hitObject) && hitObject.TryGetComponent(out Character character) && character == __instance.m_owner)
                        {
                            HitData hitData = new HitData();
                            hitData.SetAttacker(player);
                            hitData.m_damage = __instance.m_damage;
                            hitData.m_point = player.GetCenterPoint();
                            abilityBurningGround.OnTakingDamage(hitData);
                            attributeColdBlood.OnTakingDamage(hitData);
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Trader), "GetAvailableItems")]
        public static class Trader_GetAvailableItems_Patch
        {
            /// <summary>
            /// Called when merchant inventory is updated and final price is calculated. Here is a good place to add custom inventory instead of changing the 'trader_haldor' prefab.
            /// </summary>
            public static void Prefix(Trader __instance)
            {
                // Custom stock is added only to the trader named $npc_haldor and only when
                // enabled.
                if (Configs.EnableCustomMerchantItems.Value && __instance.m_name == "$npc_haldor")
                {
                    if (Configs.QueenBeePrice.Value > 0)
                    {
                        if (TradeItemQueenBee == null)
                        {
                            // Created once from the object database; if the item is missing, the
                            // prefab is null and it is never added.
                            TradeItemQueenBee = new Trader.TradeItem { m_prefab = ObjectDB.instance.GetAllItems(ItemDrop.ItemData.ItemType.Material, "QueenBee").FirstOrDefault(), m_price = Configs.QueenBeePrice.Value, m_stack = 1 };
                        }
                        // The reference check on the cached instance prevents adding a second copy
                        // each time the list is requested.
                        if (TradeItemQueenBee != null && TradeItemQueenBee.m_prefab != null && !__instance.m_items.Contains(TradeItemQueenBee))
                        {
                            __instance.m_items.Add(TradeItemQueenBee);
                        }
                    }
                    if (Configs.AbyssalHarpoonPrice.Value > 0)
                    {
                        if (TradeItemSpearChitin == null)
                        {
                            TradeItemSpearChitin = new Trader.TradeItem { m_prefab = ObjectDB.instance.GetAllItems(ItemDrop.ItemData.ItemType.OneHandedWeapon, "SpearChitin").FirstOrDefault(), m_price = Configs.AbyssalHarpoonPrice.Value, m_stack = 1 };
                        }
                        if (TradeItemSpearChitin != null && TradeItemSpearChitin.m_prefab != null && !__instance.m_items.Contains(TradeItemSpearChitin))
                        {
                            __instance.m_items.Add(TradeItemSpearChitin);
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(SpawnSystem), "Awake")]
        public static class SpawnSystem_Awake_Patch
        {
            /// <summary>
            /// Spawn lists already scaled; since several SpawnSystem instances can share a list,
            /// this keeps each list from being multiplied again.
            /// </summary>
            public static HashSet<SpawnSystemList> spawnSystems = new HashSet<SpawnSystemList>();
            public static void Postfix(SpawnSystem __instance)
            {
                if (Configs.WorldCreaturesSpawnAmount.Value > 1 || Configs.WorldCreaturesSpawnFrequency.Value > 100)
                {
                    if (Configs.ExemptWorldCreaturesListPrefabs != null)
                    {
                        foreach (SpawnSystemList spawnSystemList in __instance.m_spawnLists)
                        {
                            if (!spawnSystems.Contains(spawnSystemList))
                            {
                                int hashSpawnList = spawnSystemList.name.GetStableHashCode();
                                foreach (SpawnSystem.SpawnData spawnData in spawnSystemList.m_spawners)
                                {
                                    // Spawners whose prefab name starts with an exempt entry keep
                                    // their values.
                                    if (!Configs.ExemptWorldCreaturesListPrefabs.Any(x => spawnData.m_prefab.name.StartsWith(x)))
                                    {
                                        // Amount is a percentage applied only above 100 and only
                                        // to groups that can exceed one: at 200, a group of 2 to 3
                                        // becomes 4 to 6 and max spawned doubles; values are
                                        // floored.
                                        if (Configs.WorldCreaturesSpawnAmount.Value > 100 && spawnData.m_groupSizeMax > 1)
                                        {
                                            spawnData.m_groupSizeMin = Mathf.FloorToInt(spawnData.m_groupSizeMin * (Configs.WorldCreaturesSpawnAmount.Value / 100.0f));
                                            spawnData.m_groupSizeMax = Mathf.FloorToInt(spawnData.m_groupSizeMax * (Configs.WorldCreaturesSpawnAmount.Value / 100.0f));
                                            spawnData.m_maxSpawned = Mathf.FloorToInt(spawnData.m_maxSpawned * (Configs.WorldCreaturesSpawnAmount.Value / 100.0f));
                                        }

                                        if (Configs.WorldCreaturesSpawnFrequency.Value > 100)
                                        {
                                            // Frequency above 100 shortens the interval: at 200, a
                                            // 1000 second interval becomes 500.
                                            spawnData.m_spawnInterval = spawnData.m_spawnInterval * (1.0f / (Configs.WorldCreaturesSpawnFrequency.Value / 100.0f));
                                        }
                                    }
                                }
                                spawnSystems.Add(spawnSystemList);
                            }
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Beehive), "Awake")]
        public static class Beehive_Awake_Patch
        {
            /// <summary>
            /// Called when the bee hive awakes, optionally ignoring the cover proximity check and changing the maximum honey it can produce.
            /// </summary>
            public static void Postfix(ref float ___m_maxCover, ref int ___m_maxHoney)
            {
                // A max cover of 0 lets the hive work regardless of nearby cover; honey capacity
                // is replaced only when the config differs from 4.
                if (Configs.IgnoreBeehiveProximityCheck.Value)
                {
                    ___m_maxCover = 0.0f;
                }
                if (Configs.MaxHoneyProducedByBeehive.Value != 4)
                {
                    ___m_maxHoney = Configs.MaxHoneyProducedByBeehive.Value;
                }
            }
        }

        /// <summary>
        /// Visual equipment patches to control visual appearance.
        /// </summary>
        [HarmonyPatch(typeof(VisEquipment), "SetRightItem")]
        public class VisEquipment_SetRightItem_Patch
        {
            public static void Prefix(VisEquipment __instance, ref int itemHash)
            {
                // Special overrides to show natural claws when punching
                if (AttributeTitanArms.ShouldDisplayNaturalClawsWhenUnarmed() && __instance.m_isPlayer && itemHash == 0)
                {
                    // An empty right hand (hash 0) on a player is drawn with the claw item when
                    // claws are enabled and the local player has titan arms and is unarmed.
                    if (Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeTitanArms attributeTitanArms) && Helper.IsPlayerUnarmed(Player.m_localPlayer, false, false))
                    {
                        itemHash = Cache.itemHashFistBjornClaw;
                    }
                }
            }
        }
        [HarmonyPatch(typeof(VisEquipment), "UpdateLodgroup")]
        public class VisEquipment_UpdateLodgroup_Patch
        {
            public static void Postfix(VisEquipment __instance)
            {
                // Friendly stone golems get the red ghost material on every skinned mesh whenever
                // the ability asks for it.
                if (__instance.gameObject.name.StartsWith("StoneGolem_Friendly") && AbilityElementalGolem.ShouldApplyGhostEffect())
                {
                    foreach (SkinnedMeshRenderer skinnedMeshRenderer in __instance.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        skinnedMeshRenderer.material = Resources.GhostMaterialRed;
                    }
                }
            }
        }

        /// <summary>
        /// Increases the level of crafting stations for players with the blacksmith attribute, except for ignored stations.
        /// </summary>
        [HarmonyPatch(typeof(CraftingStation), "GetLevel")]
        private static class CraftingStation_GetLevel_Patch
        {
            public static void Postfix(CraftingStation __instance, ref int __result)
            {
                // Stations whose name token is in the ignored list keep their level; the rest
                // report the bonus added, so level 3 with +1 reads as 4 for the local player.
                if (Player.m_localPlayer != null && Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeBlacksmith attributeBlacksmith) && !attributeBlacksmith.GetIgnoredCraftingStationsTokens().Contains(__instance.m_name))
                {
                    __result = __result + attributeBlacksmith.GetBonusCraftingStationLevel();
                }
            }
        }

        /// <summary>
        /// Patch to save video streamers and plot developers by making the unlockable lore texts be readable by vanilla means instead of hiding all their fun.
        /// </summary>
        [HarmonyPatch(typeof(TextsDialog), "UpdateTextsList")]
        public static class TextsDialog_UpdateTextsList_Patch
        {
            public static void Postfix(ref List<TextsDialog.TextInfo> ___m_texts)
            {
                // The lore list the game just built is handed to CustomUI for adjustment.
                CustomUI.UpdateLore(___m_texts);
            }
        }
        [HarmonyPatch(typeof(ItemDrop), "Awake")]
        public static class ItemDrop_Awake_Patch
        {
            public static void Postfix(ItemDrop __instance)
            {
                // Applies the item changes as each drop wakes.
                ApplyItemCustomChanges(__instance);
            }
        }
        [HarmonyPatch(typeof(ItemDrop), "SlowUpdate")]
        public static class ItemDrop_SlowUpdate_Patch
        {
            public static void Postfix(ref ItemDrop __instance)
            {
                // Reapplied on each slow update, so values changed later are set again.
                ApplyItemCustomChanges(__instance);
                AttributeValkyrie.TryReturnSpear(__instance); // ItemDrop being considered is the owner after some seconds
            }
        }
        [HarmonyPatch(typeof(ItemDrop), "DropItem")]
        public static class ItemDrop_DropItem_Patch
        {
            public static void Postfix(ref ItemDrop __result)
            {
                AttributeValkyrie.TryReturnSpear(__result); // ItemDrop being considered is the owner when player drops item
            }
        }
    }
}
