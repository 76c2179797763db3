/*
 * Rewrites a weapon's shared data so it deals chop and pickaxe damage derived from its boosted
 * pierce value, and supplies pierce bonus factors for knives and claws. The config descriptions
 * say the weapons are knives. Four static config percentages drive it. ModifyWeaponSharedData also
 * sets the tool tier, adding the bonus from AttributeInfusedEarthbreaker when the owner has that
 * attribute. The factor getters hand the bonuses to other code as fractions.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Attributes
{
    public class AttributePiercingInstincts : DemigodAttribute
    {
        private static ConfigEntry<int> BonusDamageClaws;
        private static ConfigEntry<int> BonusDamageKnives;
        private static ConfigEntry<int> KnivesChopDamage;
        private static ConfigEntry<int> KnivesPickaxeDamage;

        /// <summary>
        /// The bonus damage settings range 0–500. The chop and pickaxe settings default to 175,
        /// i.e. 1.75 times the boosted pierce value.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusDamageClaws = config.Bind(category, Configs.GenerateConfigKey("BonusDamageClaws", "%"), 15,
                new ConfigDescription("Additional damage, as a percentage, claws will cause as pierce damage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusDamageKnives = config.Bind(category, Configs.GenerateConfigKey("BonusDamageKnives", "%"), 20,
                new ConfigDescription("Additional damage, as a percentage, knives will cause as pierce damage.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            KnivesChopDamage = config.Bind(category, Configs.GenerateConfigKey("KnivesChopDamage", "%"), 175,
                new ConfigDescription("Chop damage, as a percentage, added to knives relative to their pierce damage (primarily used for trees).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            KnivesPickaxeDamage = config.Bind(category, Configs.GenerateConfigKey("KnivesPickaxeDamage", "%"), 175,
                new ConfigDescription("Pickaxe damage, as a percentage, added to knives relative to their pierce damage (primarily used for ores).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributePiercingInstincts()
        {
        }

        public AttributePiercingInstincts(object properties) : base(properties)
        {
        }

        public AttributePiercingInstincts(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(),
                BonusDamageKnives.Value * Helper.GetDamageModifier(),
                BonusDamageClaws.Value * Helper.GetDamageModifier());
        }

        public void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // The bonus is taken from the total blockable damage but added onto pierce only, e.g.
            // total 20, pierce 20, bonus 20% gives 20 * 0.2 + 20 = 24. It is computed once, before
            // chop and pickaxe change.
            float baseDamage = modifiedData.m_damages.GetTotalBlockableDamage() * (BonusDamageKnives.Value / 100f) + modifiedData.m_damages.m_pierce;

            // Max keeps a higher existing value. With base 24 and the default 175%, both pickaxe
            // and chop become at least 42.
            modifiedData.m_damages.m_pickaxe = UnityEngine.Mathf.Max(modifiedData.m_damages.m_pickaxe, baseDamage * GetPickaxeDamageFactorKnives());
            modifiedData.m_damages.m_chop = UnityEngine.Mathf.Max(modifiedData.m_damages.m_chop, baseDamage * GetChopDamageFactorKnives());

            modifiedData.m_attack.m_specialHitSkill = Skills.SkillType.WoodCutting;
            modifiedData.m_attack.m_specialHitType = DestructibleType.Tree;

            // The tier starts at 1 and is assigned rather than raised, so any tier the weapon had
            // is replaced by 1 plus the Earthbreaker bonus.
            short toolTier = 1;
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeInfusedEarthbreaker attrInfusedEarthbreaker))
            {
                toolTier += attrInfusedEarthbreaker.GetBonusToolTier();
            }

            modifiedData.m_toolTier = toolTier;
        }

        /// <summary>
        /// The knife and claw factors include the global damage modifier, e.g. 20 with a modifier
        /// of 1 gives 0.2. The chop and pickaxe factors below are raw fractions.
        /// </summary>
        public float GetBonusDamageFactorKnives()
        {
            return (BonusDamageKnives.Value / 100f) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorClaws()
        {
            return (BonusDamageClaws.Value / 100f) * Helper.GetDamageModifier();
        }

        public float GetChopDamageFactorKnives()
        {
            return (KnivesChopDamage.Value / 100f);
        }

        public float GetPickaxeDamageFactorKnives()
        {
            return (KnivesPickaxeDamage.Value / 100f);
        }
    }
}
