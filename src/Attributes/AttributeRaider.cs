/*
 * Exposes raider bonuses read from five config entries: polearm and two-handed club attack speed,
 * sailing speed, a chance to get coins for a kill, and how much health each coin is worth. Each
 * getter converts the stored percentage or ratio on every call, so config changes show up without
 * rebuilding the attribute. The tooltip and the getters read the same entries.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using Jotunn.Utils;

namespace NorseDemigods.Attributes
{
    public class AttributeRaider : DemigodAttribute
    {
        private static ConfigEntry<int> BonusAttackSpeedPolearms;
        private static ConfigEntry<int> BonusAttackSpeedTwoHandedClubs;
        private static ConfigEntry<int> BonusSailingSpeed;
        private static ConfigEntry<int> ChanceToObtainCoins;
        private static ConfigEntry<int> HealthPointsPerCoinRatio;

        public AttributeRaider()
        {
        }

        public AttributeRaider(object properties) : base(properties)
        {
        }

        public AttributeRaider(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // The attack speed values in the tooltip are multiplied by the global attack speed
            // modifier; the coin chance, health ratio and sailing bonus are shown raw.
            return Helper.SafeFormat(base.GetTooltip(), BonusAttackSpeedPolearms.Value * Helper.GetAttackSpeedModifier(), BonusAttackSpeedTwoHandedClubs.Value * Helper.GetAttackSpeedModifier(), ChanceToObtainCoins.Value, HealthPointsPerCoinRatio.Value, BonusSailingSpeed.Value);
        }

        public float GetAttackSpeedIncreaseFactorPolearms()
        {
            // Returns the increase as a bare fraction: 20% gives 0.2.
            return BonusAttackSpeedPolearms.Value / 100.0f;
        }

        public float GetAttackSpeedIncreaseFactorTwoHandedClubs()
        {
            return BonusAttackSpeedTwoHandedClubs.Value / 100.0f;
        }

        public float GetSailingSpeedModifier()
        {
            // Unlike the attack speed getters, this returns a full multiplier: 50% gives 1.5.
            return (BonusSailingSpeed.Value / 100.0f) + 1.0f;
        }

        public float GetChanceToObtainCoins()
        {
            // A probability from 0 to 1: 40% gives 0.4.
            return ChanceToObtainCoins.Value / 100.0f;
        }

        public float GetCoinPerHealthPoint()
        {
            // Inverts health points per coin into coins per health point: 20 gives 0.05. The
            // config range starts at 1, so the divisor is never zero.
            return 1.0f / HealthPointsPerCoinRatio.Value;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusAttackSpeedPolearms = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedPolearms", "%"), 20, new ConfigDescription("Determines the increase, as a percentage, to the attack speed with a polearm.", new AcceptableValueRange<int>(0, 100), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BonusAttackSpeedTwoHandedClubs = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedTwoHandedClubs", "%"), 20, new ConfigDescription("Determines the increase, as a percentage, to the attack speed with a two-handed club.", new AcceptableValueRange<int>(0, 100), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BonusSailingSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusSailingSpeed", "%"), 50, new ConfigDescription("Bonus speed, as a percentage, when sailing.", new AcceptableValueRange<int>(0, 100), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            ChanceToObtainCoins = config.Bind(category, Configs.GenerateConfigKey("ChanceToObtainCoins", "%"), 40, new ConfigDescription("Chance to obtain coins when killing an enemy.", new AcceptableValueRange<int>(0, 100), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            HealthPointsPerCoinRatio = config.Bind(category, Configs.GenerateConfigKey("HealthPointsPerCoinRatio"), 20, new ConfigDescription("Number of health points per coin that will be obtained when killing an enemy.", new AcceptableValueRange<int>(1, 100), new object[] { Configs.IsAdminOnlyAndAdvanced }));
        }
    }
}
