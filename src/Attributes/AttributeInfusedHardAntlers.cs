/*
 * A stackable attribute whose AttributeLevel holds the number of stacks, with the cap read from a
 * static config entry. Attack speed with melee weapons grows linearly with that level, and the
 * tooltips show both the per-level and the total figure.
 */
using BepInEx.Configuration;
using System;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedHardAntlers : DemigodAttribute, ILevelableAttribute
    {
        private static ConfigEntry<int> AttackSpeedIncreasePerLevel;
        private static ConfigEntry<int> MaxLevel;

        public int AttributeLevel { get; set; }
        /// <summary>
        /// Read live from config, so changing the setting changes the cap for existing instances.
        /// </summary>
        public int AttributeMaxLevel { get => MaxLevel.Value; }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AttackSpeedIncreasePerLevel = config.Bind(category, Configs.GenerateConfigKey("AttackSpeedIncreasePerLevel", "%"), 3, new ConfigDescription("Determines the increase, as a percentage, per level, to the attack speed with any melee weapon.", new AcceptableValueRange<int>(0, 10), Configs.IsAdminOnlyAndAdvanced));
            MaxLevel = config.Bind(category, Configs.GenerateConfigKey("MaxLevel"), 5, new ConfigDescription("Determines how many times the item providing this attribute can be consumed, stacking the consumption effects.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeInfusedHardAntlers()
        {
        }

        public AttributeInfusedHardAntlers(object properties) : base(properties)
        {
        }

        public AttributeInfusedHardAntlers(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                AttackSpeedIncreasePerLevel.Value * Helper.GetAttackSpeedModifier(),
                AttributeLevel,
                MaxLevel.Value
            );
        }

        /// <summary>
        /// Shows the total bonus: the per-level percentage times the modifier times the level, for
        /// example 3 × 4 = 12 before the modifier at level 4.
        /// </summary>
        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(
                base.GetStatusTooltip(),
                AttackSpeedIncreasePerLevel.Value * Helper.GetAttackSpeedModifier() * AttributeLevel
            );
        }

        /// <summary>
        /// Returns an additive fraction without the attack speed modifier that the tooltips apply,
        /// so 3% at level 4 gives 0.12. The level is not clamped against the maximum here.
        /// </summary>
        public float GetAttackSpeedIncreaseFactor()
        {
            return (AttackSpeedIncreasePerLevel.Value / 100f) * AttributeLevel;
        }

        public int GetMaxLevel()
        {
            return AttributeMaxLevel;
        }
    }
}
