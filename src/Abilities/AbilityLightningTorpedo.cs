/*
 * Implements an eitr-costed spell that plays a mace swing animation and, after a fixed delay
 * matching the swing, fires a homing lightning projectile from the player's right hand. The
 * constructor copies a mace prefab's secondary attack into an Attack that ModifyWeaponSharedData
 * installs in both weapon attack slots. Execute spends eitr, starts the animation and arms
 * launchTimer, and Update later spawns the projectile, aims it at any character under the
 * crosshair and attaches a Torpedo component configured with turn rate and speed. Damage and eitr
 * cost are computed on demand from static config, skill level and infusion state, and
 * OnProjectileHitEnemy rolls for an energy refund.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using NorseDemigods.Controllers;
using UnityEngine;

// ReSharper disable HeapView.DelegateAllocation
// ReSharper disable HeapView.BoxingAllocation
// ReSharper disable HeapView.PossibleBoxingAllocation

namespace NorseDemigods.Abilities
{
    public class AbilityLightningTorpedo : DemigodAbility
    {
        // config
        private static ConfigEntry<int> AbilityEitrCost;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<float> ProjectileRotationSpeed;
        private static ConfigEntry<int> ProjectileSpeed;
        private static ConfigEntry<int> ProjectileTargetSeekRadius;
        private static ConfigEntry<int> InfusedAbilityEitrCostReduction;
        private static ConfigEntry<float> InfusedProjectileRotationIncrease;

        // private var
        private Attack attack;
        /// <summary>
        /// Counts down from ProjectileLaunchDelay after Execute, and is -1 while no launch is
        /// pending.
        /// </summary>
        private float launchTimer = -1f;
        /// <summary>
        /// Resolved from the animator on the first launch and reused afterwards.
        /// </summary>
        private Transform rightHandJoint;

        // constants
        private const string AttackAnimTrigger = "mace_secondary";
        private const float ProjectileLaunchDelay = 0.9f; // time when animation hits

        #region init

        public AbilityLightningTorpedo(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityLightningTorpedo(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player,
            demigod, abilityInfo)
        {
            // Attack type None and zero stamina are set on the copy returned by Clone. The
            // projectile itself is spawned by Update on a timer, not by this attack.
            attack = ZNetScene.instance.GetPrefab("MaceBronze").GetComponent<ItemDrop>().m_itemData.m_shared
                .m_secondaryAttack.Clone();
            attack.m_attackType = Attack.AttackType.None;
            attack.m_attackStamina = 0f;
            attack.m_attackEitr = GetAbilityEitrCost();
        }

        #endregion

        #region methods

        #region tooltip

        public override string GetTooltip()
        {
            // Blunt and lightning each receive the full damage value, so the tooltip doubles it to
            // show the combined hit.
            return Helper.SafeFormat(base.GetTooltip(),
                BaseDamage.Value * Helper.GetDamageModifier(Owner) * 2f,
                DamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2f,
                EnergyRegenerationChance.Value);
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(),
                InfusedAbilityEitrCostReduction.Value);
        }

        public override string GetStatusTooltip()
        {
            // Shows the current combined damage per hit across both types, rounded to a whole
            // number.
            return Helper.SafeFormat(base.GetStatusTooltip(),
                (GetDamage() * 2f).ToString("0"));
        }

        #endregion

        public override void Update(float dt)
        {
            if (launchTimer > 0f)
            {
                launchTimer -= dt;

                // Fires only on the update where the timer crosses zero. The timer then stays at
                // or below zero, so the outer check stops further decrements and each Execute
                // yields one projectile. Calling Execute again before launch only restarts the
                // delay.
                if (launchTimer <= 0f)
                {
                    // just to ensure
                    if (rightHandJoint == null)
                    {
                        // The proximal bone of the right middle finger serves as the projectile's
                        // spawn point.
                        rightHandJoint = Owner.GetComponent<ZSyncAnimation>().GetComponentInChildren<Animator>()
                            .GetBoneTransform(HumanBodyBones.RightMiddleProximal);
                    }

                    Projectile projectileComponent = Helper.SpawnGameObject(Resources.FxLightningTorpedo,
                        rightHandJoint.position, Quaternion.identity).GetComponent<Projectile>();
                    projectileComponent.m_owner = Owner;
                    projectileComponent.m_backstabBonus = 4f;
                    // Both types use the same value. At skill 100 with defaults and a damage
                    // modifier of 1, that is 5 + 0.45 * 100 = 50 each, 100 in total.
                    projectileComponent.m_damage = new HitData.DamageTypes {m_blunt = GetDamage(), m_lightning = GetDamage()};

                    // Infusion is read once here, so the turn-rate bonus and the flag passed to
                    // Torpedo agree.
                    bool infusedAbilities = Helper.AreAbilitiesInfused(Owner);

                    Character targetEnemy = null;
                    // The crosshair search is limited to ProjectileTargetSeekRadius. If it finds
                    // nothing, or a collider that does not resolve to a Character, targetEnemy
                    // stays null when passed to Setup.
                    if (Helper.FindCrosshairTarget(Owner, ProjectileTargetSeekRadius.Value, out Helper.HitInfo hitInfo, 0.2f, 0.5f))
                    {
                        GameObject hitObject = Projectile.FindHitObject(hitInfo.Collider);
                        // ReSharper disable once MergeIntoPattern
                        if (hitObject != null && hitObject.GetComponent<Character>() is Character hitCharacter)
                        {
                            targetEnemy = hitCharacter;
                        }
                    }

                    // With defaults the turn rate is 2 radians per second, or 2 + 1.5 = 3.5 when
                    // infused. Speed and seek radius come straight from config.
                    projectileComponent.gameObject.AddComponent<Torpedo>()
                        .Setup(Owner,
                            Vector3.up,
                            ProjectileTargetSeekRadius.Value,
                            ProjectileRotationSpeed.Value +
                            (infusedAbilities ? InfusedProjectileRotationIncrease.Value : 0f),
                            ProjectileSpeed.Value,
                            0.25f,
                            infusedAbilities,
                            targetEnemy);

                    Owner.gameObject.AddComponent<LightningEffect>()
                        .CreateLightningEffects(Cache.FxLightningWithSoundOnline, 5, 0.4f);

                    Helper.PlaySoundEffect(Resources.SfxPlasmaWoosh,
                        Owner.transform.position);
                }
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, false, false))
            {
                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // normally this is done by default, but we are using our own primary and secondary attacks so regen does not start.
            Owner.UseEitr(GetAbilityEitrCost());
            // The projectile is spawned by the timer armed next, not by this animation, so
            // ProjectileLaunchDelay is what lines the launch up with the swing.
            Helper.TriggerAnim(Owner, AttackAnimTrigger, 1f);
            launchTimer = ProjectileLaunchDelay;

            base.Execute();
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            // The eitr cost is charged in Execute through UseEitr and is also written into the
            // attack's m_attackEitr by the constructor and ModifyWeaponSharedData.
            AbilityEitrCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEitrCost"), 20,
                new ConfigDescription("Determines the amount of eitr required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 3,
                new ConfigDescription(
                    "Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.",
                    new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 5f,
                new ConfigDescription("Damage, per type (blunt, lightning), at demigod skill level zero.",
                    new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));
            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel"), 0.45f,
                new ConfigDescription("Damage, per type (blunt, lightning), per demigod skill level.",
                    new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 30,
                new ConfigDescription(
                    "Determines the chance, as a percentage, of regenerating one energy point whenever the ability hits an enemy.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            ProjectileRotationSpeed = config.Bind(category, Configs.GenerateConfigKey("ProjectileRotationSpeed"), 2f,
                new ConfigDescription("Determines how many radians per second the torpedo will turn to its target.",
                    new AcceptableValueRange<float>(0f, 20f), Configs.IsAdminOnlyAndAdvanced));
            ProjectileSpeed = config.Bind(category, Configs.GenerateConfigKey("ProjectileSpeed"), 25,
                new ConfigDescription("Determines the speed of the torpedo.", new AcceptableValueRange<int>(1, 200),
                    Configs.IsAdminOnlyAndAdvanced));
            ProjectileTargetSeekRadius = config.Bind(category, Configs.GenerateConfigKey("ProjectileTargetSeekRadius"), 40,
                new ConfigDescription("Determines the maximum distance from an enemy the torpedo can target.",
                    new AcceptableValueRange<int>(1, 100), Configs.IsAdminOnlyAndAdvanced));

            InfusedAbilityEitrCostReduction = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityEitrCostReduction"), 5,
                new ConfigDescription(
                    "Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 200), Configs.SetOrder(-1, true, true)));
            InfusedProjectileRotationIncrease = config.Bind(category, Configs.GenerateConfigKey("InfusedProjectileRotationIncrease"), 1.5f,
                new ConfigDescription(
                    "Determines how many more radians per second the torpedo will turn to its target. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<float>(0f, 20f), Configs.SetOrder(-2, true, true)));
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            modifiedData.m_attack = attack;
            // Both slots receive the same attack and the weapon's base damages are reset to
            // default, so the weapon adds no damage of its own. The eitr cost is recomputed here
            // so a change in infusion takes effect.
            modifiedData.m_secondaryAttack = attack;
            modifiedData.m_damages = default;

            attack.m_attackEitr = GetAbilityEitrCost();
        }

        public void OnProjectileHitEnemy()
        {
            // With the default of 30, a roll in [0, 1] must be at most 0.3. A configured 0 skips
            // the roll entirely, and no energy is granted while a draining ability is active.
            if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) &&
                UnityEngine.Random.Range(0f, 1f) <= (EnergyRegenerationChance.Value / 100f))
            {
                Demigod.DemigodStatusEffect.AddEnergy(1);
            }
        }

        /// <summary>
        /// Static accessor, so the area damage radius can be read without an ability instance.
        /// </summary>
        public static int GetAoeDamageRadius()
        {
            return AoeDamageRadius.Value;
        }

        public float GetDamage(float skillLevel)
        {
            // Grows linearly with skill level and is then scaled by the owner's damage modifier.
            // The result applies to each damage type separately.
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public int GetAbilityEitrCost(bool infusedAbilities)
        {
            // The infused reduction is clamped at zero. A cost of 20 minus a reduction of 5 gives
            // 15, while a reduction of 30 gives 0 rather than a negative cost.
            return Math.Max(
                infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value,
                0);
        }

        public int GetAbilityEitrCost()
        {
            return GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
        }

        #endregion
    }
}
