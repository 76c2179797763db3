/*
 * Casts a sun that hangs over a targeted point and hits everything around it at a fixed interval
 * for a few seconds, and can also thin out tar pools beneath it. Execute picks the target, spawns
 * the effects and starts three countdown timers. Update then drives the rest from frame time: each
 * damage tick hits creatures, trees and ore, rebuilds the list of tar puddles under the sun and
 * lets the sun follow the ground down, while a faster tar timer shaves depth off those puddles.
 * The TarPuddle struct edits a liquid volume's depth samples in place and saves them when the list
 * is rebuilt or the sun expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using UnityEngine;
using Helper = NorseDemigods.Helper;
using Resources = NorseDemigods.Resources;
using Logger = Jotunn.Logger;

namespace NorseDemigods.Abilities
{
    public class AbilityHolySun : DemigodAbility
    {
        /// <summary>
        /// The sun stays active for DamageEndTime seconds after casting and hits once every
        /// TickInterval, so with 3.5 and 0.5 that comes to about seven ticks, the first one half a
        /// second after the cast.
        /// </summary>
        private const float DamageStartTime = 0.5f, DamageEndTime = 3.5f, TickInterval = 0.5f;

        private const float SunSpawnHeight = 9f;

        /// <summary>
        /// One factor scales the sun's spawn height, the scale of its effect and the tar burn rate
        /// when abilities are infused; for example, the height becomes 9 * 1.35 = 12.15.
        /// </summary>
        private const float InfusedSizeModifier = 1.35f;

        /// <summary>
        /// Tar is thinned every 0.1 seconds, which is more often than damage is dealt, and
        /// TarBurnFactor converts the configured units per second into the amount taken per update.
        /// </summary>
        private const float TarPuddleUpdateInterval = 0.1f, TarBurnFactor = 1f / 6f;

        /// <summary>
        /// These entries are static and shared by every instance, so SetupConfigs must have bound
        /// them before any constructor or method reads their Value.
        /// </summary>
        private static ConfigEntry<int> AbilityCooldown, AbilityEnergyCost, AbilityRange, AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage, DamagePerLevel;
        private static ConfigEntry<float> DamageToResourcesBase, DamageToResourcesPerLevel;
        private static ConfigEntry<int> TarVolumeBurned;
        private static ConfigEntry<int> InfusedAoeDamageRadius;
        private static ConfigEntry<short> InfusedToolTier;

        /// <summary>
        /// Sun effect object that Execute spawns; the ground-following step moves it.
        /// </summary>
        private GameObject sunFx;
        /// <summary>
        /// Point being struck; it starts at the crosshair hit and can be lowered by the
        /// ground-following step.
        /// </summary>
        private Helper.HitInfo abilityTarget;
        /// <summary>
        /// Tar puddles being burned right now; each damage tick rebuilds the list, and every
        /// rebuild saves the old entries first.
        /// </summary>
        private readonly List<TarPuddle> tarPuddles = new List<TarPuddle>();

        /// <summary>
        /// A value of -1 means idle; Update does no sun work until Execute sets lifeTimer to a
        /// value of zero or more.
        /// </summary>
        private float lifeTimer = -1f, tickTimer = -1f, tarpTimer = -1f;

        public AbilityHolySun(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        /// <summary>
        /// Takes the icon, cooldown and energy cost from the bound config entries, so it needs
        /// SetupConfigs to have run already.
        /// </summary>
        public AbilityHolySun(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            this.Icon = Resources.IconAbilityHolySun;
            this.Cooldown = AbilityCooldown.Value;
            this.EnergyCost = AbilityEnergyCost.Value;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey(
                "AbilityCooldown", "seconds"), 5,
                new ConfigDescription(
                    "Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600),
                    Configs.IsAdminOnlyAndAdvanced)
            );

            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey(
                "AbilityEnergyCost"), 1,
                new ConfigDescription(
                    "Determines the amount of energy required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced)
            );

            AbilityRange = config.Bind(category, Configs.GenerateConfigKey(
                "AbilityRange"), 25,
                new ConfigDescription("Determines how far away the ability can be cast.",
                    new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced)
            );

            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey(
                    "AoeDamageRadius"), 3,
                new ConfigDescription(
                    "Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.",
                    new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced)
            );

            // The key suffix is built from TickInterval, giving " /0.5s", because each per-level
            // and base damage value is applied once per tick.
            BaseDamage = config.Bind(category, Configs.GenerateConfigKey(
                "BaseDamage", $" /{TickInterval:0.0}s"), 1f,
                new ConfigDescription("Damage, per type (fire, spirit), at demigod skill level zero.",
                    new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced)
            );

            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey(
                "DamagePerLevel", $" /{TickInterval:0.0}s"), .24f,
                new ConfigDescription("Damage, per type (fire, spirit), per demigod skill level.",
                    new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced)
            );

            DamageToResourcesBase = config.Bind(category, Configs.GenerateConfigKey(
                "DamageToResourcesBase", $" /{TickInterval:0.0}s"), 50f,
                new ConfigDescription("Determines the damage, at demigod skill level zero, the player will cause to trees and ores.",
                    new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced)
            );

            DamageToResourcesPerLevel = config.Bind(category, Configs.GenerateConfigKey(
                "DamageToResourcesPerLevel", $" /{TickInterval:0.0}s"), 1f,
                new ConfigDescription("Determines the additional damage, per demigod skill level, the player will cause to trees and ores.",
                    new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced)
            );

            // A value of 0 switches off both the puddle search on each tick and the burning that
            // runs on the faster timer.
            TarVolumeBurned = config.Bind(category, Configs.GenerateConfigKey(
                    "TarVolumeBurned", "u/s"), 15,
                new ConfigDescription(
                    "Determines the approximate speed at which the ability will burn tar. " +
                    "Enter '0' to disable this entirely.", new AcceptableValueRange<int>(0, 50),
                    Configs.IsAdminOnlyAndAdvanced)
            );

            InfusedAoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey(
                    "InfusedAoeDamageRadius"), 4,
                new ConfigDescription(
                    "Determines the radius within which nearby enemies will be struck with the area of effect damage." +
                    " Only applicable once the ability has been infused.", new AcceptableValueRange<int>(1, 10),
                    Configs.SetOrder(-1))
            );

            // The tier replaces the default tier of 1 only while abilities are infused; an
            // Earthbreaker attribute bonus is added on top either way.
            InfusedToolTier = config.Bind(category, Configs.GenerateConfigKey(
                    "InfusedToolTier"), (short)2,
                new ConfigDescription(
                    "Determines the tier level of the ability after infusion. The higher the value, the higher " +
                    "the tier of trees and ores that will be damaged. Only applicable once the ability has been " +
                    "infused.", new AcceptableValueRange<short>(0, 10),
                    Configs.SetOrder(-2))
            );
        }

        /// <summary>
        /// Doubled because each tick deals the value twice, once as fire and once as spirit.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(),
                BaseDamage.Value * Helper.GetDamageModifier(this.Owner) * 2f,
                DamagePerLevel.Value * Helper.GetDamageModifier(this.Owner) * 2f,
                0.5f);
        }

        public override string GetStatusTooltip()
        {
            // Gives total damage per second: with base 1, 0.24 per level, skill 50 and a modifier
            // of 1, a tick deals 13, and 13 * 2 / 0.5 shows as 52.
            float damageOverTime = GetDamagePerTick() * 2f / TickInterval;
            return Helper.SafeFormat(base.GetStatusTooltip(), damageOverTime.ToString("0"));
        }

        public override void Update(float dt)
        {
            // The sun is active only while lifeTimer is at least zero; the check comes before the
            // decrement, so the frame that pushes it below zero still runs its tick and tar
            // updates.
            if (this.lifeTimer >= 0f)
            {
                this.lifeTimer -= dt;
                tickTimer -= dt;
                tarpTimer -= dt;

                // Checking with <= and later adding TickInterval, rather than resetting, keeps the
                // ticks on schedule when a frame overshoots the due time.
                if (this.tickTimer <= 0f)
                {
                    // Read again on every tick, so a change in infusion while the sun is active
                    // changes the radius at once.
                    int areaRadius = Helper.AreAbilitiesInfused(this.Owner)
                        ? InfusedAoeDamageRadius.Value
                        : AoeDamageRadius.Value;

                    // Height tells how tall the tar search capsule is and where the sun is placed
                    // after the ground moves.
                    float height = GetSpawnHeight();

                    // HIT AREA
                    HitData hitArea = new HitData()
                    {
                        m_point = this.abilityTarget.Target,
                        m_damage = new HitData.DamageTypes()
                        {
                            m_fire = GetDamagePerTick(),
                            m_spirit = GetDamagePerTick(),
                        },
                    };

                    // Tool tier decides which trees and ores the chop and pickaxe damage can
                    // affect.
                    short toolTier = Helper.AreAbilitiesInfused(this.Owner) ? InfusedToolTier.Value : (short)1;
                    if (Helper.TryGetDemigodAttribute(this.Owner, out AttributeInfusedEarthbreaker attributeInfusedEarthbreaker))
                        toolTier += attributeInfusedEarthbreaker.GetBonusToolTier();
                    hitArea.m_toolTier = toolTier;
                    hitArea.SetAttacker(this.Owner);

                    // When this returns true, chop and pickaxe stay at zero and the resource flag
                    // passed to DoAreaDamage is false, so only fire and spirit damage is dealt.
                    bool preventTreeDamage =
                        Helper.PreventSpecialDamageToResources(this.Owner, this.abilityTarget.Target, 10f, 6f);
                    if (!preventTreeDamage)
                    {
                        hitArea.m_damage.m_chop = GetDamageToResources();
                        hitArea.m_damage.m_pickaxe = GetDamageToResources();
                    }

                    Helper.DoAreaDamage(hitArea, areaRadius, true,
                        !preventTreeDamage && GetDamageToResources() > 0f);

                    // This second pass hits rocks with a HitData that holds only pickaxe damage,
                    // so fire and spirit damage is not dealt a second time.
                    if (!preventTreeDamage && GetDamageToResources() > 0f)
                    {
                        hitArea.m_damage = new HitData.DamageTypes {m_pickaxe = GetDamageToResources()};
                        Helper.DoRockDamage(hitArea, areaRadius, false);
                    }

                    // TAR DETECTION
                    if (TarVolumeBurned.Value > 0)
                    {
                        // Saves the puddles from the last tick before the list is rebuilt; any
                        // that are no longer under the sun stop being burned but keep the depths
                        // they were given.
                        this.SaveTarPuddles();
                        this.tarPuddles.Clear();

                        // The search capsule runs upward from the target to the sun's height, with
                        // the damage radius, and looks only at the water volume layer.
                        foreach (Collider collider in Physics.OverlapCapsule(this.abilityTarget.Target,
                            this.abilityTarget.Target + Vector3.up * height,
                            areaRadius, Cache.LayerMaskWaterVolume))
                        {
                            GameObject hitObject = Projectile.FindHitObject(collider);
                            if (hitObject == null)
                                continue;

                            LiquidVolume liquidVolume = hitObject.GetComponentInParent<LiquidVolume>();
                            // Keeps only tar whose surface above the target point lies at or above
                            // the target, which means the target is in the tar or below it;
                            // volumes that are already listed are skipped, because several
                            // colliders can belong to one volume.
                            if (liquidVolume == null || liquidVolume.m_liquidType != LiquidType.Tar ||
                                liquidVolume.GetSurface(this.abilityTarget.Target) < this.abilityTarget.Target.y ||
                                this.tarPuddles.Any(x => x.LiquidVolume == liquidVolume))
                                continue;

                            // The volume is claimed here because TarPuddle.Save writes only when
                            // this client owns the network view.
                            if (liquidVolume.m_nview != null && liquidVolume.m_nview.IsValid())
                                liquidVolume.m_nview.ClaimOwnership();

                            this.tarPuddles.Add(new TarPuddle(liquidVolume));
                        }
                    }

                    // GROUND DETECTION
                    if (Physics.Raycast(this.abilityTarget.Target + Vector3.up * TarPuddleUpdateInterval, Vector3.down,
                        out RaycastHit raycastHit, height / 2f, Cache.LayerMaskEnvironment) &&
                        raycastHit.point.y < this.abilityTarget.Target.y)
                    {
                        // The downward ray starts just above the target and reaches half the sun's
                        // height; only a hit lower than the current target moves it, so the sun
                        // follows the ground down as terrain or objects under it are removed, and
                        // it never climbs.
                        this.abilityTarget = new Helper.HitInfo(raycastHit.point, raycastHit.collider);
                        sunFx.transform.position = this.abilityTarget.Target + Vector3.up * height;
                    }

                    // The tick is scheduled TickInterval after the due time and not after the
                    // current frame.
                    tickTimer += TickInterval;
                }

                // Runs every 0.1 seconds, independently of the damage tick, on the puddles found
                // by the latest tick.
                if (TarVolumeBurned.Value > 0 && tarpTimer <= 0f)
                {
                    foreach (TarPuddle t in tarPuddles)
                    {
                        // Once a puddle's LiquidVolume has been destroyed it compares equal to
                        // null in Unity, so it is skipped.
                        if (t.LiquidVolume == null)
                            continue;

                        // Base calculations on full volume, then account for infused increase
                        float volume = TarVolumeBurned.Value / t.Volume * TarBurnFactor;
                        if (Helper.AreAbilitiesInfused(this.Owner))
                            volume *= InfusedSizeModifier;

                        // The amount is taken from every depth sample and shrinks as the puddle
                        // gets larger: with 15 units per second and a total depth of 30 it is 15 /
                        // 30 / 6 = 0.083 per sample per update, or 0.1125 when infused.
                        t.DecreaseVolume(volume);
                    }

                    // The tar timer keeps its own schedule in the same way as the damage tick.
                    tarpTimer += TarPuddleUpdateInterval;
                }

                // On the frame the sun expires, the edited puddles are saved and released;
                // lifeTimer stays negative afterwards, so this happens once per cast.
                if (this.lifeTimer < 0f)
                {
                    this.SaveTarPuddles();
                    this.tarPuddles.Clear();
                }
            }

            // The base update runs on every frame, whether or not the sun is active.
            base.Update(dt);
        }

        /// <summary>
        /// Blocks the cast indoors, and also when nothing lies within range along the camera's
        /// forward ray, so a cast aimed at empty sky fails with the out-of-range message before
        /// base checks such as cost run.
        /// </summary>
        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(this.Owner))
                return false;

            if (this.Owner.InInterior())
            {
                if (showMessage)
                    this.Owner.Message(MessageHud.MessageType.Center,
                        NorseDemigods.Localization.TryTranslate("$ability_holysun_interior"));
                return false;
            }

            if (!Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward,
                out RaycastHit raycastHit, AbilityRange.Value, Cache.LayerMaskEverything))
            {
                if (showMessage)
                    this.Owner.Message(MessageHud.MessageType.Center,
                        NorseDemigods.Localization.TryTranslate("$ability_outofrange_message"));
                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Execute finds its own target with FindCrosshairTarget and gives up without any cost
            // or effect if none is found.
            if (!Helper.FindCrosshairTarget(this.Owner, AbilityRange.Value, out this.abilityTarget, 0.2f, 0.5f))
                return;

            // A new cast may begin while an earlier sun is still active, so the old puddles are
            // saved and released before the timers restart.
            this.SaveTarPuddles();
            this.tarPuddles.Clear();

            Owner.FaceLookDirection();

            // The sun appears above the target at the current spawn height, which is 12.15 instead
            // of 9 when infused, and its scale grows by the same factor.
            this.sunFx = Helper.SpawnGameObject(Resources.FxHolySun,
                this.abilityTarget.Target + Vector3.up * GetSpawnHeight(), Quaternion.identity);
            if (Helper.AreAbilitiesInfused(this.Owner))
                sunFx.transform.localScale *= InfusedSizeModifier;

            Helper.SpawnGameObject("sfx_dverger_fireball_rain_shot", this.Owner.GetCenterPoint(), Quaternion.identity);

            Helper.PlaySoundEffect(Resources.SfxFireBeam, sunFx.transform);

            Helper.DestroyFx(this.sunFx, false);

            this.Owner.AddNoise(60f);

            this.Owner.StartEmote("cheer", true);
            for (int i = 0; i < 2; i++)
            {
                this.Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(
                    Resources.FxHolyAura, UnityEngine.Random.Range(0.5f, 0.75f));
            }

            base.Execute();
            // The timers are armed after base.Execute; from here on Update treats the sun as
            // active.
            this.lifeTimer = DamageEndTime;
            this.tickTimer = TickInterval;
            this.tarpTimer = TarPuddleUpdateInterval;
        }

        /// <summary>
        /// Persists each puddle's depth changes; Save itself skips puddles that are destroyed or
        /// not owned.
        /// </summary>
        private void SaveTarPuddles()
        {
            foreach (TarPuddle liquidVolume in this.tarPuddles)
                liquidVolume.Save();
        }
        
        /// <summary>
        /// Damage per type for one tick: (base + perLevel * skill) * damage modifier, so base 1
        /// with 0.24 at skill 100 gives 25 before the modifier.
        /// </summary>
        public float GetDamagePerTick(float skillLevel)
        {
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(this.Owner);
        }
        
        public float GetDamagePerTick()
        {
            return GetDamagePerTick(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
        
        /// <summary>
        /// Chop and pickaxe damage for one tick, scaled by the global resource damage modifier from
        /// Configs; the default is 50 + 1 * skill.
        /// </summary>
        public float GetDamageToResources(float skillLevel)
        {
            return (skillLevel * DamageToResourcesPerLevel.Value + DamageToResourcesBase.Value) *
                   Configs.GetSpecialDamageToResourcesModifier();
        }
        
        public float GetDamageToResources()
        {
            return GetDamageToResources(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        private float GetSpawnHeight()
        {
            if (Helper.AreAbilitiesInfused(Owner))
                return SunSpawnHeight * InfusedSizeModifier;
            return SunSpawnHeight;
        }

        /// <summary>
        /// A struct, so a foreach over the list hands out copies; changes still reach the game
        /// because Depths refers to the volume's own list and not to a copy.
        /// </summary>
        public struct TarPuddle
        {
            public LiquidVolume LiquidVolume;
            public List<float> Depths;
            public float Volume;

            public TarPuddle(LiquidVolume liquidVolume)
            {
                this.LiquidVolume = liquidVolume;
                // List<float> is a reference type, so this shares m_depths; any edit through
                // Depths changes the live liquid volume.
                this.Depths = liquidVolume.m_depths;
                this.Volume = 0f;

                this.CalculateVolume();
            }

            public void CalculateVolume()
            {
                float total = 0f;

                // Reads the samples while holding the volume's mesh data lock, so they cannot be
                // read halfway through an update made under that lock.
                lock (LiquidVolume.m_meshDataLock)
                {
                    for (int iterator = Depths.Count - 1; iterator >= 0; iterator--)
                        total += Depths[iterator];
                }

                this.Volume = total;
            }

            /// <summary>
            /// Lowers every sample by the given amount but never below 0.001; samples already at
            /// that floor are skipped, so a fully burned area stays at the floor and does not go
            /// negative.
            /// </summary>
            public void DecreaseVolume(float amount)
            {
                lock (LiquidVolume.m_meshDataLock)
                {
                    for (int iterator = Depths.Count - 1; iterator >= 0; iterator--)
                    {
                        if (Depths[iterator] <= 0.001f)
                            continue;

                        Depths[iterator] = Mathf.Max(Depths[iterator] - amount, 0.001f);
                    }

                    // Setting these flags tells the volume to rebuild its mesh and to treat the
                    // new depths as unsaved.
                    this.LiquidVolume.m_dirty = true;
                    this.LiquidVolume.m_needsSaving = true;
                }
            }

            public void Save()
            {
                if (this.LiquidVolume == null)
                    return;

                // Only the owner of a valid network view writes, which is why the tick step claims
                // ownership when it finds a puddle.
                if (this.LiquidVolume.m_nview == null || !this.LiquidVolume.m_nview.IsValid() ||
                    !this.LiquidVolume.m_nview.IsOwner())
                    return;

                // The pending-save flag and timer are cleared before saving directly, so the
                // volume sees the save as done.
                this.LiquidVolume.m_needsSaving = false;
                this.LiquidVolume.m_timeSinceSaving = 0f;
                this.LiquidVolume.Save();
            }
        }
    }
}
