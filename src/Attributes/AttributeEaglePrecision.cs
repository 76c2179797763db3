/*
 * Strengthens weapon play. Sword or polearm hits splash extra pierce damage around the victim,
 * shot arrows become more accurate and faster, and the bonus damage factors for arrows and melee
 * weapons are scaled by Helper.GetDamageModifier. OnVictimDamage handles the splash.
 * ModifyWeaponSharedData writes the arrow modifiers from the original data, and the remaining
 * getters return factors for callers to apply. While the owner is alive and passive effects are
 * enabled, a wind aura appears at random intervals and is stopped on death or destruction.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeEaglePrecision : DemigodAttribute
    {
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<int> ArrowBonusAccuracy;
        private static ConfigEntry<int> ArrowBonusSpeed;
        private static ConfigEntry<int> BonusDamageArrows;
        private static ConfigEntry<int> BonusDamageMeleeWeapons;

        private AuraEffect fxAura;
        /// <summary>
        /// The first delay is drawn from the same 2.5–5 s range used after each check.
        /// </summary>
        private float fxUpdateTimer = Random.Range(2.5f, 5.0f);

        private static void SetupConfigs(ConfigFile config, string category)
        {
            Attributes.AttributeEaglePrecision.AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey("AoeDamageFactor", "%"), 25, new ConfigDescription("Determines the fraction of the total damage caused with a specialized weapon applied as area of effect (converted to pure lightning damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeEaglePrecision.AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 2, new ConfigDescription("Determines the radius of the area of effect damage caused with a specialized weapon.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeEaglePrecision.ArrowBonusAccuracy = config.Bind(category, Configs.GenerateConfigKey("ArrowBonusAccuracy", "%"), 20, new ConfigDescription("Bonus, as a percentage, to the accuracy of a shot arrow.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeEaglePrecision.ArrowBonusSpeed = config.Bind(category, Configs.GenerateConfigKey("ArrowBonusSpeed", "%"), 25, new ConfigDescription("Bonus, as a percentage, to the speed of a shot arrow.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeEaglePrecision.BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusDamageArrows", "%"), 10, new ConfigDescription("Additional damage, as a percentage, a bow or crossbow will cause as pierce damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 12.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeEaglePrecision.BonusDamageMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageMeleeWeapons", "%"), 10, new ConfigDescription("Additional damage, as a percentage, non-specialized melee weapons (except for claws) will cause as pierce damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeEaglePrecision() : base() { }
        public AttributeEaglePrecision(object properties) : base(properties) { }
        public AttributeEaglePrecision(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public override string GetTooltip()
        {
            // The damage percentages are scaled by the damage modifier here too, so the tooltip
            // matches the values applied; accuracy and speed are shown unscaled.
            return Helper.SafeFormat(
                base.GetTooltip(),
                Attributes.AttributeEaglePrecision.AoeDamageFactor.Value * Helper.GetDamageModifier(),
                Attributes.AttributeEaglePrecision.BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(),
                Attributes.AttributeEaglePrecision.BonusDamageArrows.Value * Helper.GetDamageModifier(),
                Attributes.AttributeEaglePrecision.ArrowBonusAccuracy.Value,
                Attributes.AttributeEaglePrecision.ArrowBonusSpeed.Value
            );
        }

        public override void Update(float dt)
        {
            // The timer is frozen while the owner is dead or passive effects are disabled.
            if (!this.Owner.IsDead() && Configs.EnablePassiveSpecialEffects.Value)
            {
                this.fxUpdateTimer -= dt;
                if (this.fxUpdateTimer <= 0)
                {
                    // Start FX
                    if (!this.Owner.IsSitting() && !this.Owner.IsCrouching() && Random.Range(0.0f, 1.0f) <= 0.7f)
                    {
                        this.fxAura?.Stop();

                        this.fxAura = this.Owner.gameObject.AddComponent<AuraEffect>();
                        this.fxAura.CreateAuraEffect(Resources.FxWindBuff, Random.Range(0.8f, 1.2f));
                    }

                    // The timer advances even when the roll fails or the owner is sitting, so
                    // checks keep their random cadence.
                    this.fxUpdateTimer += Random.Range(2.5f, 5.0f);
                }
            }

            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Both the equipped weapon's skill and the hit's skill must be Swords, or both must be
            // Polearms, and the hit must carry blockable damage.
            if (this.Owner.GetCurrentWeapon() != null
                && hit.GetTotalBlockableDamage() > 0
                && ((this.Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && hit.m_skill == Skills.SkillType.Swords)
                    || (this.Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms && hit.m_skill == Skills.SkillType.Polearms))
            )
            {
                // Cloning leaves the original hit untouched for the normal damage path.
                HitData hitAoe = hit.Clone();

                // Convert to pure pierce damage.
                hitAoe.m_damage = new HitData.DamageTypes
                {
                    m_pierce = hit.GetTotalBlockableDamage() * Attributes.AttributeEaglePrecision.AoeDamageFactor.Value / 100 * Helper.GetDamageModifier()
                };

                // Vanilla areas of effect are overriding `m_skill` into `None`, so do the same to avoid any issues with this system.
                hitAoe.m_skill = Skills.SkillType.None;

                Helper.DoAreaDamage(hitAoe, Attributes.AttributeEaglePrecision.AoeDamageRadius.Value, true, false, false, false, victim);
                Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxWindHit, hit.m_point, Quaternion.identity));
            }

            base.OnVictimDamage(victim, hit);
        }

        public override void OnPlayerDeath()
        {
            this.fxAura?.Stop();
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            this.fxAura?.Stop();
            base.OnDestroy();
        }

        /// <summary>
        /// Reads from originalData so repeated calls don't compound. At 20% the accuracy value 6
        /// becomes 5, and at 25% a velocity of 60 becomes 75.
        /// </summary>
        public void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            modifiedData.m_attack.m_projectileAccuracy = originalData.m_attack.m_projectileAccuracy / this.GetShotArrowAccuracyModifier();
            modifiedData.m_attack.m_projectileVel = originalData.m_attack.m_projectileVel * this.GetShotArrowSpeedModifier();
        }

        public float GetShotArrowAccuracyModifier()
        {
            return (Attributes.AttributeEaglePrecision.ArrowBonusAccuracy.Value / 100.0f) + 1.0f;
        }

        public float GetShotArrowSpeedModifier()
        {
            return (Attributes.AttributeEaglePrecision.ArrowBonusSpeed.Value / 100.0f) + 1.0f;
        }

        /// <summary>
        /// 10% with a modifier of 1 gives 0.1, which is a fraction to add, not a multiplier.
        /// </summary>
        public float GetBonusDamageFactorArrows()
        {
            return (Attributes.AttributeEaglePrecision.BonusDamageArrows.Value / 100.0f) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorMeleeWeapons()
        {
            return (Attributes.AttributeEaglePrecision.BonusDamageMeleeWeapons.Value / 100.0f) * Helper.GetDamageModifier();
        }
    }
}
