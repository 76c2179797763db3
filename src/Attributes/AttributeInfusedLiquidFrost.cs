/*
 * Supplies two percentage-based multipliers, one for flat ability and attribute damage and one for
 * healing, each bound from an admin-only setting. Both are recomputed from the setting on every
 * call.
 */
using BepInEx.Configuration;
using System;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedLiquidFrost : DemigodAttribute
    {
        #region Config

        private static ConfigEntry<int> BonusDamage;
        private static ConfigEntry<int> BonusHealing;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Both settings are clamped to 0..500, so the multipliers below range from 1 to 6.
            BonusDamage = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDamage), "%"), 20, new ConfigDescription("Bonus to flat ability and attribute damage, as a percentage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusHealing = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusHealing), "%"), 20, new ConfigDescription("Bonus to flat ability and attribute healing, as a percentage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion

        public AttributeInfusedLiquidFrost() { }
        public AttributeInfusedLiquidFrost(object properties) : base(properties) { }
        public AttributeInfusedLiquidFrost(Player owner, Demigod demigod, object properties = null) : base(owner, demigod, properties) { }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), BonusDamage.Value, BonusHealing.Value);
        }

        public float GetDamageModifier()
        {
            // The default of 20 yields 1 + 0.2 = 1.2, and a setting of 0 leaves damage unchanged
            // at 1.
            return 1.0f + BonusDamage.Value / 100.0f;
        }

        public float GetHealingModifier()
        {
            // Same shape as the damage modifier, but fed by the separate healing setting.
            return 1.0f + BonusHealing.Value / 100.0f;
        }
    }
}
