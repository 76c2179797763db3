/*
 * Raises the owner's sneak and swim speeds when they spawn, and exposes movement, sprint-stamina
 * and run-experience factors computed from static config entries that SetupConfigs must bind
 * first. The speed changes are written directly to the player's fields in OnPlayerSpawned, so they
 * reflect the config values as they stood at spawn. The getters only convert percentages and keep
 * no state of their own.
 */
namespace NorseDemigods.Attributes {
    using BepInEx.Configuration;

    // WOLF SPEED - Increases movement, sneak and swim speed.
    // ======================================================================= //
    public class AttributeWolfSpeed : DemigodAttribute {
        private static ConfigEntry<float> AlteredSneakSpeed, AlteredSwimSpeed;
        private static ConfigEntry<int> BonusMovementSpeed, SkillRunXpModifier, StaminaDrainModifierFromSprinting;

        private static void SetupConfigs(ConfigFile config, string category) {
            AlteredSneakSpeed = config.Bind(category, Configs.GenerateConfigKey("AlteredSneakSpeed"), 3.25f,
                new ConfigDescription("Changes the player's sneak speed to this value. A value of '2.0' will apply no changes to this attribute, which is the game's default value.",
                new AcceptableValueRange<float>(0.1f, 10f), Configs.IsAdminOnlyAndAdvanced));

            AlteredSwimSpeed = config.Bind(category, Configs.GenerateConfigKey("AlteredSwimSpeed"), 2.75f,
                new ConfigDescription("Changes the player's swim speed to this value. A value of '2.0' will apply no changes to this attribute, which is the game's default value.",
                new AcceptableValueRange<float>(0.1f, 10f), Configs.IsAdminOnlyAndAdvanced));

            BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusMovementSpeed", "%"), 10,
                new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when jogging and sprinting.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            SkillRunXpModifier = config.Bind(category, Configs.GenerateConfigKey("SkillRunXpModifier", "%"), 150,
                new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.", new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));

            StaminaDrainModifierFromSprinting = config.Bind(category, Configs.GenerateConfigKey("StaminaDrainModifierFromSprinting", "%"), 70,
                new ConfigDescription("Multiplies the stamina drain rate from sprinting by this percentage, meaning the player will consume less stamina when sprinting " +
                    "for a value lower than 100. Default game value = 100%.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        // Empty constructor required for cloning to work.
        public AttributeWolfSpeed() {
        }

        public AttributeWolfSpeed(object properties) : base(properties) {
        }

        public AttributeWolfSpeed(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) {
        }

        public override string GetTooltip() {
            // The sprint default of 70% kept shows as a 30% stamina reduction.
            return Helper.SafeFormat(base.GetTooltip(), BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(), 100 - StaminaDrainModifierFromSprinting.Value);
        }

        public override void OnPlayerSpawned() {
            // Sneak speed is only ever raised: configs at or below 2 are ignored, and a crouch
            // speed already above the config value is kept, so 3.25 replaces 2 but not 4.
            if (AlteredSneakSpeed.Value > 2f && Owner.m_crouchSpeed < AlteredSneakSpeed.Value) {
                Owner.m_crouchSpeed = AlteredSneakSpeed.Value;
            }

            // Unlike sneak speed, any value other than 2 is written, so a config of 1.5 slows
            // swimming below the default.
            if (AlteredSwimSpeed.Value != 2f) {
                Owner.m_swimSpeed = AlteredSwimSpeed.Value;
            }

            base.OnPlayerSpawned();
        }

        public float GetMovementSpeedBonus() {
            // The default 10 gives 0.1, an additive fraction.
            return BonusMovementSpeed.Value / 100f;
        }

        public float GetStaminaDrainReductionFromSprinting() {
            // Returns the removed fraction: the default 70 gives 0.3.
            return 1f - StaminaDrainModifierFromSprinting.Value / 100f;
        }

        public float GetSkillRunExperienceModifier() {
            // The default 150 gives 1.5, half again the normal run experience.
            return SkillRunXpModifier.Value / 100f;
        }
    }
}
