/*
 * Grants flat block armor as a demigod attribute. One amount covers shields and two-handed
 * weapons, and a separate amount with a larger default covers tower shields. GetBonusBlockArmor
 * picks the amount from the item type, the item's timed block bonus and whether the owner also
 * holds AttributeTitanArms.
 */
using System;
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedChitin : DemigodAttribute
    {
        #region Config

        /// <summary>
        /// Both amounts are flat armor points, not percentages, and each is clamped to 0..200.
        /// </summary>
        private static ConfigEntry<int> BonusBlockArmorShield;
        private static ConfigEntry<int> BonusBlockArmorTowerShield;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusBlockArmorShield = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusBlockArmorShield)), 5, new ConfigDescription("Increase the block armor of all shields (excluding tower shields), two-handed weapons and titan arms by this amount.", new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
            BonusBlockArmorTowerShield = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusBlockArmorTowerShield)), 10, new ConfigDescription("Increase the block armor of all tower shields by this amount.", new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion

        public AttributeInfusedChitin() { }

        public AttributeInfusedChitin(object properties) : base(properties) { }

        public AttributeInfusedChitin(Player owner, Demigod demigod, object properties = null) : base(owner, demigod, properties) { }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), BonusBlockArmorShield.Value, BonusBlockArmorTowerShield.Value);
        }

        public float GetBonusBlockArmor(ItemDrop.ItemData itemData)
        {
            if (itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
            {
                // Shields are split by their timed block bonus. Above 1.0 they take the regular
                // shield amount (default 5). At or below 1.0 they take the tower shield amount
                // (default 10).
                return itemData.m_shared.m_timedBlockBonus > 1.0f ? BonusBlockArmorShield.Value : BonusBlockArmorTowerShield.Value;
            }
            // Unarmed blocking gets the shield amount only when the owner also has
            // AttributeTitanArms. Every other item type falls through to 0.
            if (itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon || (itemData.m_shared.m_skillType == Skills.SkillType.Unarmed && Helper.TryGetDemigodAttribute(Owner, out AttributeTitanArms _)))
            {
                return BonusBlockArmorShield.Value;
            }
            return 0.0f;
        }
    }
}
