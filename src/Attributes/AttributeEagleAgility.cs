/*
 * Exposes four admin-only percentage settings as attack speed bonuses for polearms, one-handed and
 * two-handed swords, plus a movement speed bonus. The config entries are static, so every instance
 * shares them. SetupConfigs binds the entries. The tooltip scales the raw percentages by the
 * global modifiers for display. The getters turn the percentages into plain fractions for other
 * code to apply.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    public class AttributeEagleAgility : DemigodAttribute
    {
        private static ConfigEntry<int> BonusAttackSpeedPolearms;
        private static ConfigEntry<int> BonusAttackSpeedSwordsH1;
        private static ConfigEntry<int> BonusAttackSpeedSwordsH2;
        private static ConfigEntry<int> BonusMovementSpeed;

        /// <summary>
        /// Binds each entry under the given category, limited to 0–100. The static fields must be
        /// bound before GetTooltip or any getter reads .Value.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusAttackSpeedPolearms = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedPolearms", "%"), 35,
                new ConfigDescription("Determines the increase, as a percentage, to the attack speed with polearms.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusAttackSpeedSwordsH1 = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedSwordsH1", "%"), 15,
                new ConfigDescription("Determines the increase, as a percentage, to the attack speed with one-handed swords.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusAttackSpeedSwordsH2 = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedSwordsH2", "%"), 35,
                new ConfigDescription("Determines the increase, as a percentage, to the attack speed with two-handed swords.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusMovementSpeed", "%"), 10,
                new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when jogging and sprinting.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeEagleAgility()
        {
        }

        public AttributeEagleAgility(object properties) : base(properties)
        {
        }

        public AttributeEagleAgility(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Argument order must match the placeholders of the base tooltip text: one-handed,
            // two-handed, polearms, then movement. Each percentage is scaled by its global
            // modifier, e.g. 35 with an attack speed modifier of 1.5 shows 52.5.
            return Helper.SafeFormat(base.GetTooltip(),
                BonusAttackSpeedSwordsH1.Value * Helper.GetAttackSpeedModifier(),
                BonusAttackSpeedSwordsH2.Value * Helper.GetAttackSpeedModifier(),
                BonusAttackSpeedPolearms.Value * Helper.GetAttackSpeedModifier(),
                BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier());
        }

        /// <summary>
        /// Converts the configured percentage to a fraction, e.g. 35 becomes 0.35. Unlike the
        /// tooltip, this does not apply the global attack speed modifier.
        /// </summary>
        public float GetAttackSpeedIncreaseFactorPolearms()
        {
            return BonusAttackSpeedPolearms.Value / 100f;
        }

        public float GetAttackSpeedIncreaseFactorOneHanded()
        {
            return BonusAttackSpeedSwordsH1.Value / 100f;
        }

        public float GetAttackSpeedIncreaseFactorTwoHanded()
        {
            return BonusAttackSpeedSwordsH2.Value / 100f;
        }

        /// <summary>
        /// Returns the movement bonus as a fraction, e.g. the default 10 gives 0.1.
        /// </summary>
        public float GetMovementSpeedBonus()
        {
            return BonusMovementSpeed.Value / 100f;
        }
    }
}
