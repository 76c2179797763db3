/*
 * A stackable attribute that shortens the passive energy regeneration period by a fixed percentage
 * per level, with the multiplier floored at 0.1. The status tooltip turns that same multiplier
 * into a reduction percentage and into the resulting period in seconds, using the global
 * regeneration setting.
 */
using BepInEx.Configuration;
using System;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedLeatherScraps : DemigodAttribute, ILevelableAttribute
    {
        private static ConfigEntry<int> EnergyRegTimeReductionPerLevel;
        private static ConfigEntry<int> MaxLevel;

        /// <summary>
        /// The number of stacks held; nothing here clamps it to AttributeMaxLevel.
        /// </summary>
        public int AttributeLevel { get; set; }
        public int AttributeMaxLevel { get => MaxLevel.Value; }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            EnergyRegTimeReductionPerLevel = config.Bind(category, Configs.GenerateConfigKey("EnergyRegTimeReductionPerLevel", "%"), 10, new ConfigDescription("Determines the reduction, as a percentage, per level, to the time period required to passively regenerate one energy point. A value of '10%' for a default time period of 1 energy / 10 seconds would change that period to 9 seconds at level 1, or 8 seconds at level 2.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            MaxLevel = config.Bind(category, Configs.GenerateConfigKey("MaxLevel"), 5, new ConfigDescription("Determines how many times the item providing this attribute can be consumed, stacking the consumption effects.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeInfusedLeatherScraps()
        {
        }

        public AttributeInfusedLeatherScraps(object properties) : base(properties)
        {
        }

        public AttributeInfusedLeatherScraps(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                EnergyRegTimeReductionPerLevel.Value,
                AttributeLevel,
                MaxLevel.Value
            );
        }

        /// <summary>
        /// With 10% at level 2 the multiplier is 0.8, shown as a 20 reduction and, for a 10-second
        /// period, as 8.0 seconds.
        /// </summary>
        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(
                base.GetStatusTooltip(),
                ((1 - GetEnergyRegenerationPeriodModifier()) * 100f).ToString("0"),
                (Configs.EnergyRegenerationPeriod.Value * GetEnergyRegenerationPeriodModifier()).ToString("0.0")
            );
        }

        public float GetEnergyRegenerationPeriodModifier()
        {
            // The floor keeps the period from reaching zero or going negative. For example, 20% at
            // level 5 would give 0, so 0.1 is returned and a 10-second period becomes 1 second.
            return Mathf.Max(1f - ((EnergyRegTimeReductionPerLevel.Value / 100f)) * AttributeLevel, 0.1f);
        }

        public int GetMaxLevel()
        {
            return AttributeMaxLevel;
        }
    }
}
