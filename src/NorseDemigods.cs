/*
 * Turns players into demigods and adjusts many game systems for them. Awake loads config and
 * resources, hooks Jotunn events that add items, creatures, UI and a skill, and applies every
 * Harmony patch in the assembly. Several patches share static state within one call chain: the
 * RPC_Damage patch sets a difficulty modifier that the burning and poison patches read, then
 * clears it. Static flags let the attack and jump prefixes call the patched method again without
 * re-entering their own logic. Demigod data is written in SavePlayerData and read back in
 * LoadPlayerData, and RPCs registered on every Player carry kill, backstab and tree-damage events
 * to the attacker.
 */
using BepInEx;
using HarmonyLib;
using Jotunn;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using NorseDemigods.Patches;
using NorseDemigods.StatusEffects;
using UnityEngine;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using static Player;

namespace NorseDemigods
{
    /// <summary>
    /// Jotunn is told that every peer must run this mod with versions matching down to the patch
    /// number. The RPC names registered in the Player.Awake patch only have handlers on peers that
    /// run the same code.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
    public class NorseDemigods : BaseUnityPlugin
    {
        public const string PluginGUID = "NorseDemigods";
        public const string PluginName = "NorseDemigods";
        public const string PluginVersion = "1.9.4";
        /// <summary>
        /// Key in Player.m_customData under which the SavePlayerData prefix stores the demigod
        /// state as a base64 ZPackage, and which the LoadPlayerData postfix reads back. Changing it
        /// makes existing saves look like ordinary players.
        /// </summary>
        public const string PlayerCustomDataKey = "NorseDemigod";
        public const string PlayerSaveDataKey = "NorseDemigodSave";
        /// <summary>
        /// Assigned first thing in Awake. The static patch classes reach the plugin's Harmony
        /// instance and its skill type through it, so it stays null until Awake has run.
        /// </summary>
        public static NorseDemigods Instance;
        /// <summary>
        /// Created lazily the first time the $npc_haldor trader builds its stock, then reused.
        /// Because the same instance is kept, the Contains check in the trader patch can tell
        /// whether it was already added. Its price is read only when it is created.
        /// </summary>
        public static Trader.TradeItem TradeItemQueenBee;
        public static Trader.TradeItem TradeItemSpearChitin;
        /// <summary>
        /// Kept so that ApplyCustomRecipeSettings can rewrite the recipes of items that already
        /// exist.
        /// </summary>
        public static CustomItem CustomItemDemigodRunestone;
        public static CustomItem CustomItemInfusedBeltStrength;
        /// <summary>
        /// Initialized when the class is first used, before Awake, and shared by every patch that
        /// translates a token.
        /// </summary>
        public static CustomLocalization Localization = LocalizationManager.Instance.GetLocalization();
        /// <summary>
        /// Keeps this default unless OnLocalizationLoaded parses a three-part
        /// $localization_version.
        /// </summary>
        public static int LocalizationVersion = 100; // Major * 100 + Minor * 10 + Revision, 103 would mean version 1.0.3
        public bool InfiniteEnergy;
        public bool NoAbilityCooldown;
        /// <summary>
        /// Starts as Skills.SkillType.None. OnLocalizationLoaded registers the skill only while it
        /// is still None, so later localization events reuse the same skill type.
        /// </summary>
        public Skills.SkillType SkillDemigod;
        /// <summary>
        /// Holds the patches created in Awake. OnDestroy unpatches through it, and the ZNetScene
        /// patch uses it to remove another mod's Jump patches.
        /// </summary>
        public Harmony MyHarmony;

        /// <summary>
        /// Seconds of quiet after the last change event before the file is read again, so a burst
        /// of write events leads to one reload. Example: writes at 0.0 s and 0.4 s reload at about
        /// 1.4 s, because the second write restarts the full delay.
        /// </summary>
        private const float ConfigReloadDelay = 1f;
        private FileSystemWatcher configFileWatcher;
        /// <summary>
        /// Set from the watcher's thread and read in Update on the main thread, which is why it is
        /// volatile. It only carries the signal; Update turns it into the countdown.
        /// </summary>
        private volatile bool configFileChanged;
        /// <summary>
        /// A negative value means no reload is pending. Update counts it down and reloads once it
        /// drops to zero or below.
        /// </summary>
        private float configReloadTimer = -1f;

