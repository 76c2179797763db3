/*
 * Grants a spirit damage bonus, flat max eitr and an eitr regeneration bonus, all of which drop to
 * zero while the owner wears any heavy armor, as counted by Helper.PlayerWearingHeavyArmorCount.
 * Every getter repeats the armor check, so the values follow equipment changes without cached
 * state. GetStatusTooltip shows the current effective values, plus a translated notice when armor
 * suppresses them.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    public class AttributePurity : DemigodAttribute
    {
        private static ConfigEntry<int> BonusDamageSpirit;
        private static ConfigEntry<int> BonusMaxEitr;
        private static ConfigEntry<int> EitrRegenerationBonus;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusDamageSpirit = config.Bind(category, Configs.GenerateConfigKey("BonusDamageSpirit", "%"), 50,
                new ConfigDescription("Additional damage, as a percentage, added to spirit when not wearing any heavy armor. A value of '50%' on an attack that inflicts 20 spirit damage would result in an increase to 30 spirit damage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            // This entry is a flat eitr amount, hence no percent unit in its key.
            BonusMaxEitr = config.Bind(category, Configs.GenerateConfigKey("BonusMaxEitr"), 25,
                new ConfigDescription("Determines the increased amount to the base eitr when not wearing any heavy armor.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            EitrRegenerationBonus = config.Bind(category, Configs.GenerateConfigKey("EitrRegenerationBonus", "%"), 50,
                new ConfigDescription("Bonus, as a percentage, to eitr regeneration when not wearing any heavy armor.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributePurity()
        {
        }

        public AttributePurity(object properties) : base(properties)
        {
        }

        public AttributePurity(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Shows the configured values regardless of armor. Only spirit damage is scaled by the
            // damage modifier.
            return Helper.SafeFormat(base.GetTooltip(),
                BonusDamageSpirit.Value * Helper.GetDamageModifier(),
                BonusMaxEitr.Value,
                EitrRegenerationBonus.Value);
        }

        public override string GetStatusTooltip()
        {
            // Passes the effective values: spirit as a percentage (0.5 becomes 50), regeneration
            // rounded to a whole number, and an empty string when no heavy armor is worn, which
            // leaves the notice placeholder blank.
            return Helper.SafeFormat(base.GetStatusTooltip(),
                GetBonusDamageFactorSpirit() * 100f,
                GetBonusMaxEitr(),
                (GetEitrRegenerationBonus() * 100).ToString("0"),
                Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty);
        }

        public float GetBonusMaxEitr()
        {
            if (Helper.PlayerWearingHeavyArmorCount(Owner) > 0)
            {
                return 0;
            }

            return BonusMaxEitr.Value;
        }

        public float GetEitrRegenerationBonus()
        {
            if (Helper.PlayerWearingHeavyArmorCount(Owner) > 0)
            {
                return 0;
            }

            return EitrRegenerationBonus.Value / 100f;
        }

        /// <summary>
        /// Armor zeroes the factor before the damage modifier is applied. Without armor, 50 gives
        /// 0.5 times the modifier.
        /// </summary>
        public float GetBonusDamageFactorSpirit()
        {
            return (Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? 0 : BonusDamageSpirit.Value / 100f) * Helper.GetDamageModifier();
        }
    }
}
