/*
 * Provides a strength attribute that adds carry weight for each demigod skill level and extra
 * pickaxe damage to ores. The status tooltip asks for the owner's demigod skill level each time it
 * is built, so the weight it shows follows level changes. Both values come from static config
 * entries bound in SetupConfigs.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeSaiyanStrength : DemigodAttribute
    {
        private static ConfigEntry<float> BonusCarryWeightPerLevel;
        private static ConfigEntry<int> BonusMineDamage;

        public AttributeSaiyanStrength()
        {
        }

        public AttributeSaiyanStrength(object properties) : base(properties)
        {
        }

        public AttributeSaiyanStrength(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
             return Helper.SafeFormat(base.GetTooltip(), BonusCarryWeightPerLevel.Value, BonusMineDamage.Value);
        }

        public override string GetStatusTooltip()
        {
            // Rounds the extra weight to a whole number for display.
            return Helper.SafeFormat(base.GetStatusTooltip(), this.GetExtraCarryWeight().ToString("0"));
        }

        public float GetDamageToOresFactor()
        {
            // A 100% bonus doubles ore damage, giving a factor of 2.0.
            return 1.0f + BonusMineDamage.Value / 100.0f;
        }

        public float GetExtraCarryWeight(float skillLevel)
        {
            // Floors both the level and the product. For example, 3 per level at level 42.7 gives
            // 3 × 42 = 126, and 2.5 per level at level 15 gives 37.5, floored to 37.
            return Mathf.Floor(BonusCarryWeightPerLevel.Value * Mathf.Floor(skillLevel));
        }

        public float GetExtraCarryWeight()
        {
            // Uses the owner's current demigod skill level, fractional part included, and leaves
            // the flooring to the overload above.
            return GetExtraCarryWeight(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetUpdatedMovementModifier()
        {
            return 0.0f;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusCarryWeightPerLevel = config.Bind(category, Configs.GenerateConfigKey("BonusCarryWeightPerLevel"), 3f, new ConfigDescription("Additional weight capacity per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BonusMineDamage = config.Bind(category, Configs.GenerateConfigKey("BonusMineDamage", "%"), 100, new ConfigDescription("Additional damage, as a percentage, caused to ores with a pickaxe.", new AcceptableValueRange<int>(0, 500), new object[] { Configs.IsAdminOnlyAndAdvanced }));
        }
    }
}
