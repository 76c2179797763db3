/*
 * Gives bonuses to bows, crossbows, spears and skin drops. Static config percentages are turned by
 * getter methods into factors that other code reads: bonus damage fractions, bow draw factor,
 * crossbow reload multiplier, bow XP multiplier, and the skin drop multiplier and prefab list. The
 * draw and reload bonuses apply only while Helper.PlayerWearingHeavyArmorCount reports zero for
 * the owner; otherwise both return 1.0. A projectile hit on an enemy may grant one energy point by
 * chance. The skin prefab list is parsed at setup and again whenever the setting changes, into one
 * static list shared by all instances.
 */
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using static ItemDrop;
using static Skills;

namespace NorseDemigods.Attributes
{

    public class AttributeHunter : DemigodAttribute
    {
        private static ConfigEntry<int> BonusDamageArrows;
        private static ConfigEntry<int> BonusDamageSpears;
        private static ConfigEntry<int> BonusDrawSpeedBows;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<int> ReloadSpeedModifierCrossbows;
        private static ConfigEntry<int> SkillBowsXpModifier;
        private static ConfigEntry<string> SkinDropList;
        private static ConfigEntry<int> SkinDropMultiplier;
        private static List<string> SkinDropListPrefabs;

        /// <summary>
        /// Binds every shared entry. It then wires the skin list handler and calls it once
        /// directly, so the parsed list exists before any change event fires.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusDamageArrows", "%"), 20,
                new ConfigDescription("Additional damage, as a percentage, a bow will cause as poison damage (based on the total bow's or crossbow's base damage including the launched arrow). " +
                "A value of '20%' on a bow and arrow with a total of 10 damage would result in a final damage of 12.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusDamageSpears = config.Bind(category, Configs.GenerateConfigKey("BonusDamageSpears", "%"), 20,
                new ConfigDescription("Additional damage, as a percentage, spears will cause as poison damage.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusDrawSpeedBows = config.Bind(category, Configs.GenerateConfigKey("BonusDrawSpeedBows", "%"), 25,
                new ConfigDescription("Determines how much faster bows will be drawn when not wearing any heavy armor.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 50,
                new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever successfully striking an enemy with an arrow.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            ReloadSpeedModifierCrossbows = config.Bind(category, Configs.GenerateConfigKey("ReloadSpeedModifierCrossbows", "%"), 70,
                new ConfigDescription("Modifier, as a percentage, to the reload speed of crossbows.",
                new AcceptableValueRange<int>(1, 200), Configs.IsAdminOnlyAndAdvanced));

            SkillBowsXpModifier = config.Bind(category, Configs.GenerateConfigKey("SkillBowsXpModifier", "%"), 200,
                new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.",
                new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));

            SkinDropList = config.Bind(category, Configs.GenerateConfigKey("SkinDropList"), "LeatherScraps,DeerHide,WolfPelt,LoxPelt,ScaleHide,AskHide,FoxPelt_TW,BlackBearPelt_TW,RottenPelt_TW,GrizzlyBearPelt_TW",
                new ConfigDescription("Names of the prefabs separated by commas.", null,
                new ConfigurationManagerAttributes
                {
                    IsAdminOnly = true,
                    IsAdvanced = true,
                    CustomDrawer = Configs.TextAreaDrawer,
                }));

            SkinDropMultiplier = config.Bind(category, Configs.GenerateConfigKey("SkinDropMultiplier"), 2,
                new ConfigDescription("Multiplies skin drops (e.g. leather, hide) by this number.",
                new AcceptableValueRange<int>(1, 3), Configs.IsAdminOnlyAndAdvanced));

            SkinDropList.SettingChanged += SkinDropListSettingChanged;
            // Passing nulls is fine because the handler ignores both sender and arguments.
            SkinDropListSettingChanged(null, null);
        }

        private static void SkinDropListSettingChanged(object sender, EventArgs e)
        {
            // StringToList must assign its out parameter, so the shared list is replaced on both
            // success and failure; only the log message differs.
            if (Helper.StringToList(SkinDropList.Value, out SkinDropListPrefabs))
                Jotunn.Logger.LogInfo($"Config entry '{nameof(SkinDropList)}' for entity '{nameof(AttributeHunter)}' parsed successfully.");
            else
                Jotunn.Logger.LogError($"Could not parse config entry '{nameof(SkinDropList)}' for entity '{nameof(AttributeHunter)}'.");
        }

        public AttributeHunter()
        {
        }

        public AttributeHunter(object properties) :
            base(properties)
        {
        }

        public AttributeHunter(Player owner, Demigod demigod, object properties) :
            base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Localization strings at version 140 or later have an extra placeholder for the
            // crossbow reload bonus. It is shown as 100 minus the modifier, so the default 70
            // displays as 30. Argument order must match the localized placeholders.
            if (NorseDemigods.LocalizationVersion >= 140)
            {
                return Helper.SafeFormat(base.GetTooltip(),
                    BonusDamageArrows.Value * Helper.GetDamageModifier(),
                    BonusDamageSpears.Value * Helper.GetDamageModifier(),
                    BonusDrawSpeedBows.Value,
                    100 - ReloadSpeedModifierCrossbows.Value,
                    EnergyRegenerationChance.Value,
                    SkinDropMultiplier.Value);
            }

            // Older strings have no reload placeholder, so that argument is left out and the later
            // ones move up one position.
            return Helper.SafeFormat(base.GetTooltip(),
                BonusDamageArrows.Value * Helper.GetDamageModifier(),
                BonusDamageSpears.Value * Helper.GetDamageModifier(),
                BonusDrawSpeedBows.Value,
                EnergyRegenerationChance.Value,
                SkinDropMultiplier.Value);
        }


