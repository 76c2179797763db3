/*
 * Provides a heavier strength attribute: carry weight for each demigod skill level, extra chop and
 * mine damage, less stamina drain from attacking, and a share of equipment movement penalty that
 * is ignored. The config entries are static and shared by every instance. The getters convert them
 * on each call, and the status tooltip reads the owner's current skill level.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeTitanStrength : DemigodAttribute
    {
        private static ConfigEntry<float> BonusCarryWeightPerLevel;
        private static ConfigEntry<int> BonusChopDamage;
        private static ConfigEntry<int> BonusMineDamage;
        private static ConfigEntry<int> MaxMovementPenaltyIgnored;
        private static ConfigEntry<int> StaminaDrainModifierFromAttacking;

        public AttributeTitanStrength()
        {
        }

        public AttributeTitanStrength(object properties) : base(properties)
        {
        }

        public AttributeTitanStrength(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // The placeholders are, in order: ignored penalty, carry weight per level, chop bonus,
            // mine bonus, and the attack stamina setting shown as 100 minus its value.
            return Helper.SafeFormat(base.GetTooltip(), MaxMovementPenaltyIgnored.Value, BonusCarryWeightPerLevel.Value, BonusChopDamage.Value, BonusMineDamage.Value, 100 - StaminaDrainModifierFromAttacking.Value);
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), this.GetExtraCarryWeight().ToString("0"));
        }

        public float GetDamageToTreesFactor()
        {
            // 75% gives a factor of 1.75 on damage to trees.
            return 1.0f + BonusChopDamage.Value / 100.0f;
        }

        public float GetDamageToOresFactor()
        {
            // 50% gives a factor of 1.5 on damage to ores.
            return 1.0f + BonusMineDamage.Value / 100.0f;
        }

        public float GetExtraCarryWeight(float skillLevel)
        {
            // Floors both the level and the product: 3 per level at level 42.7 gives 126.
            return Mathf.Floor(BonusCarryWeightPerLevel.Value * Mathf.Floor(skillLevel));
        }

        public float GetExtraCarryWeight()
        {
            return GetExtraCarryWeight(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetUpdatedMovementModifier(float originalMovementModifier)
        {
            // Penalties are negative values here. For example, -0.35 with 30% ignored becomes
            // -0.05, while -0.2 would rise to 0.1 and is capped at 0, so an ignored penalty never
            // turns into a speed bonus.
            return Mathf.Min(originalMovementModifier + MaxMovementPenaltyIgnored.Value / 100.0f, 0);
        }

        public float GetStaminaDrainReductionFromAttacking()
        {
            // Returns one minus the setting: the default 70 gives 0.3, and 100 gives 0.
            return 1.0f - (StaminaDrainModifierFromAttacking.Value / 100.0f);
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusCarryWeightPerLevel = config.Bind(category, Configs.GenerateConfigKey("BonusCarryWeightPerLevel"), 3f, new ConfigDescription("Additional weight capacity per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BonusChopDamage = config.Bind(category, Configs.GenerateConfigKey("BonusChopDamage", "%"), 75, new ConfigDescription("Additional damage, as a percentage, caused to trees with an axe.", new AcceptableValueRange<int>(0, 500), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BonusMineDamage = config.Bind(category, Configs.GenerateConfigKey("BonusMineDamage", "%"), 50, new ConfigDescription("Additional damage, as a percentage, caused to ores with a pickaxe.", new AcceptableValueRange<int>(0, 500), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            MaxMovementPenaltyIgnored = config.Bind(category, Configs.GenerateConfigKey("MaxMovementPenaltyIgnored", "%"), 30, new ConfigDescription("Maximum movement penalty ignored. A value of '20%' would mean that any equipment worn with a total movement penalty of 20% (e.g. 10% from armor, 5% from weapon and 5% from shield) will not slow down the player. Anything surpassing the 20% will slow down the player by the difference (e.g. 10% from armor, 5% from weapon and 20% from shield will result in a 15% movement penalty - i.e. 35% - 20% = 15%).", new AcceptableValueRange<int>(0, 100), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            StaminaDrainModifierFromAttacking = config.Bind(category, Configs.GenerateConfigKey("StaminaDrainModifierFromAttacking", "%"), 70, new ConfigDescription("Multiplies the stamina drain rate from attacking by this value as a percentage.", new AcceptableValueRange<int>(0, 100), new object[] { Configs.IsAdminOnlyAndAdvanced }));
        }
    }
}
