/*
 * Runs a summonable nature wisp that gathers fish, speeds up plant growth and spawns wood at
 * lorestones around where it was summoned. When the ability executes, it plays an attack animation
 * and starts a short launch timer; when the timer runs out, Update creates a NatureWisp at the
 * player's right hand. Each tick after that, the ability forwards Update to the wisp, and while
 * idle the wisp scans around a fixed base point once per second and flies to the nearest valid
 * target. At the target it picks up the fish, rewrites the plant's planted time, or spawns wood
 * prefabs on a timer. Stop, or the wisp drifting too far from the owner, destroys the wisp's
 * effects and sound.
 */
using NorseDemigods.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NorseDemigods.Abilities
{
    /// <summary>
    /// The tuning values are static config entries shared by every instance, so they must be bound
    /// in SetupConfigs before any instance is constructed or updated.
    /// </summary>
    public class AbilityNatureWisp : DemigodAbility
    {
        private static ConfigEntry<float> GatheringTimeAtBaseLevel;
        private static ConfigEntry<float> GatheringTimeAtMaxLevel;
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<float> CultivatingSpeedBase;
        private static ConfigEntry<float> CultivatingSpeedPerLevel;
        private static ConfigEntry<int> WispFishingAreaRadius;
        private static ConfigEntry<int> WispGatheringAreaRadius;
        private static ConfigEntry<int> WispSpeed;
        private static ConfigEntry<int> WoodMaxCount;
        private static ConfigEntry<string> WoodPrefabName;

        private static ConfigEntry<string> InfusedWoodPrefabName;
        private static ConfigEntry<int> InfusedWoodSpawnChance;

        /// <summary>
        /// Animator trigger fired on Execute; the wisp appears WispLaunchDelay seconds later, after
        /// the animation has had time to play.
        /// </summary>
        private const string AttackAnimTrigger = "mace_secondary";

        private const float WispLaunchDelay = 0.9f;
        /// <summary>
        /// Serves two purposes: the owner-to-wisp distance at which the wisp is dismissed, and the
        /// divisor of 100 that turns percentages and skill levels into fractions in the speed, time
        /// and chance formulas.
        /// </summary>
        private const float WispUnsummonDistance = 100f;

        private NatureWisp natureWisp;
        /// <summary>
        /// Cached on the first launch; a null value makes the wisp spawn at the owner's position
        /// instead of the hand.
        /// </summary>
        private Transform rightHandJoint;
        /// <summary>
        /// Set on each Execute and read by the wisp when it picks between plants and runestones, so
        /// a re-cast can change the wisp's priority.
        /// </summary>
        public bool PrioritizeGatheringWood = false;

        /// <summary>
        /// Binds every entry under the given category; the AcceptableValueRange limits bound what
        /// the formulas below can receive, e.g. speed is at least 1, so MoveTo never divides by
        /// zero.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            GatheringTimeAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("GatheringTimeAtBaseLevel", "seconds"), 5f,
                new ConfigDescription("Determines the time, in seconds, required to gather one piece of wood at demigod skill level zero.",
                    new AcceptableValueRange<float>(0.1f, 60f),
                    Configs.SetOrder(1, true)));

            GatheringTimeAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("GatheringTimeAtMaxLevel", "seconds"), 2.5f,
                new ConfigDescription("Determines the time, in seconds, required to gather one piece of wood at the maximum demigod skill level.",
                    new AcceptableValueRange<float>(0.1f, 60f),
                    Configs.SetOrder(1, true)));

            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 30,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600),
                    Configs.IsAdminOnlyAndAdvanced));

            CultivatingSpeedBase = config.Bind(category, Configs.GenerateConfigKey("CultivatingSpeedBase", "%/s"), 5f,
                new ConfigDescription("Determines the speed, as a percentage per second, to cultivate a crop at demigod skill level zero.",
                    new AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced));

            CultivatingSpeedPerLevel = config.Bind(category, Configs.GenerateConfigKey("CultivatingSpeedPerLevel", "%/s"), 0.2f,
                new ConfigDescription("Determines the additional speed, as a percentage per second, to cultivate a crop per demigod skill level.",
                    new AcceptableValueRange<float>(0f, 0.5f),
                    Configs.IsAdminOnlyAndAdvanced));

            WispFishingAreaRadius = config.Bind(category, Configs.GenerateConfigKey("WispFishingAreaRadius"), 20,
                new ConfigDescription("Determines the radius of the working area in which the wisp will gather fish.",
                    new AcceptableValueRange<int>(1, 100),
                    Configs.IsAdminOnlyAndAdvanced));

            WispGatheringAreaRadius = config.Bind(category, Configs.GenerateConfigKey("WispGatheringAreaRadius"), 50,
                new ConfigDescription("Determines the radius of the working area in which the wisp will cultivate plants and gather resources.",
                    new AcceptableValueRange<int>(1, 100),
                    Configs.IsAdminOnlyAndAdvanced));

            WispSpeed = config.Bind(category, Configs.GenerateConfigKey("WispSpeed"), 10,
                new ConfigDescription("Determines the speed of the wisp.",
                    new AcceptableValueRange<int>(1, 40),
                    Configs.IsAdminOnlyAndAdvanced));

            // Zero means no cap, and both the runestone search and the processing loop check for
            // this before comparing against the count.
            WoodMaxCount = config.Bind(category, Configs.GenerateConfigKey("WoodMaxCount"), 500,
                new ConfigDescription("Determines the maximum amount of wood that will be gathered before stopping (to prevent flooding). Enter '0' to remove the cap.",
                    new AcceptableValueRange<int>(0, 1000),
                    Configs.IsAdminOnlyAndAdvanced));

            WoodPrefabName = config.Bind(category, Configs.GenerateConfigKey("WoodPrefabName"), "Wood",
                new ConfigDescription("Determines the name of the prefab that will spawn on wood yielding.", null,
                    Configs.IsAdminOnlyAndAdvanced));

            InfusedWoodPrefabName = config.Bind(category, Configs.GenerateConfigKey("InfusedWoodPrefabName"), "FineWood",
                new ConfigDescription("Determines the name of the prefab that will sporadically spawn on wood yielding. Only applicable once the ability has been infused.", null,
                    Configs.SetOrder(-1, true)));

            // A percentage from 0 to 100, divided by 100 when rolled, so the default 20 gives a
            // 0.2 chance per wood spawn.
            InfusedWoodSpawnChance = config.Bind(category, Configs.GenerateConfigKey("InfusedWoodSpawnChance"), 20,
                new ConfigDescription("Determines the chance that additional wood (infused wood prefab) will spawn. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 100),
                    Configs.SetOrder(-2, true)));
        }

        /// <summary>
        /// A positive value is the time left before the wisp launches; -1 means no launch is
        /// pending, and Stop resets the field to -1 to cancel a pending one.
        /// </summary>
        private float launchTimer = -1f;

        /// <summary>
        /// Only passes the parameters to the base; unlike the player-bound constructor below, it
        /// sets no icon, cooldown or flags.
        /// </summary>
        public AbilityNatureWisp(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityNatureWisp(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityNatureWisp;
            // The cooldown is copied from config at construction, so later config changes do not
            // affect this instance's Cooldown field.
            Cooldown = AbilityCooldown.Value;
            IsBuff = true;
            CanBeStopped = true;
        }

        public override string GetTooltip()
        {
            // Arguments are filled into the base tooltip in this order, so its placeholders 0 to 3
            // map to base speed, per-level speed, base gather time and max-level gather time, each
            // with one decimal.
            return Helper.SafeFormat(base.GetTooltip(), new object[]
            {
                CultivatingSpeedBase.Value.ToString("0.0"),
                CultivatingSpeedPerLevel.Value.ToString("0.0"),
                GatheringTimeAtBaseLevel.Value.ToString("0.0"),
                GatheringTimeAtMaxLevel.Value.ToString("0.0"),
            });
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), new object[]
            {
                InfusedWoodSpawnChance.Value
            });
        }

        /// <summary>
        /// Each tick first handles a pending launch, then drives the live wisp, then calls
        /// base.Update last.
        /// </summary>
        public override void Update(float dt)
        {
            // Without a living owner or a running network scene, the wisp cannot be driven, so the
            // whole ability shuts down.
            if (Owner == null || Owner.IsDead() || ZNetScene.instance == null || ZNet.instance == null)
            {
                Stop();
                return;
            }

            if (launchTimer > 0)
            {
                launchTimer -= dt;
                // Only the tick that crosses zero launches the wisp; after that, launchTimer stays
                // at or below zero and this block is skipped.
                if (launchTimer <= 0)
                {
                    if (rightHandJoint == null)
                    {
                        rightHandJoint = Owner.GetComponent<ZSyncAnimation>()?.GetComponentInChildren<Animator>()?.GetBoneTransform(HumanBodyBones.RightMiddleProximal);
                    }

                    // A new wisp replaces any previous reference without destroying it, so the
                    // launch relies on Stop having cleared the earlier wisp.
                    natureWisp = new NatureWisp(this, Owner, rightHandJoint != null ? rightHandJoint.position : Owner.transform.position);
                    // Adds two aura components with random sizes between 0.5 and 0.75 as the
                    // summon effect.
                    for (var i = 0; i < 2; i++)
                    {
                        var auraEffect = Owner.gameObject.AddComponent<AuraEffect>();
                        auraEffect.CreateAuraEffect(Resources.FxPoisonAura, Random.Range(0.5f, 0.75f));
                    }
                    Helper.PlaySoundEffect(Resources.SfxFireballWoosh2, Owner.transform.position);
                }
            }

            if (natureWisp != null)
            {
                // A destroyed wisp effect or a distance of 100 m or more from the owner both end
                // the ability through Stop.
                if (natureWisp.VfxWisp != null && Vector3.Distance(Owner.transform.position, natureWisp.VfxWisp.transform.position) < WispUnsummonDistance)
                {
                    natureWisp.Update(dt);
                }
                else
                {
                    Stop();
                }
            }

            base.Update(dt);
        }

        /// <summary>
        /// A busy player cannot cast, and the base conditions such as the cooldown are checked only
        /// after this.
        /// </summary>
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
            // Hovering a runestone, or any child of one, when casting makes the wisp look for
            // runestones before plants; any other hover, or none, restores plants-first.
            var hoverObject = Owner.GetHoverObject();
            if (hoverObject != null && hoverObject.GetComponentInParent<RuneStone>() != null)
            {
                PrioritizeGatheringWood = true;
            }
            else
            {
                PrioritizeGatheringWood = false;
            }

            Helper.TriggerAnim(Owner, AttackAnimTrigger);
            // The wisp is created in Update once this 0.9 s delay elapses, not here.
            launchTimer = WispLaunchDelay;

            base.Execute();
        }

        /// <summary>
        /// Cancels any pending launch and tears down the active wisp.
        /// </summary>
        public override void Stop(bool keyUp = false)
        {
            launchTimer = -1f;
            // The field is cleared before base.Stop runs, so code reached during base.Stop sees no
            // active wisp, and only the captured reference is destroyed afterwards.
            var t_natureWisp = natureWisp;
            natureWisp = null;
            base.Stop(keyUp);
            if (t_natureWisp != null)
            {
                t_natureWisp.Destroy();
            }
        }

        /// <summary>
        /// Returns the fraction of the plant's total grow time to apply per second; e.g. base 5 and
        /// per-level 0.2 at skill 50 gives (5 + 10) / 100 = 0.15, i.e. 15% per second.
        /// </summary>
        public float GetCultivatingSpeed(float skillLevel)
        {
            return (CultivatingSpeedBase.Value + CultivatingSpeedPerLevel.Value * skillLevel) / WispUnsummonDistance;
        }

        public float GetCultivatingSpeed()
        {
            return GetCultivatingSpeed(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Linear interpolation from the base-level time to the max-level time: base - (base - max)
        /// * skill / 100. With 5 s and 2.5 s at skill 50, that is 5 - 1.25 = 3.75 s, and skill 100
        /// gives exactly 2.5 s.
        /// </summary>
        public float GetGatheringTime(float skillLevel)
        {
            return GatheringTimeAtBaseLevel.Value - (GatheringTimeAtBaseLevel.Value * (skillLevel / WispUnsummonDistance) - GatheringTimeAtMaxLevel.Value * (skillLevel / WispUnsummonDistance));
        }

        public float GetGatheringTime()
        {
            return GetGatheringTime(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// A per-summon state machine that owns the wisp's effects, its current target and the wood
        /// it has spawned, driven only through Update and torn down through Destroy.
        /// </summary>
        public class NatureWisp
        {
            /// <summary>
            /// IDLE scans for work once per second, MOVING interpolates toward a point, and
            /// PROCESSING works on the current target until that target is done or becomes invalid.
            /// </summary>
            public enum ActionState
            {
                IDLE,
                MOVING,
                PROCESSING
            }

            /// <summary>
            /// A snapshot of one candidate resource: its object, the matched component and the
            /// collider that found it, plus the hover point and its distance from the wisp when it
            /// was found.
            /// </summary>
            public class Target
            {
                public GameObject ResourceGameObject;
                public Component ResourceComponent;
                public Collider ResourceCollider;
                public Vector3 NearestPoint;
                public float DistanceFromWisp;

                public Target(GameObject target, Component resource, Collider collider, Vector3 nearestPoint, float distanceFromWisp)
                {
                    ResourceGameObject = target;
                    ResourceComponent = resource;
                    ResourceCollider = collider;
                    NearestPoint = nearestPoint;
                    DistanceFromWisp = distanceFromWisp;
                }
            }

            /// <summary>
            /// Seconds between scans while idle; idleTimer keeps the overshoot, so scans stay on a
            /// one-second rhythm.
            /// </summary>
            private const float LookForResourcesPeriod = 1f;
            /// <summary>
            /// Tolerance for reaching a target point and for being back at the base point.
            /// </summary>
            private const float MinDistanceFromTarget = 1f;
            private const float InitialHeightOffset = 5f;
            /// <summary>
            /// Fish hover points are found by casting down from this height above the fish.
            /// </summary>
            private const float MaxFishHeightDiff = 10f;
            private const float HeightOffsetDefault = 1.5f;
            private const float HeightOffsetRuneStone = 5f;
            private readonly AbilityNatureWisp ability;
            private readonly Player owner;
            private ActionState currentActionState;
            /// <summary>
            /// Set once in the constructor to 5 m above the spawn point; it is both the centre of
            /// every resource scan and the wisp's resting spot.
            /// </summary>
            private Vector3 basePoint;
            private Vector3 moveToPoint;
            private Vector3 moveFromPoint;
            private float moveTime;
            private float moveTimer;
            private float idleTimer;
            private float gatheringTimer;
            private float cultivatingTimer;
            /// <summary>
            /// Wood objects this wisp spawned; destroyed entries are pruned, so the count is the
            /// wood still lying in the world and the cap refills as players pick wood up.
            /// </summary>
            private List<GameObject> woodList = new List<GameObject>();
            private Target target = null;

            public GameObject VfxWisp;
            public GameObject VfxMusicNotes;
            public AudioPlayer SfxWisp;

            /// <summary>
            /// Spawns the wisp effect at the hand, parents the music notes to it so they follow,
            /// attaches the looping harp sound to its transform, and starts a flight up to
            /// basePoint.
            /// </summary>
            public NatureWisp(AbilityNatureWisp ability, Player owner, Vector3 spawnPoint)
            {
                this.ability = ability;
                this.owner = owner;

                basePoint = spawnPoint + Vector3.up * InitialHeightOffset;

                VfxWisp = Helper.SpawnGameObject(Resources.FxNatureWisp, spawnPoint, Quaternion.identity);
                VfxMusicNotes = Helper.SpawnGameObject(Resources.FxMusicNotes, VfxWisp.transform.position, Quaternion.Euler(-90f, 0f, 0f));
                VfxMusicNotes.transform.SetParent(VfxWisp.transform);
                SfxWisp = Helper.PlaySoundEffect(Resources.SfxHarpLoop, VfxWisp.transform);
                MoveTo(basePoint);
            }

            /// <summary>
            /// Returns early once Destroy has cleared VfxWisp; the ability then stops, because its
            /// own Update sees the null effect.
            /// </summary>
            public void Update(float dt)
            {
                if (VfxWisp == null || owner == null)
                {
                    return;
                }

                // A destroyed object, component or collider drops the target; in PROCESSING, this
                // leads to IDLE on the same tick.
                if (target != null)
                {
                    if (target.ResourceGameObject == null || target.ResourceComponent == null || target.ResourceCollider == null)
                    {
                        target = null;
                    }
                }

                switch (currentActionState)
                {
                    case ActionState.IDLE:
                        idleTimer += dt;
                        if (idleTimer >= LookForResourcesPeriod)
                        {
                            idleTimer -= LookForResourcesPeriod;
                            UpdateWoodList();
                            LookForResourcesAndAssignTarget();

                            // With no work found, the wisp flies back to its base point; within 1
                            // m of the base point, it simply stays idle.
                            if (target == null && Vector3.Distance(VfxWisp.transform.position, basePoint) > MinDistanceFromTarget)
                            {
                                MoveTo(basePoint);
                            }
                        }
                        break;
                    case ActionState.MOVING:
                        moveTimer += dt;
                        // moveTime is the distance divided by speed, so the wisp covers the path
                        // in constant time; clamping holds it exactly at moveToPoint once the time
                        // has passed.
                        VfxWisp.transform.position = Vector3.Lerp(moveFromPoint, moveToPoint, Mathf.Clamp01(moveTimer / moveTime));
                        if (moveTimer >= moveTime)
                        {
                            if (target != null)
                            {
                                // Arrival only counts if the wisp ended within 1 m of the target's
                                // recorded point; otherwise it goes idle and rescans.
                                if (Vector3.Distance(VfxWisp.transform.position, target.NearestPoint) <= MinDistanceFromTarget)
                                {
                                    ChangeActionState(ActionState.PROCESSING);
                                }
                                else
                                {
                                    ChangeActionState(ActionState.IDLE);
                                }
                            }
                            else
                            {
                                ChangeActionState(ActionState.IDLE);
                            }
                        }
                        break;
                    case ActionState.PROCESSING:
                        if (target != null)
                        {
                            var f_fish = target.ResourceComponent as Fish;
                            var f_plant = target.ResourceComponent as Plant;
                            var f_runeStone = target.ResourceComponent as RuneStone;
                            if (f_fish != null)
                            {
                                // One pickup per visit; the wisp then returns to IDLE and finds
                                // the next fish on the next scan.
                                f_fish.Pickup(owner);
                                ChangeActionState(ActionState.IDLE);
                            }
                            else if (f_plant != null)
                            {
                                // Growth is applied in one-second steps; the first step comes 1 s
                                // after entering PROCESSING.
                                cultivatingTimer -= dt;
                                if (cultivatingTimer <= 0)
                                {
                                    if (!TryGetPlantGrowth(f_plant, out long plantedTicks, out long nowTicks, out double growTicks))
                                    {
                                        ChangeActionState(ActionState.IDLE);
                                        break;
                                    }

                                    // The ticks still needed before the plant is fully grown,
                                    // using 10,000,000 ticks per second.
                                    var remainingTicks = growTicks - (nowTicks - plantedTicks);
                                    var cultivatingTicks = growTicks * ability.GetCultivatingSpeed();
                                    if (double.IsNaN(cultivatingTicks) || double.IsInfinity(cultivatingTicks))
                                    {
                                        ChangeActionState(ActionState.IDLE);
                                        break;
                                    }

                                    // Moving the planted time earlier by applyTicks makes the
                                    // plant look older. The amount is limited by the remaining
                                    // ticks, so the plant is not pushed past fully grown, and by
                                    // plantedTicks, so the stored time stays non-negative. E.g. a
                                    // 3000 s grow time at 0.15 per second advances 450 s per step.
                                    var applyTicks = (long)Math.Min(plantedTicks, Math.Min(remainingTicks, Math.Max(0, cultivatingTicks)));
                                    f_plant.m_nview.GetZDO().Set(ZDOVars.s_plantTime, plantedTicks - applyTicks);
                                    // Once this step covers the remaining growth, the plant is
                                    // done and the wisp goes idle to look for more work.
                                    if (applyTicks >= remainingTicks)
                                    {
                                        ChangeActionState(ActionState.IDLE);
                                        break;
                                    }

                                    // Adding 1 instead of resetting keeps leftover time, so steps
                                    // stay one second apart on average.
                                    cultivatingTimer += 1;                                    
                                }
                            }
                            else if (f_runeStone is RuneStone)
                            {
                                gatheringTimer -= dt;
                                if (gatheringTimer <= 0f)
                                {
                                    // Each spawned piece is tracked so the cap check below and the
                                    // runestone search can count it.
                                    woodList.Add(Helper.SpawnGameObject(WoodPrefabName.Value, target.ResourceGameObject.transform.position, Quaternion.identity));
                                    if (Helper.AreAbilitiesInfused(owner) && InfusedWoodSpawnChance.Value > 0)
                                    {
                                        // The roll succeeds when a uniform value in 0 to 1 is at
                                        // or below chance / 100, e.g. 20 becomes 0.2.
                                        if (Random.Range(0f, 1f) <= InfusedWoodSpawnChance.Value / WispUnsummonDistance)
                                        {
                                            woodList.Add(Helper.SpawnGameObject(InfusedWoodPrefabName.Value, target.ResourceGameObject.transform.position, Quaternion.identity));
                                        }
                                    }
                                    // Prunes picked-up wood before the cap check, so only wood
                                    // still in the world counts toward the limit.
                                    UpdateWoodList();

                                    // At the cap, the wisp leaves the runestone;
                                    // LookForRunestoneAndAssignTarget then skips runestones until
                                    // wood is taken away.
                                    if (WoodMaxCount.Value > 0 && woodList.Count >= WoodMaxCount.Value)
                                    {
                                        ChangeActionState(ActionState.IDLE);
                                        break;
                                    }

                                    // Added rather than assigned, so any overshoot carries into
                                    // the next interval; the interval is re-read each time, so
                                    // skill gains apply right away.
                                    gatheringTimer += ability.GetGatheringTime();
                                }
                            }
                        }
                        else
                        {
                            ChangeActionState(ActionState.IDLE);
                        }
                        break;
                }
            }

            /// <summary>
            /// Entering IDLE clears the target and restarts the scan timer. Entering PROCESSING
            /// arms the timers, so the first wood comes after a full gathering time and the first
            /// growth step comes after one second.
            /// </summary>
            private void ChangeActionState(ActionState actionState)
            {
                switch (actionState)
                {
                    case ActionState.IDLE:
                        target = null;
                        idleTimer = 0f;
                        break;
                    case ActionState.PROCESSING:
                        gatheringTimer = ability.GetGatheringTime();
                        cultivatingTimer = 1f;
                        break;
                }

                currentActionState = actionState;
            }

            /// <summary>
            /// The flight starts from the wisp's current position, so a new target mid-flight
            /// starts a fresh path; e.g. 20 m at speed 10 takes 2 s.
            /// </summary>
            private void MoveTo(Vector3 point)
            {
                moveToPoint = point;
                moveFromPoint = VfxWisp.transform.position;
                moveTime = Vector3.Distance(moveFromPoint, moveToPoint) / WispSpeed.Value;
                moveTimer = 0f;
                ChangeActionState(ActionState.MOVING);
            }

            /// <summary>
            /// Fish always come first; after that, plants and runestones are tried in the order set
            /// by PrioritizeGatheringWood, and the first search that finds anything wins.
            /// </summary>
            private void LookForResourcesAndAssignTarget()
            {
                if (LookForFishAndAssignTarget())
                {
                    return;
                }

                if (!ability.PrioritizeGatheringWood)
                {
                    if (LookForPlantAndAssignTarget())
                    {
                        return;
                    }
                    LookForRunestoneAndAssignTarget();
                }
                else
                {
                    if (LookForRunestoneAndAssignTarget())
                    {
                        return;
                    }
                    LookForPlantAndAssignTarget();
                }
            }

            private bool LookForFishAndAssignTarget()
            {
                var fishList = LookForResources(typeof(Fish));
                if (fishList.Count > 0)
                {
                    fishList = fishList.OrderBy(x => x.DistanceFromWisp).ToList();
                    AssignTarget(fishList[0]);
                    return true;
                }
                return false;
            }

            private bool LookForPlantAndAssignTarget()
            {
                var plantList = LookForResources(typeof(Plant));
                if (plantList.Count > 0)
                {
                    plantList = plantList.OrderBy(x => x.DistanceFromWisp).ToList();
                    AssignTarget(plantList[0]);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A runestone is only considered while the wood cap is disabled or not yet reached.
            /// </summary>
            private bool LookForRunestoneAndAssignTarget()
            {
                if (WoodMaxCount.Value == 0 || woodList.Count < WoodMaxCount.Value)
                {
                    var runestoneList = LookForResources(typeof(RuneStone));
                    if (runestoneList.Count > 0)
                    {
                        runestoneList = runestoneList.OrderBy(x => x.DistanceFromWisp).ToList();
                        AssignTarget(runestoneList[0]);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Collects candidates of one component type within the configured radius of basePoint,
            /// not of the wisp's current position. The fishing radius applies to fish, and the
            /// gathering radius applies to plants and runestones.
            /// </summary>
            private List<Target> LookForResources(Type type)
            {
                var returnValue = new List<Target>();
                // One object may own several colliders; this set keeps an object that has already
                // been turned into a candidate from being added again.
                var handledObjs = new HashSet<GameObject>();
                var colliders = Physics.OverlapSphere(basePoint, type == typeof(Fish) ? WispFishingAreaRadius.Value : WispGatheringAreaRadius.Value, Cache.LayerMaskEverything);
                foreach (var collider in colliders)
                {
                    var targetObj = Projectile.FindHitObject(collider);
                    if (targetObj != null && !handledObjs.Contains(targetObj))
                    {
                        var resource = targetObj.GetComponent(type);
                        // The component is looked up first on the hit object, then on its parents,
                        // so colliders on child objects still match.
                        if (!resource)
                        {
                            resource = targetObj.GetComponentInParent(type);
                        }
                        if (resource != null)
                        {
                            if ((resource is Fish fish && fish.IsOutOfWater()))
                            {
                                continue;
                            }
                            // Skips plants that are not healthy, already grown, or not owned by
                            // this client, because growth can only be written through the owner's
                            // ZDO.
                            if (resource is Plant plant && !TryGetPlantGrowth(plant, out _, out _, out _))
                            {
                                continue;
                            }
                            // Only runestones named as lorestones count as wood sources; other
                            // runestones are ignored.
                            if ((resource is RuneStone runeStone && runeStone.m_name != "$piece_lorestone"))
                            {
                                continue;
                            }
                            var newTarget = SetupTarget(resource, collider);
                            if (newTarget != null)
                            {
                                returnValue.Add(newTarget);
                            }
                            handledObjs.Add(targetObj);
                        }
                    }
                }

                return returnValue;
            }

            /// <summary>
            /// Reads the plant's planted time and grow time in ticks, and returns true only for a
            /// healthy, still-growing plant whose network view is valid and owned here. A missing
            /// planted time defaults to now, which counts as just planted.
            /// </summary>
            private bool TryGetPlantGrowth(Plant plant, out long plantedTicks, out long nowTicks, out double growTicks)
            {
                plantedTicks = 0;
                nowTicks = 0;
                growTicks = 0d;

                if (plant == null || plant.m_nview == null || !plant.m_nview.IsValid() || !plant.m_nview.IsOwner() || ZNet.instance == null)
                {
                    return false;
                }

                var zdo = plant.m_nview.GetZDO();
                var nowTime = ZNet.instance.GetTime();
                nowTicks = nowTime.Ticks;
                plantedTicks = zdo.GetLong(ZDOVars.s_plantTime, nowTicks);

                // A stored value outside the DateTime tick range is repaired and written back:
                // negative values become 0, and too-large values become now.
                if (plantedTicks < DateTime.MinValue.Ticks || plantedTicks > DateTime.MaxValue.Ticks)
                {
                    plantedTicks = plantedTicks < 0 ? 0 : nowTicks;
                    zdo.Set(ZDOVars.s_plantTime, plantedTicks);
                }

                // GetGrowTime is in seconds; it is converted to TimeSpan ticks (10,000,000 per
                // second) and rounded up.
                growTicks = Math.Ceiling(plant.GetGrowTime() * 10000000.0);
                return plant.m_status == Plant.Status.Healthy
                    && !double.IsNaN(growTicks)
                    && !double.IsInfinity(growTicks)
                    && growTicks > 0
                    && nowTicks - plantedTicks < growTicks;
            }

            private void AssignTarget(Target target)
            {
                this.target = target;
                MoveTo(target.NearestPoint);
            }

            /// <summary>
            /// Works out where the wisp should hover for a resource, and returns null when no point
            /// can be found.
            /// </summary>
            private Target SetupTarget(Component resource, Collider collider)
            {
                Vector3? nearestPoint = new Vector3?();
                if (resource is Fish)
                {
                    // Casts 20 m down from 10 m above the fish against water only, so the wisp
                    // hovers 1.5 m above the water surface; a fish with no water below it yields
                    // no target.
                    if (Physics.Raycast(resource.transform.position + Vector3.up * MaxFishHeightDiff, Vector3.down, out RaycastHit di, 20f, Cache.LayerMaskWater))
                    {
                        nearestPoint = di.point + Vector3.up * HeightOffsetDefault;
                    }
                }
                else if (resource is RuneStone)
                {
                    // Runestones use a higher 5 m hover point than the default 1.5 m.
                    nearestPoint = resource.transform.position + Vector3.up * HeightOffsetRuneStone;
                }
                else
                {
                    nearestPoint = resource.transform.position + Vector3.up * HeightOffsetDefault;
                }

                if (nearestPoint != null)
                {
                    // The distance is measured from the wisp's current position, and the search
                    // methods use it to pick the nearest candidate.
                    return new Target(resource.gameObject, resource, collider, nearestPoint.Value, (nearestPoint.Value - VfxWisp.transform.position).magnitude);
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Iterates backwards, so RemoveAt does not shift entries that have not been checked
            /// yet.
            /// </summary>
            private void UpdateWoodList()
            {
                for (var i = woodList.Count - 1; i >= 0; i--)
                {
                    if (woodList[i] == null)
                    {
                        woodList.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Stops the loop sound, destroys both effects and clears the references; the cleared
            /// VfxWisp makes later Update calls return immediately.
            /// </summary>
            public void Destroy()
            {
                target = null;
                if (SfxWisp != null)
                {
                    SfxWisp.Stop();
                }
                SfxWisp = null;
                Helper.DestroyFx(VfxMusicNotes);
                Helper.DestroyFx(VfxWisp);
                VfxMusicNotes = null;
                VfxWisp = null;
            }
        }
    }
}
