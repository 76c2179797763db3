/*
 * A demigod attribute whose tuning lives in static config entries that SetupConfigs binds, and
 * which acts through three paths. Update now and then spawns a shadow aura on the owner.
 * OnVictimDamage turns hits with certain weapons into extra spirit and poison area damage and
 * heals the owner. Public getters return eitr, damage and movement numbers derived from the same
 * entries. The entries are shared by every instance, while the aura timer and aura component
 * belong to each instance. OnPlayerDeath and OnDestroy stop the current aura before calling the
 * base class.
 */
using BepInEx.Configuration;
using HarmonyLib;
using NorseDemigods.Abilities;
using NorseDemigods.Controllers;
using UnityEngine;
using static NorseDemigods.Resources;
using static UnityEngine.Random;


namespace NorseDemigods.Attributes
{
    public class AttributeCelestialBody : DemigodAttribute
    {
        /// <summary>
        /// These static entries stay null until SetupConfigs has run, so the tooltips, the hit
        /// handler and the getters all need it to be called first.
        /// </summary>
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<int> BaseEitr;
        private static ConfigEntry<int> BonusDamageMeleeWeapons;
        private static ConfigEntry<int> BonusDamageSpecializedWeapons;
        private static ConfigEntry<int> EitrRegenerationBonus;
        private static ConfigEntry<int> HealingCap;
        private static ConfigEntry<int> HealingToDamageRatio;
        /// <summary>
        /// Countdown in seconds to the next aura roll, starting at a random point so that separate
        /// instances do not roll in step.
        /// </summary>
        private float fxUpdateTimer = Range(2.50f, 5.00f);
        /// <summary>
        /// The aura created most recently, kept so it can be stopped before a replacement is added
        /// and when the owner dies or the attribute is destroyed.
        /// </summary>
        private AuraEffect fxAura;


        public AttributeCelestialBody() { }
        public AttributeCelestialBody(object properties) : base(properties) { }
        public AttributeCelestialBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }


