/*
 * Boosts summoned creatures through two multipliers, one for damage and one for maximum health.
 * Each is derived from an admin-only percentage setting.
 */
using BepInEx.Configuration;
using System;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedMorgenHeart : DemigodAttribute
    {
        #region Config

        /// <summary>
        /// Both fields stay null until SetupConfigs binds them, and the getters and the tooltip
        /// assume binding has already happened.
        /// </summary>
        private static ConfigEntry<int> BonusDamage;
        private static ConfigEntry<int> BonusHealth;

        #endregion

        public AttributeInfusedMorgenHeart() { }
        public AttributeInfusedMorgenHeart(object properties) : base(properties) { }
        public AttributeInfusedMorgenHeart(Player owner, Demigod demigod, object properties = null) : base(owner, demigod, properties) { }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusDamage = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDamage), "%"), 20, new ConfigDescription("Bonus summoned creature damage, as a percentage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusHealth = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusHealth), "%"), 25, new ConfigDescription("Bonus summoned creature max health, as a percentage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), BonusDamage.Value, BonusHealth.Value);
        }

        public float GetHealthModifier()
        {
            // The default of 25 yields 1 + 0.25 = 1.25. The range 0..500 keeps the result between
            // 1 and 6.
            return 1.0f + BonusHealth.Value / 100.0f;
        }

        public float GetDamageModifier()
        {
            // The default of 20 yields 1.2, and 0 yields exactly 1.
            return 1.0f + BonusDamage.Value / 100.0f;
        }
    }
}
