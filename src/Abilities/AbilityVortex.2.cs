/*
 * Runs a held, channeled ability that drags nearby physics objects, pickables and fish toward the
 * player and, on release, sets off a wind blast that damages and flings them outward. Execute
 * starts the looping effects and clears per-channel state. Each Update finds targets within
 * AbilityRange and pulls them with a force that grows with LifeTime. Stop on key-up, or the
 * automatic stop at MaxDuration, calls Explode only if the channel lasted long enough. Target
 * objects are cached per GameObject in savedTargets for one channel, so their pickup timers carry
 * over between frames.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities;

public class AbilityVortex : DemigodAbility
{
    /// <summary>
    /// Hard limit on channel time and the denominator of every LifeTime lerp, so LifeTime /
    /// MaxDuration runs from 0 to 1 over the channel.
    /// </summary>
    public const float MaxDuration = 8f;
    /// <summary>
    /// A key-up before this many seconds gives no explosion and refunds the cooldown instead.
    /// </summary>
    public const float MinDurationForExplosion = 0.5f;
    /// <summary>
    /// Damage scales with held time only up to this point. Example: base 5, 0.45 per level, skill
    /// 10 gives (5 + 4.5) * 3 = 28.5 before the owner's damage modifier, and holding longer adds
    /// nothing.
    /// </summary>
    public const float ExplosionDamageDurationPeak = 3f;
    /// <summary>
    /// Bounds of the random interval, in seconds of pulling, between automatic Interact calls on a
    /// pulled Pickable.
    /// </summary>
    public const float PullTimeToInteractWithPickableMin = 4.5f;
    public const float PullTimeToInteractWithPickableMax = 6f;
    /// <summary>
    /// The wind loop effect is scaled from this size at LifeTime 0 to MaxVortexSize at MaxDuration.
    /// </summary>
    public const float MinVortexSize = 1.5f;
    public const float MaxVortexSize = 3f;
    /// <summary>
    /// The explosion blast effect scales from MaxVortexSize to MaxVortexSize times this value, so
    /// from 3 to 6.
    /// </summary>
    public const float ExplosionBlastSizeMultiplier = 2f;
    /// <summary>
    /// A fish must stay within FishPickupRadius and out of water for this much accumulated pull
    /// time before it is picked up.
    /// </summary>
    public const float FishPickupTime = 1f;
    public const float FishPickupRadius = 2f;

    /// <summary>
    /// These entries are static, so every instance shares them. The constructor that takes a player
    /// reads AbilityCooldown.Value, so SetupConfigs must have bound them first.
    /// </summary>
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
    /// Handles to the looping sounds and the wind effect. SpawnEffects creates them and
    /// DestroyEffects stops them.
    /// </summary>
    private AudioPlayer sfxTelekinesis;
    private AudioPlayer sfxWind;

    private GameObject fxWind;

    /// <summary>
    /// Makes sure the breeze cue plays only once per channel, at the moment damage stops growing.
    /// </summary>
    private bool explosionPeakReached;

    /// <summary>
    /// Keyed by the object returned from Projectile.FindHitObject. It is cleared on each Execute,
    /// so timers start fresh every channel.
    /// </summary>
    private Dictionary<GameObject, Target> savedTargets = new Dictionary<GameObject, Target>();

    public AbilityVortex(AbilityParametersStruct abilityInfo) : base(abilityInfo)
    {
    }

    /// <summary>
    /// Marks the ability as channeled, so it stays active while held and Stop receives keyUp on
    /// release.
    /// </summary>
    public AbilityVortex(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
    {
        this.Icon = Resources.IconAbilityVortex;
        this.Cooldown = AbilityCooldown.Value;
        IsChanneled = true;
    }

    /// <summary>
    /// Binds every tunable under one category. The AcceptableValueRange bounds limit what can be
    /// entered. For the pull and explosion caps, 0 disables the cap check in Explode and
    /// Target.Pull rather than zeroing the force.
    /// </summary>
    private static void SetupConfigs(ConfigFile config, string category)
    {
        ResetCooldownOnNoDamage = config.Bind(category, Configs.GenerateConfigKey(nameof(ResetCooldownOnNoDamage)),
            true,
            new ConfigDescription(
                "If enabled, the cooldown of the ability will be reset if the explosion does not hit any enemy.",
                null, Configs.SetOrder(1)));

        AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityCooldown), "seconds"),
            15,
            new ConfigDescription(
                "Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

        AbilityRange = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityRange)),
            20,
            new ConfigDescription(
                "Determines the radius around the player at which targets will be affected by the ability.",
                new AcceptableValueRange<int>(1, 100), Configs.IsAdminOnlyAndAdvanced));

        BrakeDistance = config.Bind(category, Configs.GenerateConfigKey(nameof(BrakeDistance)),
            2,
            new ConfigDescription(
                "Determines the distance from the player, at which the target object starts braking, so that it does not fly past the player.",
                new AcceptableValueRange<int>(0, 5), Configs.IsAdminOnlyAndAdvanced));

        BrakeMinVelocity = config.Bind(category, Configs.GenerateConfigKey(nameof(BrakeMinVelocity)),
            10f,
            new ConfigDescription(
                "The minimum velocity the target object must reach before it starts braking.",
                new AcceptableValueRange<float>(0, 20), Configs.IsAdminOnlyAndAdvanced));

        ExplosionBaseDamage = config.Bind(category, Configs.GenerateConfigKey(nameof(ExplosionBaseDamage), "/s"),
            5f,
            new ConfigDescription(
                "Explosion's damage at demigod skill level zero.",
                new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

        ExplosionDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(ExplosionDamagePerLevel), "/s"),
            0.45f,
            new ConfigDescription(
                "Explosion's additional damage per demigod skill level.",
                new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

        ExplosionForce = config.Bind(category, Configs.GenerateConfigKey(nameof(ExplosionForce), "/s"),
            12500,
            new ConfigDescription(
                "Determines the force of the explosion.",
                new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));

        ExplosionForceCap = config.Bind(category, Configs.GenerateConfigKey(nameof(ExplosionForceCap)),
            5000,
            new ConfigDescription(
                "Determines the maximum force of the explosion.",
                new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));

        ExplosionForceCapFish = config.Bind(category, Configs.GenerateConfigKey(nameof(ExplosionForceCapFish)),
            250,
            new ConfigDescription(
                "Determines the maximum force of the explosion to fish.",
                new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));

        ExplosionForceCapItems = config.Bind(category, Configs.GenerateConfigKey(nameof(ExplosionForceCapItems)),
            500,
            new ConfigDescription(
                "Determines the maximum force of the explosion to items that can be picked up.",
                new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));

        ExplosionRadius = config.Bind(category, Configs.GenerateConfigKey(nameof(ExplosionRadius), "/s"),
            10,
            new ConfigDescription(
                "Determines the radius of the explosion.",
                new AcceptableValueRange<int>(1, 20), Configs.IsAdminOnlyAndAdvanced));

        PullForceCap = config.Bind(category, Configs.GenerateConfigKey(nameof(PullForceCap)),
            2500,
            new ConfigDescription(
                "Determines the maximum force applied to targets around the player.",
                new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));

        PullForceMax = config.Bind(category, Configs.GenerateConfigKey(nameof(PullForceMax)),
            80000,
            new ConfigDescription(
                "Determines the maximum force with which targets are pulled towards the player. The force will grow the longer the ability is channeled.",
                new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));

        PullForceMin = config.Bind(category, Configs.GenerateConfigKey(nameof(PullForceMin)),
            50000,
            new ConfigDescription(
                "Determines the minimum force with which targets are pulled towards the player. The force will grow the longer the ability is channeled.",
                new AcceptableValueRange<int>(0, 1000000), Configs.IsAdminOnlyAndAdvanced));

        InfusedDamageToTreesBase = config.Bind(category, Configs.GenerateConfigKey(nameof(InfusedDamageToTreesBase), "/s"),
            10f,
            new ConfigDescription(
                "Determines the damage, at demigod skill level zero, the player will cause to trees. Only applicable once the ability has been infused.",
                new AcceptableValueRange<float>(0, 500), Configs.SetOrder(-1)));

        InfusedDamageToTreesPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(InfusedDamageToTreesPerLevel), "/s"),
            0.2f,
            new ConfigDescription(
                "Determines the additional damage, per demigod skill level, the player will cause to trees. Only applicable once the ability has been infused.",
                new AcceptableValueRange<float>(0, 50), Configs.SetOrder(-2)));
    }

    public override string GetTooltip()
    {
        // The values are passed in this fixed order, so the placeholders in the base tooltip text
        // index into this array. The damage values are shown with the owner's damage modifier
        // already applied.
        return Helper.SafeFormat(base.GetTooltip(), [
            MaxDuration, MinDurationForExplosion,
            ExplosionBaseDamage.Value * Helper.GetDamageModifier(Owner), 
            ExplosionDamagePerLevel.Value * Helper.GetDamageModifier(Owner),
            ExplosionDamageDurationPeak]);
    }

    public override string GetStatusTooltip()
    {
        // Shows the damage a full-strength release would deal at the owner's current skill,
        // meaning LifeTime capped at the peak, rounded to a whole number.
        return Helper.SafeFormat(base.GetStatusTooltip(), [GetDamage(ExplosionDamageDurationPeak).ToString("0")]);
    }

    public override bool CanExecute(bool showMessage = true)
    {
        // Refuses to start while the player is busy, before the base class checks such as cooldown
        // run.
        if (Helper.IsPlayerBusy(Owner, true, true))
        {
            return false;
        }

        return base.CanExecute(showMessage);
    }

    public override void Execute()
    {
        base.Execute();

        // Effects and per-channel state are only set up if the base call actually activated the
        // ability. A stale peak flag or stale cached targets would otherwise carry over from the
        // previous channel.
        if (IsActive)
        {
            SpawnEffects();

            explosionPeakReached = false;
            savedTargets.Clear();
        }
    }

    public override void Update(float dt)
    {
        base.Update(dt);

        // Forces a key-up stop at MaxDuration, so holding past 8 seconds still triggers the
        // explosion.
        if (IsActive && LifeTime >= MaxDuration)
        {
            Stop(true);
        }

        if (IsActive)
        {
            FindTargets(out var targets);
            foreach (var target in targets)
            {
                // The same for every target in a frame. Example: with the defaults (50000 to
                // 80000) at LifeTime 4, t = 0.5 gives 65000.
                var baseForce = Mathf.Lerp(PullForceMin.Value, PullForceMax.Value, LifeTime / MaxDuration);
                target.Pull(dt, baseForce);
            }

            if (fxWind != null)
            {
                // Grows the vortex from 1.5 to 3, for example 2.25 at LifeTime 4.
                fxWind.transform.localScale = Vector3.one * Mathf.Lerp(MinVortexSize, MaxVortexSize, LifeTime / MaxDuration);
            }

            if (!explosionPeakReached && LifeTime >= ExplosionDamageDurationPeak)
            {
                explosionPeakReached = true;
                Helper.PlaySoundEffect(Resources.SfxWindBreeze, Owner.transform);
            }
        }
    }

    /// <summary>
    /// Only a key-up, from release or the timeout above, resolves into an explosion or a cooldown
    /// refund. Any other stop just tears down the effects.
    /// </summary>
    public override void Stop(bool keyUp = false)
    {
        if (keyUp)
        {
            if (LifeTime >= MinDurationForExplosion)
            {
                Explode();
            }
            else
            {
                ResetCooldown();
            }
        }
        
        DestroyEffects();
        base.Stop(keyUp);
    }

    public override void OnDestroy()
    {
        DestroyEffects();
        base.OnDestroy();
    }

    /// <summary>
    /// Plays the blast visuals sized by held time, then deals blunt area damage. It optionally adds
    /// chop damage when the abilities are infused, refunds the cooldown if nothing was hit, and
    /// finally gives each found target an outward velocity change.
    /// </summary>
    private void Explode()
    {
        Helper.PlaySoundEffect(Resources.SfxWaveExplosion, Owner.transform);

        var fxVortexExplosion = Helper.SpawnGameObject(Resources.FxWindExplosion, Owner.transform.position, Quaternion.identity);
        fxVortexExplosion.transform.localScale *= Mathf.Lerp(MinVortexSize, MaxVortexSize, LifeTime / MaxDuration);
        Helper.DestroyFx(fxVortexExplosion);

        var fxBlast = Helper.SpawnGameObject(Resources.FxWindExplosionBlast,Owner.transform.position, Quaternion.identity);
        fxBlast.transform.localScale *= Mathf.Lerp(MaxVortexSize, MaxVortexSize * ExplosionBlastSizeMultiplier, LifeTime / MaxDuration);
        Helper.DestroyFx(fxBlast);

        // Shake intensity rises from 1.25 to 2.5 with held time.
        GameCamera.instance.AddShake(Owner.transform.position, 25f, Mathf.Lerp(1.25f, 2.5f, LifeTime / MaxDuration),false);

        var hitAreaEffect = Helper.AreAbilitiesInfused(Owner);

        // Blunt damage comes from GetDamage(), so it uses the current LifeTime capped at
        // ExplosionDamageDurationPeak.
        var hitData = new HitData
        {
            m_point = Owner.transform.position,
            m_damage =
            {
                m_blunt = GetDamage()
            }
        };

        var mountainOpzAndTheLike = Helper.PreventSpecialDamageToResources(Owner, hitData.m_point);

        // Tree and rock damage with a raised tool tier is added only when the abilities are
        // infused and the helper does not block special resource damage at this point. The same
        // condition is passed to DoAreaDamage below.
        if (hitAreaEffect && !mountainOpzAndTheLike)
        {
            short toolTier = 1;
            if (Helper.TryGetDemigodAttribute<AttributeInfusedEarthbreaker>(Owner, out var infusedEarthbreaker))
            { 
                toolTier += infusedEarthbreaker.GetBonusToolTier();
            }
            
            hitData.m_toolTier = toolTier;
            hitData.m_damage.m_chop = GetDamageToTrees();
        }

        hitData.SetAttacker(Owner);
        
        var effectiveHits = Helper.DoAreaDamage(hitData, ExplosionRadius.Value, true, hitAreaEffect && !mountainOpzAndTheLike,
            damageBreaks:false);

        // effectiveHits counts what the area damage actually hit. A release that hits nothing
        // refunds the cooldown when the option is on.
        if (effectiveHits <= 0f && ResetCooldownOnNoDamage.Value)
        {
            ResetCooldown();
        }

        // Re-queries within AbilityRange, not ExplosionRadius. Targets farther than
        // ExplosionRadius get a distanceFactor of 0 and so receive no push.
        if (FindTargets(out var targets))
        {
            foreach (var target in targets)
            {
                if (target.RigidBody != null)
                {
                    // Linear falloff from 1 at the player to 0 at ExplosionRadius. For example, 5
                    // m with radius 10 gives 0.5.
                    var distanceFactor = 1f - Mathf.Clamp01(Vector3.Distance(target.RigidBody.transform.position, Owner.transform.position) / ExplosionRadius.Value);
                    var dir = (target.RigidBody.transform.position - Owner.transform.position).normalized;
                    // Tilts the push slightly upward so objects lift off the ground instead of
                    // sliding along it.
                    dir.y += 0.05f;
                    dir.Normalize();
                    
                    // VelocityChange ignores mass, so dividing by mass is what makes heavy objects
                    // move less. Example: 12500 / 10 kg * 2 s * 0.5 = 1250, which is then capped.
                    var force = ExplosionForce.Value / target.RigidBody.mass * LifeTime * distanceFactor * dir;

                    // Items, fish and everything else each have their own cap. For example, the
                    // 1250 above becomes 500 for an item with the default ExplosionForceCapItems.
                    if ((Cache.LayerMaskItems & (1 << target.GameObject.layer)) != 0)
                    {
                        if (ExplosionForceCapItems.Value > 0 && force.magnitude > ExplosionForceCapItems.Value)
                        {
                            force = force.normalized * ExplosionForceCapItems.Value;
                        }
                    }
                    else if ((Cache.LayerMaskCharacters & (1 << target.GameObject.layer)) != 0 && target.GameObject.TryGetComponent<Fish>(out _))
                    {
                        if (ExplosionForceCapFish.Value > 0 && force.magnitude > ExplosionForceCapFish.Value)
                        {
                            force = force.normalized * ExplosionForceCapFish.Value;
                        }
                    }
                    else if (ExplosionForceCap.Value > 0 && force.magnitude > ExplosionForceCap.Value)
                    {
                        force = force.normalized * ExplosionForceCap.Value;
                    }

                    target.RigidBody.AddForce(force, ForceMode.VelocityChange);    
                }
            }
        }

        Owner.AddNoise(100f);
    }

    /// <summary>
    /// Collects pullable targets around the player each call and reuses cached Target objects, so
    /// their timers persist. It returns true if at least one target was found.
    /// </summary>
    private bool FindTargets(out List<Target> targets)
    {
        targets = [];
        var hits = new HashSet<GameObject>();

        foreach (var collider in Physics.OverlapSphere(Owner.transform.position, AbilityRange.Value, Cache.LayerMaskEverything))
        {
            // Skips colliders whose top lies below the terrain height at that spot, so buried
            // objects are not pulled.
            Heightmap.GetHeight(collider.bounds.max, out float terrainHeight);
            if (collider.bounds.max.y < terrainHeight)
            {
                continue;
            }

            // Several colliders can belong to one hit object. The hits set ensures each object is
            // handled only once per call.
            var hit = Projectile.FindHitObject(collider);
            if (hit == null || hits.Contains(hit))
            {
                continue;
            }

            if (savedTargets.TryGetValue(hit, out var target))
            {
                targets.Add(target);
            }
            else
            {
                var rb = hit.GetComponentInParent<Rigidbody>();
                var pickable = hit.GetComponentInParent<Pickable>();
                var fish = hit.GetComponentInParent<Fish>();
                // An object qualifies if it has a Rigidbody or a Pickable above it in the
                // hierarchy, and players are excluded. Objects that do not qualify are not cached,
                // so they are rechecked on every call.
                if (rb != null || pickable != null)
                {
                    if (!hit.TryGetComponent<Player>(out _))
                    {
                        target = new Target(Owner, hit, rb, pickable, fish);
                        savedTargets.Add(hit, target);
                        targets.Add(target);
                    }
                }
            }

            hits.Add(hit);
        }

        return targets.Count > 0;
    }

    private void SpawnEffects()
    {
        // Clears any previous handles first, so a repeated Execute does not leave old loops
        // playing.
        DestroyEffects();

        sfxTelekinesis = Helper.PlaySoundEffect(Resources.SfxTelekinesisLoop, Owner.gameObject.transform);
        sfxWind = Helper.PlaySoundEffect(Resources.SfxWind, Owner.gameObject.transform);

        fxWind = Helper.SpawnGameObject(Resources.FxWindRadialLoop, Owner.transform);
        fxWind.transform.localScale = Vector3.one * MinVortexSize;
    }

    private void DestroyEffects()
    {
        // Checks the gameObject too, because the audio object may already have been destroyed even
        // though the reference is still set.
        if (sfxTelekinesis != null && sfxTelekinesis.gameObject != null)
        {
            sfxTelekinesis.Stop();
        }
        
        if (sfxWind != null && sfxWind.gameObject != null)
        {
            sfxWind.Stop();
        }

        Helper.DestroyFx(fxWind, true);
    }

    /// <summary>
    /// Damage is (base + perLevel * skill) * min(lifeTime, 3) * damage modifier. Example: base 5,
    /// 0.45 per level, skill 20, lifeTime 5 gives 14 * 3 = 42 before the modifier.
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
    /// Uses the instance's LifeTime rather than a parameter, so it only reflects the current
    /// channel. Example: base 10, 0.2 per level, skill 10, LifeTime 2 gives 12 * 2 = 24 before the
    /// resource modifier.
    /// </summary>
    public float GetDamageToTrees(float skillLevel)
    {
        return (skillLevel * InfusedDamageToTreesPerLevel.Value + InfusedDamageToTreesBase.Value) * Mathf.Min(LifeTime, ExplosionDamageDurationPeak) * Configs.GetSpecialDamageToResourcesModifier();
    }

    public float GetDamageToTrees()
    {
        return GetDamageToTrees(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }

    /// <summary>
    /// Per-object state that lives across frames of one channel. It holds the components to act on
    /// and the countdowns for pickable interaction and fish pickup.
    /// </summary>
    public class Target
    {
        public readonly Player Owner;
        public readonly GameObject GameObject;
        public readonly Rigidbody RigidBody;
        public readonly Pickable Pickable;
        public readonly Fish Fish;

        /// <summary>
        /// Each countdown is initialised only when the matching component exists, and is
        /// decremented only in Pull.
        /// </summary>
        private float interactTimer;
        private float pickupTimer;

        public Target(Player owner, GameObject gameObject, Rigidbody rigidbody, Pickable pickable = null, Fish fish = null)
        {
            Owner = owner;
            GameObject = gameObject;
            RigidBody = rigidbody;
            Pickable = pickable;
            Fish = fish;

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
        /// Called once per frame per target. It may interact with the pickable or pick up the fish,
        /// then applies a pull or brake velocity change to the Rigidbody.
        /// </summary>
        public void Pull(float dt, float baseForce)
        {
            if (Pickable != null)
            {
                interactTimer -= dt;
                if (interactTimer <= 0f)
                {
                    Pickable.Interact(Owner, false, false);
                    ResetInteractTimer();
                }
            }

            // The fish countdown only runs while the fish is within 2 m and out of water. It is
            // not reset when the fish leaves that radius, so the time accumulates.
            if (Fish != null && Vector3.Distance(Owner.transform.position, Fish.transform.position) <= FishPickupRadius && Fish.IsOutOfWater())
            {
                pickupTimer -= dt;
                if (pickupTimer <= 0f)
                {
                    Fish.Pickup(Owner);
                    ResetPickupTimer();
                }
            }

            if (RigidBody != null)
            {
                Vector3 dir;
                // Pulls toward the owner unless the object is already within BrakeDistance and
                // moving at least BrakeMinVelocity. In that case it pushes against the velocity so
                // the object does not fly past the player.
                if (Vector3.Distance(Owner.transform.position, RigidBody.transform.position) > BrakeDistance.Value ||
                    RigidBody.linearVelocity.magnitude < BrakeMinVelocity.Value)
                {
                    dir = (Owner.transform.position - RigidBody.transform.position).normalized;
                }
                else
                {
                    // Brake
                    dir = -RigidBody.linearVelocity.normalized;
                }

                // This is a per-frame velocity change, and the cap is per second scaled by dt.
                // Example: 65000 / 100 kg * 0.02 s = 13, under the cap of 2500 * 0.02 = 50. A 10
                // kg object would get 130, clamped to 50.
                var force = baseForce / RigidBody.mass * dir * dt;
                if (PullForceCap.Value > 0 && force.magnitude > PullForceCap.Value * dt)
                {
                    force = force.normalized * PullForceCap.Value * dt;
                }

                RigidBody.AddForce(force, ForceMode.VelocityChange);
            }
        }

        private void ResetInteractTimer()
        {
            // Randomising each interval keeps several pickables pulled together from all being
            // interacted with on the same frame.
            interactTimer = Random.Range(PullTimeToInteractWithPickableMin, PullTimeToInteractWithPickableMax);
        }

        private void ResetPickupTimer()
        {
            pickupTimer = FishPickupTime;
        }
    }
}
