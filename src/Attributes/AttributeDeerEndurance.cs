/*
 * Scales a player's stamina regeneration with the demigod skill and can shorten the delay before
 * regeneration starts. Three admin-only config entries hold the rates at skill zero and at maximum
 * skill, plus the delay. The modifier linearly interpolates between the two rates using the
 * owner's current skill level, and both tooltips format these values into the base-class text.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeDeerEndurance : DemigodAttribute
    {
        /// <summary>
        /// Percentages where 100 means the game's own rate; .Value is read on every modifier
        /// computation rather than cached.
        /// </summary>
        private static ConfigEntry<int> StaminaRegenerationAtBaseLevel;
        private static ConfigEntry<int> StaminaRegenerationAtMaxLevel;
        private static ConfigEntry<float> StaminaRegenerationDelay;

        /// <summary>
        /// Binds the three entries under the given category; the tooltip, spawn and modifier
        /// methods all read .Value from these static fields, so the entries must be bound before
        /// any of those run.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            StaminaRegenerationAtBaseLevel = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    nameof(StaminaRegenerationAtBaseLevel),
                    "%"),
                150,
                new ConfigDescription(
                    "Determines the stamina regeneration rate, as a percentage, at demigod skill level zero. Game default value = 100%.",
                    new AcceptableValueRange<int>(0, 1000),
                        Configs.IsAdminOnlyAndAdvanced));
            StaminaRegenerationAtMaxLevel = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    nameof(StaminaRegenerationAtMaxLevel),
                    "%"),
                200,
                new ConfigDescription(
                    "Determines the stamina regeneration rate, as a percentage, at the maximum demigod skill level. Game default value = 100%.",
                    new AcceptableValueRange<int>(0, 1000),
                        Configs.IsAdminOnlyAndAdvanced));
            StaminaRegenerationDelay = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    nameof(StaminaRegenerationDelay),
                    "seconds"),
                0.5f,
                new ConfigDescription(
                    "Determines how many seconds it takes to start regenerating stamina after an action that " +
                        "consumes stamina. Default game value = 1.0.",
                    new AcceptableValueRange<float>(0f, 10f),
                        Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeDeerEndurance()
        {
        }

        public AttributeDeerEndurance(object properties) : base(properties)
        {
        }

        public AttributeDeerEndurance(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                StaminaRegenerationAtBaseLevel.Value,
                StaminaRegenerationAtMaxLevel.Value);
        }

        public override string GetStatusTooltip()
        {
            // The "0%" format multiplies by 100, so a modifier of 1.75 shows as 175%.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetStaminaRegenerationModifier().ToString("0%"));
        }

        public override void OnPlayerSpawned()
        {
            // Only a delay shorter than one second is applied; configured values of 1.0 or more
            // leave the owner's current delay as it is.
            if (StaminaRegenerationDelay.Value < 1.0f)
            {
                Owner.m_staminaRegenDelay = StaminaRegenerationDelay.Value;
            }

            base.OnPlayerSpawned();
        }

        /// <summary>
        /// Linear interpolation over a 0–100 skill scale, returned as a multiplier: with the
        /// defaults 150 and 200 at skill 50, (150 + 50 × 0.5) / 100 = 1.75. Skill levels above 100
        /// extrapolate past the max rate.
        /// </summary>
        public float GetStaminaRegenerationModifier(float skillLevel)
        {
            return (StaminaRegenerationAtBaseLevel.Value + ((StaminaRegenerationAtMaxLevel.Value - StaminaRegenerationAtBaseLevel.Value) * (skillLevel / 100f))) / 100f;
        }

        public float GetStaminaRegenerationModifier()
        {
            // Uses the owner's current level in the mod's demigod skill, so the result follows the
            // skill as it rises.
            return GetStaminaRegenerationModifier(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
