/*
 * Casts a delayed forward cleave. Execute picks a delay from the equipped weapon's skill type and
 * arms a timer, Update counts it down and calls DoDamage when the timer crosses zero, and DoDamage
 * plays effects and damages what a forward capsule sweep touches. ModifyWeaponSharedData swaps the
 * weapon's attacks for a cloned bronze-sword secondary attack so the swing animation plays. The
 * static config entries are bound in SetupConfigs and read by the player constructor, tooltips and
 * damage accessors, so they must be bound before any of those run.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityCleave : DemigodAbility
    {
        /// <summary>
        /// Animation triggers chosen in ModifyWeaponSharedData: the polearm one for weapons with
        /// the Polearms skill, the sword one for every other weapon.
        /// </summary>
        public const string SecondaryAttackAnimTriggerSword = "sword_secondary";
        public const string SecondaryAttackAnimTriggerPolearm = "atgeir_attack0";
        public const float DamageDelaySwords = 0.5f;
        /// <summary>
        /// Polearms hit sooner: 0.5 * 0.6 = 0.3 seconds after Execute instead of 0.5.
        /// </summary>
        public const float DamageDelayPolearms = DamageDelaySwords * 0.6f;
        public const float DamageCapsuleRadius = 1f;
        /// <summary>
        /// With radius 1, the sweep capsule runs from 1 to 8 units in front of the owner's center
        /// point.
        /// </summary>
        public const float DamageCapsuleLength = DamageCapsuleRadius * 8f;

        /// <summary>
        /// Static, so every instance shares one set of values; they stay null until SetupConfigs
        /// binds them.
        /// </summary>
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> DamageModifier;
        private static ConfigEntry<int> PushForce;
        private static ConfigEntry<float> InfusedDamagePerLevel;

        /// <summary>
        /// Binds each setting under the given category with a default and an allowed range; for
        /// example, cooldown defaults to 5 seconds within 0 to 600, and the damage modifier
        /// defaults to 100 percent within 0 to 500.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityCooldown), "seconds"), 5, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityEnergyCost)), 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            DamageModifier = config.Bind(category, Configs.GenerateConfigKey(nameof(DamageModifier), "%"), 100, new ConfigDescription("Determines the damage that the player will inflict on their enemies, relative to the damage inflicted with the equipped weapon.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            PushForce = config.Bind(category, Configs.GenerateConfigKey(nameof(PushForce)), 250, new ConfigDescription("Determines the push force applied to affected enemies.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            InfusedDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(InfusedDamagePerLevel)), 0.5f, new ConfigDescription("Additional lightning damage per demigod skill level inflicted on enemies. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0f, 10f), Configs.SetOrder(-1, true, true)));
        }

        /// <summary>
        /// Attack template built in the player constructor and handed to the weapon by
        /// ModifyWeaponSharedData.
        /// </summary>
        private Attack attack;
        /// <summary>
        /// Seconds left until DoDamage; a value at or below zero means no cleave is pending, and -1
        /// is the idle start value.
        /// </summary>
        private float abilityTimer = -1f;

        /// <summary>
        /// Leaves Icon, Cooldown, EnergyCost and attack unset; only the player constructor fills
        /// them.
        /// </summary>
        public AbilityCleave(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        public AbilityCleave(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityCleave;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;

            // Requires ZNetScene to be loaded with the SwordBronze prefab; the edits below are
            // made on the cloned attack rather than on the prefab's own attack object.
            attack = ZNetScene.instance.GetPrefab("SwordBronze").GetComponent<ItemDrop>().m_itemData.m_shared.m_secondaryAttack.Clone();
            // The borrowed swing is set to projectile type with half the damage multiplier and no
            // stamina cost; the cleave's own damage comes from DoDamage, not from this attack.
            attack.m_attackType = Attack.AttackType.Projectile;
            attack.m_damageMultiplier = 0.5f;
            attack.m_attackStamina = 0f;
        }

        public override string GetTooltip()
        {
            // Fills the base tooltip template with the damage percent scaled by the global damage
            // modifier and the raw push force, e.g. 100 and 250 at default settings with a
            // modifier of 1.
            return Helper.SafeFormat(base.GetTooltip(), (DamageModifier.Value * Helper.GetDamageModifier()), PushForce.Value);
        }
        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), (InfusedDamagePerLevel.Value * Helper.GetDamageModifier(Owner)));
        }
        public override string GetStatusTooltip()
        {
            // Shows the current total of weapon-based and infused damage, rounded to a whole
            // number.
            return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamage() + GetInfusedDamage()).ToString("0"));
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Busy or sitting players are refused before the base checks run.
            if (Helper.IsPlayerBusy(Owner, true, true, false) || Owner.IsSitting()) return false;
            return base.CanExecute(showMessage);
        }
        
        public override void Execute()
        {
            Owner.FaceLookDirection();
            // A missing weapon counts as not a polearm, so it falls back to the sword delay.
            bool isPolearm = Owner.GetCurrentWeapon() != null && Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms;

            // Arming the timer again while a cleave is pending restarts the countdown, so only one
            // DoDamage follows.
            abilityTimer = isPolearm ? DamageDelayPolearms : DamageDelaySwords;
            base.Execute();
        }

        public override void Update(float dt)
        {
            if (abilityTimer > 0f)
            {
                abilityTimer -= dt;
                // Once the timer reaches zero it is no longer decremented, so DoDamage fires once
                // per armed timer; e.g. 0.3 s at 60 frames per second fires on about the 18th
                // frame.
                if (abilityTimer <= 0f)
                {
                    DoDamage();
                }
            }
            base.Update(dt);
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // Both attacks point to the same object, so setting the animation on the secondary
            // attack also changes the primary attack and the stored template; the last weapon type
            // passed here decides the trigger until the next call.
            modifiedData.m_attack = attack;
            modifiedData.m_secondaryAttack = attack;
            modifiedData.m_secondaryAttack.m_attackAnimation = (modifiedData.m_skillType == Skills.SkillType.Polearms) ? SecondaryAttackAnimTriggerPolearm : SecondaryAttackAnimTriggerSword;
        }

            /// <summary>
            /// Plays the cleave visuals and sound, builds one HitData, then sweeps a capsule
            /// forward and applies the hit to enemy characters and, unless resources are protected,
            /// to destructible objects.
            /// </summary>
            private void DoDamage()
            {
                Owner.FaceLookDirection();
                // Effects spawn one radius ahead of the owner's center, matching the start of the
                // damage capsule.
                Vector3 origin = Owner.GetCenterPoint() + Owner.transform.forward * DamageCapsuleRadius;
                Quaternion rotation = Owner.transform.rotation;

                // cleave FX
                for (int i = 0; i < 2; i++)
                {
                    GameObject fx = Helper.SpawnGameObject(Resources.FxWindDirectionalWoosh, origin, rotation);
                    fx.transform.localScale = new Vector3(1f, 1f, 3f);
                    // The second woosh is larger: for i = 1, (1, 1, 3) is multiplied by 0.3 + 1,
                    // giving (1.3, 1.3, 3.9); the first stays at (1, 1, 3).
                    fx.transform.localScale *= i * DamageDelayPolearms + 1f;
                    Helper.DestroyFx(fx, false, false);
                }
                GameObject fxBlast = Helper.SpawnGameObject(Resources.FxWindBlast, origin, Quaternion.identity);
                // Requires the wind blast prefab to carry a Rigidbody, which is pushed along the
                // owner's facing.
                fxBlast.transform.GetComponent<Rigidbody>().AddForce(Owner.transform.forward * 3500f);
                Helper.DestroyFx(fxBlast, false, false);

                // cleave SOUND
                Helper.PlaySoundEffect(Resources.SfxDeepBlast, origin);
                GameCamera.instance.AddShake(Owner.transform.position, 25f, 1.25f, false);

                // generate the hit data
                HitData hitData = new HitData();
                // Blunt damage scales with the equipped weapon; the lightning part is zero unless
                // abilities are infused.
                hitData.m_damage.m_blunt = GetDamage();
                hitData.m_damage.m_lightning = GetInfusedDamage();
                hitData.m_skill = Skills.SkillType.None;
                hitData.m_pushForce = PushForce.Value;
                hitData.SetAttacker(Owner);
                // Decided once per cleave around the owner's center; it only gates destructibles
                // below, never characters.
                bool cannotAffectResources = Helper.PreventSpecialDamageToResources(Owner, Owner.GetCenterPoint(), 10f, 6f);

                // A capsule cast can return several colliders of one object, so this set keeps
                // each object from being damaged twice.
                var affectedObjects = new HashSet<GameObject>();
                // Sweeps a capsule of radius 2.5, spanning 1 to 8 units ahead of the center, a
                // further 1 unit forward against every layer.
                foreach (var hit in Physics.CapsuleCastAll(Owner.GetCenterPoint() + Owner.transform.forward * DamageCapsuleRadius, Owner.GetCenterPoint() + Owner.transform.forward * DamageCapsuleLength, 2.5f, Owner.transform.forward, 1f, Cache.LayerMaskEverything ))
                {
                    var hitObject = Projectile.FindHitObject(hit.collider);
                    if (hitObject == null || affectedObjects.Contains(hitObject)) continue;
                    // Direction is written into the shared HitData before the type checks and used
                    // by whichever target is damaged next.
                    hitData.m_dir = (hitObject.transform.position - Owner.transform.position).normalized;

                    if (hitObject.GetComponent<Character>() is var character && character != null)
                    {
                        // Non-enemy characters are skipped without being recorded, so a later
                        // collider of theirs is checked and skipped again.
                        if (Helper.AreCharactersEnemies(Owner, character))
                        {
                            hitData.m_point = character.GetCenterPoint();
                            character.Damage(hitData);
                            affectedObjects.Add(hitObject);
                        }
                        // Characters never fall through to the destructible branch, even when they
                        // are not enemies.
                        continue;
                    }

                    if (cannotAffectResources) continue;
                    if (hitObject.GetComponent<IDestructible>() is var destructible && destructible != null)
                    {
                        // Pickables and ships are excluded even when they are destructible.
                        if (
                            !hitObject.TryGetComponent<Pickable>(out _) &&
                            !hitObject.TryGetComponent<Ship>(out _)
                        )
                        {
                            hitData.m_point = hitObject.transform.position;
                            destructible.Damage(hitData);
                            affectedObjects.Add(hitObject);
                        }
                    }
                }

                // make some noise
                Owner.AddNoise(50f);
            }

        #region accessors
        public float GetDamage() {
            // The unarmed weapon yields 0; otherwise total blockable weapon damage is scaled by
            // the percent setting and the global modifier, e.g. 40 * (150 / 100) * 1 = 60.
            return ((Owner.GetCurrentWeapon() != Owner.m_unarmedWeapon.m_itemData ? Owner.GetCurrentWeapon().GetDamage().GetTotalBlockableDamage() : 0) * (DamageModifier.Value / 100f)) * Helper.GetDamageModifier();
        }
        /// <summary>
        /// Linear in skill level: at 0.5 per level, level 40 gives 20 before the owner's damage
        /// modifier.
        /// </summary>
        public float GetInfusedDamage(float skillLevel) { return (InfusedDamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner); }
        public float GetInfusedDamage()
        {
            // Without infusion the lightning part is 0, so both the hit and the status tooltip
            // show weapon damage only.
            if (!Helper.AreAbilitiesInfused(Owner)) return 0f;
            return GetInfusedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
        #endregion
    }
}
