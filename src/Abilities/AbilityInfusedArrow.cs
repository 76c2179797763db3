/*
 * Implements a timed buff that adds frost damage to the player's weapon and gives tracked arrows
 * an area burst on impact. ModifyWeaponSharedData raises the weapon's frost damage by GetDamage.
 * While the buff is active, Update keeps a frost effect on the right hand and removes it once the
 * buff ends; Stop also clears it. Arrows registered through AddInfusedArrow are kept in a list,
 * and OnProjectileHit only reacts to those, spreading a share of the arrow's blockable damage
 * around the impact point and then forgetting the arrow. When abilities are infused, the burst
 * uses a larger radius and mixes blunt with frost damage.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityInfusedArrow : DemigodAbility
    {
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityDuration;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BonusBaseDamage;
        private static ConfigEntry<float> BonusDamagePerLevel;
        private static ConfigEntry<int> InfusedAoeDamageFactor;
        private static ConfigEntry<int> InfusedAoeDamageRadius;

        /// <summary>
        /// Arrow objects that qualify for the impact burst. An entry is removed when it is handled,
        /// so each arrow triggers at most one burst.
        /// </summary>
        private readonly List<GameObject> infusedArrows = new List<GameObject>();

        /// <summary>
        /// Right-hand effect instance. When it is null, Update creates a new one while the buff is
        /// active.
        /// </summary>
        private GameObject fxHandRight;

        public AbilityInfusedArrow(AbilityParametersStruct abilityInfo)
            : base(abilityInfo)
        { }

        public AbilityInfusedArrow(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityInfusedArrow;
            Cooldown = AbilityCooldown.Value;
            Duration = AbilityDuration.Value;
            EnergyCost = AbilityEnergyCost.Value;
            IsBuff = true;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 
                1,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityDuration = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityDuration", "seconds"), 
                5, 
                new ConfigDescription("Duration, in seconds, until the buff is deactivated if not used.", new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityEnergyCost"), 
                1, 
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            // Percentage of the arrow's blockable damage dealt as frost area damage when not
            // infused. At 0 the area damage call still runs, but with no damage.
            AoeDamageFactor = config.Bind(
                category,
                Configs.GenerateConfigKey("AoeDamageFactor", "%"), 
                35, 
                new ConfigDescription("Determines the fraction of the total damage applied as area of effect (converted to pure frost damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            
            AoeDamageRadius = config.Bind(
                category,
                Configs.GenerateConfigKey("AoeDamageRadius"), 
                2, 
                new ConfigDescription("Determines the radius of the area of effect damage. The area damage is derived from the bonus damage.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            BonusBaseDamage = config.Bind(
                category,
                Configs.GenerateConfigKey("BonusBaseDamage"), 
                10f, 
                new ConfigDescription("Additional frost damage at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));

            BonusDamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey("BonusDamagePerLevel"), 
                1.4f, 
                new ConfigDescription("Additional frost damage per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            InfusedAoeDamageFactor = config.Bind(
                category,
                Configs.GenerateConfigKey("InfusedAoeDamageFactor", "%"), 
                35, 
                new ConfigDescription("Determines the fraction of the total damage applied as area of effect (converted to pure blunt and frost damage). Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            
            InfusedAoeDamageRadius = config.Bind(
                category,
                Configs.GenerateConfigKey("InfusedAoeDamageRadius"), 
                5, 
                new ConfigDescription("Determines the radius of the area of effect damage. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }
        
        public override string GetTooltip()
        {
            // The third placeholder is only supplied from localization version 120 onward. Older
            // strings get just the two damage values.
            if (NorseDemigods.LocalizationVersion >= 120)
                return Helper.SafeFormat(base.GetTooltip(), BonusBaseDamage.Value * Helper.GetDamageModifier(Owner), BonusDamagePerLevel.Value * Helper.GetDamageModifier(Owner), AoeDamageFactor.Value * Helper.GetDamageModifier());
            
            return Helper.SafeFormat(base.GetTooltip(), BonusBaseDamage.Value * Helper.GetDamageModifier(Owner), BonusDamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAoeDamageFactor.Value * Helper.GetDamageModifier());
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage().ToString("0"));
        }

        public void OnProjectileHit(Projectile projectile, Collider collider)
        {
            // Only arrows registered through AddInfusedArrow trigger the burst. Other projectiles
            // are ignored.
            if (infusedArrows.Contains(projectile.gameObject))
            {
                // The impact point is the spot on the hit collider's bounds closest to the arrow.
                Vector3 position = collider.ClosestPointOnBounds(projectile.transform.position);

                var hitGameObject = Projectile.FindHitObject(collider);
                // Null when the collider yields no hit object or that object has no Character. It
                // is passed to Helper.DoAreaDamage either way.
                var hitCharacter = hitGameObject?.GetComponent<Character>();
                
                if (Helper.AreAbilitiesInfused(Owner))
                {
                    // Half the blockable damage times the factor goes to both blunt and frost, so
                    // the total matches the factor. Example: 100 blockable damage at factor 35
                    // gives 17.5 blunt plus 17.5 frost, before Helper.GetDamageModifier() is
                    // applied.
                    float damage = projectile.m_damage.GetTotalBlockableDamage() / 2f * (InfusedAoeDamageFactor.Value / 100F) * Helper.GetDamageModifier();
                    
                    var hit = new HitData();
                    hit.SetAttacker(Owner);
                    hit.m_backstabBonus = 4f;
                    hit.m_damage.m_blunt = damage;
                    hit.m_damage.m_frost = damage;
                    hit.m_point = position;

                    // The infused burst uses its own radius (default 5) and passes hitCharacter
                    // twice, along with different flags from the plain burst.
                    Helper.DoAreaDamage(hit, InfusedAoeDamageRadius.Value, true, true, true, false, hitCharacter, hitCharacter);
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxExplosion, position, Quaternion.identity), false);
                    Helper.PlaySoundEffect(Resources.SfxBlast, projectile.gameObject.transform.position);
                }
                else
                {
                    // Example: 100 blockable damage at factor 35 gives 35 frost, which is then
                    // multiplied by Helper.GetDamageModifier() called without the owner.
                    float totalDamage = projectile.m_damage.GetTotalBlockableDamage() * (AoeDamageFactor.Value / 100.0f) * Helper.GetDamageModifier();

                    var hit = new HitData { m_backstabBonus = 4f };
                    hit.SetAttacker(Owner);
                    hit.m_damage.m_frost = totalDamage;
                    hit.m_point = position;

                    // The plain burst uses the smaller configured radius (default 2) and passes
                    // the struck character once.
                    Helper.DoAreaDamage(hit, AoeDamageRadius.Value, true, false, true, false, hitCharacter);

                    GameObject fxObject = Helper.SpawnGameObject(Resources.FxFrostHit, position, Quaternion.identity);
                    fxObject.transform.localScale = Vector3.one;

                    Helper.DestroyFx(fxObject, false);
                }

                // Forgets the arrow after its burst so a further hit by the same object does
                // nothing.
                infusedArrows.Remove(projectile.gameObject);
            }
        }

        public override void Update(float dt)
        {
            if (IsActive)
            {
                // The bone lookup only runs when no effect exists, so the hand effect is created
                // once per activation instead of every frame.
                if (fxHandRight == null)
                {
                    Transform rightHandBone = Owner.GetComponent<ZSyncAnimation>().GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.RightMiddleProximal);
                    fxHandRight = CreateHandEffect(rightHandBone);
                }
            }
            else
            {
                // Clears the hand effect on every frame the buff is inactive, which covers expiry
                // as well as Stop.
                Helper.DestroyFx(fxHandRight);
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, true, true))
                return false;

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            Helper.PlaySoundEffect(Resources.SfxEnchant, Owner.gameObject.transform);

            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // The disenchant sound only plays if the buff was running, so stopping an inactive
            // ability is silent.
            if (IsActive)
            {
                Helper.PlaySoundEffect(Resources.SfxDisenchant, Owner.gameObject.transform);
            }

            Helper.DestroyFx(fxHandRight);

            base.Stop(keyUp);
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // Frost is set from the original data rather than added to the modified copy, so
            // repeated calls do not stack. For example, 5 original frost plus 38 bonus gives 43
            // each time.
            modifiedData.m_damages.m_frost = originalData.m_damages.m_frost + GetDamage();

            base.ModifyWeaponSharedData(modifiedData, in originalData);
        }

        private GameObject CreateHandEffect(Transform transform)
        {
            GameObject fxObject = Helper.SpawnGameObject(Resources.FxFrostHand, transform);
            // Nudges the effect 0.0005 along the bone's local Z from its spawned position.
            fxObject.transform.localPosition = fxObject.transform.localPosition + new Vector3(0f, 0f, 0.0005f);
            return fxObject;
        }

        public void AddInfusedArrow(GameObject arrow)
        {
            infusedArrows.Add(arrow);
        }
        
        /// <summary>
        /// Example: BonusBaseDamage 10, BonusDamagePerLevel 1.4 and skill level 20 give 10 + 28 =
        /// 38, which is then multiplied by the owner's damage modifier.
        /// </summary>
        public float GetDamage(float skillLevel)
        {
            return (BonusBaseDamage.Value + BonusDamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
