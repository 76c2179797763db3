/*
 * Implements a short-range forward blast ability. Execute turns the owner to the look direction
 * and, if configured, stores and hides the equipped weapons. It then starts a stab animation and
 * arms a 0.3 second timer. When Update runs that timer out it calls SpawnBlast, which launches an
 * effect, sweeps a sphere forward and gives each enemy character it finds blunt damage and push
 * force once, staggering them when abilities are infused. A second 0.3 second timer then re-equips
 * the stored weapons. The player constructor reads the static config entries, so SetupConfigs must
 * have bound them first.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityBlast : DemigodAbility
    {
        private static ConfigEntry<bool> HideWeapons;

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;

        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        
        private static ConfigEntry<int> PushForce;
        private static ConfigEntry<int> InfusedIncreasedPushForce;

        /// <summary>
        /// Animation started in Execute. SpawnBlast checks Owner.InAttack() after the delay, so the
        /// blast only fires if this attack is still playing.
        /// </summary>
        private const string AttackAnimTrigger = "knife_stab2";

        private const float BlastDelay = 0.3f;
        private const float PostBlastRearmDelay = 0.3f;

        /// <summary>
        /// Both timers use -1 for idle. Update only counts a timer down while it is above zero, so
        /// each one fires once after being set to a positive delay.
        /// </summary>
        private float blastTimer = -1f;
        private float rearmTimer = -1f;

        /// <summary>
        /// Weapons captured in Execute before hiding and handed back on rearm. They are only
        /// assigned when HideWeapons is enabled.
        /// </summary>
        private ItemDrop.ItemData leftItem;
        private ItemDrop.ItemData rightItem;
        
        public AbilityBlast(AbilityParametersStruct abilityInfo)
            : base(abilityInfo)
        { }

        /// <summary>
        /// Cooldown and EnergyCost are copied from the config values at construction.
        /// </summary>
        public AbilityBlast(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityBlast;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            HideWeapons = config.Bind(
                category,
                Configs.GenerateConfigKey("HideWeapons"), 
                true,
                new ConfigDescription("Hide weapons when casting the ability.", null, Configs.SetOrder(order: 1, isAdminOnly: true)));
            
            AbilityCooldown = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 
                3,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            
            AbilityEnergyCost = config.Bind(
                category, 
                Configs.GenerateConfigKey("AbilityEnergyCost"),
                1, 
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(
                category,
                Configs.GenerateConfigKey("BaseDamage"), 
                5f, 
                new ConfigDescription("Damage at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey("DamagePerLevel"), 
                0.7f, 
                new ConfigDescription("Damage per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            PushForce = config.Bind(
                category,
                Configs.GenerateConfigKey("PushForce"), 
                250, 
                new ConfigDescription("Determines the push force applied to affected enemies.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            // Percentage added on top of PushForce once infused: 100 doubles the push and 0 leaves
            // it unchanged.
            InfusedIncreasedPushForce = config.Bind(
                category,
                Configs.GenerateConfigKey("InfusedIncreasedPushForce", "%"), 
                100, 
                new ConfigDescription("Determines the increased push force as a percentage. Applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 500), Configs.SetOrder(order: -1, isAdminOnly: true)));

        }

        public override string GetTooltip()
        {
            // The tooltip placeholders get the base and per-level damage, each scaled by the
            // owner's damage modifier, rather than the current computed damage.
            return Helper.SafeFormat(base.GetTooltip(), BaseDamage.Value * Helper.GetDamageModifier(Owner), DamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedIncreasedPushForce.Value);
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage().ToString("0"));
        }

        public override void Update(float dt)
        {
            if (blastTimer > 0f)
            {
                blastTimer -= dt;

                if (blastTimer <= 0f)
                {
                    SpawnBlast();
                }
            }

            if (rearmTimer > 0f)
            {
                rearmTimer -= dt;

                if (rearmTimer <= 0f)
                {
                    // Restores the weapons captured in Execute without playing an equip animation.
                    Helper.ReEquipWeaponsWithoutAnim(Owner, leftItem, rightItem);
                }
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Refuses while the player is busy or sitting, before the base class's own checks run.
            if (Helper.IsPlayerBusy(Owner, true, true, true) || Owner.IsSitting())
                return false;

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            Owner.FaceLookDirection();
            
            if (HideWeapons.Value)
            {
                leftItem = Owner.m_leftItem;
                rightItem = Owner.m_rightItem;
                
                Helper.HideWeaponsWithoutAnim(Owner);
            }
            
            Helper.TriggerAnim(Owner, AttackAnimTrigger, 1f);

            // Delays the damage so it lands during the stab animation. Update performs the
            // countdown.
            blastTimer = BlastDelay;

            base.Execute();
        }

        private void SpawnBlast()
        {
            // If the attack was interrupted during the delay, no blast is spawned. The rearm is
            // still scheduled so the weapons are not left hidden.
            if (!Owner.InAttack())
            {
                if (HideWeapons.Value)
                    rearmTimer = PostBlastRearmDelay;
                return;
            }
            
            Owner.FaceLookDirection();
            
            // The blast origin is 1.5 units ahead of the character's center. The effect object is
            // pushed forward by a rigidbody force, and damage is resolved separately below.
            Vector3 position = Owner.GetCenterPoint() + Owner.transform.forward * 1.5f;
            GameObject fxObject = Helper.SpawnGameObject(Resources.FxBlast, position, Quaternion.identity);
            fxObject.transform.GetComponent<Rigidbody>().AddForce(Owner.transform.forward * 6500);
            Helper.DestroyFx(fxObject, false);

            Helper.PlaySoundEffect(Resources.SfxBlast, Owner.gameObject.transform.position);

            GameCamera.instance.AddShake(Owner.transform.position, 25f, 1.25f, false);

            bool infusedBlast = Helper.AreAbilitiesInfused(Owner);

            var hit = new HitData();
            
            hit.SetAttacker(Owner);
            hit.m_damage.m_blunt = GetDamage();
            hit.m_point = position;
            // Example: PushForce 250 with InfusedIncreasedPushForce 100 gives 250 * (100/100 + 1)
            // = 500. The float cast keeps a value like 50 from truncating to 0.
            hit.m_pushForce = infusedBlast
                ? PushForce.Value * (((float) InfusedIncreasedPushForce.Value / 100) + 1f)
                : PushForce.Value;

            // One character can expose several colliders along the sweep. This set makes each hit
            // object take damage at most once.
            var damaged = new HashSet<GameObject>();

            // Sweeps a sphere of radius 2.5 forward for 7.5 units from the blast origin, testing
            // only the character layer mask.
            var hits = Physics.SphereCastAll(position, 2.5f, Owner.transform.forward, 7.5f, (int)Cache.LayerMaskCharacters);
            
            foreach (var raycastHit in hits)
            {
                var hitObject = Projectile.FindHitObject(raycastHit.collider);

                if (hitObject == null || damaged.Contains(hitObject)) 
                    continue;
                
                var character = hitObject.GetComponent<Character>();

                if (character == null || !Helper.AreCharactersEnemies(Owner, character)) 
                    continue;
                        
                // The same HitData is reused for every target, so its direction is recomputed here
                // to point from the blast origin to this character.
                hit.m_dir = (hitObject.transform.position - position).normalized;
                        
                character.Damage(hit);
                        
                if (infusedBlast)
                    character.Stagger(hit.m_dir);

                damaged.Add(hitObject);
            }
            
            Owner.AddNoise(40f);

            // Re-equip weapons
            if (HideWeapons.Value)
            {
                rearmTimer = PostBlastRearmDelay;
            }
        }

        /// <summary>
        /// Example: BaseDamage 5, DamagePerLevel 0.7 and skill level 20 give 5 + 14 = 19, which is
        /// then multiplied by the owner's damage modifier.
        /// </summary>
        public float GetDamage(float skillLevel)
        {
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        /// <summary>
        /// Uses the owner's current demigod skill level. The status tooltip shows this value
        /// rounded to a whole number.
        /// </summary>
        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
