/*
 * Holds the configurable bonuses of one demigod attribute and turns them into numbers for tooltips
 * and gameplay. These are extra carry weight from the demigod skill level, a melee damage bonus
 * scaled by unspent energy, multipliers for chopping trees and mining ores, and a cap on how much
 * equipment movement penalty is ignored. The settings live in static config entries shared by
 * every instance, so SetupConfigs must have bound them before any getter or tooltip reads a Value.
 */
using BepInEx.Configuration;
using UnityEngine;
using System.Linq;

namespace NorseDemigods.Attributes
{
    public class AttributeBearStrength : DemigodAttribute
    {
        private static ConfigEntry<float> BonusCarryWeightPerLevel;
        private static ConfigEntry<int> BonusChopDamage;
        private static ConfigEntry<int> BonusMeleeDamageOnFullEnergy;
        private static ConfigEntry<int> BonusMineDamage;
        private static ConfigEntry<int> MaxMovementPenaltyIgnored;

        /// <summary>
        /// Binds each setting under the given category. The ranges keep percentages non-negative
        /// and the ignored movement penalty at no more than 100%.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusCarryWeightPerLevel = config.Bind(category, Configs.GenerateConfigKey("BonusCarryWeightPerLevel"), 2f, new ConfigDescription("Additional weight capacity per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            BonusChopDamage = config.Bind(category, Configs.GenerateConfigKey("BonusChopDamage", "%"), 50, new ConfigDescription("Additional damage, as a percentage, caused to trees with an axe.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusMeleeDamageOnFullEnergy = config.Bind(category, Configs.GenerateConfigKey("BonusMeleeDamageOnFullEnergy", "%"), 5, new ConfigDescription("Additional damage as blunt, as a percentage, inflicted with a melee weapon (except for knives and claws) proportionally applied to every unspent energy point. A value of '10%' would translate into 10% additional damage when your energy is full (e.g. 5 points available out of a maximum of 5), or 4% on 2 available energy points out of 5.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusMineDamage = config.Bind(category, Configs.GenerateConfigKey("BonusMineDamage", "%"), 25, new ConfigDescription("Additional damage, as a percentage, caused to ores with a pickaxe.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            MaxMovementPenaltyIgnored = config.Bind(category, Configs.GenerateConfigKey("MaxMovementPenaltyIgnored", "%"), 25, new ConfigDescription("Maximum movement penalty ignored. A value of '20%' would mean that any equipment worn with a total movement penalty of 20% (e.g. 10% from armor, 5% from weapon and 5% from shield) will not slow down the player. Anything surpassing the 20% will slow down the player by the difference (e.g. 10% from armor, 5% from weapon and 20% from shield will result in a 15% movement penalty - i.e. 35% - 20% = 15%).", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeBearStrength()
        {
        }

        public AttributeBearStrength(object properties) : base(properties)
        {
        }

        public AttributeBearStrength(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        /// <summary>
        /// The values are passed by position, so their order must match the placeholders of the
        /// base tooltip text. The melee figure is scaled by the same damage modifier that
        /// GetBonusDamageFactor applies.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                MaxMovementPenaltyIgnored.Value,
                BonusCarryWeightPerLevel.Value,
                BonusMeleeDamageOnFullEnergy.Value * Helper.GetDamageModifier(),
                BonusChopDamage.Value,
                BonusMineDamage.Value
            );
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetExtraCarryWeight().ToString("0"));
        }

        /// <summary>
        /// Returns an additive fraction: the percentage over 100, times the share of energy left,
        /// times the damage modifier. With 5%, 2 of 5 energy gives 0.05 × 0.4 = 0.02 before the
        /// modifier. A maxEnergy of zero or less yields 0 instead of dividing by zero.
        /// </summary>
        public float GetBonusDamageFactor(float energy, float maxEnergy)
        {
            return ((maxEnergy > 0 ? (BonusMeleeDamageOnFullEnergy.Value / 100f) * (energy / maxEnergy) : 0)) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactor(SE_Demigod demigodStatusEffect)
        {
            return GetBonusDamageFactor((float)demigodStatusEffect.Energy, (float)SE_Demigod.GetMaxEnergy(demigodStatusEffect.Owner));
        }

        /// <summary>
        /// Returns a multiplier rather than a bonus, so the default 50 gives 1.5.
        /// </summary>
        public float GetDamageToTreesFactor()
        {
            return (BonusChopDamage.Value / 100f) + 1;
        }

        public float GetDamageToOresFactor()
        {
            return (BonusMineDamage.Value / 100f) + 1;
        }

        /// <summary>
        /// Both the skill level and the product are floored, so a per-level bonus of 1.5 at skill
        /// 7.9 gives floor(1.5 × 7) = 10.
        /// </summary>
        public float GetExtraCarryWeight(float skillLevel)
        {
            return Mathf.Floor(BonusCarryWeightPerLevel.Value * Mathf.Floor(skillLevel));
        }

        public float GetExtraCarryWeight()
        {
            return GetExtraCarryWeight(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Penalties are negative modifiers. The ignored share is added and the result capped at
        /// zero, so -0.35 with 25 ignored becomes -0.10, while -0.10 becomes 0 rather than a speed
        /// bonus.
        /// </summary>
        public float GetUpdatedMovementModifier(float originalMovementModifier)
        {
            return Mathf.Min(originalMovementModifier + (MaxMovementPenaltyIgnored.Value / 100f), 0f);
        }
    }
}
