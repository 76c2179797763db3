/*
 * The plug-in's own screens, built from Unity UI objects under Jotunn's front GUI: the runestone
 * menu in which the local player picks a demigod, the meters that show the demigod's energy and
 * each ability's state, and the demigods' lore entries in the compendium. Owner is the local
 * player that the interface was set up for on spawn. A switch of demigods first revokes the old
 * one softly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using Jotunn.Managers;
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace NorseDemigods
{
    /// <summary>
    /// Holds all interface state in static fields. Awake must run before the menu or meters can
    /// show, because RunestoneMenuOpen, BuildMeters and UpdateMeters return early while their
    /// objects are null.
    /// </summary>
    public static class CustomUI
    {
        /// <summary>
        /// The three settings stay null until SetupConfigs runs, and every reader treats a null
        /// setting as true.
        /// </summary>
        private static ConfigEntry<bool> ShowMeters;
        private static ConfigEntry<bool> ShowAbilityHotkeys;
        private static ConfigEntry<bool> AddLoreToCompendium;

        /// <summary>
        /// Set only in Setup; the menu and meter code read Player.m_localPlayer or the demigod's
        /// own Owner instead.
        /// </summary>
        public static Player Owner { get; private set; }

        /// <summary>
        /// Parent of every object built here, so destroying it in Awake takes the menu and meters
        /// with it.
        /// </summary>
        private static GameObject root;
        private static GameObject menu;
        /// <summary>
        /// Replaced on each opening of the menu.
        /// </summary>
        private static GameObject menuEntries;
        private static GameObject meters;
        private static GameObject demigodMeters;
        /// <summary>
        /// The demigod the current meters belong to; Setup compares against it so that the same
        /// demigod is not rebuilt.
        /// </summary>
        private static Demigod meterDemigod;
        private static Text energyText;
        /// <summary>
        /// One Text per ability row; UpdateMeters compares its keys with the demigod's abilities
        /// each frame to decide whether to rebuild.
        /// </summary>
        private static readonly Dictionary<DemigodAbility, Text> abilityTexts = new Dictionary<DemigodAbility, Text>();

        public static void SetupConfigs(ConfigFile config, string category)
        {
            ShowMeters = config.Bind(category, Configs.GenerateConfigKey(nameof(ShowMeters)), true,
                new ConfigDescription("Shows the demigod meters (energy and the state of each ability) on screen.", null, Configs.SetOrder(3, false, false)));
            ShowAbilityHotkeys = config.Bind(category, Configs.GenerateConfigKey(nameof(ShowAbilityHotkeys)), true,
                new ConfigDescription("Shows each ability's hotkey on its meter.", null, Configs.SetOrder(2, false, false)));
            AddLoreToCompendium = config.Bind(category, Configs.GenerateConfigKey(nameof(AddLoreToCompendium)), true,
                new ConfigDescription("Adds the lore of the demigods to the compendium.", null, Configs.SetOrder(1, false, false)));

            // Only toggles meters that already exist; before Awake, meters is null and Awake reads
            // the value itself when it builds them.
            ShowMeters.SettingChanged += (sender, e) =>
            {
                if (meters != null)
                {
                    meters.SetActive(ShowMeters.Value);
                }
            };
        }

        /// <summary>
        /// Builds the panels under Jotunn's front GUI. Runs whenever a scene brings a new GUI, and
        /// replaces what an earlier call built.
        /// </summary>
        public static void Awake()
        {
            // Without a GUI nothing is built, so the fields stay null and the menu and meter
            // methods do nothing.
            if (GUIManager.IsHeadless())
            {
                return;
            }

            // Destroying the old root destroys its children too, so the fields below are reset
            // because they would point at dead objects. A null meterDemigod lets the next Setup
            // rebuild the meters.
            if (root != null)
            {
                Object.Destroy(root);
            }
            abilityTexts.Clear();
            meterDemigod = null;
            demigodMeters = null;
            energyText = null;

            root = new GameObject("NorseDemigodsUI");
            // If there is no front GUI, the root stays at the top of the scene.
            if (GUIManager.CustomGUIFront != null)
            {
                root.transform.SetParent(GUIManager.CustomGUIFront.transform, false);
            }

            // Runestone menu, shown by RunestoneMenuOpen
            menu = NewObject("RunestoneMenu", root.transform);
            Image wallpaper = menu.AddComponent<Image>();
            if (Resources.WallpaperRunestoneMenu != null)
            {
                // The sprite covers the whole texture, and its pivot of Vector2.zero sits at the
                // bottom-left corner.
                wallpaper.sprite = Sprite.Create(Resources.WallpaperRunestoneMenu, new Rect(0, 0, Resources.WallpaperRunestoneMenu.width, Resources.WallpaperRunestoneMenu.height), Vector2.zero);
            }
            NewText("Title", menu.transform, Translate("$runestone_menu_title", "Choose your demigod"));
            // An empty placeholder that RunestoneMenuOpen replaces.
            menuEntries = NewObject("Demigods", menu.transform);
            NewButton("Close", menu.transform, Translate("$menu_close", "Close"), RunestoneMenuClose);
            menu.SetActive(false);

            meters = NewObject("Meters", root.transform);
            // A null setting (SetupConfigs not yet run) counts as shown.
            meters.SetActive(ShowMeters == null || ShowMeters.Value);
        }

        /// <summary>
        /// Binds the interface to the local player when it spawns.
        /// </summary>
        public static void Setup(Player player)
        {
            Owner = player;
            // A player without a demigod leaves any existing meters as they are.
            if (Helper.TryGetDemigod(player, out Demigod demigod) && demigod != meterDemigod)
            {
                BuildMeters(demigod);
            }
        }

        public static void RunestoneMenuOpen()
        {
            // Needs both Awake and the loaded demigod defaults.
            if (menu == null || Demigod.DemigodDefaults == null)
            {
                return;
            }

            // The list is built on each opening, so that changes to the disabled list show.
            if (menuEntries != null)
            {
                // Destroy only takes effect at the end of the frame, so the old list is hidden
                // first to keep it from showing beside the new one.
                menuEntries.SetActive(false);
                Object.Destroy(menuEntries);
            }
            menuEntries = NewObject("Demigods", menu.transform);

            Player player = Player.m_localPlayer;
            if (player != null && Helper.TryGetDemigod(player, out Demigod current))
            {
                // For example, {0} becomes the current demigod's display name and {1} the
                // configured number of levels lost.
                NewText("Current", menuEntries.transform, Helper.SafeFormat(Translate("$runestone_menu_switch", "You are {0}. Switching demigods costs {1} demigod skill levels."),
                    GetDemigodDisplayName(current.DemigodName), Configs.LevelsLostWhenSwitchingDemigod.Value));
            }

            // Hidden and disabled demigods get no entry, and the entries keep the order of
            // DemigodDefaults.
            foreach (DemigodDefaults defaults in Demigod.DemigodDefaults.Where(x => !x.Hidden && !Demigod.IsDemigodDisabled(x)))
            {
                GameObject entry = NewObject("Demigod" + defaults.Name, menuEntries.transform);
                // The listener closes over this local, so each button picks its own demigod.
                DemigodDefaults picked = defaults;
                NewButton("Button", entry.transform, GetDemigodDisplayName(defaults.Name), () => PickDemigod(picked));
                NewText("Tooltip", entry.transform, GetDemigodDisplayName(defaults.Name) + ": " + GetDemigodTooltip(defaults));
            }

            menu.SetActive(true);
        }

        public static void RunestoneMenuClose()
        {
            if (menu != null)
            {
                menu.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the meters of a demigod: its energy, then a row per ability once it has them.
        /// A preview character outside the game scene gets none.
        /// </summary>
        public static void BuildMeters(Demigod demigod)
        {
            RemoveMeters();
            // RemoveMeters runs first, so the old meters are gone even when this returns early.
            // Outside the "main" scene meterDemigod stays null and UpdateMeters does nothing.
            if (meters == null || demigod == null || GUIManager.CustomGUIBack == null || GUIManager.CustomGUIBack.scene.name != "main")
            {
                return;
            }

            meterDemigod = demigod;
            demigodMeters = NewObject("DemigodMeters", meters.transform);
            // Energy is the first row; UpdateMeters adds the ability rows below it.
            energyText = NewMeter("Energy", Resources.UiEnergyMeter, demigodMeters.transform);
        }

        /// <summary>
        /// Called every frame for the local owner: energy, and each ability's state, hotkey and
        /// counters.
        /// </summary>
        public static void UpdateMeters(float dt)
        {
            if (meterDemigod == null || demigodMeters == null)
            {
                return;
            }

            // Reads the demigod's own owner rather than CustomUI.Owner.
            Player player = meterDemigod.Owner;
            SE_Demigod statusEffect = meterDemigod.DemigodStatusEffect;
            if (player == null || statusEffect == null)
            {
                return;
            }

            // For example, a demigod with 40 of 100 energy shows "Name » Energy: 40/100".
            energyText.text = string.Format("{0} » {1}: {2}/{3}", GetDemigodDisplayName(meterDemigod.DemigodName), Translate("$ui_energy", "Energy"), statusEffect.Energy, SE_Demigod.GetMaxEnergy(player));

            // Abilities are given after the meters are built, and may change later.
            if (meterDemigod.Abilities != null && (abilityTexts.Count != meterDemigod.Abilities.Count || meterDemigod.Abilities.Values.Any(x => !abilityTexts.ContainsKey(x))))
            {
                // Rebuilds when the counts differ or any ability lacks a row. For example, two
                // rows with both abilities replaced by new objects still fail ContainsKey, so the
                // rows are rebuilt.
                foreach (Text text in abilityTexts.Values)
                {
                    // Hidden before the deferred Destroy so that old and new rows never show
                    // together.
                    text.gameObject.SetActive(false);
                    Object.Destroy(text.gameObject);
                }
                abilityTexts.Clear();
                foreach (DemigodAbility ability in meterDemigod.Abilities.Values)
                {
                    // Only neck and minion abilities have prefabs; the others get a blank object
                    // from NewMeter.
                    GameObject prefab = ability is AbilityNeck ? Resources.UiNeckMeter : ability is AbilityMinions ? Resources.UiSkeletonMeter : null;
                    abilityTexts.Add(ability, NewMeter(ability.ClassName, prefab, demigodMeters.transform));
                }
            }

            foreach (KeyValuePair<DemigodAbility, Text> pair in abilityTexts)
            {
                // The texts are rewritten every frame, so cooldowns and counters stay current.
                pair.Value.text = GetAbilityMeterText(pair.Key, player);
            }
        }

        /// <summary>
        /// Clears all meter state; it also works when nothing has been built.
        /// </summary>
        public static void RemoveMeters()
        {
            if (demigodMeters != null)
            {
                demigodMeters.SetActive(false);
                // Destroying the parent also destroys the energy and ability Text objects under
                // it.
                Object.Destroy(demigodMeters);
            }
            demigodMeters = null;
            energyText = null;
            meterDemigod = null;
            abilityTexts.Clear();
        }

        /// <summary>
        /// Adds an entry per demigod to the compendium, once each.
        /// </summary>
        public static void UpdateLore(List<TextsDialog.TextInfo> texts)
        {
            // A null setting counts as enabled.
            if (texts == null || Demigod.DemigodDefaults == null || (AddLoreToCompendium != null && !AddLoreToCompendium.Value))
            {
                return;
            }

            foreach (DemigodDefaults defaults in Demigod.DemigodDefaults.Where(x => !x.Hidden))
            {
                string topic = GetDemigodDisplayName(defaults.Name);
                // Matches on the display name, so later calls add nothing. A topic with the same
                // name from elsewhere also blocks the entry.
                if (!texts.Any(x => x.m_topic == topic))
                {
                    // A null fallback lets a missing lore entry fall back to the tooltip text.
                    string lore = Translate($"$demigod_{defaults.Name.ToLowerInvariant()}_lore", null);
                    texts.Add(new TextsDialog.TextInfo(topic, lore ?? GetDemigodTooltip(defaults)));
                }
            }
        }

        private static void PickDemigod(DemigodDefaults defaults)
        {
            // The menu closes even when the pick goes no further.
            RunestoneMenuClose();
            Player player = Player.m_localPlayer;
            // A dead player picks nothing, and no runestone is taken.
            if (player == null || player.IsDead())
            {
                return;
            }

            if (Configs.RunestoneConsumable.Value)
            {
                Inventory inventory = player.GetInventory();
                // Takes the first matching item; if there is none, the pick still goes ahead.
                ItemDrop.ItemData runestone = inventory.GetAllItems().FirstOrDefault(x => x.m_shared.m_name == "$item_demigodrunestone");
                if (runestone != null)
                {
                    inventory.RemoveOneItem(runestone);
                }
            }

            // A demigod already held is revoked softly, and its component goes at once (not at the
            // end of the frame), so that the new one is set up in its place right away.
            string previousInfusedDemigodName = null;
            if (Helper.TryGetDemigod(player, out Demigod current))
            {
                // The name is kept only if the old demigod had infused abilities, and
                // KeepInfusedAbilities receives it after the new demigod is set up.
                if (current.DynamicAttributes != null && current.DynamicAttributes.ContainsKey(typeof(AttributeInfusedAbilities)))
                {
                    previousInfusedDemigodName = current.DemigodName;
                }
                Demigod.RevokeDemigod(player, true);
                Object.DestroyImmediate(current);
            }

            Demigod demigod = Demigod.SetupDemigod(player, defaults);
            // SetupDemigod can return null, and then nothing is carried over.
            if (demigod != null)
            {
                Demigod.KeepInfusedAbilities(previousInfusedDemigodName, demigod);
            }
        }

        private static string GetAbilityMeterText(DemigodAbility ability, Player player)
        {
            StringBuilder builder = new StringBuilder(ability.DisplayName);
            // The hotkey part is left out only when the setting is false.
            if (ShowAbilityHotkeys == null || ShowAbilityHotkeys.Value)
            {
                builder.Append(" (").Append(ability.GetInputTooltip()).Append(")");
            }
            builder.Append(": ");

            // The cooldown is the status effect whose hash comes from ClassName plus "Cooldown";
            // for example, a ClassName of "Abc" looks up "AbcCooldown".
            StatusEffect cooldown = player.GetSEMan().GetStatusEffect((ability.ClassName + "Cooldown").GetStableHashCode());
            // Active takes precedence over a running cooldown, and no cooldown means ready.
            if (ability.IsActive)
            {
                builder.Append(Translate("$ui_ability_active", "active"));
            }
            else if (cooldown != null)
            {
                // CeilToInt rounds up, so 2.1 seconds left shows as 3 and the last fraction shows
                // as 1, not 0.
                builder.Append(Helper.SafeFormat(Translate("$ui_ability_cooldown", "cooldown {0}s"), Mathf.CeilToInt(cooldown.GetRemaningTime())));
            }
            else
            {
                builder.Append(Translate("$ui_ability_ready", "ready"));
            }

            // For example, a neck ability reads "Name (key): ready (2/3, activity)", and a minion
            // ability adds only the count.
            if (ability is AbilityNeck abilityNeck)
            {
                builder.Append(string.Format(" ({0}/{1}, {2})", abilityNeck.GetActiveNecks(), abilityNeck.GetMaxNecks(), abilityNeck.GetCurrentActivityText()));
            }
            else if (ability is AbilityMinions abilityMinions)
            {
                builder.Append(string.Format(" ({0}/{1})", abilityMinions.GetActiveSkeletons(), abilityMinions.GetMaxSkeletons()));
            }
            return builder.ToString();
        }

        private static string GetDemigodDisplayName(string name)
        {
            // For example, "Abc" looks up "$demigod_abc_name"; the raw name is used when there is
            // no translation.
            return Translate($"$demigod_{name.ToLowerInvariant()}_name", name);
        }

        /// <summary>
        /// The demigod's description, its abilities with their inputs and descriptions, and its
        /// attributes with their descriptions.
        /// </summary>
        private static string GetDemigodTooltip(DemigodDefaults defaults)
        {
            StringBuilder builder = new StringBuilder();
            // A null fallback means a missing description is skipped instead of printed.
            string description = Translate($"$demigod_{defaults.Name.ToLowerInvariant()}_description", null);
            if (description != null)
            {
                builder.AppendLine(description);
            }
            if (defaults.DefaultAbilities != null)
            {
                foreach (DemigodAbility ability in defaults.DefaultAbilities)
                {
                    builder.Append(ability.DisplayName).Append(" » ").AppendLine(ability.GetInputTooltip());
                    builder.AppendLine(ability.GetTooltip());
                    string infused = ability.GetInfusedTooltip();
                    // The infused line appears only when the ability returns one.
                    if (infused != null)
                    {
                        builder.AppendLine(infused);
                    }
                }
            }
            // The heading appears only when there is at least one attribute.
            if (defaults.DefaultAttributes != null && defaults.DefaultAttributes.Count > 0)
            {
                builder.Append(Translate("$ui_attributes", "Attributes")).AppendLine(":");
                foreach (DemigodAttribute attribute in defaults.DefaultAttributes)
                {
                    builder.Append(attribute.DisplayName).Append(" » ").AppendLine(attribute.GetTooltip());
                }
            }
            // TrimEnd drops the newline left by the last AppendLine; a demigod with nothing to
            // show yields an empty string.
            return builder.ToString().TrimEnd();
        }

        /// <summary>
        /// A missing word comes back from the localization in brackets; then the fallback is used.
        /// </summary>
        private static string Translate(string token, string fallback)
        {
            string translation = NorseDemigods.Localization.TryTranslate(token);
            // For example, "[abc]" or an empty result gives the fallback. The fallback can be
            // null, which callers use to detect a missing entry.
            return string.IsNullOrEmpty(translation) || (translation.StartsWith("[") && translation.EndsWith("]")) ? fallback : translation;
        }

        private static GameObject NewObject(string name, Transform parent)
        {
            GameObject gameObject = new GameObject(name);
            // Passing false for worldPositionStays keeps the local layout instead of the world
            // position.
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        private static Text NewText(string name, Transform parent, string text)
        {
            Text component = NewObject(name, parent).AddComponent<Text>();
            component.text = text;
            return component;
        }

        private static Button NewButton(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick)
        {
            GameObject gameObject = NewObject(name, parent);
            // The Image gives the button a graphic to show and click.
            gameObject.AddComponent<Image>();
            Button button = gameObject.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            NewText("Label", gameObject.transform, label);
            return button;
        }

        /// <summary>
        /// A meter from its UI prefab (or a blank object without one), with the Text it shows.
        /// </summary>
        private static Text NewMeter(string name, GameObject prefab, Transform parent)
        {
            // The copy is made directly under the parent, with local values kept.
            GameObject meter = prefab != null ? Object.Instantiate(prefab, parent, false) : NewObject(name, parent);
            meter.name = name;
            Text text = meter.GetComponentInChildren<Text>();
            // Uses the first Text on an active object in the meter or its children; otherwise it
            // adds one to the meter itself.
            return text != null ? text : meter.AddComponent<Text>();
        }
    }
}
