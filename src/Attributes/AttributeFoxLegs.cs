/*
 * Turns four admin-only percentage settings into a demigod attribute's movement factors: a jump
 * force multiplier, a movement speed bonus and two stamina drain reductions. SetupConfigs binds
 * the static entries, and it must run before any getter or GetTooltip, because each one reads
 * .Value directly. The values are read on every call, so a changed setting applies at once to
 * every instance.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    public class AttributeFoxLegs: DemigodAttribute
    {
        #region Config

        /// <summary>
        /// Shared by every instance, and BepInEx clamps all four entries to 0..100.
        /// </summary>
        private static ConfigEntry<int> BonusJumpForce;
        private static ConfigEntry<int> BonusMovementSpeed;
        private static ConfigEntry<int> StaminaDrainModifierFromJumping;
        private static ConfigEntry<int> StaminaDrainModifierFromSprinting;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusJumpForce = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusJumpForce), "%"), 15, new ConfigDescription("Increase to the jump force as a percentage. The 'Jump' skill should increase the jump force by 40% at level 100 (roughly 100% increase to the maximum height). A value of '20%' would mean an increase of 68% to the jump force at level 100.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusMovementSpeed), "%"), 10, new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when jogging and sprinting.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            StaminaDrainModifierFromJumping = config.Bind(category, Configs.GenerateConfigKey(nameof(StaminaDrainModifierFromJumping), "%"), 60, new ConfigDescription("Multiplies the stamina drain rate from jumping by this percentage, meaning the player will consume less stamina when jumping. Default game value = 100%.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            StaminaDrainModifierFromSprinting = config.Bind(category, Configs.GenerateConfigKey(nameof(StaminaDrainModifierFromSprinting), "%"), 60, new ConfigDescription("Multiplies the stamina drain rate from sprinting by this percentage, meaning the player will consume less stamina when sprinting for a value lower than 100. Default game value = 100%.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion

        public AttributeFoxLegs() { }
        public AttributeFoxLegs(object properties) : base(properties) { }
        public AttributeFoxLegs(Player owner, Demigod demigod, object properties = null) : base(owner, demigod, properties) { }

        public override string GetTooltip()
        {
            // The placeholders are filled in this order: movement speed, jump force, sprint
            // reduction, jump reduction. The last two show the saving rather than the setting, so
            // a drain setting of 60 displays as 40.
            return Helper.SafeFormat(base.GetTooltip(), BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(), BonusJumpForce.Value * Helper.GetJumpForceModifier(), 100 - StaminaDrainModifierFromSprinting.Value, 100 - StaminaDrainModifierFromJumping.Value);
        }

        public float GetJumpForceFactor()
        {
            // Returns a multiplier rather than a bonus: 15 gives 0.15 + 1 = 1.15, and 0 gives
            // exactly 1.
            return BonusJumpForce.Value / 100.0f + 1.0f;
        }

        public float GetMovementSpeedBonus()
        {
            // Returned as a bare fraction without the +1 that the jump factor carries, so 10 gives
            // 0.1.
            return BonusMovementSpeed.Value / 100.0f;
        }

        public float GetStaminaDrainReductionFromJumping()
        {
            // Converts the fraction of drain kept into the fraction removed: 60 gives 1 - 0.6 =
            // 0.4, and 100 gives 0, which means no reduction.
            return 1.0f - (StaminaDrainModifierFromJumping.Value / 100.0f);
        }

        public float GetStaminaDrainReductionFromSprinting()
        {
            return 1.0f - (StaminaDrainModifierFromSprinting.Value / 100.0f);
        }
    }
}
