/*
 * Implements a channelled whirlwind ability: while the key is held, nearby loose physics objects,
 * pickables and fish are rescanned four times a second, pulled toward the player, harvested or
 * picked up, and on release an area explosion deals damage and flings the gathered objects
 * outward. Execute resets per-cast state and spawns looping effects, Update drives the pull each
 * frame, and Stop or OnDestroy tears the effects down and hands network ownership of every touched
 * object back. Each affected object is wrapped once per cast in a Target, cached by GameObject in
 * savedTargets, so ownership is taken only once and its timers survive rescans. Damage and visuals
 * scale with channel time, while damage stops growing at the peak duration.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using BepInEx.Configuration;
using Jotunn.Entities;
using NorseDemigods.Controllers;
using NorseDemigods.Attributes;
using Jotunn.Managers;
using Jotunn.Configs;

namespace NorseDemigods.Abilities
{
    public class AbilityVortex : DemigodAbility
    {
        /// <summary>
        /// Channel time in seconds after which Update forces Stop(true), so reaching it triggers
        /// the explosion as if the key were released.
        /// </summary>
        public const float MaxDuration = 8f;
        /// <summary>
        /// Releasing earlier than this skips the explosion and refunds the cooldown instead.
        /// </summary>
        public const float MinDurationForExplosion = 0.5f;
        /// <summary>
        /// Channel time at which damage stops growing, because GetDamage and GetDamageToTrees clamp
        /// lifetime to it; a sound cue marks the moment.
        /// </summary>
        public const float ExplosionDamageDurationPeak = 3f;
        /// <summary>
        /// Bounds of the random delay between automatic Interact calls on a pulled Pickable.
        /// </summary>
        public const float PullTimeToInteractWithPickableMin = 4.5f;
        public const float PullTimeToInteractWithPickableMax = 6f;
        /// <summary>
        /// Scale range of the wind effects, lerped by LifeTime / MaxDuration; the blast effect goes
        /// from MaxVortexSize up to twice that.
        /// </summary>
        public const float MinVortexSize = 1.5f;
        public const float MaxVortexSize = 3f;
        public const float ExplosionBlastSizeMultiplier = 2f;
        /// <summary>
        /// A fish must stay within FishPickupRadius of the player and out of water for this long in
        /// total before it is picked up.
        /// </summary>
        public const float FishPickupTime = 1f;
        public const float FishPickupRadius = 2f;

        /// <summary>
        /// Shared non-allocating buffer for the overlap query; FindTargets falls back to an
        /// allocating query when it fills and clears the used part afterwards.
        /// </summary>
        private static readonly Collider[] TargetColliders = new Collider[2048];

        // Config settings 
        private static ConfigEntry<bool> ResetCooldownOnNoDamage;
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityRange;
        private static ConfigEntry<int> BrakeDistance;
        private static ConfigEntry<float> BrakeMinVelocity;
        private static ConfigEntry<float> ExplosionBaseDamage;
        private static ConfigEntry<float> ExplosionDamagePerLevel;
        private static ConfigEntry<int> ExplosionForce;
        private static ConfigEntry<int> ExplosionForceCap;
        private static ConfigEntry<int> ExplosionForceCapFish;
        private static ConfigEntry<int> ExplosionForceCapItems;
        private static ConfigEntry<int> ExplosionRadius;
        private static ConfigEntry<int> PullForceCap;
        private static ConfigEntry<int> PullForceMax;
        private static ConfigEntry<int> PullForceMin;
        private static ConfigEntry<float> InfusedDamageToTreesBase;
        private static ConfigEntry<float> InfusedDamageToTreesPerLevel;

        /// <summary>
        /// Seconds between rescans of the area; between scans the last list in currentTargets keeps
        /// being pulled.
        /// </summary>
        private const float FindTargetsPeriod = 0.25f;
        private float findTargetsTimer;

        private AudioPlayer sfxTelekinesis;
        private AudioPlayer sfxWind;
        private GameObject fxWind;
        private bool explosionPeakReached;

        /// <summary>
        /// Every Target created during the current cast, keyed by its hit object, so rescans reuse
        /// the same Target and ReturnOwnershipOfTargets can reach all of them even if they left
        /// range.
        /// </summary>
        private Dictionary<GameObject, Target> savedTargets = new Dictionary<GameObject, Target>();
        /// <summary>
        /// Targets found by the latest scan; the list is replaced wholesale on each scan and is the
        /// only set pulled each frame.
        /// </summary>
        private List<Target> currentTargets = new List<Target>();


        /// <summary>
        /// Sets no icon, cooldown or channelled flag, leaving everything to the base constructor.
        /// </summary>
        public AbilityVortex(AbilityParametersStruct abilityInfo)
            : base(abilityInfo)
        {
        }

        public AbilityVortex(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityVortex;
            // Cooldown is copied once here, so a later change to AbilityCooldown affects only
            // abilities built afterwards; the other settings are read at each use.
            Cooldown = AbilityCooldown.Value;
            IsChanneled = true;
        }

        /// <summary>
        /// Binds every server-configurable setting under the given category; most are admin-only
        /// and advanced, and the ranges given to AcceptableValueRange bound what the config
        /// accepts.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            ResetCooldownOnNoDamage = config.Bind(category, Configs.GenerateConfigKey("ResetCooldownOnNoDamage"),
                true, new ConfigDescription("If enabled, the cooldown of the ability will be reset if the explosion does not hit any enemy.",
                null, Configs.SetOrder(1, true, true)));
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 15, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityRange = config.Bind(category, Configs.GenerateConfigKey("AbilityRange"), 20, new ConfigDescription("Determines the radius around the player at which targets will be affected by the ability.", new AcceptableValueRange<int>(1, 100), Configs.IsAdminOnlyAndAdvanced));
            BrakeDistance = config.Bind(category, Configs.GenerateConfigKey("BrakeDistance"), 2, new ConfigDescription("Determines the distance from the player, at which the target object starts braking, so that it does not fly past the player.", new AcceptableValueRange<int>(0, 5), Configs.IsAdminOnlyAndAdvanced));
            BrakeMinVelocity = config.Bind(category, Configs.GenerateConfigKey("BrakeMinVelocity"), 10f, new ConfigDescription("The minimum velocity the target object must reach before it starts braking.", new AcceptableValueRange<float>(0f, 20f), Configs.IsAdminOnlyAndAdvanced));
            ExplosionBaseDamage = config.Bind(category, Configs.GenerateConfigKey("ExplosionBaseDamage", "/s"), 5f, new ConfigDescription("Explosion's damage at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));
            ExplosionDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("ExplosionDamagePerLevel", "/s"), 0.45f, new ConfigDescription("Explosion's additional damage per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            ExplosionForce = config.Bind(category, Configs.GenerateConfigKey("ExplosionForce", "/s"), 12500, new ConfigDescription("Determines the force of the explosion.", new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));
            ExplosionForceCap = config.Bind(category, Configs.GenerateConfigKey("ExplosionForceCap"), 5000, new ConfigDescription("Determines the maximum force of the explosion.", new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));
            ExplosionForceCapFish = config.Bind(category, Configs.GenerateConfigKey("ExplosionForceCapFish"), 250, new ConfigDescription("Determines the maximum force of the explosion to fish.", new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));
            ExplosionForceCapItems = config.Bind(category, Configs.GenerateConfigKey("ExplosionForceCapItems"), 500, new ConfigDescription("Determines the maximum force of the explosion to items that can be picked up.", new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));
            ExplosionRadius = config.Bind(category, Configs.GenerateConfigKey("ExplosionRadius", "/s"), 10, new ConfigDescription("Determines the radius of the explosion.", new AcceptableValueRange<int>(1, 20), Configs.IsAdminOnlyAndAdvanced));
            PullForceCap = config.Bind(category, Configs.GenerateConfigKey("PullForceCap"), 2500, new ConfigDescription("Determines the maximum force applied to targets around the player.", new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));
            PullForceMax = config.Bind(category, Configs.GenerateConfigKey("PullForceMax"), 80000, new ConfigDescription("Determines the maximum force with which targets are pulled towards the player. The force will grow the longer the ability is channeled.", new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));
            PullForceMin = config.Bind(category, Configs.GenerateConfigKey("PullForceMin"), 50000, new ConfigDescription("Determines the minimum force with which targets are pulled towards the player. The force will grow the longer the ability is channeled.", new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));
            InfusedDamageToTreesBase = config.Bind(category, Configs.GenerateConfigKey("InfusedDamageToTreesBase", "/s"), 10f, new ConfigDescription("Determines the damage, at demigod skill level zero, the player will cause to trees. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0f, 500f), Configs.SetOrder(-1, true, true)));
            InfusedDamageToTreesPerLevel = config.Bind(category, Configs.GenerateConfigKey("InfusedDamageToTreesPerLevel", "/s"), 0.2f, new ConfigDescription("Determines the additional damage, per demigod skill level, the player will cause to trees. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0f, 50f), Configs.SetOrder(-2, true, true)));
        }

        /// <summary>
        /// Values are passed in the order the base tooltip's placeholders expect; damage figures
        /// include the owner's damage modifier.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), MaxDuration, MinDurationForExplosion, ExplosionBaseDamage.Value * Helper.GetDamageModifier(Owner), ExplosionDamagePerLevel.Value * Helper.GetDamageModifier(Owner), ExplosionDamageDurationPeak);
        }

        public override string GetStatusTooltip()
        {
            // Shows the damage a full-peak channel would do, rounded to a whole number.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage(ExplosionDamageDurationPeak).ToString("0"));
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // The busy check runs first, so the base check and any message it shows are skipped
            // while the player is busy.
            return !Helper.IsPlayerBusy(Owner, true, true, false) && base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            base.Execute();

            // Per-cast state is reset only when base.Execute leaves the ability active, so a
            // refused activation leaves any previous state untouched.
            if (IsActive)
            {
                SpawnEffects();
                explosionPeakReached = false;
                savedTargets.Clear();
                currentTargets.Clear();
                // A zero timer makes the first Update scan immediately instead of waiting a full
                // period.
                findTargetsTimer = 0;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Hitting the duration limit counts as a key release, so the explosion still happens.
            if (IsActive && LifeTime >= MaxDuration)
            {
                Stop(true);
            }

            if (IsActive)
            {
                findTargetsTimer -= dt;
                if (findTargetsTimer <= 0)
                {
                    FindTargets(out currentTargets);
                    findTargetsTimer = FindTargetsPeriod;
                }

                foreach (Target target in currentTargets)
                {
                    // Pull strength rises linearly with channel time; with the defaults at
                    // LifeTime 4 it is Lerp(50000, 80000, 0.5) = 65000 before Target.Pull scales
                    // it by mass and dt and caps it.
                    float force = Mathf.Lerp(PullForceMin.Value, PullForceMax.Value, LifeTime / MaxDuration);
                    target.Pull(dt, force);
                }

                if (fxWind != null)
                {
                    // The vortex grows from 1.5 to 3 over the full duration, e.g. 2.25 at 4
                    // seconds.
                    fxWind.transform.localScale = Vector3.one * Mathf.Lerp(MinVortexSize, MaxVortexSize, LifeTime / MaxDuration);
                }

                // The flag makes the peak sound play once per cast; Execute clears it.
                if (!explosionPeakReached && LifeTime >= ExplosionDamageDurationPeak)
                {
                    explosionPeakReached = true;
                    Helper.PlaySoundEffect(Resources.SfxWindBreeze, Owner.transform);
                }
            }
        }

        public override void Stop(bool keyUp = false)
        {
            // Only a key release explodes or refunds; Stop(false) from elsewhere just tears down
            // effects and ownership.
            if (keyUp)
            {
                if (LifeTime >= MinDurationForExplosion)
                    Explode();
                else
                    ResetCooldown();
            }

            // Cleanup runs before base.Stop on every path, so effects and ownership are released
            // whether or not the ability exploded.
            DestroyEffects();
            ReturnOwnershipOfTargets();

            base.Stop(keyUp);
        }

        /// <summary>
        /// Mirrors Stop's cleanup so ownership is handed back and looping effects are stopped even
        /// if the ability is destroyed mid-channel.
        /// </summary>
        public override void OnDestroy()
        {
            DestroyEffects();
            ReturnOwnershipOfTargets();

            base.OnDestroy();
        }

        private void ReturnOwnershipOfTargets()
        {
            // Walks savedTargets rather than currentTargets, so objects that drifted out of range
            // during the cast are returned too.
            foreach (Target target in savedTargets.Values)
            {
                target.ReturnOwnership();
            }

            // Clearing both collections makes the next cast build fresh Targets and take ownership
            // again.
            savedTargets.Clear();
            currentTargets.Clear();
        }

        private void Explode()
        {
            Helper.PlaySoundEffect(Resources.SfxWaveExplosion, Owner.transform);

            GameObject fxWindExplosion = Helper.SpawnGameObject(Resources.FxWindExplosion, Owner.transform.position, Quaternion.identity);
            // Both explosion effects scale with channel time; the blast grows from MaxVortexSize
            // to twice that, e.g. 4.5 after 4 seconds.
            fxWindExplosion.transform.localScale *= Mathf.Lerp(MinVortexSize, MaxVortexSize, LifeTime / MaxDuration);
            Helper.DestroyFx(fxWindExplosion, false, false);

            GameObject fxWindExplosionBlast = Helper.SpawnGameObject(Resources.FxWindExplosionBlast, Owner.transform.position, Quaternion.identity);
            fxWindExplosionBlast.transform.localScale *= Mathf.Lerp(MaxVortexSize, MaxVortexSize * ExplosionBlastSizeMultiplier, LifeTime / MaxDuration);
            Helper.DestroyFx(fxWindExplosionBlast, false, false);

            GameCamera.instance.AddShake(Owner.transform.position, 25f, Mathf.Lerp(1.25f, 2.5f, LifeTime / MaxDuration), false);

            bool infused = Helper.AreAbilitiesInfused(Owner);

            HitData hitData = new HitData();
            hitData.m_point = Owner.transform.position;
            // Blunt damage uses the current LifeTime, clamped to the peak inside GetDamage.
            hitData.m_damage.m_blunt = GetDamage();

            bool isSpecialDamageToResourcePrevented = Helper.PreventSpecialDamageToResources(Owner, hitData.m_point, 10f, 6f);
            // Chop damage and a tool tier are added only for infused abilities, and only when
            // Helper.PreventSpecialDamageToResources does not block it at this spot.
            if (infused && !isSpecialDamageToResourcePrevented)
            {
                // Tool tier starts at 1 and adds any bonus from the Earthbreaker attribute, then
                // is truncated to short.
                float toolTier = 1;

                AttributeInfusedEarthbreaker attribute;
                if (Helper.TryGetDemigodAttribute(Owner, out attribute))
                {
                    toolTier += attribute.GetBonusToolTier();
                }

                hitData.m_toolTier = (short)toolTier;
                hitData.m_damage.m_chop = GetDamageToTrees();
            }

            hitData.SetAttacker(Owner);
            // The same infused-and-not-prevented condition is passed to the area damage call,
            // keeping the resource rule consistent with the chop damage set above.
            float damagedDone = Helper.DoAreaDamage(hitData, ExplosionRadius.Value, true, infused && !isSpecialDamageToResourcePrevented);

            if (ResetCooldownOnNoDamage.Value)
            {
                // With the option enabled, an explosion that dealt no damage refunds the cooldown.
                if (damagedDone <= 0)
                    ResetCooldown();
            }


            // throw rocks around
            if (FindTargets(out List<Target> targets))
            {
                foreach (Target target in targets)
                {
                    // Objects without a rigidbody, or whose ownership could not be taken, are
                    // skipped.
                    if (target.RigidBody != null &&target.CanPush)
                    {
                        // Falloff is linear over ExplosionRadius, not AbilityRange; anything at or
                        // beyond the radius gets zero force.
                        float multiplier = 1 - Mathf.Clamp01(Vector3.Distance(target.RigidBody.transform.position, Owner.transform.position) / ExplosionRadius.Value);
                        Vector3 dir = (target.RigidBody.transform.position - Owner.transform.position).normalized;
                        // Adding a small upward bias before renormalising lifts objects slightly
                        // instead of skidding them flat along the ground.
                        dir.y += 0.05f;
                        dir.Normalize();
                        // Force scales with channel time and inverse mass; with defaults, mass 5,
                        // LifeTime 2 and half the radius away gives 12500 / 5 * 2 * 0.5 = 2500.
                        Vector3 force = ExplosionForce.Value / target.RigidBody.mass * LifeTime * multiplier * dir;

                        // The layer test checks the object's layer bit against the mask; items get
                        // their own cap, so the 2500 example would drop to 500 here but stay 2500
                        // under the general cap.
                        if ((Cache.LayerMaskItems.value & (1 << target.GameObject.layer)) != 0)
                        {
                            if (ExplosionForceCapItems.Value > 0 && force.magnitude > ExplosionForceCapItems.Value)
                            {
                                force = force.normalized * ExplosionForceCapItems.Value;
                            }
                        }
                        else if ((Cache.LayerMaskCharacters.value & (1 << target.GameObject.layer)) != 0 && target.GameObject.TryGetComponent(out Fish fish))
                        {
                            // Only objects on a character layer that also carry a Fish component
                            // get the fish cap; a cap of zero disables capping for that category.
                            if (ExplosionForceCapFish.Value > 0 && force.magnitude > ExplosionForceCapFish.Value)
                            {
                                force = force.normalized * ExplosionForceCapFish.Value;
                            }
                        }
                        else
                        {
                            if (ExplosionForceCap.Value > 0 && force.magnitude > ExplosionForceCap.Value)
                            {
                                force = force.normalized * ExplosionForceCap.Value;
                            }
                        }

                        target.RigidBody.AddForce(force, ForceMode.Acceleration);
                    }
                }
            }

            Owner.AddNoise(100);
        }

        /// <summary>
        /// Scans a sphere of AbilityRange around the player and returns true if any target was
        /// found, filling targets with cached or newly created Target objects.
        /// </summary>
        private bool FindTargets(out List<Target> targets)
        {
            targets = new List<Target>();
            HashSet<GameObject> hitObjects = new HashSet<GameObject>();

            Collider[] colliders = TargetColliders;
            int colliderCount = Physics.OverlapSphereNonAlloc(Owner.transform.position, AbilityRange.Value, colliders, Cache.LayerMaskEverything, QueryTriggerInteraction.UseGlobal);
            // A full buffer means results may have been cut off, so the query is repeated with the
            // allocating overload to get every collider.
            if (colliderCount >= colliders.Length)
            {
                colliders = Physics.OverlapSphere(Owner.transform.position, AbilityRange.Value, Cache.LayerMaskEverything, QueryTriggerInteraction.UseGlobal);
                colliderCount = colliders.Length;
            }

            for (int i = 0; i < colliderCount; i++)
            {
                Collider collider = colliders[i];
                // Colliders whose top lies below the height Heightmap.GetHeight reports at that
                // point are skipped.
                Heightmap.GetHeight(collider.bounds.max, out float y);
                if (!(collider.bounds.max.y < y))
                {
                    GameObject targetGo = Projectile.FindHitObject(collider);
                    // Several colliders can resolve to the same hit object; hitObjects keeps each
                    // object from being added twice in one scan.
                    if (targetGo != null && !hitObjects.Contains(targetGo))
                    {
                        if (savedTargets.TryGetValue(targetGo, out Target t))
                        {
                            targets.Add(t);
                        }
                        else
                        {
                            Rigidbody colliderRb = targetGo.GetComponentInParent<Rigidbody>();
                            Pickable colliderPickable = targetGo.GetComponentInParent<Pickable>();
                            Fish colliderFish = targetGo.GetComponentInParent<Fish>();

                            // Only objects with a rigidbody or a Pickable qualify, and anything
                            // under a Character is excluded; rejected objects are not cached, so
                            // they are re-evaluated on every scan.
                            if (colliderRb != null || colliderPickable != null)
                            {
                                Character character = targetGo.GetComponentInParent<Character>();
                                if (character == null)
                                {
                                    // Creating the Target may take network ownership, which is why
                                    // it is cached and later returned through savedTargets.
                                    t = new Target(Owner, targetGo, colliderRb, colliderPickable, colliderFish);
                                    savedTargets.Add(targetGo, t);
                                    targets.Add(t);
                                }
                            }
                        }

                        hitObjects.Add(targetGo);
                    }
                }
            }

            // If the array was not large enough to accomodate all objects, 
            // then we have created a new array and did not actually use the static array,
            // therefore we don't need to clear the static array
            if (colliders == TargetColliders)
                Array.Clear(TargetColliders, 0, colliderCount);

            // Clearing only the used entries drops references to colliders from this scan without
            // touching the rest of the buffer.
            return targets.Count > 0;
        }

        private void SpawnEffects()
        {
            // Stopping any previous loops first keeps a repeated Execute from stacking sounds or
            // effects.
            DestroyEffects();

            sfxTelekinesis = Helper.PlaySoundEffect(Resources.SfxTelekinesisLoop, Owner.gameObject.transform);
            sfxWind = Helper.PlaySoundEffect(Resources.SfxWind, Owner.gameObject.transform);
            fxWind = Helper.SpawnGameObject(Resources.FxWindRadialLoop, Owner.transform);
            fxWind.transform.localScale = Vector3.one * MinVortexSize;
        }


        private void DestroyEffects()
        {
            // The extra gameObject check covers a player whose Unity object has already been
            // destroyed while the reference remains.
            if (sfxTelekinesis != null && sfxTelekinesis.gameObject != null)
                sfxTelekinesis.Stop();

            if (sfxWind != null && sfxWind.gameObject != null)
                sfxWind.Stop();

            Helper.DestroyFx(fxWind);
        }

        /// <summary>
        /// Damage is (base + perLevel * skill) * min(lifeTime, peak) * owner modifier; with
        /// defaults, skill 20 and 5 seconds gives (5 + 9) * 3 = 42 before the modifier.
        /// </summary>
        public float GetDamage(float skillLevel, float lifeTime)
        {
            return (ExplosionBaseDamage.Value + ExplosionDamagePerLevel.Value * skillLevel) * Mathf.Min(lifeTime, ExplosionDamageDurationPeak) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage(float lifeTime)
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod), lifeTime);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod), LifeTime);
        }

        /// <summary>
        /// Uses the current LifeTime, not a parameter, clamped to the peak; with defaults, skill 50
        /// and 2 seconds gives (10 + 10) * 2 = 40 times the resource modifier.
        /// </summary>
        public float GetDamageToTrees(float skillLevel)
        {
            return ((skillLevel * InfusedDamageToTreesPerLevel.Value) + InfusedDamageToTreesBase.Value) * Mathf.Min(LifeTime, ExplosionDamageDurationPeak) * Configs.GetSpecialDamageToResourcesModifier();
        }

        public float GetDamageToTrees()
        {
            return GetDamageToTrees(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Wraps one pulled object with its optional rigidbody, Pickable and Fish, plus the
        /// per-object timers and the ownership to hand back afterwards.
        /// </summary>
        public class Target
        {
            public readonly Player Owner;
            public readonly GameObject GameObject;
            public readonly Rigidbody RigidBody;
            public readonly Pickable Pickable;
            public readonly Fish Fish;
            /// <summary>
            /// True only when the object can be moved locally: either it was ours or we took it
            /// over, or it has no valid network view at all.
            /// </summary>
            public readonly bool CanPush;

            private readonly ZNetView ownershipView;
            /// <summary>
            /// Whatever Helper.TakeOwnership returned, kept for ReturnOwnership; it stays zero when
            /// ownership was never taken.
            /// </summary>
            private readonly long previousOwner;
            private float interactTimer;
            private float pickupTimer;

            public Target(Player owner, GameObject gameObject, Rigidbody rigidbody, Pickable pickable = null, Fish fish = null)
            {
                Owner = owner;
                GameObject = gameObject;
                RigidBody = rigidbody;
                Pickable = pickable;
                Fish = fish;

                // Ownership is handled only for objects with a rigidbody; a plain Pickable is
                // never pushed and never has its ownership changed.
                if (rigidbody != null)
                {
                    ownershipView = gameObject.GetComponentInParent<ZNetView>();
                    if (ownershipView != null && ownershipView.IsValid())
                    {
                        if (ownershipView.IsOwner() || CanTakeOwnership(gameObject))
                        {
                            previousOwner = Helper.TakeOwnership(ownershipView);
                            CanPush = true;
                        }
                    }
                    else
                    {
                        CanPush = true;
                    }
                }

                if (pickable != null)
                {
                    ResetInteractTimer();
                }

                if (fish != null)
                {
                    ResetPickupTimer();
                }
            }

            /// <summary>
            /// Called every frame for each current target: harvests pickables on a random timer,
            /// picks up nearby stranded fish, then accelerates the rigidbody toward the player or
            /// brakes it.
            /// </summary>
            public void Pull(float dt, float baseForce)
            {
                if (Pickable != null)
                {
                    // The timer restarts after each Interact, so a pickable held in the vortex is
                    // interacted with every 4.5 to 6 seconds.
                    interactTimer -= dt;
                    if (interactTimer <= 0)
                    {
                        Pickable.Interact(Owner, false, false);
                        ResetInteractTimer();
                    }
                }

                if (Fish != null && Vector3.Distance(Owner.transform.position, Fish.transform.position) <= FishPickupRadius && Fish.IsOutOfWater())
                {
                    // The pickup timer only runs while the fish is close and out of water, and the
                    // elapsed time accumulates across frames where the condition holds.
                    pickupTimer -= dt;
                    if (pickupTimer <= 0)
                    {
                        Fish.Pickup(Owner);
                        ResetPickupTimer();
                    }
                }

                if (RigidBody != null && CanPush)
                {
                    Vector3 direction;
                    // Braking applies only when the object is within BrakeDistance and already
                    // moving at least BrakeMinVelocity; e.g. 1.5 units away at speed 12 with
                    // defaults brakes, while speed 8 keeps pulling.
                    if (Vector3.Distance(Owner.transform.position, RigidBody.transform.position) > AbilityVortex.BrakeDistance.Value || RigidBody.linearVelocity.magnitude < AbilityVortex.BrakeMinVelocity.Value)
                    {
                        direction = (Owner.transform.position - RigidBody.transform.position).normalized;
                    }
                    else
                    {
                        // Pushing against the current velocity slows the object so it does not
                        // overshoot the player.
                        direction = -RigidBody.linearVelocity.normalized;
                    }

                    // Force is divided by mass and multiplied by dt; e.g. 65000 / 10 * 0.02 = 130,
                    // which the default cap of 2500 * 0.02 = 50 reduces to 50.
                    Vector3 force = baseForce / RigidBody.mass * direction * dt;

                    if (AbilityVortex.PullForceCap.Value > 0 && force.magnitude > AbilityVortex.PullForceCap.Value * dt)
                    {
                        force = force.normalized * AbilityVortex.PullForceCap.Value * dt;
                    }

                    RigidBody.AddForce(force, ForceMode.Acceleration);
                }
            }

            public void ReturnOwnership()
            {
                // The handback is deferred through Helper.ReturnOwnershipLater with 5f rather than
                // done immediately.
                Helper.ReturnOwnershipLater(ownershipView, previousOwner, 5f);
            }

            /// <summary>
            /// Decides whether ownership of a non-owned object may be taken: never for anything
            /// under a Ship, nor for a Vagon currently in use.
            /// </summary>
            private static bool CanTakeOwnership(GameObject gameObject)
            {
                // Exclude stuff that we don't want to steal
                if (gameObject.GetComponentInParent<Ship>() != null)
                    return false;
                if (gameObject.GetComponentInParent<Vagon>() is Vagon vagon && vagon.InUse())
                    return false;

                return true;
            }

            private void ResetInteractTimer()
            {
                // A fresh random delay each time keeps several pickables from being interacted
                // with on the same frame.
                interactTimer = UnityEngine.Random.Range(AbilityVortex.PullTimeToInteractWithPickableMin, AbilityVortex.PullTimeToInteractWithPickableMax);
            }

            private void ResetPickupTimer()
            {
                pickupTimer = AbilityVortex.FishPickupTime;
            }
        }
    }
}