        /// <summary>
        /// Binds each entry under the given category with its default and an accepted range, so
        /// out-of-range values are limited by the config system.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey("AoeDamageFactor", "%"), 50,
                new ConfigDescription("Determines the fraction of the total damage caused with a polearm or a two-handed sword applied as area of effect (converted to pure 40% spirit, 30% poison and 30% frost damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 2,
                new ConfigDescription("Determines the radius of the area of effect damage caused with a polearm.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            BaseEitr = config.Bind(category, Configs.GenerateConfigKey("BaseEitr"), 50,
                new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageMeleeWeapons", "%"), 10,
                new ConfigDescription("Additional damage, as a percentage, melee weapons (except for claws) will cause as poison damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            BonusDamageSpecializedWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageSpecializedWeapons", "%"), 20,
                new ConfigDescription("Additional damage, as a percentage, two-handed axes, swords, polearms and daggers will cause as spirit damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            EitrRegenerationBonus = config.Bind(category, Configs.GenerateConfigKey("EitrRegenerationBonus", "%"), 50,
                new ConfigDescription("Bonus, as a percentage, to eitr regeneration when not wearing any heavy armor.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            HealingCap = config.Bind(category, Configs.GenerateConfigKey("HealingCap"), 10,
                new ConfigDescription("Determines the maximum amount of healing the player can receive per hit. Enter '0' to remove the cap.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            HealingToDamageRatio = config.Bind(category, Configs.GenerateConfigKey("HealingToDamageRatio"), 10,
                new ConfigDescription("Amount, as a percentage, of the total damage caused with a two-handed sword, polearm or knife converted into healing for the player.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }


        public override string GetTooltip()
        {
            // The argument order must match the placeholders in the base tooltip text. The
            // percentage settings are scaled by the global damage or healing modifier, while the
            // eitr values are shown raw.
            return Helper.SafeFormat(base.GetTooltip(), new object[] {   BonusDamageSpecializedWeapons.Value * Helper.GetDamageModifier(),
                                                              BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(),
                                                              AoeDamageFactor.Value * Helper.GetDamageModifier(),
                                                              HealingToDamageRatio.Value * Helper.GetHealingModifier(),
                                                              HealingCap.Value * Helper.GetHealingModifier(),
                                                              BaseEitr.Value,
                                                              EitrRegenerationBonus.Value
            });
        }

        public override string GetStatusTooltip()
        {
            // The regeneration multiplier is shown as a whole percent, for example 1.5 becomes
            // "150". The second placeholder holds a translated note only while at least one heavy
            // armor piece is worn, and is empty otherwise.
            return Helper.SafeFormat(base.GetStatusTooltip(), new object[] { (GetEitrRegenerationModifier() * 100f).ToString("0"), Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty });
        }

        public override void Update(float dt)
        {
            if (Configs.EnablePassiveSpecialEffects.Value && !Owner.IsDead())
            {
                // The timer only advances while passive effects are enabled and the owner is
                // alive.
                fxUpdateTimer -= dt;
                if (fxUpdateTimer <= 0f)
                {
                    // No aura appears while the owner is sitting or crouching, or while the
                    // Sacrifice ability is active.
                    if (!Owner.IsSitting() && !Owner.IsCrouching())
                    {
                        if (!Helper.TryGetDemigodAbility<AbilitySacrifice>(Owner, out var a) || !(a.IsActive))
                        {
                            float f = Range(0f, 1.00f);
                            if (f <= 0.70f)
                            {
                                // Stops the previous aura before adding a new component, so only
                                // one aura is tracked at a time.
                                fxAura?.Stop();
                                fxAura = Owner.gameObject.AddComponent<AuraEffect>();
                                fxAura.CreateAuraEffect(FxShadowAura, Range(0.25f, 0.75f));
                            }
                        }
                    }
                    // Adds to the timer instead of resetting it, so any overshoot carries over;
                    // for example, -0.1 plus a roll of 3.0 gives 2.9. This runs even when no aura
                    // was spawned.
                    fxUpdateTimer += Range(2.50f, 5.00f);
                }
            }
            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            if (Owner.GetCurrentWeapon() != null)
            {
                if (Owner.GetCurrentWeapon().m_shared.m_name == "$item_atgeir_himminafl")
                {
                    // Returning here also skips base.OnVictimDamage, so this weapon gets none of
                    // the base hit handling.
                    return;
                }
                if (Owner.GetCurrentWeapon() != null && hit.GetTotalBlockableDamage() > 0)
                {
                    // The weapon's skill must match the hit's skill. Polearms, swords and axes
                    // qualify only when two-handed, while knives qualify in either hand.
                    if ((Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms && Owner.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && hit.m_skill == Skills.SkillType.Polearms)
                        || (Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && Owner.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && hit.m_skill == Skills.SkillType.Swords)
                        || (Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes && Owner.GetCurrentWeapon().m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon && hit.m_skill == Skills.SkillType.Axes)
                        || (Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Knives && hit.m_skill == Skills.SkillType.Knives)
                    )
                    {

                        HitData hitDataDoAreaDamage = hit.Clone();

                        // Each of spirit and poison gets half of the AoeDamageFactor share, and
                        // every other damage type is left at its default. Example: 40 blockable
                        // damage, factor 50, modifier 1 gives 40 × 0.5 × 0.5 = 10 spirit and 10
                        // poison, so 20 in total, which is 50% of the hit.
                        hitDataDoAreaDamage.m_damage = new HitData.DamageTypes()
                        {
                            m_spirit = hit.GetTotalBlockableDamage() * (((float)AoeDamageFactor.Value * 0.01f) * 0.5f) * Helper.GetDamageModifier(),
                            m_poison = hit.GetTotalBlockableDamage() * (((float)AoeDamageFactor.Value * 0.01f) * 0.5f) * Helper.GetDamageModifier()
                        };

                        // Clearing the skill means this copy no longer matches any of the skill
                        // checks above.
                        hitDataDoAreaDamage.m_skill = Skills.SkillType.None;

                        // The healing base is the value returned by DoAreaDamage plus the original
                        // hit's blockable damage. Example: a return of 20 plus 40 gives 60.
                        float fAmountHealed = Helper.DoAreaDamage(hitDataDoAreaDamage, AoeDamageRadius.Value, true, false, false, false, victim) + hit.GetTotalBlockableDamage();

                        if (fAmountHealed > 0)
                        {
                            // The ratio applies first, then the cap, then the healing modifier.
                            // Example: 60 × 10% = 6, which is under the cap of 10, so 6 is healed.
                            // A base of 140 would give 14, which the cap cuts to 10. A cap of 0
                            // removes the limit.
                            Owner.Heal((HealingCap.Value > 0 ? Mathf.Min(fAmountHealed * ((float)HealingToDamageRatio.Value * 0.01f), HealingCap.Value) : fAmountHealed * ((float)HealingToDamageRatio.Value * 0.01f)) * Helper.GetHealingModifier());
                        }
                        Helper.DestroyFx(Helper.SpawnGameObject(FxShadowHit, hit.m_point, Quaternion.identity));
                    }
                }
            }
            base.OnVictimDamage(victim, hit);
        }
        public override void OnPlayerDeath()
        {
            fxAura?.Stop();
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            fxAura?.Stop();
            base.OnDestroy();
        }
        
        /// <summary>
        /// A flat eitr amount that is not scaled by any modifier.
        /// </summary>
        public float GetBonusMaxEitr()
        {
            return (float)BaseEitr.Value;
        }

        /// <summary>
        /// Wearing any heavy armor piece cancels the bonus completely. Without heavy armor, a
        /// setting of 50 gives 0.5 + 1 = 1.5.
        /// </summary>
        public float GetEitrRegenerationModifier()
        {
            if (Helper.PlayerWearingHeavyArmorCount(Owner) != 0)
            {
                return 1.00f;
            }
            else
            {
                return ((float)EitrRegenerationBonus.Value * 0.01f) + 1.00f;
            }
        }
        /// <summary>
        /// Converts the percentage to a factor and scales it by the damage modifier; for example,
        /// 10 becomes 0.1 × modifier.
        /// </summary>
        public float GetBonusDamageFactorMeleeWeapons()
        {
            return (float)BonusDamageMeleeWeapons.Value * 0.01f * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorSpecializedWeapons() 
        {
            return (float)BonusDamageSpecializedWeapons.Value * 0.01f * Helper.GetDamageModifier();
        }

        /// <summary>
        /// Adds back the size of every negative movement modifier on the helmet, chest and leg
        /// items, so their penalties are removed. Empty slots and positive modifiers are ignored.
        /// Example: an original of -0.15 with chest -0.10 and legs -0.05 gives a penalty of 0.15,
        /// so the result is 0.
        /// </summary>
        public float GetUpdatedMovementModifier( float originalMovementModifier )
        {
             float armorMovementPenalty = 0;

            if (Owner.m_helmetItem != null)
            {
                if (Owner.m_helmetItem.m_shared.m_movementModifier < 0)
                {
                    armorMovementPenalty -= Owner.m_helmetItem.m_shared.m_movementModifier;
                }
            }
            if (Owner.m_chestItem != null)
            {
                if (Owner.m_chestItem.m_shared.m_movementModifier < 0)
                {
                    armorMovementPenalty -= Owner.m_chestItem.m_shared.m_movementModifier;
                }
            }
            if (Owner.m_legItem != null)
            {
                if (Owner.m_legItem.m_shared.m_movementModifier < 0)
                {
                    armorMovementPenalty -= Owner.m_legItem.m_shared.m_movementModifier;
                }
            }

            return originalMovementModifier + armorMovementPenalty;
        }
    }
}
