/*
 * Grants stamina bonuses from admin-only config: flat extra stamina, a regeneration multiplier,
 * reduced stamina drain when attacking, and a shorter delay before regeneration starts. Only the
 * delay is written onto the player directly, at spawn; the getters return factors for callers to
 * apply. All values come from static config entries, so every instance reports the same numbers.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    public class AttributeEagleEndurance : DemigodAttribute
    {
        private static ConfigEntry<int> BonusStamina;
        private static ConfigEntry<int> StaminaDrainModifierFromAttacking;
        private static ConfigEntry<int> StaminaRegeneration;
        private static ConfigEntry<float> StaminaRegenerationDelay;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            Attributes.AttributeEagleEndurance.BonusStamina = config.Bind(category, Configs.GenerateConfigKey("BonusStamina"), 25, new ConfigDescription("Determines the amount of additional stamina granted to the player, regardless of any consumed food or other factors.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeEagleEndurance.StaminaDrainModifierFromAttacking = config.Bind(category, Configs.GenerateConfigKey("StaminaDrainModifierFromAttacking", "%"), 80, new ConfigDescription("Multiplies the stamina drain rate from attacking by this value as a percentage.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeEagleEndurance.StaminaRegeneration = config.Bind(category, Configs.GenerateConfigKey("StaminaRegeneration", "%"), 125, new ConfigDescription("Determines the stamina regeneration rate as a percentage. Game default value = 100%.", new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeEagleEndurance.StaminaRegenerationDelay = config.Bind(category, Configs.GenerateConfigKey("StaminaRegenerationDelay", "seconds"), 0.5f, new ConfigDescription("Determines how many seconds it takes to start regenerating stamina after an action that consumes stamina. Default game value = 1.0.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeEagleEndurance() : base() { }
        public AttributeEagleEndurance(object properties) : base(properties) { }
        public AttributeEagleEndurance(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        /// <summary>
        /// Shows changes relative to the default: regeneration 125 is shown as 25 and an attack
        /// drain of 80 as 20.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                Attributes.AttributeEagleEndurance.BonusStamina.Value,
                Attributes.AttributeEagleEndurance.StaminaRegeneration.Value - 100,
                100 - Attributes.AttributeEagleEndurance.StaminaDrainModifierFromAttacking.Value
            );
        }

        /// <summary>
        /// Only lowers the delay. A setting of 0.5 is applied, while 1.5 leaves the player's
        /// current delay untouched.
        /// </summary>
        public override void OnPlayerSpawned()
        {
            // Must be assigned on spawn to be effective.
            if (Attributes.AttributeEagleEndurance.StaminaRegenerationDelay.Value < 1)
                this.Owner.m_staminaRegenDelay = Attributes.AttributeEagleEndurance.StaminaRegenerationDelay.Value;

            base.OnPlayerSpawned();
        }

        public float GetBonusStamina()
        {
            return Attributes.AttributeEagleEndurance.BonusStamina.Value;
        }

        /// <summary>
        /// 125 gives 1.25; 100 gives 1.0, no change.
        /// </summary>
        public float GetStaminaRegenerationModifier()
        {
            return Attributes.AttributeEagleEndurance.StaminaRegeneration.Value / 100.0f;
        }

        /// <summary>
        /// Returns the share of drain removed: 80 gives 0.2, 100 gives 0, and 0 gives 1, meaning no
        /// drain.
        /// </summary>
        public float GetStaminaDrainReductionFromAttacking()
        {
            return 1.0f - (Attributes.AttributeEagleEndurance.StaminaDrainModifierFromAttacking.Value / 100.0f);
        }
    }
}
