/*
 * Holds the hunter demigod's ranged bonuses: poison bonus damage factors for arrows and spears, a
 * faster bow draw and crossbow reload while no heavy armor is worn, extra bow experience, a chance
 * to regain energy on arrow hits, and a multiplier for skin drops. All values come from static
 * admin-only config entries. The skin drop prefab list is parsed from a comma-separated setting at
 * bind time and again on every change. Other code pulls the factors through the getters and passes
 * weapon data through ModifyWeaponSharedData, so every number stays tied to the live config.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.Attributes {
    public class AttributeHunter : DemigodAttribute {
        private static ConfigEntry<int> BonusDamageArrows;
        private static ConfigEntry<int> BonusDamageSpears;
        private static ConfigEntry<int> BonusDrawSpeedBows;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<int> ReloadSpeedModifierCrossbows;
        private static ConfigEntry<int> SkillBowsXpModifier;
        private static ConfigEntry<string> SkinDropList;
        private static ConfigEntry<int> SkinDropMultiplier;

        /// <summary>
        /// Parsed form of SkinDropList, shared by all instances; GetSkinDropListPrefabs hands out
        /// this reference directly.
        /// </summary>
        private static List<string> SkinDropListPrefabs;

        private static void SetupConfigs(ConfigFile config, string category) {
            BonusDamageArrows = config.Bind<int>(category, Configs.GenerateConfigKey("BonusDamageArrows", unit: "%"), 20, new ConfigDescription("Additional damage, as a percentage, a bow will cause as poison damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '20%' on a bow and arrow with a total of 10 damage would result in a final damage of 12.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageSpears = config.Bind<int>(category, Configs.GenerateConfigKey("BonusDamageSpears", unit: "%"), 20, new ConfigDescription("Additional damage, as a percentage, spears will cause as poison damage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDrawSpeedBows = config.Bind<int>(category, Configs.GenerateConfigKey("BonusDrawSpeedBows", unit: "%"), 25, new ConfigDescription("Determines how much faster bows will be drawn when not wearing any heavy armor.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            EnergyRegenerationChance = config.Bind<int>(category, Configs.GenerateConfigKey("EnergyRegenerationChance", unit: "%"), 50, new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever successfully striking an enemy with an arrow.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            ReloadSpeedModifierCrossbows = config.Bind<int>(category, Configs.GenerateConfigKey("ReloadSpeedModifierCrossbows", unit: "%"), 70, new ConfigDescription("Modifier, as a percentage, to the reload speed of crossbows.", new AcceptableValueRange<int>(1, 200), Configs.IsAdminOnlyAndAdvanced));
            SkillBowsXpModifier = config.Bind<int>(category, Configs.GenerateConfigKey("SkillBowsXpModifier", unit: "%"), 200, new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.", new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));
            SkinDropList = config.Bind<string>(category, Configs.GenerateConfigKey("SkinDropList"), "LeatherScraps,DeerHide,WolfPelt,LoxPelt,ScaleHide,AskHide,FoxPelt_TW,BlackBearPelt_TW,RottenPelt_TW,GrizzlyBearPelt_TW", new ConfigDescription("Names of the prefabs separated by commas.", null, new ConfigurationManagerAttributes { IsAdminOnly = true, IsAdvanced = true, CustomDrawer = Configs.TextAreaDrawer }));
            SkinDropMultiplier = config.Bind<int>(category, Configs.GenerateConfigKey("SkinDropMultiplier"), 2, new ConfigDescription("Multiplies skin drops (e.g. leather, hide) by this number.", new AcceptableValueRange<int>(1, 3), Configs.IsAdminOnlyAndAdvanced));

            // Subscribing keeps the parsed list in step with later config edits. The direct call
            // parses the value just bound, so the list is filled before first use.
            SkinDropList.SettingChanged += SkinDropListSettingChanged;
            SkinDropListSettingChanged(null, null);
        }

        private static void SkinDropListSettingChanged(object sender, EventArgs e) {
            // Success and failure are only logged; the value left in SkinDropListPrefabs is
            // whatever StringToList assigns to its ref parameter.
            if(Helper.StringToList(SkinDropList.Value, ref SkinDropListPrefabs)) {
                Jotunn.Logger.LogInfo($"Config entry '{nameof(SkinDropList)}' for entity '{nameof(AttributeHunter)}' parsed successfully.");
            }
            else {
                Jotunn.Logger.LogError($"Could not parse config entry '{nameof(SkinDropList)}' for entity '{nameof(AttributeHunter)}'.");
            }
        }

        public AttributeHunter() { }

        public AttributeHunter(object properties) : base(properties) { }

        public AttributeHunter(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public override string GetTooltip() {
            // Localization strings at version 140 or later carry one more placeholder for the
            // crossbow reload value, so the argument order must match each format. The reload
            // value is shown as 100 minus the modifier, so the default 70 reads as 30.
            if (NorseDemigods.LocalizationVersion >= 140) {
                return Helper.SafeFormat(base.GetTooltip(), BonusDamageArrows.Value * Helper.GetDamageModifier(),
                    BonusDamageSpears.Value * Helper.GetDamageModifier(), BonusDrawSpeedBows.Value, 100 - ReloadSpeedModifierCrossbows.Value,
                    EnergyRegenerationChance.Value, SkinDropMultiplier.Value);
            }
            else {
                return Helper.SafeFormat(base.GetTooltip(), BonusDamageArrows.Value * Helper.GetDamageModifier(),
                    BonusDamageSpears.Value * Helper.GetDamageModifier(), BonusDrawSpeedBows.Value,
                    EnergyRegenerationChance.Value, SkinDropMultiplier.Value);
            }
        }

        public override string GetStatusTooltip() {
            if (NorseDemigods.LocalizationVersion >= 140) {
                // Factors are shown as whole percentages: a draw factor of 1.25 prints "125" and a
                // reload modifier of 0.7 prints "70".
                return Helper.SafeFormat(base.GetStatusTooltip(), (GetDrawSpeedFactor() * 100f).ToString("0"), (GetReloadSpeedModifier() * 100f).ToString("0"),
                    (Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : String.Empty));
            }
            else {
                return Helper.SafeFormat(base.GetStatusTooltip(), (GetDrawSpeedFactor() * 100f).ToString("0"),
                    (Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : String.Empty));
            }
        }

        public void OnProjectileHitEnemy() {
            // The roll is Random.Range(0, 1) ≤ chance/100, so 50 succeeds on rolls up to 0.5. The
            // explicit > 0 test stops a roll of exactly 0 from passing when the chance is zero. No
            // energy is granted while a draining ability is active.
            if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && UnityEngine.Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f) {
                Demigod.DemigodStatusEffect.AddEnergy(1);
            }
        }

        /// <summary>
        /// The reload time is always derived from the original data, so repeated calls don't
        /// compound. A 2 s reload at 70% becomes 1.4 s, and with heavy armor the modifier is 1,
        /// which restores the original.
        /// </summary>
        public void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData) {
            modifiedData.m_attack.m_reloadTime = originalData.m_attack.m_reloadTime * GetReloadSpeedModifier();
        }

        public float GetDrawSpeedFactor() {   
            if (Helper.PlayerWearingHeavyArmorCount(Owner) > 0) {
                return 1f;
            }

            // A 25% bonus yields a factor of 1.25; heavy armor returns the neutral factor 1.
            return (BonusDrawSpeedBows.Value / 100f) + 1f;
        }

        public float GetReloadSpeedModifier() {
            if (Helper.PlayerWearingHeavyArmorCount(Owner) > 0) {
                return 1f;
            }

            // 70 yields 0.7, a shorter reload time. The config range of 1 to 200 keeps this factor
            // above zero.
            return (ReloadSpeedModifierCrossbows.Value / 100f);
        }

        public float GetBonusDamageFactorArrows() {
            // A setting of 20 gives 0.2 times the global damage modifier, the same product the
            // tooltip shows as a percentage.
            return (BonusDamageArrows.Value / 100f) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorSpears() {
            return (BonusDamageSpears.Value / 100f) * Helper.GetDamageModifier();
        }

        public float GetSkillBowsExperienceModifier() {
            // 200 yields 2.0, which doubles bow experience; 0 removes it entirely.
            return SkillBowsXpModifier.Value / 100f;
        }

        public int GetSkinDropMultiplier() {
            return SkinDropMultiplier.Value;
        }

        public List<string> GetSkinDropListPrefabs() {
            return SkinDropListPrefabs;
        }
    }
}
