/*
 * Provides two axe bonuses from static config entries: a damage multiplier against trees and an
 * attack speed increase. Both are also shown in the tooltip.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    public class AttributeLumberjack : DemigodAttribute
    {
        private static ConfigEntry<int> BonusAttackSpeedAxes;
        private static ConfigEntry<int> BonusChopDamage;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusAttackSpeedAxes = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedAxes", "%"), 20, new ConfigDescription("Determines the increase, as a percentage, to the attack speed with an axe.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            BonusChopDamage = config.Bind(category, Configs.GenerateConfigKey("BonusChopDamage", "%"), 75, new ConfigDescription("Additional damage, as a percentage, caused to trees with an axe.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeLumberjack()
        {
        }

        public AttributeLumberjack(object properties) : base(properties)
        {
        }

        public AttributeLumberjack(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        /// <summary>
        /// The attack speed figure shown is scaled by the attack speed modifier, which
        /// GetAttackSpeedIncreaseFactor does not apply.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                BonusAttackSpeedAxes.Value * Helper.GetAttackSpeedModifier(),
                BonusChopDamage.Value
            );
        }

        /// <summary>
        /// Returns a multiplier, so the default 75 gives 1.75.
        /// </summary>
        public float GetDamageToTreesFactor()
        {
            return (BonusChopDamage.Value / 100f) + 1;
        }

        /// <summary>
        /// Unlike the tree factor, this is an additive fraction and not a multiplier: the default
        /// 20 gives 0.2, not 1.2.
        /// </summary>
        public float GetAttackSpeedIncreaseFactor()
        {
            return BonusAttackSpeedAxes.Value / 100f;
        }
    }
}