        public override string GetStatusTooltip()
        {
            if (NorseDemigods.LocalizationVersion >= 140)
            {
                // Current values as whole percentages: a draw factor of 1.25 shows "125" and a
                // reload modifier of 0.7 shows "70". The last argument is a translated heavy-armor
                // note, or empty when no heavy armor is worn.
                return Helper.SafeFormat(base.GetStatusTooltip(),
                    (GetDrawSpeedFactor() * 100.0f).ToString("0"), 
                    (GetReloadSpeedModifier() * 100.0f).ToString("0"),
                    Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty);
            }

            return Helper.SafeFormat(base.GetStatusTooltip(),
                    (GetDrawSpeedFactor() * 100.0f).ToString("0"),
                    Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty);
        }

        public void OnProjectileHitEnemy()
        {
            // A chance of 0 skips the roll entirely, and no energy is granted while any draining
            // ability is active. With 50 the roll passes when the random value is at most 0.5.
            if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && UnityEngine.Random.Range(0.0f, 1.0f) <= EnergyRegenerationChance.Value / 100.0f)
            {
                Demigod.DemigodStatusEffect.AddEnergy(1);
            }
        }

        public void ModifyWeaponSharedData(ItemData.SharedData modifiedData, in ItemData.SharedData originalData)
        {
            // The reload time is computed from originalData each call, so repeated calls do not
            // compound. For example, 2.0 s × 0.7 gives 1.4 s; with heavy armor the factor is 1.0
            // and the original time is kept.
            modifiedData.m_attack.m_reloadTime = originalData.m_attack.m_reloadTime * GetReloadSpeedModifier();
        }

        public float GetDrawSpeedFactor()
        {
            // 25 becomes a factor of 1.25. Any heavy armor piece resets it to 1.0.
            return Helper.PlayerWearingHeavyArmorCount(Owner) == 0 ? (BonusDrawSpeedBows.Value / 100.0f + 1.0f) : 1.0f;
        }

        public float GetReloadSpeedModifier()
        {
            // The config range is 1–200, so the multiplier is never 0. Values above 100 make the
            // reload longer, not shorter.
            return Helper.PlayerWearingHeavyArmorCount(Owner) == 0 ? (ReloadSpeedModifierCrossbows.Value / 100.0f) : 1.0f;
        }

        public float GetBonusDamageFactorArrows()
        {
            // Returns only the extra fraction, not a total multiplier: 20 with a damage modifier
            // of 1.0 gives 0.2.
            return (BonusDamageArrows.Value / 100.0f) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorSpears()
        {
            return (BonusDamageSpears.Value / 100.0f) * Helper.GetDamageModifier();
        }

        public float GetSkillBowsExperienceModifier()
        {
            // 200 becomes 2.0, which doubles the experience relative to the game default of 100.
            return SkillBowsXpModifier.Value / 100.0f;
        }

        public int GetSkinDropMultiplier()
        {
            // Held to 1–3 by the config range, so callers never get 0.
            return SkinDropMultiplier.Value;
        }

        public List<string> GetSkinDropListPrefabs()
        {
            // Returns the shared static list itself, not a copy. It is replaced whenever the
            // setting changes, so a reference held across a change becomes stale.
            return SkinDropListPrefabs;
        }
    }
}
