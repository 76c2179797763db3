/*
 * Implements a poison-themed demigod attribute that works along three paths. Each frame, while the
 * owner lives, Update counts down a timer that draws one energy point from a nearby tree per
 * period, and it also plays a randomized poison aura. OnVictimDamage adds an area poison burst
 * when a spear or sword hit lands with the matching weapon. The getters expose flat health and
 * eitr, plus percentage damage factors scaled by the global damage modifier. The aura component is
 * tracked per instance and is stopped on death and on destroy.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using System;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeThornBody : DemigodAttribute
    {
        #region Config

        /// <summary>
        /// Static settings shared by all instances. The periods are in seconds, the radii are world
        /// distances passed to the physics query, and the damage values are percentages.
        /// </summary>
        private static ConfigEntry<int> AbsorbEnergyPeriod;
        private static ConfigEntry<int> AbsorbEnergyRadius;
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<int> BaseEitr;
        private static ConfigEntry<int> BonusDamageMeleeWeapons;
        private static ConfigEntry<int> BonusDamageArrows;
        private static ConfigEntry<int> BonusDamageSpecializedWeapons;
        private static ConfigEntry<int> BonusHealth;

        #endregion

        /// <summary>
        /// The most recently spawned aura, kept so it can be stopped before a replacement is added
        /// and again on death or destroy.
        /// </summary>
        private AuraEffect fxAura;
        /// <summary>
        /// Starts at a random 2.5 to 5 seconds, the same range used for each later delay.
        /// </summary>
        private float fxUpdateTimer = UnityEngine.Random.Range(2.5f, 5f);
        /// <summary>
        /// Read from the static config at construction. SetupConfigs must therefore bind
        /// AbsorbEnergyPeriod before any instance is created, or this initializer dereferences a
        /// null entry.
        /// </summary>
        private float absorbEnergyTimer = AbsorbEnergyPeriod.Value;

        public AttributeThornBody() { }
        public AttributeThornBody(object properties) : base(properties) { }
        public AttributeThornBody(Player owner, Demigod demigod, object properties = null) : base(owner, demigod, properties) { }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbsorbEnergyPeriod = config.Bind(category, Configs.GenerateConfigKey(nameof(AbsorbEnergyPeriod), "seconds"), 5, new ConfigDescription("Determines how often, in seconds, the player will absorb energy from nearby trees.", new AcceptableValueRange<int>(1, 60), Configs.IsAdminOnlyAndAdvanced));
            AbsorbEnergyRadius = config.Bind(category, Configs.GenerateConfigKey(nameof(AbsorbEnergyRadius)), 8, new ConfigDescription("Determines the maximum distance the player can be from a tree in order to absorb its energy.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
            AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey(nameof(AoeDamageFactor), "%"), 50, new ConfigDescription("Determines the fraction of the total damage caused with a spear applied as area of effect (converted to pure poison damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey(nameof(AoeDamageRadius)), 2, new ConfigDescription("Determines the radius of the area of effect damage caused with a spear.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            BaseEitr = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseEitr)), 25, new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDamageArrows), "%"), 20, new ConfigDescription("Additional damage, as a percentage, a bow will cause as poison damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 12.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDamageMeleeWeapons), "%"), 10, new ConfigDescription("Additional damage, as a percentage, melee weapons (except for knives and claws) will cause as poison damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageSpecializedWeapons = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDamageSpecializedWeapons), "%"), 20, new ConfigDescription("Additional damage, as a percentage, spears and swords will cause as poison damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusHealth = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusHealth)), 15, new ConfigDescription("Determines the amount of additional health granted to the player, regardless of any consumed food or other factors.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public override string GetTooltip()
        {
            // Newer localization strings carry a base eitr placeholder. Older ones get the same
            // list without it, which keeps the argument order aligned with each format.
            if (NorseDemigods.LocalizationVersion >= 130)
            {
                // The damage percentages are shown already scaled by the global damage modifier,
                // matching what the getters return.
                return Helper.SafeFormat(base.GetTooltip(), BonusHealth.Value, BonusDamageArrows.Value * Helper.GetDamageModifier(), BonusDamageSpecializedWeapons.Value * Helper.GetDamageModifier(), BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(), AoeDamageFactor.Value * Helper.GetDamageModifier(), BaseEitr.Value, AbsorbEnergyPeriod.Value);
            }
            return Helper.SafeFormat(base.GetTooltip(), BonusHealth.Value, BonusDamageArrows.Value * Helper.GetDamageModifier(), BonusDamageSpecializedWeapons.Value * Helper.GetDamageModifier(), BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(), AoeDamageFactor.Value * Helper.GetDamageModifier(), AbsorbEnergyPeriod.Value);
        }

        public override void Update(float dt)
        {
            if (!Owner.IsDead())
            {
                // The timer runs only while energy is below the maximum. At the cap it is held at
                // a full period, so absorption starts one full period after energy drops.
                if (Demigod.DemigodStatusEffect.Energy < SE_Demigod.GetMaxEnergy(Owner))
                {
                    this.absorbEnergyTimer -= dt;
                }
                else
                {
                    this.absorbEnergyTimer = AbsorbEnergyPeriod.Value;
                }
                if (absorbEnergyTimer <= 0.0f)
                {
                    // Collects the destructible-layer colliders within the absorb radius around
                    // the owner's center point.
                    var colliders = Physics.OverlapSphere(Owner.GetCenterPoint(), AbsorbEnergyRadius.Value, Cache.LayerMaskDestructibles);
                    foreach (var collider in colliders)
                    {
                        var hitObject = Projectile.FindHitObject(collider);
                        // Only objects with TreeBase qualify, and among them only one with a
                        // MeshCollider in its children. That collider's bounds center is where the
                        // trail effect starts.
                        if (hitObject != null && hitObject.GetComponent<TreeBase>() != null)
                        {
                            var treeCollider = hitObject.GetComponentInChildren<MeshCollider>();
                            if (treeCollider != null)
                            {
                                Owner.gameObject.AddComponent<FxAbilityTrail>().CreateEffect(Resources.FxNatureTrail, Owner, treeCollider.bounds.center, UnityEngine.Random.Range(2.25f, 2.75f));
                                Helper.PlaySoundEffect(Resources.SfxTreeEnergy, Owner.gameObject.transform);
                                Demigod.DemigodStatusEffect.AddEnergy(1);
                                // Stops at the first qualifying tree, so each period grants at
                                // most one energy point no matter how many trees are nearby.
                                break;
                            }
                        }
                    }
                    // The period is added rather than reset, so any overshoot carries over. With a
                    // 5-second period and the timer at -0.1, the next absorption comes 4.9 seconds
                    // later. The period is spent even when no tree was found.
                    this.absorbEnergyTimer += AbsorbEnergyPeriod.Value;
                }
                // The aura is gated by the global passive effects setting, and its timer advances
                // only while that setting is on.
                if (Configs.EnablePassiveSpecialEffects.Value)
                {
                    this.fxUpdateTimer -= dt;
                    if (fxUpdateTimer <= 0.0f)
                    {
                        // Each time the timer expires there is a 70% chance of a new aura, skipped
                        // while sitting or crouching. The previous aura is stopped first so that
                        // only the latest one is tracked.
                        if (!Owner.IsSitting() && !Owner.IsCrouching() && UnityEngine.Random.Range(0.0f, 1.0f) <= 0.7f)
                        {
                            this.fxAura?.Stop();
                            this.fxAura = Owner.gameObject.AddComponent<AuraEffect>();
                            this.fxAura.CreateAuraEffect(Resources.FxPoisonAura, UnityEngine.Random.Range(0.25f, 0.75f));
                        }
                        // As with the energy timer, the next random delay is added so that any
                        // overshoot is kept.
                        this.fxUpdateTimer += UnityEngine.Random.Range(2.5f, 5f);
                    }
                }
            }
            // Called on every path, whether the owner is dead or alive.
            base.Update(dt);
        }
        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Only hits made with an equipped weapon and carrying blockable damage can trigger the
            // burst. Any other hit passes straight to the base.
            if (Owner.GetCurrentWeapon() != null && hit.GetTotalBlockableDamage() > 0.0f)
            {
                // The weapon's skill and the hit's skill must both be spears or both be swords. A
                // spear in hand with a sword-skill hit therefore does not count.
                if (Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Spears && hit.m_skill == Skills.SkillType.Spears || Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && hit.m_skill == Skills.SkillType.Swords)
                {
                    // Works on a clone so the original hit is left untouched, and the clone's
                    // damage becomes pure poison. For example, 40 blockable damage with the
                    // default 50% and a modifier of 1 gives 20 poison.
                    var areaDamageHitData = hit.Clone();
                    areaDamageHitData.m_damage = new HitData.DamageTypes()
                    {
                        m_poison = hit.GetTotalBlockableDamage() * AoeDamageFactor.Value / 100.0f * Helper.GetDamageModifier()
                    };
                    areaDamageHitData.m_skill = Skills.SkillType.None;
                    Helper.DoAreaDamage(areaDamageHitData, AoeDamageRadius.Value, true, false, false, false, victim);
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxPoisonHit, hit.m_point, Quaternion.identity), false, false);
                }
            }
            base.OnVictimDamage(victim, hit);
        }

        public override void OnPlayerDeath()
        {
            // Stops the aura before base death handling; OnDestroy does the same before its base
            // call.
            this.fxAura?.Stop();
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            this.fxAura?.Stop();
            base.OnDestroy();
        }

        public float GetBonusMaxEitr()
        {
            // Flat eitr points. Unlike the damage getters, this is not scaled by the global damage
            // modifier.
            return BaseEitr.Value;
        }

        public float GetBonusHealth()
        {
            // Flat health points, also unscaled by the damage modifier.
            return BonusHealth.Value;
        }

        public float GetBonusDamageFactorArrows()
        {
            // Returns only the bonus fraction, already scaled: 20% with a modifier of 1 gives 0.2.
            return BonusDamageArrows.Value / 100.0f * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorMeleeWeapons()
        {
            // Same form as the arrow factor; the default of 10% gives 0.1 times the modifier.
            return BonusDamageMeleeWeapons.Value / 100.0f * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorSpecializedWeapons()
        {
            return BonusDamageSpecializedWeapons.Value / 100.0f * Helper.GetDamageModifier();
        }
    }
}
