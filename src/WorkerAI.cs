/*
 * Drives a companion creature on every AI tick. When fleeing is enabled it checks for enemies now
 * and then and runs from one it has found until a short quiet spell passes. Otherwise it keeps or
 * refreshes its resource target, scans once a second when it has none, walks to the target, then
 * chops it or picks up the fish. With no target it follows its master or idles. A scan gathers
 * colliders around the master (or the worker when masterless) and filters them by component type,
 * name fragments, tool tier and claims held by other workers. It turns them into Target records
 * sorted nearest first and takes the first one in reach or pathable and not under water.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorseDemigods {
    public class WorkerAI : BaseAI {
        // Settings
        private const float ForgetResourceRadiusOffset = 15f;
        /// <summary>
        /// Seconds between resource scans; after each scan the timer is incremented by one, which
        /// matches this value.
        /// </summary>
        private const float LookForResourcesPeriod = 1f;
        /// <summary>
        /// View range applied in Awake when fleeing is enabled.
        /// </summary>
        private const float LookForThreatRadius = 5f;
        /// <summary>
        /// Reach for strikes; a target this close is accepted even without a path, and a collider
        /// point higher than this above the terrain is not usable as a target.
        /// </summary>
        private const float MinDistanceToAttack = 2f;
        /// <summary>
        /// Fish are located by a downward water raycast that starts this far above the fish.
        /// </summary>
        private const float MaxFishHeightDiff = 5f;
        private const float AttackCooldown = 1f;
        /// <summary>
        /// Seconds an alert lasts before the enemy is forgotten, and the interval between enemy
        /// checks while some character is within 10 units.
        /// </summary>
        private const float TimeToSafe = 2f;

        /// <summary>
        /// Shared by every worker; it is cleared after each scan so it holds no stale colliders,
        /// and a scan that fills it falls back to the allocating query.
        /// </summary>
        private static readonly Collider[] ResourceColliders = new Collider[4096]; // Used for allocation free alternative for Physics.OverlapSphere
        
        // Private variables
        private float lookForResourcesTimer = LookForResourcesPeriod;
        /// <summary>
        /// Counts down to the next enemy check.
        /// </summary>
        private float alertTimer = TimeToSafe;
        private float attackTimer;
        /// <summary>
        /// Grows while alerted; SetAlerted(true) resets it to zero.
        /// </summary>
        private float dangerTimer;

        /// <summary>
        /// Character currently being fled from, or null.
        /// </summary>
        private Character enemy;
        
        // Target data
        private List<Target> targets = new List<Target>();
        /// <summary>
        /// Current resource; other workers read it to avoid claiming the same object.
        /// </summary>
        private Target target;
        
        // Tweaks
        public Player Master { get; set; }
        
        /// <summary>
        /// Compared with each resource's minimum tool tier when scanning, and passed in every hit.
        /// </summary>
        public short ToolTier { get; set; }
        public float Damage { get; set; } = 10;
        
        public float LookForResourcesRadius { get; set; } = 20;
        
        /// <summary>
        /// Name fragments matched case-insensitively against Destructibles; null or an empty array
        /// admits every Destructible.
        /// </summary>
        public string[] DestructiblesPrefabs { get; set; }
        
        public bool FleeFromEnemies { get; set; }

        /// <summary>
        /// FleeFromEnemies is read here, so the shorter view range only applies if the flag is set
        /// before Awake runs.
        /// </summary>
        public override void Awake() {
            base.Awake();
            if (FleeFromEnemies) {
                m_viewRange = LookForThreatRadius;
            }
        }

        public override bool UpdateAI(float dt) {
            if (!base.UpdateAI(dt)) return false;
            if (attackTimer > 0) attackTimer -= dt;
            if (FleeFromEnemies) {
                alertTimer -= dt;
                if (alertTimer <= 0) {
                    // Checks again after 2 seconds while any character is within 10 units,
                    // otherwise after 10; adding to the timer keeps any overshoot below zero.
                    alertTimer += Character.IsCharacterInRange(m_character.transform.position, 10) ? TimeToSafe : 10;
                    var foundEnemy = FindEnemy();
                    // A check that finds no one keeps the enemy already held.
                    if (foundEnemy != null) enemy = foundEnemy;
                }

                if (enemy != null) {
                    if (enemy.IsDead() || enemy.GetHealth() <= 0) enemy = null;
                }

                if (enemy != null) {
                    var seeTarget = CanSenseTarget(enemy);
                    // Target info is set even when the enemy is not sensed, but only sensing it
                    // raises the alert.
                    SetTargetInfo(enemy.GetZDOID());
                    if (seeTarget) SetAlerted(true);
                } else SetTargetInfo(ZDOID.None);

                // Each tick the enemy is sensed, SetAlerted(true) resets dangerTimer, so the enemy
                // is forgotten only 2 seconds after the last sensing or hit.
                if (IsAlerted()) {
                    dangerTimer += dt;
                    if (dangerTimer >= TimeToSafe) {
                        enemy = null;
                        SetAlerted(false);
                    }
                }

                // While an enemy is held, fleeing replaces all gathering for this tick.
                if (enemy != null) {
                    Flee(dt, enemy.transform.position);
                    enemy.OnTargeted(false, false);
                    return true;
                }
            }
            
            // Gathering runs when fleeing is disabled or the worker is calm.
            if (!IsAlerted() || !FleeFromEnemies) {
                if (lookForResourcesTimer > 0) lookForResourcesTimer -= dt;

                // The held target is recomputed every tick; it is dropped when SetupTarget finds
                // no usable point or the point has drifted beyond radius plus offset, measured
                // from the master if there is one, else from the worker.
                if (target != null && target.ResourceGameObject != null) {
                    Target newTarget = SetupTarget(target.Resource, target.Collider);
                    if (newTarget != null && (Master != null ? newTarget.DistanceFromMaster : newTarget.DistanceFromCharacter) <= LookForResourcesRadius + ForgetResourceRadiusOffset) {
                        target.NearestPoint = newTarget.NearestPoint;
                        target.DistanceFromMaster = newTarget.DistanceFromMaster;
                        target.DistanceFromCharacter = newTarget.DistanceFromCharacter;
                    } else {
                        target = null;
                    }
                }

                if (target == null || target.ResourceGameObject == null) {
                    // A new scan only happens when there is no target and the one-second timer has
                    // run out.
                    if (lookForResourcesTimer <= 0) {
                        LookForResources();
                        AssignTargetResource();
                        lookForResourcesTimer++;
                    }
                }

                if (target != null && target.ResourceGameObject != null) {
                    bool moving = !MoveTo(dt, target.NearestPoint, 0, true);
                    if (!moving) moving = !MoveTo(dt, target.NearestPoint, 0, false);
                    // A strike needs movement to have stopped, the stored distance to be within
                    // reach and the attack timer to have run out.
                    if (!moving && target.DistanceFromCharacter <= MinDistanceToAttack && attackTimer <= 0) {
                        StopMoving();
                        LookAt(target.ResourceGameObject.transform.position);

                        Helper.TriggerAnim(m_character as Humanoid, "attack");
                        Helper.SpawnGameObject("sfx_neck_attack", m_character.transform.position, Quaternion.identity);
                        // Fish are collected for the master instead of damaged; everything else
                        // takes chop damage at the worker's tool tier.
                        if (target.Resource.GetType() != typeof(Fish)) {
                            HitData hitData = new HitData();
                            hitData.SetAttacker(m_character);
                            hitData.m_point = target.NearestPoint;
                            hitData.m_dir = (hitData.m_point - m_character.GetCenterPoint()).normalized;
                            hitData.m_damage.m_chop = Damage;
                            hitData.m_toolTier = ToolTier;
                            if (target.Resource is Destructible destructible) destructible.Damage(hitData);
                            else if (target.Resource is TreeLog treeLog) treeLog.Damage(hitData);
                            else if (target.Resource is TreeBase treeBase) treeBase.Damage(hitData);
                        } else {
                            Helper.SpawnGameObject("fx_deatsquito_death", target.ResourceGameObject.transform.position, Quaternion.identity);
                            target.ResourceGameObject.GetComponent<Fish>().Pickup(Master);
                        }

                        // Starts a one-second wait before the next strike.
                        attackTimer++;
                    }
                } else if (Master != null) Follow(Master.gameObject, dt);
                else IdleMovement(dt);
            } else {
                // While alerted with fleeing enabled, the target is dropped, so gathering resumes
                // from a fresh scan.
                target = null;
            }
            return true;
        }

        public override void OnDamaged(float damage, Character attacker) {
            base.OnDamaged(damage, attacker);
            // Raising the alert here also resets dangerTimer through the override below.
            if (FleeFromEnemies) SetAlerted(true);
        }

        public override void SetAlerted(bool alert) {
            if (FleeFromEnemies) {
                // Every new alert restarts the countdown to safety.
                if (alert) dangerTimer = 0;
            }
            base.SetAlerted(alert);
        }

        /// <summary>
        /// Refills the candidate list from one physics query. The types are checked in order Fish,
        /// TreeLog, TreeBase, Destructible; the shared set means an object that has several of
        /// these components is listed only under the first.
        /// </summary>
        private void LookForResources() {
            targets.Clear();
            var searchCenter = Master != null ? Master.transform.position : m_character.transform.position;
            var colliders = ResourceColliders;
            var colliderCount = Physics.OverlapSphereNonAlloc(searchCenter, LookForResourcesRadius, colliders, Cache.LayerMaskEverything, QueryTriggerInteraction.Ignore);
            // A full buffer may mean colliders were cut off, so the query is repeated with the
            // allocating version.
            if (colliderCount >= colliders.Length) {
                colliders = Physics.OverlapSphere(searchCenter, LookForResourcesRadius, Cache.LayerMaskEverything, QueryTriggerInteraction.Ignore);
                colliderCount = colliders.Length;
            }
            var resourcesTargetedByOthers = GetResourcesTargetedByOtherWorkers(searchCenter);
            var acceptedResources = new HashSet<GameObject>();
            LookForResources(colliders, colliderCount, resourcesTargetedByOthers, acceptedResources, typeof(Fish));
            LookForResources(colliders, colliderCount, resourcesTargetedByOthers, acceptedResources, typeof(TreeLog));
            LookForResources(colliders, colliderCount, resourcesTargetedByOthers, acceptedResources, typeof(TreeBase));
            LookForResources(colliders, colliderCount, resourcesTargetedByOthers, acceptedResources, typeof(Destructible), DestructiblesPrefabs);
            if (colliders == ResourceColliders) Array.Clear(ResourceColliders, 0, colliderCount);
            // Nearest to the worker first, regardless of type.
            targets = targets.OrderBy(x => x.DistanceFromCharacter).ToList();
        }

        /// <summary>
        /// Adds to targets every collider whose owning object has the given component and passes
        /// the name, tier, water and claim filters.
        /// </summary>
        private void LookForResources(Collider[] colliders, int colliderCount, HashSet<GameObject> resourcesTargetedByOthers, HashSet<GameObject> acceptedResources, Type type, string[] nameContains = null) {
            for (var i = 0; i < colliderCount; i++) {
                var collider = colliders[i];
                var resourceGameObject = Projectile.FindHitObject(collider);
                // The set holds objects already accepted for any type, so several colliders on one
                // object give a single entry.
                if (resourceGameObject == null || acceptedResources.Contains(resourceGameObject)) continue;
                var resource = resourceGameObject.GetComponent(type);
                if (resource == null) continue;
                var match = false;
                if (nameContains != null) {
                    for (var j = 0; j < nameContains.Length; j++) {
                        if (!resource.name.ToLowerInvariant().Contains(nameContains[j].ToLowerInvariant())) continue;
                        match = true;
                        break;
                    }
                }
                // Skips only when a non-empty name list was given and no fragment matched.
                if (nameContains != null && nameContains.Length != 0 && !match) continue;
                var toolTierCheck = 0;
                if (resource is Destructible destructible) toolTierCheck = destructible.m_minToolTier;
                else if (resource is TreeLog treeLog) toolTierCheck = treeLog.m_minToolTier;
                else if (resource is TreeBase treeBase) toolTierCheck = treeBase.m_minToolTier;
                // For example a ToolTier of 0 skips any resource whose minimum tier is 1.
                if (ToolTier < toolTierCheck) continue;
                if (resource is Fish fish && fish.IsOutOfWater()) continue;
                if (resourcesTargetedByOthers.Contains(resource.gameObject)) continue;
                var newTarget = SetupTarget(resource, collider);
                if (newTarget != null) targets.Add(newTarget);
                // The object is marked even if SetupTarget returned null, so its other colliders
                // are not tried.
                acceptedResources.Add(resourceGameObject);
            }
        }

        /// <summary>
        /// Picks the first sorted candidate that is already in reach, or that has a path and is not
        /// under water, and plays a sound only if the chosen object differs from the previous one.
        /// </summary>
        private void AssignTargetResource() {
            var targetResource = target?.ResourceGameObject;
            target = null;
            for (var i = 0; i < targets.Count; i++) {
                var hasTarget = false;
                if (targets[i].DistanceFromCharacter <= MinDistanceToAttack) hasTarget = true;
                var hasPath = HavePath(targets[i].NearestPoint);
                // A non-fish resource counts as under water when a water surface lies above it
                // within LookForResourcesRadius.
                var isInWater = !(targets[i].Resource is Fish) && Physics.Raycast(targets[i].ResourceGameObject.transform.position, Vector3.up, out _, LookForResourcesRadius, Cache.LayerMaskWater);
                if (!hasTarget && (!hasPath || isInWater)) continue;
                target = targets[i];
                break;
            }
            if (target != null && target.ResourceGameObject != targetResource) {
                Helper.SpawnGameObject("sfx_neck_idle", m_character.transform.position, Quaternion.identity);
            }
        }

        /// <summary>
        /// Collects the objects that other workers within the scan radius currently target.
        /// </summary>
        private HashSet<GameObject> GetResourcesTargetedByOtherWorkers(Vector3 scanCenter) {
            HashSet<GameObject> targetedResources = new HashSet<GameObject>();
            List<Character> characters = new List<Character>();
            Character.GetCharactersInRange(scanCenter, LookForResourcesRadius, characters);
            foreach (Character character in characters) {
                if (character == m_character) continue;
                if (character.m_baseAI is WorkerAI workerAI && workerAI.target != null && workerAI.target.ResourceGameObject != null) {
                    targetedResources.Add(workerAI.target.ResourceGameObject);
                }
            }
            return targetedResources;
        }
        
        /// <summary>
        /// Works out the point to walk to and strike: for fish, the water surface hit by a 10-unit
        /// downward ray starting 5 units above; for trees, the terrain height under the trunk; for
        /// others, the collider point nearest the worker, accepted only if at most 2 above the
        /// terrain. Returns null when no point is found, and the master distance is 0 without a
        /// master.
        /// </summary>
        private Target SetupTarget(Component resource, Collider collider) {
            Vector3? nearestPoint = null;
            if (resource is Fish) {
                if (Physics.Raycast(resource.transform.position + Vector3.up * MaxFishHeightDiff, Vector3.down, out var raycastHit, 10, Cache.LayerMaskWater)) nearestPoint = raycastHit.point;
            } else if (resource is TreeBase) {
                Heightmap.GetHeight(resource.transform.position, out var height);
                nearestPoint = new Vector3(resource.transform.position.x, height, resource.transform.position.z);
            } else if (collider != null) {
                // Collider.ClosestPoint only supports convex mesh colliders, so mesh colliders use
                // their bounds instead.
                var nearestResourcePoint = collider is MeshCollider ? collider.ClosestPointOnBounds(m_character.transform.position) : collider.ClosestPoint(m_character.transform.position);
                Heightmap.GetHeight(nearestResourcePoint, out var height);
                if (nearestResourcePoint.y - height <= MinDistanceToAttack) nearestPoint = nearestResourcePoint;
            }
            if (nearestPoint.HasValue) return new Target(resource.gameObject, resource, collider, nearestPoint.Value, Vector3.Distance(nearestPoint.Value, m_character.transform.position),
                Master != null ? Vector3.Distance(nearestPoint.Value, Master.transform.position) : 0f);
            return null;
        }

        /// <summary>
        /// Fleeing takes priority, then the type of the held target.
        /// </summary>
        public CurrentActivity GetCurrentActivity() {
            if (IsAlerted() && FleeFromEnemies) return CurrentActivity.FLEEING;
            if (target != null) {
                if (target.Resource.GetType() == typeof(Fish)) return CurrentActivity.FISHING;
                return CurrentActivity.GATHERING;
            }
            return CurrentActivity.IDLE;
        }

        /// <summary>
        /// Snapshot of a candidate resource; the point and both distances are refreshed each tick
        /// while it is held.
        /// </summary>
        public class Target {
            public GameObject ResourceGameObject;
            public Component Resource;
            public Collider Collider;
            public Vector3 NearestPoint;
            public float DistanceFromCharacter;
            public float DistanceFromMaster;

            public Target(GameObject target, Component resource, Collider collider, Vector3 nearestPoint, float distanceFromCharacter, float distanceFromMaster = 0) {
                ResourceGameObject = target;
                Resource = resource;
                Collider = collider;
                NearestPoint = nearestPoint;
                DistanceFromCharacter = distanceFromCharacter;
                DistanceFromMaster = distanceFromMaster;
            }
        }
        
        public enum CurrentActivity {
            IDLE,
            FLEEING,
            FISHING,
            GATHERING
        }
    }
}
