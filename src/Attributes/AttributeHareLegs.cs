/*
 * Exposes jump, movement, stamina and jump-experience modifiers for the owner, each computed from
 * static config entries that SetupConfigs must bind before any getter or the tooltip reads them.
 * The class applies none of these itself; each getter turns a whole percentage into a different
 * form. The jump factor is a multiplier of one or more, movement speed is an additive fraction,
 * and the two stamina getters return the fraction removed rather than the fraction kept.
 */
namespace NorseDemigods.Attributes {
    using BepInEx.Configuration;
    using UnityEngine;

    // FAST MOVING LEGS - Jump higher, run faster.
    // ======================================================================= //
    public class AttributeHareLegs : DemigodAttribute {
        private static ConfigEntry<int>
            BonusJumpForce,
            BonusMovementSpeed,
            SkillJumpXpModifier,
            StaminaDrainModifierFromJumping,
            StaminaDrainModifierFromSprinting;

        // Empty constructor required for cloning to work.
        public AttributeHareLegs() {
        }

        public AttributeHareLegs(object properties) : base(properties) {
        }

        public AttributeHareLegs(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) {
        }

        /// <summary>
        /// Public flag with no initializer, so it starts false on every new instance, including
        /// those made through the empty constructor.
        /// </summary>
        public bool HasJustDoubleJumped;

        private static void SetupConfigs(ConfigFile config, string category) {
            BonusJumpForce = config.Bind(category, Configs.GenerateConfigKey("BonusJumpForce", "%"), 5,
                new ConfigDescription("Increase to the jump force as a percentage. The 'Jump' skill should increase the jump force by 40% at level 100 (roughly 100% increase to the maximum height). " +
                    "A value of '10%' would mean an increase of 54% to the jump force at level 100.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusMovementSpeed", "%"), 10,
                new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when jogging and sprinting.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            SkillJumpXpModifier = config.Bind(category, Configs.GenerateConfigKey("SkillJumpXpModifier", "%"), 100,
                new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.", new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));

            StaminaDrainModifierFromJumping = config.Bind(category, Configs.GenerateConfigKey("StaminaDrainModifierFromJumping", "%"), 30,
                new ConfigDescription("Multiplies the stamina drain rate from jumping by this percentage, meaning the player will consume less stamina when jumping. Default game value = 100%.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            StaminaDrainModifierFromSprinting = config.Bind(category, Configs.GenerateConfigKey("StaminaDrainModifierFromSprinting", "%"), 60,
                new ConfigDescription("Multiplies the stamina drain rate from sprinting by this percentage, meaning the player will consume less stamina when sprinting " +
                    "for a value lower than 100. Default game value = 100%.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        public override string GetTooltip() {
            // The stamina arguments are shown as reductions, 100 minus the kept percentage: the
            // sprint default of 60 shows as 40.
            return Helper.SafeFormat(base.GetTooltip(),
                BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(),
                BonusJumpForce.Value * Helper.GetJumpForceModifier(),
                100 - StaminaDrainModifierFromSprinting.Value,
                100 - StaminaDrainModifierFromJumping.Value);
        }

        public float GetJumpForceFactor() {
            // The default 5 gives 1.05, and 0 gives 1, leaving jump force unchanged.
            return BonusJumpForce.Value / 100f + 1f;
        }

        public float GetMovementSpeedBonus() {
            // The default 10 gives 0.1, meant to be added rather than multiplied.
            return BonusMovementSpeed.Value / 100f;
        }

        public float GetStaminaDrainReductionFromJumping() {
            // The default of 30% kept means 0.7 removed; a config of 100 gives 0, no reduction,
            // and 0 gives 1.
            return 1f - StaminaDrainModifierFromJumping.Value / 100f;
        }

        public float GetStaminaDrainReductionFromSprinting() {
            // The default of 60% kept means 0.4 removed.
            return 1f - StaminaDrainModifierFromSprinting.Value / 100f;
        }

        public float GetSkillJumpExperienceModifier() {
            // 100 gives 1, matching the game's default, and the range allows up to 10.
            return SkillJumpXpModifier.Value / 100f;
        }
    }
}