        private void Awake()
        {
            // Assigned before anything else so that code reached from the setup calls below can
            // already use Instance.
            Instance = this;
            Configs.SetupConfigs(Config);

            // With the mod disabled nothing is hooked or patched, and only the config entries
            // exist.
            if (Configs.EnableMod.Value)
            {
                SetupConsoleCommands();
                SetupAnimationSpeedManager();
                SetupConfigFileWatcher();
                Resources.LoadResources();
                // Each of these Jotunn events fires later, once the matching game data exists, so
                // the handlers run after Awake has returned.
                LocalizationManager.OnLocalizationAdded += OnLocalizationLoaded;
                GUIManager.OnCustomGUIAvailable += AddCustomUserInterface;
                PrefabManager.OnVanillaPrefabsAvailable += AddCustomItems;
                PieceManager.OnPiecesRegistered += CacheAndCustomizePieces;
                CreatureManager.OnVanillaCreaturesAvailable += AddCustomCreatures;
                // Applies every [HarmonyPatch] class nested below, using the plugin GUID as the
                // Harmony ID. The ZNetScene patch later unpatches through this same instance.
                MyHarmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), PluginGUID);
            }
        }

        private void OnDestroy()
        {
            // Both calls are null-conditional because MyHarmony stays null when the mod is
            // disabled, and the watcher stays null unless the game runs headless.
            MyHarmony?.UnpatchSelf();
            configFileWatcher?.Dispose();
        }

        private void Update()
        {
            // Called every frame before the config countdown, whatever the state of the config.
            Helper.UpdateOwnershipReturns();

            // The watcher flag is consumed here and restarts the countdown, so every new change
            // pushes the reload one full delay further out.
            if (configFileChanged)
            {
                configFileChanged = false;
                configReloadTimer = ConfigReloadDelay;
            }

            if (configReloadTimer > 0f)
            {
                // Unscaled time keeps the countdown running when the game's time scale is slowed
                // or set to zero.
                configReloadTimer -= Time.unscaledDeltaTime;
                if (configReloadTimer <= 0f)
                {
                    // The reload always happens here on the main thread, never inside the watcher
                    // callback.
                    ReloadConfigFile();
                }
            }
        }

        #region Framework

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread, so the handler only sets a flag
        /// and leaves the config to Update.
        /// </summary>
        private void OnConfigFileChanged(object sender, FileSystemEventArgs e)
        {
            configFileChanged = true;
        }

        private void SetupConfigFileWatcher()
        {
            // Only a headless instance, such as a dedicated server, watches the file. Clients
            // return here and never create a watcher.
            if (!GUIManager.IsHeadless() || string.IsNullOrEmpty(Config.ConfigFilePath))
            {
                return;
            }

            string folder = Path.GetDirectoryName(Config.ConfigFilePath);
            if (!Directory.Exists(folder))
            {
                return;
            }

            // Watches just the config file in its own folder. Created and Renamed are hooked as
            // well as Changed, so a save made by writing a new file and renaming it over the old
            // one still triggers a reload.
            configFileWatcher = new FileSystemWatcher(folder, Path.GetFileName(Config.ConfigFilePath))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                IncludeSubdirectories = false
            };
            configFileWatcher.Changed += OnConfigFileChanged;
            configFileWatcher.Created += OnConfigFileChanged;
            configFileWatcher.Renamed += OnConfigFileChanged;
            // Raising starts only after all three handlers are attached.
            configFileWatcher.EnableRaisingEvents = true;
        }

        private void ReloadConfigFile()
        {
            // If the file is missing at that moment, for example in the middle of a rename-based
            // save, this reload is skipped. The next change event starts a new countdown.
            if (!File.Exists(Config.ConfigFilePath))
            {
                return;
            }

            try
            {
                // Any exception from a malformed file is logged rather than thrown, so Update
                // keeps running and a later edit can be reloaded.
                Config.Reload();
                Jotunn.Logger.LogInfo("Config file reloaded after a change on disk.");
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogError("Could not reload the config file.\n" + ex);
            }
        }

        private void SetupConsoleCommands()
        {
            // Every class in the NorseDemigods.Console namespace is created with its parameterless
            // constructor and cast to ConsoleCommand. Any class placed in that namespace must
            // derive from ConsoleCommand and have such a constructor; otherwise the cast or the
            // activation throws.
            foreach (Type commandType in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.Namespace == "NorseDemigods.Console").ToArray())
            {
                CommandManager.Instance.AddConsoleCommand((ConsoleCommand)Activator.CreateInstance(commandType));
            }
            Jotunn.Logger.LogInfo("Console commands loaded successfully.");
        }

        /// <summary>
        /// Each callback multiplies the incoming animation speed when its condition holds and
        /// otherwise returns the speed unchanged, so several matching callbacks stack
        /// multiplicatively. All of them require m_currentAttack, so only attack animations change,
        /// and none applies while the ElectricWings status effect is active.
        /// </summary>
        private void SetupAnimationSpeedManager()
        {
            //
            // Attack animation modifiers
            //
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                // Any melee weapon qualifies except the bare-hands item itself.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeInfusedHardAntlers attributeInfusedHardAntlers) && Helper.IsPlayerUsingMeleeWeapon(player) && player.GetCurrentWeapon() != player.m_unarmedWeapon.m_itemData && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    // The factor is scaled by the shared attack speed modifier and added to 1.
                    // Example: factor 0.25 with modifier 1 gives speed × 1.25; if Eagle Agility
                    // adds 0.1 on the same sword attack, the total is × 1.25 × 1.1 ≈ 1.375.
                    return speed * (attributeInfusedHardAntlers.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1f);
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                // Eagle Agility has three callbacks with separate factors for polearms, one-handed
                // swords and two-handed swords.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeEagleAgility attributeEagleAgility) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attributeEagleAgility.GetAttackSpeedIncreaseFactorPolearms() * Helper.GetAttackSpeedModifier() + 1f);
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeEagleAgility attributeEagleAgility) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && player.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attributeEagleAgility.GetAttackSpeedIncreaseFactorOneHanded() * Helper.GetAttackSpeedModifier() + 1f);
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeEagleAgility attributeEagleAgility) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && player.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attributeEagleAgility.GetAttackSpeedIncreaseFactorTwoHanded() * Helper.GetAttackSpeedModifier() + 1f);
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeLumberjack attributeLumberjack) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attributeLumberjack.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1f);
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                // Raider checks polearms first and then two-handed clubs with its own factor.
                // Other weapons fall through unchanged.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeRaider attributeRaider) && player.GetCurrentWeapon() != null && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    if ((player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms))
                    {
                        return speed * (attributeRaider.GetAttackSpeedIncreaseFactorPolearms() * Helper.GetAttackSpeedModifier() + 1f);
                    }
                    if (player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Clubs && player.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
                    {
                        return speed * (attributeRaider.GetAttackSpeedIncreaseFactorTwoHandedClubs() * Helper.GetAttackSpeedModifier() + 1f);
                    }
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                // Any two-handed weapon qualifies, whatever its skill.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeThunderForger attributeThunderForger) && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attributeThunderForger.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1f);
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                // Water Shield and Wind Aura only count while their Activated flag is set, not
                // merely because the attribute is owned.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeWaterShield attributeWaterShield) && attributeWaterShield.Activated && player.GetCurrentWeapon() != null && player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Pickaxes && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (attributeWaterShield.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1f);
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAttribute(player, out AttributeWindAura attributeWindAura) && attributeWindAura.Activated && player.GetCurrentWeapon() != null)
                {
                    if ((player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes || player.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Pickaxes) && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                    {
                        return speed * (attributeWindAura.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1f);
                    }
                }
                return speed;
            }, 400);
            AnimationSpeedManager.Add((character, speed) =>
            {
                Player player = character as Player;
                // Lightning Aura depends on the ability being active rather than on an attribute,
                // and covers every melee weapon.
                if (player != null && player.m_currentAttack != null && Helper.TryGetDemigodAbility(player, out AbilityLightningAura abilityLightningAura) && abilityLightningAura.IsActive && Helper.IsPlayerUsingMeleeWeapon(player) && !player.GetSEMan().HaveStatusEffect(Cache.s_statusEffectElectricWings))
                {
                    return speed * (abilityLightningAura.GetAttackSpeedIncreaseFactor() * Helper.GetAttackSpeedModifier() + 1f);
                }
                return speed;
            }, 400);
        }

        private void OnLocalizationLoaded()
        {
            //
            // Load the localization/translation files if for some reason the mod manager doesn't.
            // Example: The issue with the r2modman manager that overrides files in %USERPROFILE%\AppData\LocalLow folder.
            //
            if (Localization.TryTranslate("$demigod_surtr_name").StartsWith("[") &&
                Localization.TryTranslate("$demigod_surtr_name").EndsWith("]"))
            {
                // A translation that comes back wrapped in brackets is taken as missing. The known
                // $demigod_surtr_name token serves as the probe for the whole translation set.
                Jotunn.Logger.LogWarning("Could not load localization/translation files. Attempting to load files from the root folder as a workaround due to a bug with the Thunderstore mod manager...");

                // These JSON files sit in the mod folder but hold no translations, so any file
                // whose name ends with one of them is skipped.
                string[] forbiddenFiles = new string[] { "manifest.json", "Consumables.json", "SFX.json" };
                // Only the top level of the mod folder is searched; subfolders are not.
                foreach (string file in Directory.GetFiles(Helper.GetModFolder(), "*.json"))
                {
                    bool allow = true;
                    foreach (string forbidden in forbiddenFiles)
                    {
                        if (file.EndsWith(forbidden))
                        {
                            allow = false;
                            break;
                        }
                    }

                    if (allow)
                    {
                        foreach (KeyValuePair<string, string> language in Resources.Languages)
                        {
                            // A file belongs to the first language whose key appears in its path
                            // followed by a hyphen. The break keeps one file from being added
                            // under a second language as well.
                            if (file.Contains(String.Format("{0}-", language.Key)))
                            {
                                Localization.AddJsonFile(language.Value, File.ReadAllText(file));
                                Jotunn.Logger.LogInfo(String.Format("Loaded localization file: {0} ({1})", file, language.Value));
                                break;
                            }
                        }
                    }
                }

                //
                // Jotunn screws up for unknown reasons by not adding English to the
                // translations for all languages, so we have to do it here.
                //
                global::Localization localization = global::Localization.instance;
                // All English words go into the game's localization first, so every key has at
                // least the English text.
                foreach (KeyValuePair<string, string> translation in Localization.GetTranslations("English"))
                {
                    localization.AddWord(translation.Key, translation.Value);
                }

                //
                // Perform language fallback
                //
                string selectedLanguage = PlayerPrefs.GetString("language", "English");
                // The selected language, read from the saved "language" preference, is added after
                // English, so English remains for any key the selected file lacks.
                if (!String.Equals(selectedLanguage, "English"))
                {
                    foreach (KeyValuePair<string, string> translation in Localization.GetTranslations(selectedLanguage))
                    {
                        localization.AddWord(translation.Key, translation.Value);
                    }
                }
            }

            //
            // Get localization version
            //
            if (!Localization.TryTranslate("$localization_version").StartsWith("[") &&
                !Localization.TryTranslate("$localization_version").EndsWith("]"))
            {
                // The version string is split on dots and the three parts are weighted 100, 10 and
                // 1. Example: "1.0.3" gives 1·100 + 0·10 + 3·1 = 103, the same form as
                // LocalizationVersion.
                string[] localizationVersionParts = Localization.TryTranslate("$localization_version").Split('.');
                bool fallback = false;
                int locVersion = 0;
                // Anything other than three numeric parts leaves LocalizationVersion as it was.
                // For example, "1.0" has too few parts and "1.x.3" fails to parse, so both set
                // fallback.
                if (localizationVersionParts.Length == 3)
                {
                    for (int i = 0; i < localizationVersionParts.Length; i++)
                    {
                        if (int.TryParse(localizationVersionParts[i], out int part))
                        {
                            // Math.Pow returns a double, so the product is converted back to an
                            // int. A part above 9 spills into the next weight: "1.12.0" gives 100
                            // + 120 = 220.
                            locVersion += Convert.ToInt32(part * Math.Pow(10, 2 - i));
                        }
                        else
                        {
                            fallback = true;
                            break;
                        }
                    }
                }
                else
                {
                    fallback = true;
                }

                if (!fallback)
                {
                    LocalizationVersion = locVersion;
                }
            }

            //
            // Register custom skill
            //
            if (SkillDemigod == Skills.SkillType.None)
            {
                // Runs only once, because the None check skips registration on later localization
                // events. The name and description are translated at this moment, so they stay in
                // whatever language is loaded now.
                SkillDemigod = SkillManager.Instance.AddSkill(new SkillConfig
                {
                    Identifier = "Demigod",
                    Name = Localization.TryTranslate("$skill_demigod_name"),
                    Description = Localization.TryTranslate("$skill_demigod_description"),
                    IncreaseStep = Configs.SkillDemigodExperienceModifier.Value / 100f,
                    Icon = Sprite.Create(Resources.IconValkyrie, new Rect(0, 0, Resources.IconValkyrie.width, Resources.IconValkyrie.height), Vector2.zero)
                });
            }
            // Runs on every localization event, even when the skill already existed.
            PathOfValheimanFix.RegisterSkill(SkillDemigod);

            //
            // Translated defaults
            //
            if (Demigod.DemigodDefaults == null)
            {
                // Demigod defaults are built from translated text, so they are created here, once,
                // after translations are available.
                Demigod.SetupDefaults();
            }
        }

        private void AddCustomUserInterface()
        {
            CustomUI.Awake();
        }

        private void AddCustomItems()
        {
            // The shader is swapped before the runestone model is rendered into its icon below, so
            // the icon is made from the already-changed model.
            Helper.UseValheimItemShader(Resources.RuneStone);
            Helper.UseValheimItemShader(Resources.InfusedThunderStone);
            Helper.UseValheimItemShader(Resources.FishWithHoney);
            Helper.UseValheimItemShader(Resources.SweetSushi);

            //
            // Demigod Runestone
            //
            Sprite runestoneIcon = RenderManager.Instance.Render(new RenderManager.RenderRequest(Resources.RuneStone)
            {
                Rotation = RenderManager.IsometricRotation,
                TargetPlugin = Info.Metadata,
                UseCache = true
            });

            // Amount is how many items one craft yields. Requirements are filled in below from
            // config.
            ItemConfig runestoneConfig = new ItemConfig
            {
                Name = "$item_demigodrunestone",
                Description = "$item_demigodrunestone_description",
                Icons = new Sprite[] { runestoneIcon },
                Amount = 1
            };

            Dictionary<string, int> recipeDictionary = null;
            // The config string is parsed into item-name and amount pairs. Each pair becomes a
            // requirement with no extra cost per upgrade level and the recover flag set. If
            // parsing fails, the recipe falls back to one Stone and one Resin, the same fallback
            // ApplyCustomRecipeSettings uses.
            if (Helper.StringToRecipe(Configs.RunestoneCraftingRecipe.Value, ref recipeDictionary))
            {
                runestoneConfig.Requirements = new RequirementConfig[recipeDictionary.Count];
                int index = 0;
                foreach (KeyValuePair<string, int> requirement in recipeDictionary)
                {
                    runestoneConfig.Requirements[index] = new RequirementConfig(requirement.Key, requirement.Value, 0, true);
                    index++;
                }
                Jotunn.Logger.LogInfo(string.Format("Config entry '{0}' parsed successfully.", "RunestoneCraftingRecipe"));
            }
            else
            {
                runestoneConfig.Requirements = new RequirementConfig[]
                {
                    new RequirementConfig { Item = "Stone", Amount = 1 },
                    new RequirementConfig { Item = "Resin", Amount = 1 }
                };
                Jotunn.Logger.LogWarning(string.Format("Could not parse config entry '{0}'. Using fallback recipe.", "RunestoneCraftingRecipe"));
            }

            // Cloned from the vanilla Stone item, then turned into a misc item that does not stack
            // and weighs 1, with the runestone model swapped in.
            CustomItem runestone = new CustomItem("DemigodRunestone", "Stone", runestoneConfig);
            runestone.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Misc;
            // A stack size of 1 matches the OnSpawned check, which gives a runestone only when the
            // inventory holds none.
            runestone.ItemDrop.m_itemData.m_shared.m_maxStackSize = 1;
            runestone.ItemDrop.m_itemData.m_shared.m_weight = 1f;
            Helper.ReplaceItemDropModel(runestone.ItemDrop.gameObject, "model", Resources.RuneStone);
            ItemManager.Instance.AddItem(runestone);
            // Kept so that ApplyCustomRecipeSettings can change the recipe later.
            CustomItemDemigodRunestone = runestone;

            //
            // Infused Megingjord
            //
            ItemConfig beltConfig = new ItemConfig
            {
                Name = "$item_infusedbeltstrength",
                Description = "$item_infusedbeltstrength_description",
                Icons = new Sprite[] { Sprite.Create(Resources.IconInfusedMegingjord, new Rect(0, 0, Resources.IconInfusedMegingjord.width, Resources.IconInfusedMegingjord.height), Vector2.zero) },
                CraftingStation = "forge",
                MinStationLevel = 7,
                Amount = 1,
                Requirements = new RequirementConfig[]
                {
                    new RequirementConfig { Item = "BeltStrength", Amount = 1 },
                    new RequirementConfig { Item = Configs.InfusedMegingjordCostItemName.Value, Amount = Configs.InfusedMegingjordCostItemQuantity.Value }
                }
            };

            // Cloned from the vanilla BeltStrength, with the equip status effect replaced by a new
            // SE_Infused_Belt_Strength. The recipe needs a forge at level 7, one ordinary
            // BeltStrength and the configured item and amount.
            CustomItem belt = new CustomItem("InfusedBeltStrength", "BeltStrength", beltConfig);
            belt.ItemDrop.m_itemData.m_shared.m_equipStatusEffect = ScriptableObject.CreateInstance<SE_Infused_Belt_Strength>();
            ItemManager.Instance.AddItem(belt);
            CustomItemInfusedBeltStrength = belt;

            //
            // Custom consumables
            //
            string modFolder = Helper.GetModFolder();
            // Consumables are read from Consumables.json in the mod folder. If the folder or the
            // file is missing, none are created and an error is logged.
            if (modFolder != null)
            {
                string consumablesFile = Path.Combine(modFolder, "Consumables.json");
                if (File.Exists(consumablesFile))
                {
                    // Each entry names a source prefab to clone, a new prefab name, a recipe,
                    // optional SharedData overrides and optional custom data.
                    foreach (CustomConsumable consumable in SimpleJson.SimpleJson.DeserializeObject<List<CustomConsumable>>(File.ReadAllText(consumablesFile)))
                    {
                        // ItemIcon must name a public static Texture2D field on Resources. An
                        // unknown name makes GetField return null, the call on it throws, and the
                        // remaining entries are not processed.
                        Texture2D texture = (Texture2D)typeof(Resources).GetField(consumable.ItemIcon, BindingFlags.Static | BindingFlags.Public).GetValue(null);
                        Sprite icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

                        ItemConfig itemConfig = new ItemConfig
                        {
                            Name = consumable.ItemName,
                            Description = consumable.ItemName + "_description",
                            Icons = new Sprite[] { icon }
                        };

                        // The recipe takes its name and result item from the entry, so the JSON
                        // recipe block does not need to repeat them.
                        consumable.Recipe.Name = consumable.ItemName;
                        consumable.Recipe.Item = consumable.Prefab;
                        CustomItem customItem = new CustomItem(consumable.Prefab, consumable.OriginalPrefab, itemConfig)
                        {
                            Recipe = new CustomRecipe(consumable.Recipe)
                        };

                        // Only these three source prefabs get a replacement model. The child name
                        // passed to ReplaceItemDropModel is "model" for the stone and "attach" for
                        // the two foods.
                        if (string.Equals(consumable.OriginalPrefab, "Thunderstone", StringComparison.Ordinal))
                        {
                            Helper.ReplaceItemDropModel(customItem.ItemDrop.gameObject, "model", Resources.InfusedThunderStone);
                        }
                        else if (string.Equals(consumable.OriginalPrefab, "FishCooked", StringComparison.Ordinal))
                        {
                            Helper.ReplaceItemDropModel(customItem.ItemDrop.gameObject, "attach", Resources.FishWithHoney);
                        }
                        else if (string.Equals(consumable.OriginalPrefab, "BloodPudding", StringComparison.Ordinal))
                        {
                            Helper.ReplaceItemDropModel(customItem.ItemDrop.gameObject, "attach", Resources.SweetSushi);
                        }

                        // Each key must be the name of a public instance field of SharedData, and
                        // Convert.ChangeType turns the JSON value into that field's type; for
                        // example a JSON number 20 becomes a float. An unknown key leaves field
                        // null, and the SetValue call throws.
                        foreach (KeyValuePair<string, object> property in consumable.ItemSharedProperties)
                        {
                            FieldInfo field = customItem.ItemDrop.m_itemData.m_shared.GetType().GetField(property.Key, BindingFlags.Instance | BindingFlags.Public);
                            field.SetValue(customItem.ItemDrop.m_itemData.m_shared, Convert.ChangeType(property.Value, field.FieldType));
                        }

                        // Entries with custom data get an SE_CustomConsumable as their consume
                        // effect. The UseItem prefix reads its CustomData before letting the item
                        // be used.
                        if (consumable.ItemCustomData != null)
                        {
                            SE_CustomConsumable seCustomConsumable = ScriptableObject.CreateInstance<SE_CustomConsumable>();
                            seCustomConsumable.Setup(consumable.ItemCustomData);
                            customItem.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = seCustomConsumable;
                        }

                        // Set after the overrides, so an ItemSharedProperties entry cannot change
                        // the item type.
                        customItem.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                        ItemManager.Instance.AddItem(customItem);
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

            // Unsubscribing means the items are built only the first time vanilla prefabs become
            // available.
            PrefabManager.OnVanillaPrefabsAvailable -= AddCustomItems;
        }

        #endregion

        #region Patches

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        public static class ObjectDB_Awake_Patch
        {
            public static void Postfix(ObjectDB __instance)
            {
                // Both edits below assign fixed values, so repeating them each time ObjectDB.Awake
                // runs yields the same recipes.
                if (__instance != null && __instance.m_recipes != null)
                {
                    // Adjust the fish cooking recipe to have no crafting station:
                    //
                    // When the player receives the fish from a demigod statue, it is raw.
                    // Ideally, the player should be able to cook the fish with a fire.
                    //
                    for (int i = 0; i < __instance.m_recipes.Count; i++)
                    {
                        if (__instance.m_recipes[i].m_item != null)
                        {
                            if (__instance.m_recipes[i].name == "Recipe_Fish1")
                            {
                                __instance.m_recipes[i].m_craftingStation = null;
                                __instance.m_recipes[i].m_minStationLevel = 0;
                                continue;
                            }

                            // The harpoon is matched by its item name token rather than by recipe
                            // name, and only while harpoon fishing is enabled.
                            if (__instance.m_recipes[i].m_item.m_itemData.m_shared.m_name == "$item_spear_chitin" && Configs.EnableHarpoonFishing.Value)
                            {
                                ApplyHarpoonRecipe(__instance.m_recipes[i]);
                                continue;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Applies the same harpoon changes to the live ObjectDB outside of Awake. It does
            /// nothing before ObjectDB exists or while fishing is disabled.
            /// </summary>
            public static void ApplyHarpoonSettings()
            {
                if (ObjectDB.instance == null || ObjectDB.instance.m_recipes == null || !Configs.EnableHarpoonFishing.Value)
                {
                    return;
                }

                foreach (Recipe recipe in ObjectDB.instance.m_recipes)
                {
                    if (recipe != null && recipe.m_item != null && recipe.m_item.m_itemData.m_shared.m_name == "$item_spear_chitin")
                    {
                        ApplyHarpoonRecipe(recipe);
                    }
                }
            }

            /// <summary>
            /// Changes both the harpoon's item prefab, through ApplyItemCustomChanges, and its
            /// recipe requirements.
            /// </summary>
            private static void ApplyHarpoonRecipe(Recipe recipe)
            {
                ApplyItemCustomChanges(recipe.m_item);

                // Ensure upgrading is done accordingly
                foreach (Piece.Requirement requirement in recipe.m_resources)
                {
                    // Only chitin keeps a cost per upgrade level, taken from config. Every other
                    // requirement gets 0 per level, so it counts only for the first craft.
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

        [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
        public static class ZNetScene_Awake_Patch
        {
            public static void Postfix(ZNetScene __instance)
            {
                // If enabled, unpatch the method to allow demigods to jump frequently without Agility Skill's limitation.
                if (Configs.EnhanceCompatibilityWithModAgility.Value && Harmony.HasAnyPatches("sampleauthor.Agility"))
                {
                    // Unpatching with the other mod's Harmony ID removes only its prefix and
                    // postfix on Character.Jump. This mod's own Jump prefix stays in place.
                    Instance.MyHarmony.Unpatch(AccessTools.Method(typeof(Character), "Jump"), HarmonyPatchType.Prefix, "sampleauthor.Agility");
                    Instance.MyHarmony.Unpatch(AccessTools.Method(typeof(Character), "Jump"), HarmonyPatchType.Postfix, "sampleauthor.Agility");
                    Jotunn.Logger.LogInfo(string.Format("Unpatched method '{0}' from '{1}' used by mod 'Agility' by 'sampleauthor'.", "Jump", "Character"));
                }

                // Runs before the effect loop below.
                Resources.CreateMockedAsset(__instance);
                //
                // Registers the custom effects to the network scene so they are synchronized to the other clients
                //
                foreach (FieldInfo field in typeof(Resources).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    // Every public static field on Resources whose name starts with "Fx" is taken
                    // as an effect prefab, except names ending in "Offline", which stay local.
                    // Such a field must hold a GameObject or the cast fails.
                    if (field.Name.StartsWith("Fx") && !field.Name.EndsWith("Offline"))
                    {
                        GameObject effect = (GameObject)field.GetValue(null);
                        // The ContainsValue check keeps a prefab from being registered twice when
                        // ZNetScene.Awake runs again, for instance on the next world load.
                        if (effect != null && !__instance.m_namedPrefabs.ContainsValue(effect))
                        {
                            // Network components are added only to prefabs without a ZNetView.
                            // Because they stay on the prefab, a later pass finds the ZNetView and
                            // skips this block.
                            if (!effect.TryGetComponent<ZNetView>(out _))
                            {
                                effect.AddComponent<ZNetView>();
                                ZSyncTransform syncTransform = effect.AddComponent<ZSyncTransform>();
                                syncTransform.m_syncScale = true;
                                syncTransform.m_syncBodyVelocity = true;
                                syncTransform.m_characterParentSync = true;
                                // Every networked copy of the effect is removed 10 seconds after
                                // it spawns.
                                effect.AddComponent<TimedDestruction>().m_timeout = 10f;
                                effect.AddComponent<FxWatcher>();
                            }
                            PrefabManager.Instance.RegisterToZNetScene(effect);
                            //
                            // Create offline FxMarkers for non scalable effects
                            //
                            Helper.GetOfflinePrefab(effect);
                        }
                    }

                }

                //
                // Hack to create sound event with no issues with procedural Skeleton_Friendly creature
                //
                if (Resources.AudioClips != null)
                {
                    // Audio prefabs are registered each time without the ContainsValue check used
                    // for the effects.
                    foreach (GameObject prefab in Resources.AudioClips.Values)
                    {
                        PrefabManager.Instance.RegisterToZNetScene(prefab);
                    }
                }

                //
                // Remove camera shakes from footsteps since AI companions have their footstep sounds bound to the main camera (because they're a player simulacra + AI)
                //
                GameObject skeleton = __instance.GetPrefab("Skeleton_Friendly");
                if (skeleton != null)
                {
                    // Only the direct children of each footstep effect prefab are searched for a
                    // CamShaker.
                    FootStep footStep = skeleton.GetComponent<FootStep>();
                    if (footStep != null && footStep.m_effects != null)
                    {
                        foreach (FootStep.StepEffect stepEffect in footStep.m_effects)
                        {
                            if (stepEffect.m_effectPrefabs != null)
                            {
                                foreach (GameObject clone in stepEffect.m_effectPrefabs)
                                {
                                    foreach (Transform transform in clone.transform)
                                    {
                                        CamShaker camShaker = transform.GetComponent<CamShaker>();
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

        [HarmonyPatch(typeof(PlayerProfile), nameof(PlayerProfile.LoadPlayerData))]
        public static class PlayerProfile_LoadPlayerData_Patch
        {
            public static void Postfix(PlayerProfile __instance, Player player)
            {
                // Only players saved with the demigod key are set up as demigods here; everyone
                // else is left alone.
                if (player.m_customData.ContainsKey(PlayerCustomDataKey))
                {
                    Jotunn.Logger.LogInfo(string.Format("Loading custom player data for player named '{0}'...", __instance.m_playerName));
                    // The base64 string written by the save prefix is decoded back into a ZPackage
                    // for Demigod.SetupDemigod. A null result is logged as a failed load.
                    Demigod demigod = Demigod.SetupDemigod(player, new ZPackage(player.m_customData[PlayerCustomDataKey]));
                    if (demigod != null)
                    {
                        PlayerSaveData playerSaveData = PlayerSaveData.Load(player);
                        // Saved energy is restored only when PlayerSaveData names the same
                        // demigod. After a switch to another demigod, the saved energy belonged to
                        // the old one and is ignored.
                        if (playerSaveData.ActiveDemigodName == demigod.DemigodName)
                        {
                            demigod.EnergyToRestore = playerSaveData.Energy;
                        }
                        Jotunn.Logger.LogInfo(string.Format("Custom player data loaded successfully for player named '{0}'.", __instance.m_playerName));
                    }
                    else
                    {
                        Jotunn.Logger.LogInfo(string.Format("Could not load custom player data for player named '{0}'.", __instance.m_playerName));
                    }
                }
            }
        }

        [HarmonyPatch(typeof(PlayerProfile), nameof(PlayerProfile.SavePlayerData))]
        public static class PlayerProfile_SavePlayerData_Patch
        {
            [HarmonyPrefix]
            public static void Prefix(Player player)
            {
                // Runs as a prefix, so the new demigod data is in m_customData before the game
                // writes the player data.
                if (player.gameObject.TryGetComponent(out Demigod demigod))
                {
                    Jotunn.Logger.LogInfo(string.Format("Saving custom player data for player named '{0}'...", player.GetPlayerName()));
                    var customData = demigod.SaveData();

                    // Overwrites or adds the entry, so the key always holds the latest base64
                    // package.
                    if (player.m_customData.ContainsKey(PlayerCustomDataKey))
                    {
                        player.m_customData[PlayerCustomDataKey] = customData.GetBase64();
                    }
                    else
                    {
                        player.m_customData.Add(PlayerCustomDataKey, customData.GetBase64());
                    }
                    Jotunn.Logger.LogInfo(string.Format("Custom player data saved successfully for player named '{0}'.", player.GetPlayerName()));

                    // PlayerSaveData is written only for the local player. Energy is saved as 0
                    // when the player is dead or has no demigod status effect, so EnergyToRestore
                    // is 0 after the next load.
                    if (player == Player.m_localPlayer)
                    {
                        PlayerSaveData playerSaveData = PlayerSaveData.Load(player);
                        playerSaveData.ActiveDemigodName = demigod.DemigodName;
                        playerSaveData.Energy = (player.IsDead() || demigod.DemigodStatusEffect == null) ? 0 : demigod.DemigodStatusEffect.Energy;
                        playerSaveData.Save(player);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.Awake))]
        public class Player_Awake_Patch
        {
            public static void Postfix(Player __instance)
            {
                // Every Player's ZNetView gets these handlers, so InvokeRPC on any player's view
                // reaches one of them. Names and parameter types must match the callers exactly;
                // for example, OnVictimBackstab gets one float from the RPC_Damage postfix and
                // OnTreeDamaged one float from the tree patches.
                __instance.m_nview.Register<Vector3, Vector3>("NorseDemigods-CreateLightningBeamEffects", AbilityLightningStrike.RPC_CreateLightningBeamEffects);
                __instance.m_nview.Register<int, Vector3, Vector3>("NorseDemigods-CreateDashEffect", AbilityDash.RPC_CreateDashEffect);
                __instance.m_nview.Register<string, Vector3>("NorseDemigods-OnCharacterDeath", Helper.RPC_OnCharacterDeath);
                __instance.m_nview.Register<ZDOID, Vector3>("NorseDemigods-TeleportCharacter", Helper.RPC_TeleportCharacter);
                __instance.m_nview.Register<ZDOID, int>("NorseDemigods-SetFaction", Helper.RPC_SetFaction);
                __instance.m_nview.Register<ZDOID, bool, bool>("NorseDemigods-DestroyFx", Helper.RPC_DestroyFx);
                __instance.m_nview.Register<ZDOID>("NorseDemigods-StopSfx", AudioPlayer.RPC_Stop);
                __instance.m_nview.Register<ZDOID, float, float>("NorseDemigods-ApplyWindShield", AbilityWindShield.RPC_ApplyWindShield);
                __instance.m_nview.Register<ZDOID, string>("NorseDemigods-DuplicateContainerItem", AttributeCorruption.RPC_DuplicateContainerItem);
                __instance.m_nview.Register<Vector3>("NorseDemigods-OnVictimDeath", Helper.RPC_OnVictimDeath);
                __instance.m_nview.Register<float>("NorseDemigods-OnVictimBackstab", Helper.RPC_OnVictimBackstab);
                __instance.m_nview.Register<float>("NorseDemigods-OnTreeDamaged", Helper.RPC_OnTreeDamaged);
                __instance.m_nview.Register<ZDOID>("NorseDemigods-RemoveSneakTarget", AttributeSneaky.RPC_RemoveSneakTarget);
                __instance.m_nview.Register<ZDOID, ZDOID, int>("NorseDemigods-PierceDamageResistance", Helper.RPC_PierceDamageResistance);
            }
        }

        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.OnSpawned))]
        public static class Player_OnSpawned_Patch
        {
            public static void Postfix(Player __instance)
            {
                // UI setup is for the local player only. The demigod hooks below run for every
                // Player spawned on this client.
                if (Player.m_localPlayer != null && Player.m_localPlayer == __instance)
                {
                    CustomUI.Setup(__instance);
                }

                // A demigod takes its spawn hook. A non-demigod may instead get a runestone, as
                // decided below.
                if (Helper.TryGetDemigod(__instance, out Demigod demigod))
                {
                    demigod.OnPlayerSpawned();
                }
                else
                {
                    // A non-demigod gets a runestone only when the config asks for it and the
                    // inventory does not already hold one.
                    if (Configs.RunestoneSpawnAtStart.Value && !__instance.GetInventory().HaveItem("$item_demigodrunestone", true))
                    {
                        // Adds one runestone stamped with this player's ID and name.
                        __instance.GetInventory().AddItem("DemigodRunestone", 1, 1, 0, __instance.GetPlayerID(), __instance.GetPlayerName(), false, false);
                    }
                }


                // Set tutorial menu
                Tutorial.TutorialText tutorialText = new Tutorial.TutorialText();
                tutorialText.m_name = "NorseDemigods";
                tutorialText.m_label = "NorseDemigods";
                tutorialText.m_topic = Localization.TryTranslate("$tutorial_topic");
                tutorialText.m_text = Localization.TryTranslate("$tutorial_text");

                // A new TutorialText is built on every spawn with the translations current at that
                // moment, then shown by name.
                if (!Tutorial.instance.m_texts.Any(x => x.m_name == tutorialText.m_name))
                {
                    Tutorial.instance.m_texts.Add(tutorialText);
                }
                __instance.ShowTutorial("NorseDemigods", false);

                // Add vendor minimap pins
                if (Configs.FindClosestMerchants.Value)
                {
                    // If a minimap pin with the translated merchant name already exists, the
                    // location was found before, so only missing ones are discovered. Each search
                    // measures from Vector3.zero. An empty translation skips the merchant.
                    string name = Localization.TryTranslate("$npc_haldor");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("Vendor_BlackForest", Vector3.zero, name, 3, false, false);
                    }

                    name = Localization.TryTranslate("$npc_hildir");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("Hildir_camp", Vector3.zero, name, 3, false, false);
                    }

                    name = Localization.TryTranslate("$npc_bogwitch");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("BogWitch_Camp", Vector3.zero, name, 3, false, false);
                    }
                }

                // Add boss minimap pins
                if (Configs.FindClosestBosses.Value)
                {
                    // Bosses follow the same check-then-discover pattern, each with its own
                    // location name and a pin type value different from the merchants'.
                    string name = Localization.TryTranslate("$enemy_eikthyr");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("Eikthyrnir", Vector3.zero, name, 9, false, false);
                    }
                    name = Localization.TryTranslate("$enemy_gdking");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("GDKing", Vector3.zero, name, 9, false, false);
                    }
                    name = Localization.TryTranslate("$enemy_bonemass");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("Bonemass", Vector3.zero, name, 9, false, false);
                    }
                    name = Localization.TryTranslate("$enemy_dragon");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("Dragonqueen", Vector3.zero, name, 9, false, false);
                    }
                    name = Localization.TryTranslate("$enemy_goblinking");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("GoblinKing", Vector3.zero, name, 9, false, false);
                    }
                    name = Localization.TryTranslate("$enemy_seekerqueen");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("Mistlands_DvergrBossEntrance1", Vector3.zero, name, 9, false, false);
                    }
                    name = Localization.TryTranslate("$enemy_fader");
                    if (!string.IsNullOrEmpty(name) && Minimap.instance.m_pins.FirstOrDefault(x => x.m_name == name) == null)
                    {
                        Game.instance.DiscoverClosestLocation("FaderLocation", Vector3.zero, name, 9, false, false);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.OnRespawn))]
        public static class Player_OnRespawn_Patch
        {
            public static void Postfix(Player __instance)
            {
                // A respawn after death runs the same OnPlayerSpawned hook as the first spawn.
                if (Helper.TryGetDemigod(__instance, out Demigod demigod))
                {
                    demigod.OnPlayerSpawned();
                }
            }
        }

        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.OnDeath))]
        public static class Player_OnDeath_Patch
        {
            public static void Postfix(Player __instance)
            {
                // Runs after the game's own death handling for this player.
                if (Helper.TryGetDemigod(__instance, out Demigod demigod))
                {
                    demigod.OnPlayerDeath();
                }
            }
        }

        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.TeleportTo))]
        public static class Player_TeleportTo_Patch
        {
            public static void Prefix(Player __instance)
            {
                // ActivateWindShieldStatusEffect when the player is still in the origin position
                if (Helper.TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
                {
                    // The lookup uses the local player, not __instance, so the local demigod is
                    // notified whenever TeleportTo runs for any Player on this client.
                    demigod.OnPlayerTeleporting();
                }

                // Remove SE_WindShield Status Effect from Player.OnDeath in case the player relogs.
                // SE_WindShield can only be raised when Player.TeleportTo is called.
                if (AbilityWindShield.TryGetWindShieldStatusEffect(__instance, out SE_WindShield seWindShield))
                {
                    // The wind shield effect is removed before the teleport itself starts.
                    __instance.GetSEMan().RemoveStatusEffect(SE_WindShield.StatusEffectHash.Value, true);
                }
            }
        }

        [HarmonyPatch(typeof(Menu), nameof(Menu.OnLogout))]
        public static class Menu_OnLogoutYes_Patch
        {
            public static void Prefix()
            {
                // Runs as a prefix, so the demigod hears of the disconnect before the logout code
                // runs.
                if (Helper.TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
                {
                    demigod.OnPlayerDisconnecting();
                }
            }
        }

        [HarmonyPatch(typeof(Menu), nameof(Menu.OnQuit))]
        public static class Menu_OnQuitYes_Patch
        {
            public static void Prefix()
            {
                // Same disconnect notice for quitting, also before the menu code runs.
                if (Helper.TryGetDemigod(Player.m_localPlayer, out Demigod demigod))
                {
                    demigod.OnPlayerDisconnecting();
                }
            }
        }

        [HarmonyPatch(typeof(Character))]
        [HarmonyPatch(nameof(Character.Damage))]
        public static class Character_Damage_Patch
        {
            public static void Prefix(Character __instance, ref HitData hit)
            {
                // Only hits whose attacker is a player are touched. The demigod sees the hit
                // before the spirit bonus is applied.
                if (hit.GetAttacker() is Player player)
                {
                    if (Helper.TryGetDemigod(player, out Demigod demigod))
                    {
                        demigod.OnVictimDamage(__instance, hit);
                        if (hit.m_damage.m_spirit > 0 && Helper.TryGetDemigodAttribute(player, out AttributePurity attributePurity))
                        {
                            // The hit is cloned before scaling, and the clone replaces the
                            // reference that Character.Damage continues with, so the object the
                            // caller passed in keeps its original spirit value. Example: 20 spirit
                            // with a factor of 0.5 becomes 30.
                            hit = hit.Clone();
                            hit.m_damage.m_spirit = hit.m_damage.m_spirit * (1 + attributePurity.GetBonusDamageFactorSpirit());
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Character))]
        [HarmonyPatch(nameof(Character.RPC_Damage))]
        public static class Character_RPC_Damage_Patch
        {
            /// <summary>
            /// Set by the prefix for the length of one RPC_Damage call and reset to 1 in the
            /// postfix. The SE_Burning and SE_Poison patches read it while the original method
            /// runs, so damage over time started by this hit is scaled by difficulty. Example: a
            /// modifier of 1.5 turns 10 fire damage into 15.
            /// </summary>
            public static float DamageOverTimeDifficultyModifier = 1.0f;


            /// <summary>
            /// Carries values from prefix to postfix through Harmony's __state, so each call keeps
            /// its own copy.
            /// </summary>
            public struct DamageState
            {
                public float BackstabTime;
                public float BlockableDamage;
                public int PiercedDamageTypes;
                public HitData.DamageModifier SpiritModifier;
                public HitData.DamageModifier PoisonModifier;
            }

            public static void Prefix(Character __instance, HitData hit, out DamageState __state)
            {
                // Backstab time and total blockable damage are read before the original runs, so
                // the postfix can compare and report them.
                __state = new DamageState
                {
                    BackstabTime = __instance.m_backstabTime,
                    BlockableDamage = hit.GetTotalBlockableDamage()
                };

                // Only damage to players is scaled by difficulty; every other victim gets 1.
                DamageOverTimeDifficultyModifier = __instance is Player ? Helper.GetCreatureDifficultyDamageModifier(hit.GetAttacker(), __instance) : 1.0f;

                // Resistance piercing happens only on the owner, which applies the damage. When
                // types are pierced, the spirit and poison modifiers are saved first so that the
                // postfix can put these two back.
                if (__instance.m_nview.IsOwner())
                {
                    __state.PiercedDamageTypes = Helper.ConsumePiercedDamageTypes(__instance, hit.m_attacker);
                    if (__state.PiercedDamageTypes != 0)
                    {
                        __state.SpiritModifier = __instance.m_damageModifiers.m_spirit;
                        __state.PoisonModifier = __instance.m_damageModifiers.m_poison;
                        Helper.PierceDamageResistances(__instance, __state.PiercedDamageTypes);
                    }
                }

                // On their owner, creatures hit by a player stop taking chop or pickaxe damage
                // when those configs are on. The change is written to the character's own
                // modifiers and is not undone. The inequality check only avoids rewriting a value
                // that is already Ignore.
                if (__instance.m_nview.IsOwner() && !(__instance is Player) && hit.GetAttacker() is Player)
                {
                    if (Configs.EnemiesIgnoreChopDamage.Value && __instance.m_damageModifiers.m_chop != HitData.DamageModifier.Ignore)
                    {
                        __instance.m_damageModifiers.m_chop = HitData.DamageModifier.Ignore;
                    }
                    if (Configs.EnemiesIgnorePickaxeDamage.Value && __instance.m_damageModifiers.m_pickaxe != HitData.DamageModifier.Ignore)
                    {
                        __instance.m_damageModifiers.m_pickaxe = HitData.DamageModifier.Ignore;
                    }
                }
            }

            public static void Postfix(Character __instance, HitData hit, DamageState __state)
            {
                // Reset first, so damage over time added outside an RPC_Damage call is not scaled.
                DamageOverTimeDifficultyModifier = 1.0f;
                if (__state.PiercedDamageTypes != 0)
                {
                    __instance.m_damageModifiers.m_spirit = __state.SpiritModifier;
                    __instance.m_damageModifiers.m_poison = __state.PoisonModifier;
                }

                // A change of m_backstabTime across the original call is read as a backstab. The
                // attacker is then sent the blockable damage captured before the call, provided
                // its view is still valid.
                if (__instance.m_backstabTime != __state.BackstabTime)
                {
                    if (hit.GetAttacker() is Player player && player.m_nview != null && player.m_nview.IsValid())
                    {
                        player.m_nview.InvokeRPC("NorseDemigods-OnVictimBackstab", __state.BlockableDamage);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Character))]
        [HarmonyPatch(nameof(Character.ApplyDamage))]
        public static class Character_ApplyDamage_Patch
        {
            public static void Prefix(Character __instance, ref HitData hit)
            {
                //
                // Absorb damages from the Protective Bubble ability
                //
                if (hit.GetTotalDamage() > 0 && SE_ElementalShield.StatusEffectHash.HasValue && __instance.GetSEMan().HaveStatusEffect(SE_ElementalShield.StatusEffectHash.Value))
                {
                    SE_ElementalShield seElementalShield = (SE_ElementalShield)__instance.GetSEMan().GetStatusEffect(SE_ElementalShield.StatusEffectHash.Value);
                    // The scale is computed from the total but applied only to blunt, slash and
                    // pierce, so elemental damage uses up part of the flat reduction without
                    // itself being reduced. Example: 50 blunt + 50 fire with a reduction of 30
                    // gives (100 − 30) / 100 = 0.7, leaving 35 blunt and 50 fire. A reduction
                    // above the total gives 0.
                    float modifier = Mathf.Max(hit.GetTotalDamage() - seElementalShield.Ability.GetDamageReduction(), 0) / hit.GetTotalDamage();
                    hit.m_damage.m_blunt *= modifier;
                    hit.m_damage.m_slash *= modifier;
                    hit.m_damage.m_pierce *= modifier;
                }

                if (__instance is Player player)
                {
                    Character attacker = hit.GetAttacker();
                    // Poison ticks have no attacker, so they use the modifier captured when the
                    // poison was applied, as long as that same poison effect is still active.
                    // Every other hit uses the attacker's difficulty modifier.
                    float difficultyModifier = (attacker == null && hit.m_hitType == HitData.HitType.Poisoned) ? SE_Poison_AddDamage_Patch.GetDifficultyDamageModifier(player) : Helper.GetCreatureDifficultyDamageModifier(attacker, player);

                    // Difficulty scaling runs after the elemental shield, so the shield's flat
                    // reduction is taken from the unscaled hit. The factors below are all
                    // multiplicative and do not depend on each other's order.
                    hit.ApplyModifier(difficultyModifier);

                    if (Helper.TryGetDemigod(player, out Demigod demigod))
                    {
                        // Enraged reduces every damage type, and only while the ability is active.
                        if (Helper.TryGetDemigodAbility(player, out AbilityEnraged abilityEnraged) && abilityEnraged.IsActive)
                        {
                            hit.ApplyModifier(abilityEnraged.GetReducedDamageFactor());
                        }

                        // Phantom Shroud reduces only physical types, and only while Activated.
                        // Regenerative Flesh and Wolf Fur reduce every type whenever they are
                        // owned.
                        if (Helper.TryGetDemigodAttribute(player, out AttributePhantomShroud attributePhantomShroud) && attributePhantomShroud.Activated)
                        {
                            float modifier = attributePhantomShroud.GetReducedDamageFactor();
                            hit.m_damage.m_blunt *= modifier;
                            hit.m_damage.m_slash *= modifier;
                            hit.m_damage.m_pierce *= modifier;
                        }

                        if (Helper.TryGetDemigodAttribute(player, out AttributeRegenerativeFlesh attributeRegenerativeFlesh))
                        {
                            hit.ApplyModifier(attributeRegenerativeFlesh.GetReducedDamageFactor());
                        }

                        if (Helper.TryGetDemigodAttribute(player, out AttributeWolfFur attributeWolfFur))
                        {
                            hit.ApplyModifier(attributeWolfFur.GetReducedDamageFactor());
                        }

                        // Called last, so the demigod sees the hit after every reduction.
                        demigod.OnTakingDamage(hit);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(SE_Burning))]
        [HarmonyPatch(nameof(SE_Burning.AddFireDamage))]
        public static class SE_Burning_AddFireDamage_Patch
        {
            public static void Prefix(ref float damage)
            {
                // Scales fire from a burning effect by the modifier of the RPC_Damage call in
                // progress. Outside such a call the modifier is 1 and the damage passes through
                // unchanged.
                damage = damage * Character_RPC_Damage_Patch.DamageOverTimeDifficultyModifier;
            }
        }
        [HarmonyPatch(typeof(SE_Burning))]
        [HarmonyPatch(nameof(SE_Burning.AddSpiritDamage))]
        public static class SE_Burning_AddSpiritDamage_Patch
        {
            public static void Prefix(ref float damage)
            {
                // The same scaling for spirit damage from burning.
                damage = damage * Character_RPC_Damage_Patch.DamageOverTimeDifficultyModifier;
            }
        }
        [HarmonyPatch(typeof(SE_Poison))]
        [HarmonyPatch(nameof(SE_Poison.AddDamage))]
        public static class SE_Poison_AddDamage_Patch
        {
            /// <summary>
            /// One static slot that remembers the latest poison effect picked on a player, together
            /// with the difficulty modifier in force at that moment. A newer pick overwrites the
            /// older one.
            /// </summary>
            private static SE_Poison poisonStatusEffect;
            private static float poisonDifficultyDamageModifier = 1.0f;

            public static void Prefix(SE_Poison __instance, float damage)
            {
                // Only players are tracked, and only when the incoming amount is at least the
                // damage left. Example: 30 new against 20 left updates the record; 10 against 20
                // leaves it.
                if (__instance.m_character is Player && damage >= __instance.m_damageLeft)
                {
                    poisonStatusEffect = __instance;
                    poisonDifficultyDamageModifier = Character_RPC_Damage_Patch.DamageOverTimeDifficultyModifier;
                }
            }

            /// <summary>
            /// Returns the saved modifier only while the character's active poison effect is the
            /// same object that was recorded. Otherwise it returns 1, which also covers having no
            /// poison at all.
            /// </summary>
            public static float GetDifficultyDamageModifier(Character character)
            {
                StatusEffect se = character.GetSEMan().GetStatusEffect(SEMan.s_statusEffectPoison);
                return se != null && se == poisonStatusEffect ? poisonDifficultyDamageModifier : 1.0f;
            }
        }
        [HarmonyPatch(typeof(Humanoid))]
        [HarmonyPatch(nameof(Humanoid.BlockAttack))]
        public static class Humanoid_BlockAttack_Patch
        {
            public static void Prefix(Player __instance, ref HitData hit)
            {
                // The demigod sees the hit before the game resolves the block.
                if (__instance is Player player)
                {
                    if (Helper.TryGetDemigod(player, out Demigod demigod))
                    {
                        demigod.OnBlocking(hit);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Character))]
        [HarmonyPatch(nameof(Character.OnDeath))]
        public static class Character_OnDeath_Patch
        {
            /// <summary>
            /// Radius in world units within which players are told about a death; the killer is
            /// always told, wherever it is.
            /// </summary>
            private const float CharacterDeathEventRange = 50f;

            public static void Postfix(Character __instance) // Event from the dead character
            {
                Vector3 position = __instance.transform.position;

                // Sync killer event
                Player killer = __instance.m_lastHit?.GetAttacker() as Player;
                // The victim-death RPC is sent only when Helper.AreCharactersEnemies holds for
                // killer and victim, and only through a valid view.
                if (killer != null && killer.m_nview != null && killer.m_nview.IsValid() && Helper.AreCharactersEnemies(killer, __instance))
                {
                    killer.m_nview.InvokeRPC("NorseDemigods-OnVictimDeath", position);
                }

                // Sync event for all close players
                foreach (Player player in Player.GetAllPlayers())
                {
                    if (player != null && player.m_nview != null && player.m_nview.IsValid())
                    {
                        // Each nearby player, and the killer, receives the dead character's name
                        // token and position through its own view.
                        if (player == killer || Vector3.Distance(player.transform.position, position) <= CharacterDeathEventRange)
                        {
                            player.m_nview.InvokeRPC("NorseDemigods-OnCharacterDeath", __instance.m_name, position);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Character))]
        [HarmonyPatch(nameof(Character.GetRunSpeedFactor))]
        public static class Character_GetRunSpeedFactor_Patch
        {
            public static void Postfix(Character __instance, ref float __result)
            {
                // The config is a percentage. For example, 120 gives deer a factor of 1.2, and 100
                // skips the multiplication.
                float runSpeedDeerFactor = Configs.DeerRunSpeedModifier.Value / 100f;
                if (runSpeedDeerFactor != 1 && __instance.m_name == "$enemy_deer")
                {
                    __result = __result * runSpeedDeerFactor;
                }
            }
        }
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GiveDefaultItems))]
        public static class Humanoid_GiveDefaultItems_Patch
        {
            public static void Postfix(Humanoid __instance, Inventory ___m_inventory)
            {
                // Only untamed non-player creatures with at least one default item are changed,
                // and only when the difficulty is not Vanilla.
                if (Configs.Difficulty.Value != "Vanilla" && !(__instance is Player) && !__instance.IsTamed())
                {
                    if (___m_inventory != null && ___m_inventory.NrOfItems() > 0)
                    {
                        float damageModifier = 1f;
                        // Only Hardcore and Insane change weapon damage, by 1.25 and 1.5. Every
                        // other name keeps 1, and the != 1 check then skips the loop. Example: a
                        // weapon with 20 slash deals 30 under Insane.
                        switch (Configs.Difficulty.Value)
                        {
                            case "Novice":
                                damageModifier = 1f;
                                break;
                            case "Adept":
                                damageModifier = 1f;
                                break;
                            case "Expert":
                                damageModifier = 1f;
                                break;
                            case "Elite":
                                damageModifier = 1f;
                                break;
                            case "Hardcore":
                                damageModifier = 1.25f;
                                break;
                            case "Insane":
                                damageModifier = 1.50f;
                                break;
                        }

                        if (damageModifier != 1f)
                        {
                            foreach (ItemDrop.ItemData item in ___m_inventory.GetAllItems())
                            {
                                if (item.IsWeapon())
                                {
                                    item.m_shared = Helper.CloneItemSharedData(item.m_shared);
                                    item.m_shared.m_damages.Modify(damageModifier);
                                }
                            }
                        }
                    }
                }
            }
        }
        [HarmonyPriority(800)] // High priority to ensure compatibility with other mods
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
        public static class Humanoid_StartAttack_Patch
        {
            /// <summary>
            /// Set while this prefix calls StartAttack itself, so the nested call goes straight to
            /// the original method instead of running this logic again.
            /// </summary>
            private static bool callOriginalMethod = false;

            public static bool Prefix(Humanoid __instance, ref bool __result, Character target, bool secondaryAttack, ItemDrop ___m_unarmedWeapon)
            {
                // Skipped while the player is already attacking, so the shared data of the attack
                // in progress is never swapped.
                if (__instance is Player player && !player.InAttack() && !callOriginalMethod) // Skip this method if the player is in middle of attack
                {
                    ItemDrop.ItemData currentAttackItem = __instance.GetCurrentWeapon();

                    // Sanitize custom shared data
                    if (currentAttackItem != null)
                    {
                        // Each new attack first puts back the original shared data cached under
                        // this item's name, which undoes the previous attack's swap. The modifiers
                        // below then swap in cached copies per modifier type and rewrite them from
                        // that original.
                        if (Cache.OriginalItemSharedDataDictionary.ContainsKey(currentAttackItem.m_shared.m_name))
                        {
                            currentAttackItem.m_shared = Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name];
                        }

                        // The fireball staff clips get their cached original events back before an
                        // ability can change them again.
                        if (AbilityIceshards.CachedOriginalAnimationEvents1 != null && Cache.CachedAnimFireball1 != null)
                        {
                            Cache.CachedAnimFireball1.events = AbilityIceshards.CachedOriginalAnimationEvents1;
                        }
                        if (AbilityIceshards.CachedOriginalAnimationEvents2 != null && Cache.CachedAnimFireball2 != null)
                        {
                            Cache.CachedAnimFireball2.events = AbilityIceshards.CachedOriginalAnimationEvents2;
                        }

                        //
                        // Generic weapon modifiers
                        //

                        if (Helper.TryGetDemigodAbility(player, out AbilityInfusedArrow abilityInfusedArrow) && abilityInfusedArrow.IsActive && currentAttackItem != null && abilityInfusedArrow.AbilityParameters.SkillTypes.Contains(currentAttackItem.m_shared.m_skillType))
                        {
                            // The copy is cached per item and modifier type, and the modifier
                            // rewrites it from the original entry looked up by name. The later
                            // lookup by m_shared.m_name depends on the copy keeping the original
                            // name. When several modifiers match, the last assignment to m_shared
                            // wins.
                            currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AbilityInfusedArrow));
                            abilityInfusedArrow.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeBloodyArcher attributeBloodyArcher) && currentAttackItem != null && currentAttackItem.m_shared.m_skillType == Skills.SkillType.Crossbows)
                        {
                            currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AttributeBloodyArcher));
                            attributeBloodyArcher.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeEaglePrecision attributeEaglePrecision) && currentAttackItem != null && currentAttackItem.m_shared.m_skillType == Skills.SkillType.Bows)
                        {
                            currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AttributeEaglePrecision));
                            attributeEaglePrecision.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeHunter attributeHunter) && currentAttackItem != null && currentAttackItem.m_shared.m_skillType == Skills.SkillType.Crossbows)
                        {
                            currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AttributeHunter));
                            attributeHunter.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributePiercingInstincts attributePiercingInstincts) && currentAttackItem != null && currentAttackItem.m_shared.m_skillType == Skills.SkillType.Knives)
                        {
                            currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AttributePiercingInstincts));
                            attributePiercingInstincts.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeSneaky attributeSneaky) && currentAttackItem != null && currentAttackItem.m_shared.m_skillType == Skills.SkillType.Knives)
                        {
                            currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AttributeSneaky));
                            attributeSneaky.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                        }
                        if (Helper.TryGetDemigodAttribute(player, out AttributeThunderForger attributeThunderForger) && currentAttackItem != null && currentAttackItem.m_shared.m_skillType == Skills.SkillType.Crossbows)
                        {
                            currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AttributeThunderForger));
                            attributeThunderForger.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                        }
                        // Valkyrie applies only to spears whose secondary attack throws a
                        // projectile.
                        if (Helper.TryGetDemigodAttribute(player, out AttributeValkyrie attributeValkyrie) && currentAttackItem != null && currentAttackItem.m_shared.m_skillType == Skills.SkillType.Spears && currentAttackItem.m_shared.m_secondaryAttack.m_attackProjectile != null)
                        {
                            currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AttributeValkyrie));
                            attributeValkyrie.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                        }

                        //
                        // Demigod ability
                        //
                        if (secondaryAttack)
                        {
                            // Secondary attacks look for an ability bound to the weapon's skill.
                            // Infused Arrow is left out here because the PlayerAttackInput patch
                            // toggles it instead.
                            if (Helper.TryGetSecondaryAttackAbility(player, currentAttackItem.m_shared.m_skillType, out DemigodAbility demigodAbility))
                            {
                                if (!(demigodAbility is AbilityInfusedArrow))
                                {
                                    // The attack is refused when the player is already attacking,
                                    // when a channeled ability is still active, or when
                                    // CanExecute(true) fails. Clearing m_secondaryAttack and the
                                    // queue timer drops the pending secondary input.
                                    if (player.InAttack() || (demigodAbility.IsChanneled && demigodAbility.IsActive) || !demigodAbility.CanExecute(true))
                                    {
                                        player.m_secondaryAttack = false;
                                        player.m_queuedSecondAttackTimer = 0f;
                                        return __result = false;
                                    }
                                    else
                                    {
                                        // The ability's shared-data copy is swapped in, then the
                                        // original StartAttack runs with the guard flag set. The
                                        // finally block clears the flag even if the call throws.
                                        currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, demigodAbility.GetType());
                                        demigodAbility.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                                        callOriginalMethod = true;
                                        bool result;
                                        try
                                        {
                                            result = __instance.StartAttack(target, secondaryAttack);
                                        }
                                        finally
                                        {
                                            callOriginalMethod = false;
                                        }
                                        // If the game refuses the attack, the ability is not
                                        // executed and the result is false.
                                        if (!result)
                                        {
                                            return __result = false;
                                        }
                                        demigodAbility.Execute();
                                        // Sets __result to true and returns false, which skips the
                                        // original, since it already ran inside the guard.
                                        return !(__result = true); // Skip original method
                                    }
                                }
                            }
                        }
                        else
                        {
                            //
                            // Generic weapon modifiers
                            //
                            if (Helper.TryGetDemigodAttribute(player, out AttributeTitanArms attributeTitanArms) && Helper.IsPlayerUnarmed(player, true, true))
                            {
                                // Primary attacks made unarmed use the Titan Arms copy of the fist
                                // data.
                                currentAttackItem.m_shared = Helper.GetCachedModifiedItemSharedData(currentAttackItem, typeof(AttributeTitanArms));
                                attributeTitanArms.ModifyWeaponSharedData(currentAttackItem.m_shared, Cache.OriginalItemSharedDataDictionary[currentAttackItem.m_shared.m_name]);
                            }
                        }
                    }
                }
                // In every other case the original runs with whatever shared data was set above.
                return true;
            }
        }
        [HarmonyPatch(typeof(Character), nameof(Character.Jump))]
        public static class Character_Jump_Patch
        {
            /// <summary>
            /// True only during the nested Jump call below. The RemoveStatusEffect patch also reads
            /// it to keep gliding effects during that jump.
            /// </summary>
            public static bool CallOriginalMethod { get; private set; }

            public static bool Prefix(Character __instance, ref float ___m_lastGroundTouch, ref float ___m_maxAirAltitude)
            {
                if (__instance is Player player && Helper.TryGetDemigodAttribute(player, out AttributeHareLegs attributeHareLegs) && !CallOriginalMethod)
                {
                    // Touching the ground allows another double jump.
                    if (__instance.IsOnGround())
                    {
                        attributeHareLegs.HasJustDoubleJumped = false;
                    }

                    // A second jump needs the player in the air, not looking steeply down (look
                    // direction y at least −0.8), no more than 3 units below the highest point of
                    // the jump, and no double jump used yet. Example: with a maximum altitude of
                    // 50, a jump at 48 is allowed and one at 46 is not.
                    if (!__instance.IsOnGround() && __instance.GetLookDir().y >= -0.8f && __instance.transform.position.y >= ___m_maxAirAltitude - 3 && !attributeHareLegs.HasJustDoubleJumped)
                    {
                        float lastGroundTouch = ___m_lastGroundTouch;
                        // m_lastGroundTouch is set to 0 for the nested call and restored
                        // afterwards, so the original Jump sees a zero value while the real one is
                        // kept.
                        ___m_lastGroundTouch = 0f;
                        CallOriginalMethod = true;
                        __instance.Jump(false);
                        CallOriginalMethod = false;
                        ___m_lastGroundTouch = lastGroundTouch;
                        attributeHareLegs.HasJustDoubleJumped = true;
                        // Returning false skips the original call triggered by the player's input,
                        // because the jump already happened through the nested call.
                        return false;
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.PlayerAttackInput))]
        public static class Player_PlayerAttackInput_Patch
        {
            public static void Prefix(Player __instance)
            {
                ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
                // Secondary attack input toggles Infused Arrow: it starts when inactive and
                // CanExecute(true) passes, and stops when already active. The attack input itself
                // still goes on to the original method.
                if (__instance.m_secondaryAttack && weapon != null && Helper.TryGetSecondaryAttackAbility(__instance, weapon.m_shared.m_skillType, out DemigodAbility ability))
                {
                    if (ability is AbilityInfusedArrow abilityInfusedArrow)
                    {
                        if (!abilityInfusedArrow.IsActive)
                        {
                            if (abilityInfusedArrow.CanExecute(true))
                            {
                                abilityInfusedArrow.Execute();
                            }
                        }
                        else
                        {
                            abilityInfusedArrow.Stop(false);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
        public static class Attack_FireProjectileBurst_Patch
        {
            public static void Prefix(Attack __instance)
            {
                foreach (StatusEffect statusEffect in __instance.m_character.GetSEMan().m_statusEffects)
                {
                    // Stat effects that target no skill and have a damage modifier of 0 are set to
                    // 1 on the effect object itself before any projectile is fired. The change is
                    // not undone afterwards.
                    if (statusEffect is SE_Stats seStats && seStats.m_modifyAttackSkill == Skills.SkillType.None && seStats.m_damageModifier == 0f)
                    {
                        seStats.m_damageModifier = 1f;
                    }
                }
            }
            public static void Postfix(Attack __instance)
            {
                if (__instance.m_character is Player player && __instance.m_weapon != null)
                {
                    // After the burst, the last projectile gets the blue trail and a sound and is
                    // handed to the ability, which is then stopped, so one activation infuses one
                    // shot.
                    if (Helper.TryGetDemigodAbility(player, out AbilityInfusedArrow abilityInfusedArrow) && abilityInfusedArrow.IsActive && abilityInfusedArrow.AbilityParameters.SkillTypes.Contains(__instance.m_weapon.m_shared.m_skillType))
                    {
                        Helper.SpawnGameObject(Resources.FxArrowTrailBlue, __instance.m_weapon.m_lastProjectile.transform);
                        Helper.PlaySoundEffect(Resources.SfxFireBurst, player.gameObject.transform.position);

                        abilityInfusedArrow.Stop(false);

                        abilityInfusedArrow.AddInfusedArrow(__instance.m_weapon.m_lastProjectile);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Attack), nameof(Attack.UseAmmo))]
        public static class Attack_UseAmmo_Patch
        {
            public static void Postfix(Attack __instance, ItemDrop.ItemData ammoItem)
            {
                //
                // Ammo consumption
                //
                if (Configs.AmmoConsumption.Value < 100 && ammoItem != null && ammoItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo && ammoItem.m_stack >= 1 && __instance.m_character is Player && UnityEngine.Random.Range(0f, 1) >= (Configs.AmmoConsumption.Value / 100f))
                {
                    // The spent unit is given back when a roll in [0, 1] reaches the configured
                    // fraction. Example: AmmoConsumption 75 refunds about 25 % of shots, and 100
                    // or more never refunds. Only player ammo with at least one item left is
                    // considered.
                    ammoItem.m_stack++;
                }
            }
        }
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAttackDrawPercentage))]
        public static class Humanoid_GetAttackDrawPercentage_Patch
        {
            public static void Postfix(Humanoid __instance, ref float __result)
            {
                if (__instance is Player player)
                {
                    if (Helper.TryGetDemigodAttribute(player, out AttributeBloodyArcher attributeBloodyArcher))
                    {
                        // Draw factors multiply the progress, which is capped at full draw.
                        // Example: 0.6 × 1.5 = 0.9, while 0.8 × 1.5 = 1.2 becomes 1. With both
                        // attributes, Hunter multiplies the already capped value.
                        __result = Mathf.Min(__result * attributeBloodyArcher.GetDrawSpeedFactor(), 1f);
                    }

                    if (Helper.TryGetDemigodAttribute(player, out AttributeHunter attributeHunter))
                    {
                        __result = Mathf.Min(__result * attributeHunter.GetDrawSpeedFactor(), 1f);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBaseBlockPower), new Type[] { typeof(int) })]
        public static class ItemData_GetBaseBlockPower_Patch
        {
            public static bool Prefix(ItemDrop.ItemData __instance, ref float __result)
            {
                // Decided by the local player's state, not by the item's owner. The unarmed-skill
                // item is swapped to the Titan Arms copy with a timed block bonus of 1.5, and the
                // attribute's block power replaces the game's calculation.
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
                    // Shields gain Valkyrie's flat bonus, while two-handed weapons are scaled by
                    // Blacksmith, for example 40 × (0.25 + 1) = 50. Infused Chitin then adds its
                    // own bonus to any item.
                    if (__instance.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                    {
                        if (Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeValkyrie attributeValkyrie))
                        {
                            __result = __result + attributeValkyrie.GetBonusBlockArmor();
                        }
                    }
                    else if (__instance.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeBlacksmith attributeBlacksmith))
                    {
                        __result = __result * (attributeBlacksmith.GetBonusBlockArmor() + 1f);
                    }

                    if (Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeInfusedChitin attributeInfusedChitin))
                    {
                        __result = __result + attributeInfusedChitin.GetBonusBlockArmor(__instance);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.GetBodyArmor))]
        public static class Player_GetBodyArmor_Patch
        {
            public static void Postfix(Player __instance, ref float __result)
            {
                // Order matters here. Saiyan Body replaces the armor first, flat bonuses add to
                // it, Static Body multiplies and rounds everything so far, and the later bonuses
                // add unscaled. Example: 40 + 10 Frost Body = 50, × 1.2 = 60, + 5 Wolf Fur = 65.
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsArmorForbidden())
                {
                    __result = attributeSaiyanBody.GetBodyArmor();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeFrostBody attributeFrostBody))
                {
                    __result = __result + attributeFrostBody.GetBonusArmor();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeRegenerativeFlesh attributeRegenerativeFlesh))
                {
                    __result = __result + attributeRegenerativeFlesh.GetBonusArmor();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeStaticBody attributeStaticBody))
                {
                    __result = Mathf.Round(__result * attributeStaticBody.GetArmorFactor());
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeWolfFur attributeWolfFur))
                {
                    __result = __result + attributeWolfFur.GetBonusArmor();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeInfusedSerpentScale attributeInfusedSerpentScale))
                {
                    __result = __result + attributeInfusedSerpentScale.GetBonusArmor();
                }

                // Both set-armor bonuses apply only to a DemigodFenrir wearing the matching set
                // effect.
                if (__instance.GetSEMan().HaveStatusEffect(Cache.s_statusEffectFenringArmor) && Helper.TryGetDemigod(__instance, out DemigodFenrir demigodFenrir))
                {
                    __result = __result + Configs.FenrisArmorSetGrantedArmor.Value;
                }

                if (__instance.GetSEMan().HaveStatusEffect(Cache.s_statusEffectBerserkerArmor) && Helper.TryGetDemigod(__instance, out demigodFenrir))
                {
                    __result = __result + Configs.BerserkerArmorSetGrantedArmor.Value;
                }
            }
        }
        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.SetMaxHealth))]
        public static class Player_SetMaxHealth_Patch
        {
            public static void Prefix(Player __instance, ref float health)
            {
                // Saiyan Body replaces the food-based value first, so the later flat bonuses add
                // on top of its value.
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsFoodForbidden())
                {
                    health = attributeSaiyanBody.GetMaxHealth();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeHolyBody attributeHolyBody))
                {
                    health = health + attributeHolyBody.GetBonusHealth();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeThornBody attributeThornBody))
                {
                    health = health + attributeThornBody.GetBonusHealth();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeInfusedBloodbag attributeInfusedBloodbag))
                {
                    health = health + attributeInfusedBloodbag.GetBonusHealth();
                }
            }
        }
        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.SetMaxStamina))]
        public static class Player_SetMaxStamina_Patch
        {
            public static void Prefix(Player __instance, ref float stamina)
            {
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeEagleEndurance attributeEagleEndurance))
                {
                    // Eagle Endurance adds first and Saiyan Body replaces afterwards, so when food
                    // is forbidden the endurance bonus is not part of the result.
                    stamina = stamina + attributeEagleEndurance.GetBonusStamina();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsFoodForbidden())
                {
                    stamina = attributeSaiyanBody.GetMaxStamina();
                }
            }
        }
        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch(nameof(Player.SetMaxEitr))]
        public static class Player_SetMaxEitr_Patch
        {
            public static void Prefix(Player __instance, ref float eitr)
            {
                // Saiyan Body either adds its bonus or, when food is forbidden, replaces the value
                // outright. Every attribute after it adds its own flat bonus to that result.
                if (Helper.TryGetDemigodAttribute(__instance, out AttributeSaiyanBody attributeSaiyanBody))
                {
                    if (!attributeSaiyanBody.IsFoodForbidden())
                    {
                        eitr = eitr + attributeSaiyanBody.GetBonusMaxEitr();
                    }
                    else
                    {
                        eitr = attributeSaiyanBody.GetMaxEitr();
                    }
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeAquaticBody attributeAquaticBody))
                {
                    eitr = eitr + attributeAquaticBody.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeInfusedEitr attributeInfusedEitr))
                {
                    eitr = eitr + attributeInfusedEitr.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeCelestialBody attributeCelestialBody))
                {
                    eitr = eitr + attributeCelestialBody.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeFlameBody attributeFlameBody))
                {
                    eitr = eitr + attributeFlameBody.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeFrostBody attributeFrostBody))
                {
                    eitr = eitr + attributeFrostBody.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeHolyBody attributeHolyBody))
                {
                    eitr = eitr + attributeHolyBody.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributePurity attributePurity))
                {
                    eitr = eitr + attributePurity.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeStaticBody attributeStaticBody))
                {
                    eitr = eitr + attributeStaticBody.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeThornBody attributeThornBody))
                {
                    eitr = eitr + attributeThornBody.GetBonusMaxEitr();
                }

                if (Helper.TryGetDemigodAttribute(__instance, out AttributeThunderForger attributeThunderForger))
                {
                    eitr = eitr + attributeThunderForger.GetBonusMaxEitr();
                }
            }
        }
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
        [HarmonyPriority(800)]
        public static class Humanoid_UseItem_Patch
        {
            public static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
            {
                if (__instance is Player player)
                {
                    // The runestone opens the menu instead of being used, and only for the local
                    // player; other players' runestones fall through to the checks below.
                    if (item.m_shared.m_name == "$item_demigodrunestone" && player == Player.m_localPlayer)
                    {
                        // Open Rune menu
                        CustomUI.RunestoneMenuOpen();
                        return false; // Skip original method
                    }
                    else if (item.m_shared.m_name.StartsWith("$item_sweet"))
                    {
                        // Only one kind of sweet food can be active. A different item whose name
                        // starts with "$item_sweet" is refused while one is eaten, but the same
                        // one is let through.
                        Player.Food sweetFood = player.m_foods.FirstOrDefault(x => x.m_item.m_shared.m_name.StartsWith("$item_sweet"));
                        if (sweetFood != null && sweetFood.m_item.m_shared.m_name != item.m_shared.m_name)
                        {
                            player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$item_sweet_fish_consumption_unique"));
                            return false; // Skip original method
                        }
                    }

                    if (item.m_shared.m_consumeStatusEffect != null)
                    {
                        // Custom consumables run a chain of checks. Each failure shows a centered
                        // message and skips the original method, so the item is not used.
                        if (item.m_shared.m_consumeStatusEffect is SE_CustomConsumable seCustomConsumable)
                        {
                            // Non-demigods cannot use any custom consumable. An empty
                            // RestrictedToDemigod lets every demigod use it.
                            if (!Helper.TryGetDemigod(player, out Demigod demigod))
                            {
                                player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_only_for_demigods_message"));
                                return false; // Skip original method
                            }
                            else if (!string.IsNullOrEmpty(seCustomConsumable.CustomData.RestrictedToDemigod) && demigod.DemigodName != seCustomConsumable.CustomData.RestrictedToDemigod)
                            {
                                player.Message(MessageHud.MessageType.Center, Helper.SafeFormat(Localization.TryTranslate("$attribute_demigod_restricted_message"), seCustomConsumable.CustomData.RestrictedToDemigod));
                                return false; // Skip original method
                            }

                            if (seCustomConsumable.AttributeToGiveOrLevel != null)
                            {
                                // When the attribute is already owned, a levelable one stops at
                                // AttributeMaxLevel, an upgradable one needs the consumable listed
                                // for its current level, and any other kind counts as already
                                // possessed.
                                if (Helper.TryGetDemigodAttribute(player, seCustomConsumable.AttributeToGiveOrLevel.GetType(), out DemigodAttribute demigodAttribute))
                                {
                                    if (demigodAttribute is ILevelableAttribute levelableAttribute)
                                    {
                                        if (levelableAttribute.AttributeLevel >= levelableAttribute.AttributeMaxLevel)
                                        {
                                            player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_already_at_max_level_message"));
                                            return false; // Skip original method
                                        }
                                    }
                                    else if (demigodAttribute is IUpgradableAttribute upgradableAttribute)
                                    {
                                        // Consumables holds one prefab name per level, indexed by
                                        // the current level. Example: at level 1 only the item
                                        // whose drop prefab name equals Consumables[1] is
                                        // accepted, and at level Consumables.Length the attribute
                                        // is maxed.
                                        if (upgradableAttribute.AttributeLevel >= upgradableAttribute.Consumables.Length)
                                        {
                                            player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_already_at_max_level_message"));
                                            return false; // Skip original method
                                        }
                                        else if (item.m_dropPrefab.name != upgradableAttribute.Consumables[upgradableAttribute.AttributeLevel])
                                        {
                                            player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_upgrade_at_wrong_level_message"));
                                            return false; // Skip original method
                                        }
                                    }
                                    else
                                    {
                                        player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_already_possessed_message"));
                                        return false; // Skip original method
                                    }
                                }
                                else
                                {
                                    // Without the attribute, upgrade items are refused, so the
                                    // item that grants it must be used first.
                                    if (seCustomConsumable.CustomData.IsUpgrade)
                                    {
                                        player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_upgrade_at_wrong_level_message"));
                                        return false; // Skip original method
                                    }
                                }

                            }
                        }
                    }

                    // Block eating of food if disallowed
                    if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && item.m_shared.m_food > 0 && Helper.TryGetDemigodAttribute(player, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsFoodForbidden())
                    {
                        // Items with a positive food value are refused while Saiyan Body forbids
                        // food; other consumables pass.
                        player.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_saiyanbody_food_forbidden"));
                        return false; // Skip original method
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
        public static class Player_SetControls_Patch
        {
            public static void Prefix(
                    Player __instance,
                    ref Vector3 movedir,
                    ref bool attack,
                    ref bool attackHold,
                    ref bool secondaryAttack,
                    ref bool secondaryAttackHold,
                    ref bool block,
                    ref bool blockHold,
                    ref bool jump,
                    ref bool crouch,
                    ref bool dodge
                )
            {
                bool lockAttackAndBlock = false;
                bool lockMovement = false;
                // Locked movement zeroes the move direction and drops attacks, jump, dodge, crouch
                // and both block inputs. The gamepad ability modifier drops the same inputs except
                // blocking and leaves movement alone.
                if (Helper.TryGetDemigod(__instance, out Demigod demigod) && demigod.LockedMovement)
                {
                    movedir = Vector3.zero;
                    lockAttackAndBlock = true;
                    lockMovement = true;
                }
                else if (DemigodAbility.IsGamePadAbilityModifierActive)
                {
                    lockAttackAndBlock = true;
                }

                if (lockAttackAndBlock)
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
        [HarmonyPatch(typeof(Player), nameof(Player.ActivateGuardianPower))]
        public static class Player_ActivateGuardianPower_Patch
        {
            public static bool Prefix(Humanoid __instance, ref bool __result)
            {
                // The guardian power is refused during the Restoration ability, including its
                // levitating and stopping phases. The "as Player" cast yields null for
                // non-players.
                if (Helper.TryGetDemigodAbility(__instance as Player, out AbilityRestoration abilityRestoration) && (abilityRestoration.IsActive || abilityRestoration.IsAnimationLevitating() || abilityRestoration.IsAnimationStopping()))
                {
                    return __result = false; // Skip original method
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
        public static class Humanoid_EquipItem_Patch
        {
            public static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
            {
                if (__instance is Player player)
                {
                    // Returning false skips the original, so a forbidden item stays unequipped and
                    // a centered message says why.
                    if (Helper.TryGetDemigodAttribute(player, out AttributeTitanArms attributeTitanArms) && attributeTitanArms.IsWeaponForbidden(item))
                    {
                        __instance.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_titanarms_weapon_forbidden"));
                        return __result = false; // Skip original method
                    }

                    if (Helper.TryGetDemigodAttribute(player, out AttributeSaiyanBody attributeSaiyanBody) && attributeSaiyanBody.IsEquipmentForbidden(item))
                    {
                        __instance.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$attribute_saiyanbody_armor_forbidden"));
                        return __result = false; // Skip original method
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Pickup))]
        public static class Humanoid_Pickup_Patch
        {
            public static void Prefix(Humanoid __instance, ref bool autoequip)
            {
                // Auto-equip is turned off for a local Titan Arms player when the config asks for
                // it. The item is still picked up.
                if (autoequip && __instance == Player.m_localPlayer &&
                    AttributeTitanArms.ShouldPreventWeaponAutoEquipOnPickup() &&
                    Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeTitanArms attributeTitanArms))
                {
                    autoequip = false;
                }
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentMovementModifier))]
        public static class Player_UpdateMovementModifier_Patch
        {
            public static void Postfix(Player __instance, ref float __result)
            {
                // Each attribute transforms the running result in turn, except Saiyan Strength,
                // which returns a value that ignores the result so far and so discards the Bear
                // and Eagle Strength effects computed before it.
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
        [HarmonyPatch(typeof(Player), nameof(Player.GetRandomSkillFactor))]
        public static class Player_GetRandomSkillFactor_Patch
        {
            public static bool Prefix(Skills.SkillType skill, ref float __result)
            {
                // Attacks with no skill get a fixed factor of 1 instead of a random one.
                if (skill == Skills.SkillType.None)
                {
                    __result = 1f;
                    return false; // Skip original method
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.MoveTo))]
        public static class BaseAI_MoveTo_Patch
        {
            public static bool Prefix(ref bool __result, Character ___m_character)
            {
                // Telekinesis tracks characters by Unity instance ID. While a character is listed,
                // its AI movement is skipped and reports false.
                if (AbilityTelekinesis.ImmobilizedCharacters.Contains(___m_character.GetInstanceID()))
                {
                    return __result = false; // Skip original method
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Character), nameof(Character.UpdateFlying))]
        public static class Character_UpdateFlying_Patch
        {
            public static bool Prefix(Character __instance)
            {
                // Flying characters are held in place as well, by skipping their flight update.
                if (AbilityTelekinesis.ImmobilizedCharacters.Contains(__instance.GetInstanceID()))
                {
                    return false; // Skip original method
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(WearNTear), "Damage")]
        public static class WearNTear_Damage_Patch
        {
            public static bool Prefix(HitData hit)
            {
                // Damage from a player at a point inside any enabled ward owned by the player
                // faction is cancelled and that ward flashes. The first matching ward ends the
                // search.
                if (Configs.ProtectPiecesCoveredByWard.Value && hit.GetAttacker() is Player)
                {
                    foreach (PrivateArea privateArea in PrivateArea.m_allAreas)
                    {
                        if (privateArea.IsEnabled() && privateArea.m_ownerFaction == Character.Faction.Players && privateArea.IsInside(hit.m_point, 0f))
                        {
                            privateArea.FlashShield(false);
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Attack), nameof(Attack.DoMeleeAttack))]
        public static class Attack_DoMeleeAttack_Patch
        {
            public static void Prefix(Attack __instance, ref float ___m_maxYAngle, ref float ___m_attackOffset, ref float ___m_attackHeight)
            {
                // For the local player only, the melee hit check gets a 180 degree vertical angle,
                // no offset and a height of 1.
                if (Configs.EnhanceAttackAngle.Value)
                {
                    if (__instance.m_character is Player player && player == Player.m_localPlayer)
                    {
                        ___m_maxYAngle = 180f;
                        ___m_attackOffset = 0f;
                        ___m_attackHeight = 1f;
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Attack), nameof(Attack.ProjectileAttackTriggered))]
        public static class Attack_ProjectileAttackTriggered_Patch
        {
            public static bool Prefix(Attack __instance, Humanoid ___m_character)
            {
                // An unarmed player with Lightning Strike gets the ability's attack instead of the
                // projectile.
                if (___m_character is Player player && Helper.IsPlayerUnarmed(player, false, true) && Helper.TryGetDemigodAbility(player, out AbilityLightningStrike abilityLightningStrike))
                {
                    abilityLightningStrike.StartAttack(__instance);
                    return false; // Skip original method
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackStamina))]
        public static class Attack_GetAttackStamina_Patch
        {
            public static void Postfix(ref float __result, Character ___m_character, ItemDrop.ItemData ___m_weapon)
            {
                // Items with the unarmed skill that are not the bare-hands item have their stamina
                // cost multiplied by the fist damage multiplier.
                if (___m_character is Player player && Helper.TryGetDemigodAttribute(player, out AttributeTitanArms attributeTitanArms) && ___m_weapon != null && ___m_weapon.m_shared.m_skillType == Skills.SkillType.Unarmed && ___m_weapon != player.m_unarmedWeapon.m_itemData)
                {
                    __result = __result * attributeTitanArms.GetFistWeaponDamageMultiplier();
                }
            }
        }
        [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.CustomFixedUpdate))]
        public static class CharacterAnimEvent_CustomFixedUpdate_Patch
        {
            public static void Postfix(Character ___m_character, ref Animator ___m_animator)
            {
                // Runs on every fixed update for each character, but only the local player's clip
                // on layer 0 is checked. Clips are recognized by name the first time they play,
                // cached, and compared by reference afterwards.
                if (___m_character == Player.m_localPlayer && ___m_animator.GetCurrentAnimatorClipInfo(0).Length != 0)
                {
                    AnimationClip clip = ___m_animator.GetCurrentAnimatorClipInfo(0)[0].clip;

                    //
                    // Animations
                    //
                    if (Player.m_localPlayer.InAttack())
                    {
                        if (Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeTitanArms attributeTitanArms))
                        {
                            // Each cache slot is filled only once, and the else-if chain fills at
                            // most one slot per update.
                            if (Cache.CachedAnimPunch1 == null && clip.name == "Punchstep 1")
                            {
                                Cache.CachedAnimPunch1 = clip; // Only 1 animation
                            }
                            else if (Cache.CachedAnimPunch2 == null && clip.name == "Punchstep 2")
                            {
                                Cache.CachedAnimPunch2 = clip; // Only 1 animation
                            }
                            else if (Cache.CachedAnimSlash1 == null && clip.name == "DualAxes Attack 1")
                            {
                                Cache.CachedAnimSlash1 = clip; // Only 1 animation
                            }
                            else if (Cache.CachedAnimSlash2 == null && clip.name == "DualAxes Attack 2 2")
                            {
                                Cache.CachedAnimSlash2 = clip; // Only 1 animation
                            }
                            else if (Cache.CachedAnimSlash3 == null && clip.name == "DualAxes Attack 3 2")
                            {
                                Cache.CachedAnimSlash3 = clip; // Only 1 animation
                            }
                            else if (Cache.CachedAnimSlash4 == null && clip.name == "DualAxes Attack 4")
                            {
                                Cache.CachedAnimSlash4 = clip; // Only 1 animation
                            }

                            if (Helper.IsPlayerUnarmed(Player.m_localPlayer, true, false))
                            {
                                if (clip == Cache.CachedAnimPunch1 || clip == Cache.CachedAnimPunch2)
                                {
                                    // Unarmed punches play at twice base speed and the dual-axe
                                    // slashes at 1.15, each times the attribute's factor; a factor
                                    // of 1.2 gives 2.4 and 1.38. Each early return ends the
                                    // method, so the first matching rule sets the speed.
                                    ___m_animator.speed = 2f * attributeTitanArms.GetAttackSpeedFactor();
                                    return;
                                }
                                else if (clip == Cache.CachedAnimSlash1 || clip == Cache.CachedAnimSlash2 || clip == Cache.CachedAnimSlash3 || clip == Cache.CachedAnimSlash4)
                                {
                                    ___m_animator.speed = 1.15f * attributeTitanArms.GetAttackSpeedFactor();
                                    return;
                                }
                            }
                        }

                        if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityIceshards abilityIceshards))
                        {
                            if (Cache.CachedAnimFireball1 == null && clip.name == "Fireball Staff Attacks (1)")
                            {
                                Cache.CachedAnimFireball1 = clip; // Only 1 animation
                            }
                            else if (Cache.CachedAnimFireball2 == null && clip.name == "Fireball Staff Attacks (2)")
                            {
                                Cache.CachedAnimFireball2 = clip; // Only 1 animation
                            }

                            // Unarmed Ice Shards casts use the fireball staff clips at triple
                            // speed.
                            if (clip == Cache.CachedAnimFireball1 || clip == Cache.CachedAnimFireball2)
                            {
                                if (Helper.IsPlayerUnarmed(Player.m_localPlayer, false, true))
                                {
                                    ___m_animator.speed = 3f;
                                    return;
                                }
                            }
                        }

                        if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityCleave abilityCleave))
                        {
                            if (Cache.CachedAnimSwordSecondary == null && clip.name == "Sword-Attack-R4")
                            {
                                Cache.CachedAnimSwordSecondary = clip;
                            }

                            ItemDrop.ItemData currentWeapon = Player.m_localPlayer.GetCurrentWeapon();
                            // Cleave slows the sword secondary clip to half speed when the held
                            // weapon's skill is one the ability uses. Lightning Strike does the
                            // same for unarmed casts.
                            if (clip == Cache.CachedAnimSwordSecondary && currentWeapon != null && abilityCleave.AbilityParameters.SkillTypes.Contains(currentWeapon.m_shared.m_skillType))
                            {
                                ___m_animator.speed = 0.5f;
                                return;
                            }
                        }

                        if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityLightningStrike abilityLightningStrike))
                        {
                            if (Cache.CachedAnimSwordSecondary == null && clip.name == "Sword-Attack-R4")
                            {
                                Cache.CachedAnimSwordSecondary = clip;
                            }

                            if (clip == Cache.CachedAnimSwordSecondary && Helper.IsPlayerUnarmed(Player.m_localPlayer, false, true))
                            {
                                ___m_animator.speed = 0.5f;
                                return;
                            }
                        }

                        if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityLightningTorpedo abilityLightningTorpedo))
                        {
                            if (Cache.CachedAnimMaceSecondary == null && clip.name == "MaceAltAttack")
                            {
                                Cache.CachedAnimMaceSecondary = clip;
                            }

                            // Lightning Torpedo plays the mace secondary clip at 1.5 speed for
                            // unarmed casts.
                            if (clip == Cache.CachedAnimMaceSecondary && Helper.IsPlayerUnarmed(Player.m_localPlayer, false, true))
                            {
                                ___m_animator.speed = 1.5f;
                                return;
                            }
                        }
                    }

                    if (Helper.TryGetDemigodAbility(Player.m_localPlayer, out AbilityRestoration abilityRestoration))
                    {
                        // During Restoration the guardian power clip is frozen at speed 0 while
                        // levitating and plays at normal speed otherwise. Any other clip showing
                        // up during the ability ends it through OnAnimationFinished.
                        if (abilityRestoration.IsActive || abilityRestoration.IsAnimationStopping())
                        {
                            if (Cache.CachedAnimGuardianPower == null && clip.name == "GuardianPower")
                            {
                                Cache.CachedAnimGuardianPower = clip;
                            }

                            if (clip == Cache.CachedAnimGuardianPower)
                            {
                                if (abilityRestoration.IsActive && abilityRestoration.IsAnimationLevitating())
                                {
                                    ___m_animator.speed = 0;
                                }
                                else
                                {
                                    ___m_animator.speed = 1f;
                                }
                                return;
                            }
                            else
                            {
                                // This will only trigger whenever the player equipped different armorset
                                // while in the Restoration animation, which will cause the character to
                                // be in T-Pose the entire time
                                abilityRestoration.OnAnimationFinished();
                            }
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Skills), nameof(Skills.LowerAllSkills))]
        public static class Skills_LowerAllSkills_Patch
        {
            /// <summary>
            /// The prefix stores the demigod skill before the game lowers all skills. The postfix
            /// then overwrites whatever the game did to that one skill.
            /// </summary>
            private static float skillLevel, skillAccumulator;
            public static void Prefix(Dictionary<Skills.SkillType, Skills.Skill> ___m_skillData)
            {
                foreach (var item in ___m_skillData)
                {
                    if (item.Key == NorseDemigods.Instance.SkillDemigod)
                    {
                        skillLevel = item.Value.m_level;
                        skillAccumulator = item.Value.m_accumulator;
                    }
                }
            }
            public static void Postfix(Dictionary<Skills.SkillType, Skills.Skill> ___m_skillData)
            {
                foreach (var item in ___m_skillData)
                {
                    if (item.Key == NorseDemigods.Instance.SkillDemigod)
                    {
                        if (Configs.EnableSkillLossOnDeath.Value)
                        {
                            // Example: level 20 with 5 levels lost becomes 15, and level 3 becomes
                            // 0; the accumulator is cleared. With loss disabled, level and
                            // accumulator come back exactly as they were.
                            item.Value.m_level = Mathf.Max(skillLevel - Configs.LevelsLostOnDeath.Value, 0);
                            item.Value.m_accumulator = 0;
                        }
                        else
                        {
                            item.Value.m_level = skillLevel;
                            item.Value.m_accumulator = skillAccumulator;
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
        public static class CharacterDrop_GenerateDropList_Patch
        {
            public static void Postfix(CharacterDrop __instance, ref List<KeyValuePair<GameObject, int>> __result)
            {
                //
                // Modify skin drops
                //
                if (Helper.FindClosestPlayerWithAttribute(__instance.transform.position, 50f, out Player player, out AttributeHunter attributeHunter) && Helper.AreCharactersEnemies(player, __instance.m_character))
                {
                    // The closest player with Hunter within 50 units, who must be an enemy of the
                    // dying character, multiplies the counts of the listed skin prefabs. Example:
                    // 2 pieces with a multiplier of 2 become 4.
                    List<string> skinPrefabs = attributeHunter.GetSkinDropListPrefabs();
                    for (int i = 0; i < __result.Count; i++)
                    {
                        if (skinPrefabs.Contains(__result[i].Key.name))
                        {
                            __result[i] = new KeyValuePair<GameObject, int>(__result[i].Key, __result[i].Value * attributeHunter.GetSkinDropMultiplier());
                        }
                    }
                }

                //
                // Coin drop chance
                //
                if (Helper.FindClosestPlayerWithAttribute(__instance.transform.position, 50f, out Player raiderPlayer, out AttributeRaider attributeRaider) && Helper.AreCharactersEnemies(raiderPlayer, __instance.m_character))
                {
                    // Coins need a dying humanoid holding a weapon, a positive chance and a
                    // successful roll. The count is coins per health point times max health,
                    // floored: 0.1 × 85 = 8.5 gives 8, and anything under 1 adds nothing.
                    if (__instance.m_character is Humanoid humanoid && humanoid.GetCurrentWeapon() != null && attributeRaider.GetChanceToObtainCoins() > 0 && UnityEngine.Random.Range(0f, 1f) <= attributeRaider.GetChanceToObtainCoins())
                    {
                        float amount = attributeRaider.GetCoinPerHealthPoint() * __instance.m_character.GetMaxHealth();
                        if (amount >= 1)
                        {
                            __result.Add(new KeyValuePair<GameObject, int>(ZNetScene.instance.GetPrefab("Coins"), Mathf.FloorToInt(amount)));
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(DropOnDestroyed), nameof(DropOnDestroyed.OnDestroyed))]
        public static class DropOnDestroyed_OnDestroyed_Patch
        {
            public static void Prefix(DropOnDestroyed __instance)
            {
                //
                // Feather/Skin drop trees/mobs
                //
                if (__instance.name.StartsWith("Seagal") || __instance.name.StartsWith("Crow") || __instance.name.StartsWith("AshCrow"))
                {
                    // The feather multiplier and Hunter's multiplier combine. Example: 3 × 2 = 6
                    // turns a stack of 1–2 into 6–12. Config values of 1 or less are ignored.
                    int factor = 1;
                    if (Configs.FeatherDropMultiplier.Value > 1)
                    {
                        factor *= Configs.FeatherDropMultiplier.Value;
                    }

                    if (Helper.FindClosestPlayerWithAttribute(__instance.transform.position, 50f, out Player player, out AttributeHunter attributeHunter))
                    {
                        factor *= attributeHunter.GetSkinDropMultiplier();
                    }

                    if (factor > 1)
                    {
                        // This instance's drop table is edited just before it drops. Each entry is
                        // read, scaled and stored back at its index.
                        List<DropTable.DropData> drops = __instance.m_dropWhenDestroyed.m_drops;
                        for (int i = 0; i < drops.Count; i++)
                        {
                            DropTable.DropData data = drops[i];
                            data.m_stackMin *= factor;
                            data.m_stackMax *= factor;
                            drops[i] = data;
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Beehive), nameof(Beehive.RPC_Extract))]
        public static class Beehive_RPC_Extract_Patch
        {
            public static void Prefix(Beehive __instance)
            {
                // The chance grows with the honey in the hive. Example: a setting of 5 with 4
                // honey gives 0.05 × 4 = 0.2. The bee spawns near the hive's spawn point, 0.25
                // units higher per honey, with up to 0.5 units of random horizontal offset.
                if (Configs.QueenBeeSpawnChance.Value > 0 && UnityEngine.Random.Range(0f, 1f) <= (Configs.QueenBeeSpawnChance.Value / 100f) * __instance.GetHoneyLevel())
                {
                    var randomOffset = UnityEngine.Random.insideUnitCircle * 0.5f;
                    var spawnPoint = __instance.m_spawnPoint.position + new Vector3(randomOffset.x, 0.25f * __instance.GetHoneyLevel(), randomOffset.y);

                    UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("QueenBee"), spawnPoint, Quaternion.identity);
                }
            }
        }
        [HarmonyPatch(typeof(TreeBase), nameof(TreeBase.RPC_Damage))]
        public static class TreeBase_RPC_Damage_Patch
        {
            /// <summary>
            /// Filled by the prefix and cleared by the postfix of the same call.
            /// </summary>
            private static Player eventAttacker;
            private static float eventTreeHealth;

            public static void Prefix(TreeBase __instance, ref HitData hit, ZNetView ___m_nview)
            {
                if (hit.GetAttacker() is Player player && ___m_nview.IsOwner())
                {
                    eventAttacker = player;
                    // Health is read from the ZDO. A value of 0 is taken as not yet stored, so the
                    // component's m_health is used instead.
                    eventTreeHealth = ___m_nview.GetZDO().GetFloat(ZDOVars.s_health, 0f);
                    if (eventTreeHealth == 0)
                    {
                        eventTreeHealth = __instance.m_health;
                    }
                }
            }

            public static void Postfix(TreeBase __instance, ref HitData hit, ZNetView ___m_nview)
            {
                if (eventAttacker != null)
                {
                    // Damage is health before minus health after, for example 100 − 60 = 40. If
                    // the tree or its ZDO is gone, the whole health from before counts.
                    float damage = __instance != null && ___m_nview != null && ___m_nview.GetZDO() != null ? eventTreeHealth - ___m_nview.GetZDO().GetFloat(ZDOVars.s_health, 0f) : eventTreeHealth;
                    if (damage > 0 && eventAttacker.m_nview != null && eventAttacker.m_nview.IsValid())
                    {
                        // Sent through the attacker's own view.
                        eventAttacker.m_nview.InvokeRPC("NorseDemigods-OnTreeDamaged", damage);
                    }
                    eventAttacker = null;
                }
            }
        }
        [HarmonyPatch(typeof(TreeBase), nameof(TreeBase.Damage))]
        public static class TreeBase_Damage_Patch
        {
            public static void Postfix(TreeBase __instance, HitData hit)
            {
                // Cursed Hands reacts only to hits by the local player, on the client that dealt
                // them.
                if (hit.GetAttacker() is Player player && player == Player.m_localPlayer)
                {
                    if (Helper.TryGetDemigodAttribute(player, out AttributeCursedHands attributeCursedHands))
                    {
                        attributeCursedHands.OnTreeBaseDamaged(__instance, hit);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(TreeLog), nameof(TreeLog.RPC_Damage))]
        public static class TreeLog_RPC_Damage_Patch
        {
            private static Player eventAttacker;
            private static float eventLogHealth;

            /*
            rpc_damage
             +-> componenent.damage
                  +-> TreeBase.damage (original .. this will determine the state.hit)
                       +-> Destructible.damage (could modify the state.hit)
                            +-> TreeBase.RPC_Damage (will use state.hit to deduct the health and pass to destructible.m_health)
                                 +-> TreeLog.RPC_Damage (original)
             */
            public static void Prefix(TreeLog __instance, ref HitData hit, ZNetView ___m_nview)
            {
                if (hit.GetAttacker() is Player player && ___m_nview.IsOwner())
                {
                    // Same capture as the TreeBase patch, applied to logs.
                    eventAttacker = player;
                    eventLogHealth = ___m_nview.GetZDO().GetFloat(ZDOVars.s_health, 0f);
                    if (eventLogHealth == 0)
                    {
                        eventLogHealth = __instance.m_health;
                    }
                }
            }

            public static void Postfix(TreeLog __instance, ref HitData hit, ZNetView ___m_nview)
            {
                if (eventAttacker != null)
                {
                    float damage = __instance != null && ___m_nview != null && ___m_nview.GetZDO() != null ? eventLogHealth - ___m_nview.GetZDO().GetFloat(ZDOVars.s_health, 0f) : eventLogHealth;
                    if (damage > 0 && eventAttacker.m_nview != null && eventAttacker.m_nview.IsValid())
                    {
                        eventAttacker.m_nview.InvokeRPC("NorseDemigods-OnTreeDamaged", damage);
                    }
                    eventAttacker = null;
                }
            }
        }
        [HarmonyPatch(typeof(TreeLog), nameof(TreeLog.Damage))]
        public static class TreeLog_Damage_Patch
        {
            public static void Postfix(TreeLog __instance, HitData hit)
            {
                if (hit.GetAttacker() is Player player && player == Player.m_localPlayer)
                {
                    if (Helper.TryGetDemigodAttribute(player, out AttributeCursedHands attributeCursedHands))
                    {
                        attributeCursedHands.OnTreeLogDamaged(__instance, hit);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
        public static class MineRock5_Damage_Patch
        {
            public static void Prefix(MineRock5 __instance, HitData hit)
            {
                // Energy Wisp sees every vein hit before the game applies it.
                AbilityEnergyWisp.OnVeinDamaged(__instance, hit);
            }
        }
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), new Type[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        public static class SEMan_AddStatusEffect_Patch
        {
            public static bool Prefix(SEMan __instance, int nameHash, Character ___m_character)
            {
                if (___m_character is Player player)
                {
                    // Cold Blood blocks the smoked effect and Gourmand blocks cold; returning
                    // false skips adding them.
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
                    // For Aquatic Body, the wet effect that was just added keeps its other stats,
                    // but its three regen multipliers are set to 1, so wetness no longer changes
                    // regeneration.
                    if (nameHash == SEMan.s_statusEffectWet && Helper.TryGetDemigodAttribute(player, out AttributeAquaticBody attributeAquaticBody))
                    {
                        SE_Stats seStats = (SE_Stats)__instance.GetStatusEffect(nameHash);
                        seStats.m_eitrRegenMultiplier = 1f;
                        seStats.m_healthRegenMultiplier = 1f;
                        seStats.m_staminaRegenMultiplier = 1f;
                    }
                }
            }
        }
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), new Type[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        [HarmonyPriority(Priority.Last)] // Using low priority to ensure Game running status effects are removed first before adding new jump status effect
        public static class SEMan_AddStatusEffect2_Patch
        {
            public static void Postfix(SEMan __instance, StatusEffect statusEffect, Character ___m_character)
            {
                // Remove JC Gliding Status Effect when the player is still using AbilityCrush
                if (___m_character is Player player)
                {
                    int nameHash = statusEffect.NameHash();
                    // Gliding effects added while Crush is activated are removed right after they
                    // are added.
                    if (nameHash == Cache.s_statusEffectJCGliding || nameHash == Cache.s_statusEffectDarkWings)
                    {
                        if (Helper.TryGetDemigodAbility(player, out AbilityCrush abilityCrush) && abilityCrush.Activated)
                        {
                            __instance.RemoveStatusEffect(nameHash, false);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.RemoveStatusEffect), new Type[] { typeof(int), typeof(bool) })]
        public static class SEMan_RemoveStatusEffect_Patch
        {
            public static bool Prefix(SEMan __instance, int nameHash, Character ___m_character)
            {
                if (___m_character is Player player)
                {
                    // Boiling Blood keeps the resting effect while the player sits, is not sensed
                    // and is not taking active damage.
                    if (nameHash == SEMan.s_statusEffectResting && Helper.TryGetDemigodAttribute(player, out AttributeBoilingBlood attributeBoilingBlood) && player.IsSitting() && !player.IsSensed() && !Helper.IsPlayerTakingActiveDamage(player))
                    {
                        return false;
                    }

                    //
                    // Block removal of Status Effect - Daydream (JC) / DarkWings (Complete Combat) from AttributeHareLegs
                    // Status Effects is removed from Game.LocationRadius -> Player.SetControls -> Player.FixedUpdate -> Character.FixedUpdate -> Character.UpdateGroundContact -> Character.Jump -> m_seman.RemoveStatusEffect()
                    // Character.Jump is also called every 0.01 seconds from Player.FixedUpdate()
                    //
                    // `__instance.StartStatusEffectCooldown()` is also called when this status effect is removed from GameObject instance
                    //
                    if ((nameHash == Cache.s_statusEffectJCGliding || nameHash == Cache.s_statusEffectDarkWings) && Helper.TryGetDemigodAttribute(player, out AttributeHareLegs attributeHareLegs) && !attributeHareLegs.HasJustDoubleJumped)
                    {
                        // Removal is refused during the nested double jump and while airborne, so
                        // the effect only goes once the player has landed. After a double jump it
                        // can be removed normally.
                        if (NorseDemigods.Character_Jump_Patch.CallOriginalMethod || !___m_character.IsOnGround())
                        {
                            return false;
                        }
                    }

                }
                return true;
            }
        }
        [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.GetTooltipString))]
        public static class SE_Stats_GetTooltipString_Patch
        {
            public static void Postfix(SE_Stats __instance, ref string __result)
            {
                // Both sets share one translated line, each with its own configured armor value
                // filled in.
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
        [HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.CalculateComfortLevel), new Type[] { typeof(Player) })]
        public static class SE_Rested_CalculateComfortLevel_Patch
        {
            public static void Postfix(ref int __result, Player player)
            {
                if (Helper.TryGetDemigodAttribute(player, out AttributeCorruption attributeCorruption))
                {
                    // The Corruption bonus adds to the comfort level the game computed.
                    __result = __result + attributeCorruption.GetBonusComfortLevel();
                }
            }
        }
        [HarmonyPatch(typeof(Ship), nameof(Ship.GetSailForce))]
        public static class Ship_GetSailForce_Patch
        {
            // normalized force: 0.5 = half sail
            private static void Postfix(Ship __instance, ref Vector3 __result, List<Player> ___m_players)
            {
                foreach (Player player in ___m_players)
                {
                    // Only the first Raider aboard counts; the break keeps several from stacking,
                    // so a modifier of 1.3 applies once.
                    if (Helper.TryGetDemigodAttribute(player, out AttributeRaider attributeRaider))
                    {
                        __result = __result * attributeRaider.GetSailingSpeedModifier();
                        break;
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Ship), nameof(Ship.IsWindControllActive))]
        public static class Ship_IsWindControllActive_Patch
        {
            public static bool Prefix(Ship __instance, ref bool __result, List<Player> ___m_players)
            {
                foreach (Player player in ___m_players)
                {
                    // Any Raider aboard makes wind control count as active. Setting __result to
                    // true and returning false skips the original.
                    if (Helper.TryGetDemigodAttribute(player, out AttributeRaider attributeRaider))
                    {
                        return !(__result = true); // Skip original method
                    }
                }
                return true;
            }
        }
        [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
        public static class Projectile_Setup_Patch
        {
            public static void Postfix(Projectile __instance, Character ___m_owner, ItemDrop.ItemData ___m_spawnItem)
            {
                // Only the local player's spears are tracked.
                if (___m_owner == Player.m_localPlayer && ___m_spawnItem != null && ___m_spawnItem.m_shared.m_skillType == Skills.SkillType.Spears)
                {
                    if (___m_owner is Player player && Helper.TryGetDemigodAttribute(player, out AttributeValkyrie attributeValkyrie))
                    {
                        attributeValkyrie.TrackSpear(__instance);
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
        public static class Projectile_OnHit_Patch
        {
            public static void Prefix(Projectile __instance, Collider collider, Vector3 hitPoint, ref Character ___m_owner)
            {
                if (___m_owner is Player player)
                {
                    // The collider can be null, so the hit object is looked up only when one is
                    // present.
                    GameObject hitObject = collider ? Projectile.FindHitObject(collider) : null;

                    // Skip the prefix from hitting self
                    if (hitObject != player.gameObject)
                    {
                        //
                        // Fishing
                        //
                        if (Configs.EnableHarpoonFishing.Value && hitObject != null && hitObject.TryGetComponent(out Fish fish) && !fish.IsOutOfWater() && __instance.name.StartsWith("projectile_chitinharpoon"))
                        {
                            // A harpoon projectile hitting a fish still in water makes the player
                            // pick it up, with a death effect only when the pickup succeeds.
                            if (fish.Pickup(player))
                            {
                                Helper.SpawnGameObject("fx_deatsquito_death", fish.transform.position, Quaternion.identity);
                            }
                        }

                        //
                        // Ability Infused Arrow
                        //
                        if (Helper.TryGetDemigodAbility(player, out AbilityInfusedArrow abilityInfusedArrow) && __instance.m_ammo != null)
                        {
                            abilityInfusedArrow.OnProjectileHit(__instance, collider);
                        }
                        if (Helper.TryGetDemigodAbility(player, out AbilityBomb abilityBomb) && __instance.name.StartsWith("vfx_bomb_projectile"))
                        {
                            abilityBomb.OnProjectileHit(hitPoint);
                        }

                        /* Need to be the last to execute to verify it is still in InAttack
                         * SendEvent and collider verified via IDestructible to avoid machines unnecessarily send the event
                         */
                        IDestructible hitDestructible = hitObject ? hitObject.GetComponent<IDestructible>() : null;
                        // The ability and attribute hooks run only for a Character that
                        // IsValidTarget accepts. The projectile's name prefix decides which
                        // ability it belongs to.
                        if (hitDestructible != null)
                        {
                            if (hitDestructible is Character enemy && __instance.IsValidTarget(hitDestructible))
                            {
                                if (Helper.TryGetDemigodAbility(player, out AbilityAcidBolt abilityAcidBolt) && __instance.name.StartsWith("vfx_acid_bolt"))
                                {
                                    abilityAcidBolt.OnProjectileHitEnemy();
                                }
                                if (Helper.TryGetDemigodAbility(player, out AbilityArcaneBolt abilityArcaneBolt) && __instance.name.StartsWith("vfx_arcane_bolt"))
                                {
                                    abilityArcaneBolt.OnProjectileHitEnemy();
                                }
                                if (Helper.TryGetDemigodAbility(player, out AbilityFireball abilityFireball) && __instance.name.StartsWith("staff_fireball_projectile"))
                                {
                                    abilityFireball.OnProjectileHitEnemy();
                                }
                                if (Helper.TryGetDemigodAbility(player, out AbilityIceshards abilityIceshards) && __instance.name.StartsWith("staff_iceshard_projectile"))
                                {
                                    abilityIceshards.OnProjectileHitEnemy();
                                }
                                if (Helper.TryGetDemigodAbility(player, out AbilityLightningBolt abilityLightningBolt) && __instance.name.StartsWith("vfx_lightning_bolt"))
                                {
                                    abilityLightningBolt.OnProjectileHitEnemy();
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
            public static void Postfix(Character ___m_owner)
            {
                if (___m_owner is Player player)
                {
                    /* Need to be the last to execute
                     * Used to force end an attack, so Abilities like Sword Aura can properly execute.
                     */
                    if (Helper.TryGetDemigodAttribute(player, out AttributeBloodyArcher attributeBloodyArcher))
                    {
                        attributeBloodyArcher.OnProjectileHitEnd();
                    }
                }
            }
        }
        [HarmonyPatch]
        public static class Projectile_ToolTier_Patch
        {
            /// <summary>
            /// Tool tier of the player projectile whose OnHit or DoAOE is running, or 0 otherwise.
            /// The prefix sets it and the postfix restores the previous value.
            /// </summary>
            public static short ToolTier { get; private set; }

            public static IEnumerable<MethodBase> TargetMethods()
            {
                yield return AccessTools.Method(typeof(Projectile), "OnHit");
                yield return AccessTools.Method(typeof(Projectile), "DoAOE");
            }

            public static void Prefix(Projectile __instance, out short __state)
            {
                // The previous value is kept in __state, so a nested call gives the outer one its
                // tier back afterwards.
                __state = ToolTier;
                var hitData = __instance.m_originalHitData;
                // Only player projectiles whose hit has no skill pass their tool tier on.
                ToolTier = (__instance.m_owner is Player && hitData != null && hitData.m_skill == Skills.SkillType.None) ? hitData.m_toolTier : (short)0;
            }

            public static void Postfix(short __state)
            {
                ToolTier = __state;
            }
        }

        [HarmonyPatch]
        public static class Destructible_Damage_ToolTier_Patch
        {
            public static IEnumerable<MethodBase> TargetMethods()
            {
                yield return AccessTools.Method(typeof(Destructible), "Damage");
                yield return AccessTools.Method(typeof(MineRock), "Damage");
                yield return AccessTools.Method(typeof(MineRock5), "Damage");
                yield return AccessTools.Method(typeof(TreeBase), "Damage");
                yield return AccessTools.Method(typeof(TreeLog), "Damage");
            }

            public static void Prefix(HitData hit)
            {
                // Raises, never lowers, the hit's tool tier while a player projectile is
                // resolving. Example: a tier 2 projectile turns a hit of tier 0 into tier 2.
                // Outside that window ToolTier is 0 and nothing changes.
                if (Projectile_ToolTier_Patch.ToolTier > hit.m_toolTier)
                {
                    hit.m_toolTier = Projectile_ToolTier_Patch.ToolTier;
                }
            }
        }

        [HarmonyPatch(typeof(Aoe), nameof(Aoe.ShouldHit))]
        public static class Aoe_ShouldHit_Patch
        {
            public static void Postfix(Aoe __instance, Collider collider, ref bool __result)
            {
                //
                // Prevent demigods from harming bomtraders unintentionally
                //
                if (__result)
                {
                    // Only this player's own Burning Ground area is filtered.
                    if (__instance.m_owner is Player player && Helper.TryGetDemigodAbility(player, out AbilityBurningGround abilityBurningGround) && __instance == abilityBurningGround.AoeDamage)
                    {
                        GameObject gameObject = Projectile.FindHitObject(collider);
                        if (gameObject != null)
                        {
                            // A non-player character that is not an enemy is spared unless its AI
                            // exists and can be aggravated.
                            if (gameObject.TryGetComponent(out Character character) && !character.IsPlayer() && !BaseAI.IsEnemy(player, character))
                            {
                                if (character.GetBaseAI() == null || !character.GetBaseAI().IsAggravatable())
                                {
                                    __result = false;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Trader), nameof(Trader.GetAvailableItems))]
        public static class Trader_GetAvailableItems_Patch
        {
            public static void Prefix(Trader __instance)
            {
                // Add custom merchant items
                if (Configs.EnableCustomMerchantItems.Value && __instance.m_name == "$npc_haldor")
                {
                    // A price of 0 or less leaves the item out of the stock.
                    if (Configs.QueenBeePrice.Value > 0)
                    {
                        if (TradeItemQueenBee == null)
                        {
                            TradeItemQueenBee = new Trader.TradeItem
                            {
                                m_prefab = ObjectDB.instance.GetAllItems(ItemDrop.ItemData.ItemType.Material, "QueenBee").FirstOrDefault(),
                                m_price = Configs.QueenBeePrice.Value,
                                m_stack = 1
                            };
                        }

                        // If the prefab lookup found nothing, the item is not added, and the
                        // cached entry keeps its null prefab for later calls. Contains compares
                        // against the cached instance, so repeated calls add it only once.
                        if (TradeItemQueenBee != null && TradeItemQueenBee.m_prefab != null && !__instance.m_items.Contains(TradeItemQueenBee))
                        {
                            __instance.m_items.Add(TradeItemQueenBee);
                        }
                    }

                    if (Configs.AbyssalHarpoonPrice.Value > 0)
                    {
                        if (TradeItemSpearChitin == null)
                        {
                            TradeItemSpearChitin = new Trader.TradeItem
                            {
                                m_prefab = ObjectDB.instance.GetAllItems(ItemDrop.ItemData.ItemType.OneHandedWeapon, "SpearChitin").FirstOrDefault(),
                                m_price = Configs.AbyssalHarpoonPrice.Value,
                                m_stack = 1
                            };
                        }

                        if (TradeItemSpearChitin != null && TradeItemSpearChitin.m_prefab != null && !__instance.m_items.Contains(TradeItemSpearChitin))
                        {
                            __instance.m_items.Add(TradeItemSpearChitin);
                        }
                    }
                }
            }
        }

        [HarmonyPatch(typeof(SpawnSystem), nameof(SpawnSystem.Awake))]
        public static class SpawnSystem_Awake_Patch
        {
            /// <summary>
            /// Marks the spawn lists already scaled, so a list that several SpawnSystem instances
            /// share is changed only once.
            /// </summary>
            public static HashSet<SpawnSystemList> spawnSystems = new HashSet<SpawnSystemList>();

            public static void Postfix(SpawnSystem __instance)
            {
                if (Configs.WorldCreaturesSpawnAmount.Value > 1 || Configs.WorldCreaturesSpawnFrequency.Value > 100)
                {
                    if (Configs.ExemptWorldCreaturesListPrefabs != null)
                    {
                        foreach (var spawnList in __instance.m_spawnLists)
                        {
                            if (spawnSystems.Contains(spawnList))
                            {
                                continue;
                            }

                            foreach (SpawnSystem.SpawnData spawnData in spawnList.m_spawners)
                            {
                                // Prefabs whose name starts with an exempt entry are skipped.
                                if (Configs.ExemptWorldCreaturesListPrefabs.Any(x => spawnData.m_prefab.name.StartsWith(x)))
                                {
                                    continue;
                                }

                                // Amounts above 100 scale group sizes and the spawn cap for groups
                                // larger than one. Example: 200 turns a group of 2–3 into 4–6 and
                                // a cap of 3 into 6.
                                if (Configs.WorldCreaturesSpawnAmount.Value > 100 && spawnData.m_groupSizeMax > 1)
                                {
                                    spawnData.m_groupSizeMin = Mathf.FloorToInt(spawnData.m_groupSizeMin * (Configs.WorldCreaturesSpawnAmount.Value / 100f));
                                    spawnData.m_groupSizeMax = Mathf.FloorToInt(spawnData.m_groupSizeMax * (Configs.WorldCreaturesSpawnAmount.Value / 100f));
                                    spawnData.m_maxSpawned = Mathf.FloorToInt(spawnData.m_maxSpawned * (Configs.WorldCreaturesSpawnAmount.Value / 100f));
                                }

                                if (Configs.WorldCreaturesSpawnFrequency.Value > 100)
                                {
                                    // Frequencies above 100 divide the interval. Example: 200
                                    // halves 120 s to 60 s.
                                    spawnData.m_spawnInterval *= 1f / (Configs.WorldCreaturesSpawnFrequency.Value / 100f); 
                                }
                            }
                            spawnSystems.Add(spawnList);
                        }
                    }
                }
            }
        }
        [HarmonyPatch(typeof(Beehive), nameof(Beehive.Awake))]
        public static class Beehive_Awake_Patch
        {
            public static void Postfix(ref float ___m_maxCover, ref int ___m_maxHoney)
            {
                if (Configs.IgnoreBeehiveProximityCheck.Value)
                {
                    ___m_maxCover = 0f;
                }

                // A value of 4 is treated as unchanged; any other config value replaces the hive's
                // honey cap.
                if (Configs.MaxHoneyProducedByBeehive.Value != 4)
                {
                    ___m_maxHoney = Configs.MaxHoneyProducedByBeehive.Value;
                }
            }
        }

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.GetItemPrefab), new Type[] { typeof(int) })]
        public static class ObjectDB_GetItemPrefab_Patch
        {
            public static bool Prefix(int hash, ref GameObject __result)
            {
                // Looking up the claws hash returns the mod's claws prefab. The SetRightItem patch
                // puts that hash in place, so the game resolves it to this model.
                if (hash == Cache.itemHashFenrirClaws)
                {
                    __result = Resources.FenrirClaws;
                    return false; // Skip original method
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.SetRightItem))]
        public class VisEquipment_SetRightItem_Patch
        {
            public static void Prefix(VisEquipment __instance, ref int itemHash)
            {
                // Attach the claws if player has the attribute and is not using any weapon at the right hand
                if (AttributeTitanArms.ShouldDisplayNaturalClawsWhenUnarmed() && __instance.m_isPlayer && Resources.FenrirClaws != null && itemHash == 0 && Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeTitanArms attributeTitanArms) && Helper.IsPlayerUnarmed(Player.m_localPlayer, false, false))
                {
                    // An empty right hand (hash 0) is given the claws hash. The condition is
                    // checked against the local player's state for every player's VisEquipment.
                    itemHash = Cache.itemHashFenrirClaws;
                }
            }
        }

        [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.UpdateLodgroup))]
        public class VisEquipment_UpdateLodgroup_Patch
        {
            public static void Postfix(VisEquipment __instance)
            {
                // Set Golem ghost effect after every equip change
                if (__instance.gameObject.name.StartsWith("StoneGolem_Friendly") && AbilityElementalGolem.ShouldApplyGhostEffect())
                {
                    // Runs after every equipment change, so the red ghost material is applied
                    // again to each renderer of the golem.
                    foreach (SkinnedMeshRenderer skinnedMeshRenderer in __instance.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        skinnedMeshRenderer.material = Resources.GhostMaterialRed;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.GetLevel))]
        private static class CraftingStation_GetLevel_Patch
        {
            public static void Postfix(CraftingStation __instance, ref int __result)
            {
                // Station levels rise by the local Blacksmith bonus, except for stations whose
                // name token is in the ignore list. Example: a level 2 station with a bonus of 1
                // reports 3.
                if (Player.m_localPlayer != null && Helper.TryGetDemigodAttribute(Player.m_localPlayer, out AttributeBlacksmith attributeBlacksmith) && !attributeBlacksmith.GetIgnoredCraftingStationsTokens().Contains(__instance.m_name))
                {
                    __result = __result + attributeBlacksmith.GetBonusCraftingStationLevel();
                }
            }
        }
        [HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.UpdateTextsList))]
        public static class TextsDialog_UpdateTextsList_Patch
        {
            public static void Postfix(ref List<TextsDialog.TextInfo> ___m_texts)
            {
                CustomUI.UpdateLore(___m_texts);
            }
        }
        /// <summary>
        /// Rewrites the requirements of the two custom recipes from the current config. The
        /// runestone falls back to one Stone and one Resin, just as AddCustomItems does.
        /// </summary>
        public static void ApplyCustomRecipeSettings()
        {
            Recipe recipe = CustomItemDemigodRunestone?.Recipe?.Recipe;
            if (recipe != null)
            {
                Dictionary<string, int> recipeDictionary = null;
                if (!Helper.StringToRecipe(Configs.RunestoneCraftingRecipe.Value, ref recipeDictionary))
                {
                    recipeDictionary = new Dictionary<string, int>
                    {
                        { "Stone", 1 },
                        { "Resin", 1 }
                    };
                }

                ApplyRecipeRequirements(recipe, recipeDictionary.ToList());
            }

            recipe = CustomItemInfusedBeltStrength?.Recipe?.Recipe;
            if (recipe != null)
            {
                ApplyRecipeRequirements(recipe, new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("BeltStrength", 1),
                    new KeyValuePair<string, int>(Configs.InfusedMegingjordCostItemName.Value, Configs.InfusedMegingjordCostItemQuantity.Value)
                });
            }
        }

        private static void ApplyRecipeRequirements(Recipe recipe, List<KeyValuePair<string, int>> requirements)
        {
            // Without ObjectDB no item name can be resolved, so the recipe is left as it is.
            if (ObjectDB.instance == null)
            {
                return;
            }

            List<Piece.Requirement> resolvedRequirements = new List<Piece.Requirement>();
            foreach (var requirement in requirements)
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(requirement.Key);
                if (prefab == null || !prefab.TryGetComponent(out ItemDrop itemDrop))
                {
                    // All requirements are resolved before any is written, so a single unknown
                    // item name leaves the recipe exactly as it was.
                    Jotunn.Logger.LogWarning(string.Format("Could not find item '{0}' for recipe '{1}'. Keeping the current requirements.", requirement.Key, recipe.name));
                    return;
                }

                resolvedRequirements.Add(new Piece.Requirement
                {
                    m_resItem = itemDrop,
                    m_amount = requirement.Value,
                    m_amountPerLevel = 0,
                    m_recover = true
                });
            }

            // Per-level amounts are 0 and every item is recoverable, matching how AddCustomItems
            // built the requirements.
            recipe.m_resources = resolvedRequirements.ToArray();
        }

        private void CacheAndCustomizePieces()
        {
            foreach (var pieceTable in PieceManager.Instance.GetPieceTables())
            {
                foreach (var prefab in pieceTable.m_pieces)
                {
                    if (prefab.name == "guard_stone")
                    {
                        // The first guard_stone found is cached, its requirements are made
                        // non-recoverable, and the method returns.
                        Cache.PieceWard = prefab.GetComponent<Piece>();
                        foreach (Piece.Requirement requirement in Cache.PieceWard.m_resources)
                        {
                            requirement.m_recover = false;
                        }
                        return;
                    }
                }
            }
        }

        private void AddCustomCreatures()
        {
            Resources.CreateCustomCreatures();
            // Unsubscribing means the creatures are created only the first time the event fires.
            CreatureManager.OnVanillaCreaturesAvailable -= AddCustomCreatures;
        }

        public static void ApplyItemCustomChanges(ItemDrop item)
        {
            // Called from ItemDrop.Awake, ItemDrop.SlowUpdate and the harpoon recipe code, so it
            // must give the same result however often it runs. Every branch assigns fixed values
            // instead of adding to them.
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
            {
                return;
            }
            
            //
            // Abyssal Harpoon
            //
            if (item.m_itemData.m_shared.m_name == "$item_spear_chitin")
            {
                // Quality, durability and throw collision radius change only when fishing is on
                // and the configured max quality is above 1.
                if (Configs.EnableHarpoonFishing.Value && Configs.HarpoonMaxQuality.Value > 1)
                {
                    item.m_itemData.m_shared.m_maxQuality = Configs.HarpoonMaxQuality.Value;
                    item.m_itemData.m_shared.m_durabilityPerLevel = Configs.HarpoonUpgradeDurabilityPerLevel.Value;
                    Projectile projectileComponent = item.m_itemData.m_shared.m_attack?.m_attackProjectile?.GetComponent<Projectile>();
                    if (projectileComponent == null)
                    {
                        // The primary attack's projectile is used when present, otherwise the
                        // secondary attack's.
                        projectileComponent = item.m_itemData.m_shared.m_secondaryAttack?.m_attackProjectile?.GetComponent<Projectile>();
                    }
                    // Has AttackProjectile when thrown
                    if (projectileComponent != null)
                    {
                        projectileComponent.m_rayRadius = Configs.HarpoonProjectileCollisionRadius.Value;
                    }
                    else
                    {
                        Jotunn.Logger.LogWarning($"Item '{item.m_itemData.m_shared.m_name}' does not have an attack or projectile. You probably have another mod installed which is suppressing the Abyssal Harpoon's throwing attack. That will make catching fish more difficult, but should not break your game.");
                    }
                }
                return;
            }

            //
            // Set Bonus - Fenring and Agile Tuna Armor
            //
            if (item.m_itemData.m_shared.m_setName == "fenring_armor")
            {
                // Non-helmet Fenring pieces get the configured movement bonus as a fraction, for
                // example 5 becomes 0.05, while helmets get 0.
                item.m_itemData.m_shared.m_movementModifier = item.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Helmet ? Configs.FenrisArmorBonusMovementSpeed.Value / 100f : 0f;
                SE_Stats seStats = (SE_Stats)item.m_itemData.m_shared.m_setStatusEffect;
                if (seStats != null)
                {
                    // Clearing before adding keeps repeated calls from piling up duplicate
                    // entries. The set grants fire and slash resistance, slight pierce resistance
                    // and a skill level bonus of 30.
                    seStats.m_mods.Clear();
                    seStats.m_mods.Add(new global::HitData.DamageModPair { m_type = global::HitData.DamageType.Fire, m_modifier = global::HitData.DamageModifier.Resistant });
                    seStats.m_mods.Add(new global::HitData.DamageModPair { m_type = global::HitData.DamageType.Slash, m_modifier = global::HitData.DamageModifier.Resistant });
                    seStats.m_mods.Add(new global::HitData.DamageModPair { m_type = global::HitData.DamageType.Pierce, m_modifier = global::HitData.DamageModifier.SlightlyResistant });
                    seStats.m_skillLevelModifier = 30;
                }
                else
                {
                    Jotunn.Logger.LogError($"Set '{item.m_itemData.m_shared.m_setName}' does not have a set status effect.");
                }
                return;
            }
            //
            // Set Bonus - Deathsquito Armor
            //
            if (item.m_itemData.m_shared.m_setName == "root_armor")
            {
                // The Deathsquito set loses its movement modifier and raises bows and crossbows by
                // 15 each.
                item.m_itemData.m_shared.m_movementModifier = 0f;
                SE_Stats seStats = (SE_Stats)item.m_itemData.m_shared.m_setStatusEffect;
                if (seStats != null)
                {
                    seStats.m_skillLevel = Skills.SkillType.Bows;
                    seStats.m_skillLevel2 = Skills.SkillType.Crossbows;
                    seStats.m_skillLevelModifier = 15;
                    seStats.m_skillLevelModifier2 = 15;
                }
                else
                {
                    Jotunn.Logger.LogError($"Set '{item.m_itemData.m_shared.m_setName}' does not have a set status effect.");
                }
                return;
            }
            //
            // Set Bonus - Porcelain Troll Armor
            //
            if (item.m_itemData.m_shared.m_setName == "troll")
            {
                // The troll set raises bows and knives by 15 each.
                SE_Stats seStats = (SE_Stats)item.m_itemData.m_shared.m_setStatusEffect;
                if (seStats != null)
                {
                    seStats.m_skillLevel = Skills.SkillType.Bows;
                    seStats.m_skillLevel2 = Skills.SkillType.Knives;
                    seStats.m_skillLevelModifier = 15;
                    seStats.m_skillLevelModifier2 = 15;
                }
                else
                {
                    Jotunn.Logger.LogError($"Set '{item.m_itemData.m_shared.m_setName}' does not have a set status effect.");
                }
                return;
            }

            //
            // Mod Compatibility - ModWarfare
            //
            if (Configs.EnhanceCompatibilityWithModWarfare.Value && item.m_itemData.m_shared.m_secondaryAttack != null && item.m_itemData.m_shared.m_secondaryAttack.m_attackAnimation == "WarpikeSecondary_TW")
            {
                // Only items that none of the branches above returned for can reach this line.
                item.m_itemData.m_shared.m_secondaryAttack.m_damageMultiplier = 1.2f;
            }
        }

        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.Awake))]
        public static class ItemDrop_Awake_Patch
        {
            public static void Postfix(ItemDrop __instance)
            {
                ApplyItemCustomChanges(__instance);
            }
        }

        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.SlowUpdate))]
        public static class ItemDrop_SlowUpdate_Patch
        {
            public static void Postfix(ref ItemDrop __instance)
            {
                // Applied again on each SlowUpdate of a dropped item, followed by the spear-return
                // check.
                ApplyItemCustomChanges(__instance);
                AttributeValkyrie.TryReturnSpear(__instance);
            }
        }
        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.DropItem))]
        public static class ItemDrop_DropItem_Patch
        {
            public static void Postfix(ref ItemDrop __result)
            {
                // Items dropped through DropItem get the spear-return check as well.
                AttributeValkyrie.TryReturnSpear(__result);
            }
        }
        #endregion
        #region RemoteDemigodSkills

        [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
        public static class ZNet_OnNewConnection_Patch
        {
            public static void Postfix(ZNet __instance, ZNetPeer peer)
            {
                // A client prepares validation and registers handlers on the new peer's RPC,
                // including the hash message the server will send. The server registers only its
                // own handlers.
                if (!__instance.IsServer())
                {
                    DataFileValidation.OnConnecting();
                    peer.m_rpc.Register<string>("NorseDemigods-DataFileHashes", DataFileValidation.RPC_DataFileHashes);
                    RemoteDemigodSkill.RegisterClientRpcs(peer.m_rpc);
                }
                else
                {
                    RemoteDemigodSkill.RegisterServerRpcs(peer.m_rpc);
                }
            }
        }

        [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
        public static class ZNet_RPC_PeerInfo_Patch
        {
            public static void Postfix(ZNet __instance, ZRpc rpc)
            {
                // Only the server sends hashes, once the peer is known and has a non-zero UID.
                if (!__instance.IsServer())
                {
                    return;
                }

                ZNetPeer peer = __instance.GetPeer(rpc);
                if (peer != null && peer.m_uid != 0)
                {
                    rpc.Invoke("NorseDemigods-DataFileHashes", DataFileValidation.GetServerHashesText());
                }
            }
        }
        #endregion
        #region FX Perf


        [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.CreateObject))]
        public static class ZNetScene_CreateObject_Patch
        {
            public static void Postfix(GameObject __result)
            {
                // Every newly created network object passes through both helpers.
                Helper.HidePassiveEffectIfDisabled(__result);
                FxBoneAttachment.AttachRemoteCopy(__result);
            }
        }

        [HarmonyPatch(typeof(ZSyncTransform), nameof(ZSyncTransform.OwnerSync))]
        public static class ZSyncTransform_OwnerSync_Patch
        {
            public static bool Prefix(ZSyncTransform __instance)
            {
                // Returning false skips the owner sync for this transform whenever the throttle
                // asks for it.
                return !FxSyncThrottle.ShouldSkipOwnerSync(__instance);
            }
        }

        [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ShowConnectError))]
        public static class FejdStartup_ShowConnectError_Patch
        {
            public static void Postfix(FejdStartup __instance)
            {
                // A pending validation message replaces the game's connection error text. A null
                // message leaves the game's text unchanged.
                string message = DataFileValidation.TakePendingErrorMessage();
                if (message != null && __instance.m_connectionFailedError != null)
                {
                    __instance.m_connectionFailedError.text = message;
                }
            }
        }
        #endregion
    }
}
