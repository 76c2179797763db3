/*
 * Adds area lightning damage on axe and club hits, flat eitr and energy, two-handed attack speed,
 * crossbow reload scaling and a cosmetic lightning effect. Update rolls once per second for the
 * cosmetic effect. OnVictimDamage deals the area damage and spawns hit effects.
 * ModifyWeaponSharedData rescales reload time from the original item data. The fxLightning
 * reference is stopped before it is replaced, and again on player death and destruction. Getters
 * expose the remaining static config values as fractions or flat amounts.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeThunderForger : DemigodAttribute
    {
        #region Configuration

        /// <summary>
        /// All settings are static and shared by every instance. Percentages are stored as whole
        /// numbers and divided by 100 where they are used.
        /// </summary>
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<int> BaseEitr;
        private static ConfigEntry<int> BonusAttackSpeedTwoHanded;
        private static ConfigEntry<int> BonusDamageMeleeWeapons;
        private static ConfigEntry<int> BonusDamageSpecializedWeapons;
        private static ConfigEntry<int> BonusEnergy;
        private static ConfigEntry<int> ReloadSpeedModifierCrossbows;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey("AoeDamageFactor", "%"), 35,
                new ConfigDescription("Determines the fraction of the total damage caused with a specialized weapon applied as area of effect (converted to pure lightning damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            // The radius is a plain number, limited to 1–10, and is passed straight to
            // Helper.DoAreaDamage.
            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 2,
                new ConfigDescription("Determines the radius of the area of effect damage caused with a specialized weapon.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            BaseEitr = config.Bind(category, Configs.GenerateConfigKey("BaseEitr"), 25,
                new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusAttackSpeedTwoHanded = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedTwoHanded", "%"), 25,
                new ConfigDescription("Determines the increase, as a percentage, to the attack speed with two-handed weapons.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusDamageMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageMeleeWeapons", "%"), 5,
                new ConfigDescription("Additional damage, as a percentage, melee weapons (except for knives and claws) will cause as lightning damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusDamageSpecializedWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageSpecializedWeapons", "%"), 10,
                new ConfigDescription("Additional damage, as a percentage, axes, swords and polearms will cause as lightning damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusEnergy = config.Bind(category, Configs.GenerateConfigKey("BonusEnergy"), 1,
                new ConfigDescription("Determines the amount of additional base energy granted to the player.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            // Lower is faster, because the value multiplies reload time. The lower bound of 1
            // keeps reload time above zero.
            ReloadSpeedModifierCrossbows = config.Bind(category, Configs.GenerateConfigKey("ReloadSpeedModifierCrossbows", "%"), 60,
                new ConfigDescription("Modifier, as a percentage, to the reload speed of crossbows.", new AcceptableValueRange<int>(1, 200), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion Configuration

        /// <summary>
        /// Seconds until the next cosmetic roll. Starting at 1 delays the first roll by one second.
        /// </summary>
        private float updateTimer = 1f;
        /// <summary>
        /// The most recently started lightning effect, or null. It is stopped before a new one
        /// replaces it.
        /// </summary>
        private LightningEffect fxLightning;

        public AttributeThunderForger()
        {
        }

        public AttributeThunderForger(object properties) : base(properties)
        {
        }

        public AttributeThunderForger(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // The last argument shows the reload change as a reduction, e.g. 60 displays as 40.
            // The damage and attack speed values are scaled by their global modifiers.
            return Helper.SafeFormat(base.GetTooltip(),
                BonusDamageSpecializedWeapons.Value * Helper.GetDamageModifier(),
                BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(),
                AoeDamageFactor.Value * Helper.GetDamageModifier(),
                BaseEitr.Value,
                BonusEnergy.Value,
                BonusAttackSpeedTwoHanded.Value * Helper.GetAttackSpeedModifier(),
                100 - ReloadSpeedModifierCrossbows.Value);
        }

        public override void Update(float dt)
        {
            // The timer pauses while the owner is dead.
            if (!Owner.IsDead())
            {
                updateTimer -= dt;

                if (updateTimer <= 0)
                {
                    // Rolls a 40% chance only when passive effects are enabled and the owner
                    // neither sits nor crouches. A failed or skipped roll still waits a full
                    // second.
                    if (Configs.EnablePassiveSpecialEffects.Value &&
                        !Owner.IsSitting() && !Owner.IsCrouching() &&
                        UnityEngine.Random.Range(0f, 1f) <= 40 * 0.01f)
                    {
                        fxLightning?.Stop();
                        fxLightning = Owner.gameObject.AddComponent<LightningEffect>();
                        // The prefab depends on whether a network scene exists.
                        fxLightning.CreateLightningEffects(ZNetScene.instance != null ? Cache.FxLightningWithoutSoundOnline : Cache.FxLightningWithoutSoundOffline, 1, UnityEngine.Random.Range(0.25f, 0.5f));
                    }

                    // Adding one second instead of resetting keeps the overshoot, so rolls stay
                    // close to once per second, e.g. a timer of -0.01 becomes 0.99.
                    ++updateTimer;
                }
            }

            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Skips hits with no weapon or no blockable damage, which would give zero area damage.
            if (Owner.GetCurrentWeapon() != null && hit.GetTotalBlockableDamage() > 0)
            {
                // Weapon skill and hit skill must both be Axes or both be Clubs. A hit of another
                // skill while holding an axe is ignored.
                if ((Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes && hit.m_skill == Skills.SkillType.Axes) ||
                    (Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Clubs && hit.m_skill == Skills.SkillType.Clubs))
                {
                    // Convert to lightning damage, and set skill None to make it not affected by player's skills
                    HitData hitClone = hit.Clone();
                    // Works on a clone so the original hit is left unchanged. Replacing the whole
                    // damage struct drops every other type, e.g. 60 total blockable at 35% gives
                    // 21 lightning times the damage modifier.
                    hitClone.m_damage = new HitData.DamageTypes()
                    {
                        m_lightning = hit.GetTotalBlockableDamage() * (AoeDamageFactor.Value / 100f) * Helper.GetDamageModifier()
                    };
                    hitClone.m_skill = Skills.SkillType.None;

                    Helper.DoAreaDamage(hitClone, AoeDamageRadius.Value, true, false, false, false, victim);
                    // Both the stone and lightning hit effects spawn at the original hit point and
                    // are handed to DestroyFx.
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxStoneHit, hit.m_point, Quaternion.identity), false, false);
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxLightningHit, hit.m_point, Quaternion.identity), false, false);
                }
            }

            base.OnVictimDamage(victim, hit);
        }

        public override void OnPlayerDeath()
        {
            // Ends the tracked cosmetic lightning when the player dies.
            fxLightning?.Stop();

            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            // Also stops the tracked effect when the attribute is destroyed.
            fxLightning?.Stop();

            base.OnDestroy();
        }

        /// <summary>
        /// Reads the original reload time rather than the modified one, so repeated calls do not
        /// compound, e.g. 2 seconds at 60% becomes 1.2.
        /// </summary>
        public void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // Crossbow reload speed

            modifiedData.m_attack.m_reloadTime = originalData.m_attack.m_reloadTime * GetReloadSpeedModifier();
        }

        public int GetBonusMaxEnergy()
        {
            return BonusEnergy.Value;
        }

        /// <summary>
        /// Returns the flat base eitr amount, not a percentage.
        /// </summary>
        public float GetBonusMaxEitr()
        {
            return BaseEitr.Value;
        }

        public float GetReloadSpeedModifier()
        {
            return ReloadSpeedModifierCrossbows.Value / 100f;
        }

        /// <summary>
        /// Returns a raw fraction, e.g. 25 gives 0.25, without the attack speed modifier that the
        /// tooltip applies.
        /// </summary>
        public float GetAttackSpeedIncreaseFactor()
        {
            return BonusAttackSpeedTwoHanded.Value / 100f;
        }

        /// <summary>
        /// The melee and specialized factors include the damage modifier, e.g. 10 with a modifier
        /// of 1 gives 0.1.
        /// </summary>
        public float GetBonusDamageFactorMeleeWeapons()
        {
            return (BonusDamageMeleeWeapons.Value / 100f) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorSpecializedWeapons()
        {
            return (BonusDamageSpecializedWeapons.Value / 100f) * Helper.GetDamageModifier();
        }
    }
}
