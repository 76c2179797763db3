/*
 * Casts a thrown fire bomb whose steps run on timers in Update. Execute checks the crosshair
 * target, may hide the owner's weapons, plays the throw animation and arms a launch timer. When
 * that timer expires, Update spawns the projectile with blunt and fire damage and plays effects;
 * if weapons were hidden, it also arms a rearm timer that re-equips them. OnProjectileHit takes an
 * impact point, applies chop and pickaxe damage in a radius, and schedules two later
 * DamageTreeLogs passes there. Static config entries from SetupConfigs, which must run before the
 * player constructor, set damage, radius, tiers and cooldowns.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;

namespace NorseDemigods.Abilities
{
    public class AbilityBomb : DemigodAbility
    {
        /// <summary>
        /// Weapons held at cast time, saved only when HideWeapons is on and re-equipped when the
        /// rearm timer expires.
        /// </summary>
        private ItemDrop.ItemData leftItem;
        private ItemDrop.ItemData rightItem;
        /// <summary>
        /// Right-hand bone used as the launch point, looked up on the first launch and then kept.
        /// </summary>
        private Transform rightHandJoint;
        /// <summary>
        /// launchTimer and rearmTimer count down only while positive; -1 leaves them idle until
        /// Execute or the launch arms them.
        /// </summary>
        private float launchTimer = -1f;
        private float rearmTimer = -1f;
        /// <summary>
        /// Impact point saved by OnProjectileHit for the delayed tree-log passes.
        /// </summary>
        private Vector3 explosionPoint;
        private float treeLogDamageTimer;
        /// <summary>
        /// Tree-log passes left to run; -1 until the first impact, then counts down from 2 to 0.
        /// </summary>
        private int treeLogDamageCount = -1;
        /// <summary>
        /// Set by Execute when the crosshair rests on an object with a MineRock, MineRock5, Tree,
        /// TreeBase or TreeLog component.
        /// </summary>
        private bool crosshairOverDestructible = false;

        private const string AttackAnimTrigger = "spear_throw";
        /// <summary>
        /// With a 0.5 second interval, the two log passes land 0.5 and 1.0 seconds after impact.
        /// </summary>
        private const float TreeLogDamageInterval = 0.5f;
        private const float ProjectileVelocity = 20f;
        private const float ProjectileLaunchAngle = 10f;
        /// <summary>
        /// The projectile leaves the hand 0.5 seconds after Execute; hidden weapons come back 0.6
        /// seconds later, 1.1 seconds after the cast.
        /// </summary>
        private const float ProjectileLaunchDelay = 0.5f;
        private const float PostProjectileLaunchRearmDelay = 0.6f;

        private static ConfigEntry<bool> HideWeapons;
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        private static ConfigEntry<float> DamageToResourcesBase;
        private static ConfigEntry<float> DamageToResourcesPerLevel;
        private static ConfigEntry<int> PushForce;
        private static ConfigEntry<short> ToolTier;
        private static ConfigEntry<short> InfusedToolTier;
        private static ConfigEntry<int> InfusedAbilityCooldown;

        /// <summary>
        /// BaseDamage and DamagePerLevel feed the 80/20 blunt and fire split, the resource settings
        /// feed chop and pickaxe damage, and the Infused entries replace their plain versions once
        /// abilities are infused.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            HideWeapons = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(HideWeapons)),
                defaultValue: true,
                new ConfigDescription(
                    "Hide weapons when casting the ability.",
                    null, Configs.SetOrder(1, true, true)));

            AbilityCooldown = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(AbilityCooldown), unit: "seconds"),
                defaultValue: 5,
                new ConfigDescription(
                    "Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(AbilityEnergyCost)),
                defaultValue: 1,
                new ConfigDescription(
                    "Determines the amount of energy required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            AoeDamageRadius = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(AoeDamageRadius)),
                defaultValue: 5,
                new ConfigDescription(
                    "Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.",
                    new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(BaseDamage)),
                defaultValue: 5f,
                new ConfigDescription(
                    "Damage, 80% blunt and 20% fire, at demigod skill level zero.",
                    new AcceptableValueRange<float>(0, 500f), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(DamagePerLevel)),
                defaultValue: 0.95f,
                new ConfigDescription(
                    "Damage, 80% blunt and 20% fire, per demigod skill level.",
                    new AcceptableValueRange<float>(0, 10f), Configs.IsAdminOnlyAndAdvanced));

            DamageToResourcesBase = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(DamageToResourcesBase)),
                defaultValue: 100f,
                new ConfigDescription(
                    "Determines the damage, at demigod skill level zero, the player will cause to trees and ores.",
                    new AcceptableValueRange<float>(0, 500f), Configs.IsAdminOnlyAndAdvanced));

            DamageToResourcesPerLevel = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(DamageToResourcesPerLevel)),
                defaultValue: 2f,
                new ConfigDescription(
                    "Determines the additional damage, per demigod skill level, the player will cause to trees and ores.",
                    new AcceptableValueRange<float>(0, 10f), Configs.IsAdminOnlyAndAdvanced));

            PushForce = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(PushForce)),
                defaultValue: 150,
                new ConfigDescription(
                    "Determines the push force applied to affected enemies.",
                    new AcceptableValueRange<int>(0, 300), Configs.IsAdminOnlyAndAdvanced));

            ToolTier = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(ToolTier)),
                defaultValue: (short)2,
                new ConfigDescription(
                    "Determines the tier level of the ability. The higher the value, the higher the tier of trees and ores that will be damaged.",
                    new AcceptableValueRange<short>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            InfusedToolTier = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(InfusedToolTier)),
                defaultValue: (short)3,
                new ConfigDescription(
                    "Determines the tier level of the ability after infusion. The higher the value, the higher the tier of trees and ores that will be damaged. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<short>(0, 10), Configs.SetOrder(-1, true, true)));

            InfusedAbilityCooldown = config.Bind(category,
                key: Configs.GenerateConfigKey(nameof(InfusedAbilityCooldown), unit: "seconds"),
                defaultValue: 3,
                new ConfigDescription(
                    "Determines the time, in seconds, that the player must wait before using the ability again. Overrides the default ability cooldown. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 600), Configs.SetOrder(-2, true, true)));
        }

        public AbilityBomb(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {

        }

        /// <summary>
        /// Cooldown starts at the plain setting; CanExecute later swaps in the infused value.
        /// </summary>
        public AbilityBomb(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityBomb;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            return
                Helper.SafeFormat(base.GetTooltip(),
                    BaseDamage.Value * Helper.GetDamageModifier(Owner),
                    DamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        public override string GetStatusTooltip()
        {
            // Shows total damage before the blunt and fire split, rounded to a whole number.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage().ToString("0"));
        }

        public override string GetInfusedTooltip()
        {
            // Below LocalizationVersion 132 the base text is returned unformatted; otherwise the
            // infused cooldown fills its placeholder.
            return NorseDemigods.LocalizationVersion < 132 ? base.GetInfusedTooltip() : Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityCooldown.Value);
        }

        public override void Update(float dt)
        {
            // Each timer block runs only while its value is positive, so an idle timer at -1 does
            // nothing and a timer fires once when it crosses zero.
            if (launchTimer > 0)
            {
                launchTimer -= dt;

                if (launchTimer <= 0)
                {
                    // The bone comes from the animator found under the ZSyncAnimation component.
                    if (rightHandJoint == null)
                    {
                        rightHandJoint = Owner.GetComponent<ZSyncAnimation>().GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.RightMiddleProximal);
                    }

                    var projectileGameObject = Helper.SpawnGameObject(Resources.FxBombProjectile, rightHandJoint.position, Quaternion.Euler(Owner.GetLookDir()));
                    var projectile = projectileGameObject.GetComponent<Projectile>();
                    projectile.m_owner = Owner;
                    projectile.m_backstabBonus = 4;
                    // Both parts come from one skill-based total, e.g. 14.5 at skill 10 with
                    // defaults and modifier 1 gives 11.6 blunt and 2.9 fire.
                    projectile.m_damage = new HitData.DamageTypes
                    {
                        m_blunt = GetDamage() * 0.8f,
                        m_fire = GetDamage() * 0.2f
                    };

                    // Crossing the look direction with up gives a horizontal axis for tilting the
                    // throw by ProjectileLaunchAngle; looking straight up or down makes it zero,
                    // so a fixed right axis is used instead.
                    var cross = Vector3.Cross(Owner.GetLookDir(), Vector3.up);
                    if (cross == Vector3.zero) cross = Vector3.right;
                    // Speed is ProjectileVelocity, 20, along the tilted look direction.
                    projectile.m_vel = Quaternion.AngleAxis(ProjectileLaunchAngle, cross) * Owner.GetLookDir() * ProjectileVelocity;

                    Owner.gameObject.AddComponent<FlameEffect>().CreateFlameEffect(Cache.FxFlameOnline);

                    Helper.PlaySoundEffect(Resources.SfxFireballWoosh2, Owner.transform.position);
                    Owner.FaceLookDirection();

                    Owner.AddNoise(100);

                    // Re-equipping is scheduled only when weapons were hidden at cast.
                    if (HideWeapons.Value) rearmTimer = PostProjectileLaunchRearmDelay;
                }
            }

            if (rearmTimer > 0)
            {
                rearmTimer -= dt;

                if (rearmTimer <= 0)
                {
                    Helper.ReEquipWeaponsWithoutAnim(Owner, leftItem, rightItem);
                }
            }

            // A pass fires each time the timer runs out. Adding the interval instead of resetting
            // keeps passes 0.5 seconds apart even when a frame overshoots, and the count stops
            // them at 0.
            if (treeLogDamageCount > 0)
            {
                treeLogDamageTimer -= dt;

                if (treeLogDamageTimer <= 0)
                {
                    DamageTreeLogs();

                    treeLogDamageTimer += TreeLogDamageInterval;
                    treeLogDamageCount--;
                }
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Once abilities are infused, the infused cooldown replaces the plain one before the
            // base check; nothing in this class sets it back to AbilityCooldown.
            if (Cooldown != InfusedAbilityCooldown.Value && Helper.AreAbilitiesInfused(Owner))
            {
                Cooldown = InfusedAbilityCooldown.Value;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Reset on each cast so a miss does not keep the last cast's result.
            crosshairOverDestructible = false;

            // Searches at unlimited range with a 0.2 radius; FindHitObject maps the struck
            // collider to the object it belongs to.
            if (Helper.FindCrosshairTarget(Owner, float.MaxValue, out var hitInfo, radiusWorld: 0.2f))
            {
                var hitObject = Projectile.FindHitObject(hitInfo.Collider);
                if (hitObject != null)
                {
                    if (hitObject.GetComponent<MineRock>() != null || hitObject.GetComponent<MineRock5>() != null ||
                        hitObject.GetComponent<Tree>() != null || hitObject.GetComponent<TreeBase>() != null ||
                        hitObject.GetComponent<TreeLog>() != null)
                    {
                        crosshairOverDestructible = true;
                    }
                }
            }

            Owner.FaceLookDirection();

            if (HideWeapons.Value)
            {
                // Held items are saved before hiding so the rearm step can put the same ones back.
                leftItem = Owner.m_leftItem;
                rightItem = Owner.m_rightItem;
                Helper.HideWeaponsWithoutAnim(Owner);
            }

            Helper.TriggerAnim(Owner, AttackAnimTrigger, 1f);
            // The projectile is not spawned here; Update launches it when this timer runs out.
            launchTimer = ProjectileLaunchDelay;

            base.Execute();
        }

        public void OnProjectileHit(Vector3 hitPoint)
        {
            // At skill 10 with defaults this is (10 × 2 + 100) × the special resource modifier =
            // 120 × modifier; zero or less skips every resource effect, including the log passes.
            var damageToResources = GetDamageToResources();
            if (damageToResources <= 0) return;

            // This check also returns before the log passes are scheduled.
            if (Helper.PreventSpecialDamageToResources(Owner, hitPoint)) return;

            // Infusion raises the tier from ToolTier to InfusedToolTier, defaults 2 and 3, and an
            // infused Earthbreaker attribute adds its bonus on top.
            var toolTier = Helper.AreAbilitiesInfused(Owner) ? InfusedToolTier.Value : ToolTier.Value;
            if (Helper.TryGetDemigodAttribute<AttributeInfusedEarthbreaker>(Owner, out var earthbreaker))
                toolTier += earthbreaker.GetBonusToolTier();

            // The first area pass carries chop and pickaxe damage; the second, through
            // DoRockDamage, carries pickaxe only, at the same tier and radius.
            var hitData = new HitData();
            hitData.SetAttacker(Owner);
            hitData.m_point = hitPoint;
            hitData.m_damage.m_chop = damageToResources;
            hitData.m_damage.m_pickaxe = damageToResources;
            hitData.m_toolTier = toolTier;
            Helper.DoAreaDamage(hitData, GetAoeDamageRadius(), false, true, false, false, null, null);

            var rockHitInfo = new HitData();
            rockHitInfo.SetAttacker(Owner);
            rockHitInfo.m_point = hitPoint;
            rockHitInfo.m_damage.m_pickaxe = damageToResources;
            rockHitInfo.m_toolTier = toolTier;
            Helper.DoRockDamage(rockHitInfo, GetAoeDamageRadius());

            // Arms the delayed log passes: two of them, the first after TreeLogDamageInterval.
            explosionPoint = hitPoint;
            treeLogDamageTimer = TreeLogDamageInterval;
            treeLogDamageCount = 2;
        }

        private void DamageTreeLogs()
        {
            // One object can own several colliders in the sphere, so the set limits it to one hit
            // per pass.
            var damagedGameObjectSet = new HashSet<GameObject>();
            var hitColliders = Physics.OverlapSphere(explosionPoint, GetAoeDamageRadius(), Cache.LayerMaskDestructibles);

            foreach (var hitCollider in hitColliders)
            {
                var hitObject = Projectile.FindHitObject(hitCollider);
                if (hitObject == null || damagedGameObjectSet.Contains(hitObject)) continue;

                // Only TreeLog objects are hit; other destructibles in the sphere are ignored.
                var treeLog = hitObject.GetComponent<TreeLog>();
                if (treeLog != null)
                {
                    var hitData = new HitData();
                    hitData.SetAttacker(Owner);
                    hitData.m_hitCollider = hitCollider;
                    // The hit lands at the collider's bounds centre and points away from the
                    // explosion.
                    hitData.m_point = hitCollider.bounds.center;
                    hitData.m_dir = (hitObject.transform.position - explosionPoint).normalized;
                    // Damage and tier are recomputed for each log, so they follow skill and
                    // infusion at the time of the pass, not of the impact.
                    hitData.m_damage.m_chop = GetDamageToResources();

                    short toolTier = Helper.AreAbilitiesInfused(Owner) ? InfusedToolTier.Value : ToolTier.Value;
                    if (Helper.TryGetDemigodAttribute<AttributeInfusedEarthbreaker>(Owner, out var earthbreaker))
                        toolTier += earthbreaker.GetBonusToolTier();
                    hitData.m_toolTier = toolTier;

                    treeLog.Damage(hitData);

                    damagedGameObjectSet.Add(hitObject);
                }
            }
        }

        /// <summary>
        /// Base plus per-level damage times skill, scaled by the owner's damage modifier; the
        /// tooltip shows the same two terms.
        /// </summary>
        public float GetDamage(float skillLevel)
        {
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetDamageToResources(float skillLevel)
        {
            return (skillLevel * DamageToResourcesPerLevel.Value + DamageToResourcesBase.Value) * Configs.GetSpecialDamageToResourcesModifier();
        }

        public float GetDamageToResources()
        {
            return GetDamageToResources(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Static, so callers without an instance can read the radius, which the config limits to 1
        /// through 10.
        /// </summary>
        public static int GetAoeDamageRadius()
        {
            return AoeDamageRadius.Value;
        }

        /// <summary>
        /// Configured push force for affected enemies, limited to 0 through 300.
        /// </summary>
        public static int GetPushForce()
        {
            return PushForce.Value;
        }
    }
}
