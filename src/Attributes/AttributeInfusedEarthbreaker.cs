/*
 * Upgradable attribute that raises the tool tier used by abilities that let weapons damage trees
 * and ores. Consuming either of the two listed items raises AttributeLevel. Level 2 returns the
 * tier-2 bonus in place of the tier-1 one, so the bonuses do not add up. Both bonuses come from
 * admin-only config.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    [System.Serializable]
    public class AttributeInfusedEarthbreaker : DemigodAttribute, IUpgradableAttribute
    {
        private static readonly string[] consumables = new string[] { "InfusedEarthbreaker", "InfusedEarthbreakerGrand" };

        private static ConfigEntry<short> BonusToolTier1;
        private static ConfigEntry<short> BonusToolTier2;

        /// <summary>
        /// Set from outside; only 2 is checked, so 0, 1 or any other value returns the tier-1
        /// bonus.
        /// </summary>
        public int AttributeLevel { get; set; }
        public string[] Consumables => Attributes.AttributeInfusedEarthbreaker.consumables;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            Attributes.AttributeInfusedEarthbreaker.BonusToolTier1 = config.Bind(category, Configs.GenerateConfigKey("BonusToolTier1"), (short)1, new ConfigDescription("Permanently increase the tool tier of abilities and attributes that allow weapons to damage trees and ores by this amount (after consuming a tier 1 item).", new AcceptableValueRange<short>(0, 10), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeInfusedEarthbreaker.BonusToolTier2 = config.Bind(category, Configs.GenerateConfigKey("BonusToolTier2"), (short)3, new ConfigDescription("Permanently increase the tool tier of abilities and attributes that allow weapons to damage trees and ores by this amount (after consuming a tier 2 item). This will replace other tiers of the same consumable's family.", new AcceptableValueRange<short>(0, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeInfusedEarthbreaker() : base() { }
        public AttributeInfusedEarthbreaker(object properties) : base(properties) { }
        public AttributeInfusedEarthbreaker(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), this.GetBonusToolTier());
        }
        public short GetBonusToolTier()
        {
            // With the default settings, level 1 gives 1 and level 2 gives 3.
            return this.AttributeLevel == 2 ? Attributes.AttributeInfusedEarthbreaker.BonusToolTier2.Value : Attributes.AttributeInfusedEarthbreaker.BonusToolTier1.Value;
        }
    }
}
