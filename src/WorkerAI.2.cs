/*
 * Drives a gathering worker creature. When FleeFromEnemies is set, each tick polls for enemies on
 * a timer and flees while one is known, staying alerted until two seconds pass unsensed. Otherwise
 * it revalidates its target, rescans about once a second while it has none, walks to the target
 * and, within two units and off cooldown, chops it or picks up the fish for Master. Scans gather
 * fish, logs, trees and name-filtered destructibles around Master or itself, skip those claimed by
 * other workers or above ToolTier, sort by distance and take the first reachable one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods {
    public class WorkerAI : BaseAI {
        /// <summary>
        /// Candidate resource with its approach point and distances; these are refreshed every tick
        /// while it is the current target.
        /// </summary>
        public class Target {
            public GameObject ResourceGameObject;
            public Component Resource;
            public Collider Collider;
            public Vector3 NearestPoint;
            public float DistanceFromCharacter;
            public float DistanceFromMaster;

            /// <summary>
            /// DistanceFromMaster defaults to 0, which is also what SetupTarget passes when there
            /// is no Master.
            /// </summary>
            public Target(GameObject target, Component resource, Collider collider, Vector3 nearestPoint, float distanceFromCharacter, float distanceFromMaster = 0) {
                ResourceGameObject = target;
                Resource = resource;
                Collider = collider;
                NearestPoint = nearestPoint;
                DistanceFromCharacter = distanceFromCharacter;
                DistanceFromMaster = distanceFromMaster;
            }
        }

        /// <summary>
        /// Derived on demand by GetCurrentActivity from the alert state and the target's type.
        /// </summary>
        public enum CurrentActivity {
            IDLE,
            FLEEING,
            FISHING,
            GATHERING
        }

        /// <summary>
        /// Slack beyond LookForResourcesRadius before a held target is dropped; with a radius of
        /// 20, a target is kept up to 35 units away.
        /// </summary>
        private const float ForgetResourceRadiusOffset = 15f;
        private const float LookForResourcesPeriod = 1f;
        private const float LookForThreatRadius = 5f;
        /// <summary>
        /// A target must be this close to be hit; in target selection it also marks a target as
        /// nearby, which needs no path check.
        /// </summary>
        private const float MinDistanceToAttack = 2f;
        /// <summary>
        /// Height above a fish where a downward ray starts looking for the water surface.
        /// </summary>
        private const float MaxFishHeightDiff = 5f;
        private const float AttackCooldown = 1f;
        /// <summary>
        /// Seconds an alert lasts without renewal. It is also the enemy poll interval when a
        /// character is within 10 units.
        /// </summary>
        private const float TimeToSafe = 2f;

        public float Damage { get; set; } = 10;
        public float LookForResourcesRadius { get; set; } = 20;
        public Player Master { get; set; }
        public short ToolTier { get; set; }
        /// <summary>
        /// Substrings matched case-insensitively against destructible names; null or empty accepts
        /// every destructible.
        /// </summary>
        public string[] DestructiblesPrefabs { get; set; }
        /// <summary>
        /// Awake reads this to shrink the view range, so it only has that effect if set before
        /// Awake runs.
        /// </summary>
        public bool FleeFromEnemies { get; set; }

        private float attackTimer;
        /// <summary>
        /// Starting at one full period delays the first scan by a second.
        /// </summary>
        private float lookForResourcesTimer = LookForResourcesPeriod;
        /// <summary>
        /// Time alerted since the last SetAlerted(true); reaching TimeToSafe ends the alert.
        /// </summary>
        private float dangerTimer;
        /// <summary>
        /// Countdown to the next enemy poll.
        /// </summary>
        private float alertTimer = TimeToSafe;
        /// <summary>
        /// Candidates from the latest scan, nearest first.
        /// </summary>
        private List<Target> targets = new List<Target>();
        private Character enemy;
        private Target target;

        public override void Awake() {
            base.Awake();

            if (FleeFromEnemies) {
                m_viewRange = LookForThreatRadius;
            }
        }

        public override bool UpdateAI(float dt) {
            if (!base.UpdateAI(dt)) {
                return false;
            }

            if (attackTimer > 0f) {
                attackTimer -= dt;
            }

            if (FleeFromEnemies) {
                alertTimer -= dt;
                if (alertTimer <= 0.0f) {
                    // Polls every 2 seconds when any character is within 10 units, and every 10
                    // seconds otherwise. A found enemy replaces the current one, but an empty
                    // search keeps it.
                    alertTimer += Character.IsCharacterInRange(m_character.transform.position, 10f) ? TimeToSafe : 10f;
                    Character findEnemy = FindEnemy();
                    if (findEnemy != null) {
                        enemy = findEnemy;
                    }
                }

                // Dead enemies are forgotten before any fleeing.
                if (enemy != null && (enemy.IsDead() || enemy.GetHealth() <= 0f)) {
                    enemy = null;
                }

                if (enemy != null) {
                    // Each frame the enemy is sensed, SetAlerted(true) resets dangerTimer, so the
                    // alert ends only after two seconds without sensing it.
                    bool canSenseTarget = CanSenseTarget(enemy);
                    SetTargetInfo(enemy.GetZDOID());
                    if (canSenseTarget) {
                        SetAlerted(true);
                    }
                } else {
                    SetTargetInfo(ZDOID.None);
                };

                if (IsAlerted()) {
                    dangerTimer += dt;
                    if (dangerTimer >= TimeToSafe) {
                        enemy = null;
                        SetAlerted(false);
                    }
                }

                // While an enemy remains, fleeing replaces all gathering for this tick.
                if (enemy != null) {
                    Flee(dt, enemy.transform.position);
                    enemy.OnTargeted(false, false);
                    return true;
                }

            }

            // Gathering runs when not alerted, or always when fleeing is off.
            if (!IsAlerted() || !FleeFromEnemies) {

                if (lookForResourcesTimer > 0) {
                    lookForResourcesTimer -= dt;
                }

                // if the target is out of range, or the GameObject was destroyed, null out!
                if (target != null && target.ResourceGameObject != null) {
                    // Recomputes the approach point and distances. The target is dropped when no
                    // point is found, or when it lies beyond the scan radius plus the offset,
                    // measured from Master when present.
                    Target newTarget = SetupTarget(target.Resource, target.Collider);
                    if (newTarget != null && (Master != null ? newTarget.DistanceFromMaster : newTarget.DistanceFromCharacter) <= LookForResourcesRadius + ForgetResourceRadiusOffset) {
                        target.NearestPoint = newTarget.NearestPoint;
                        target.DistanceFromMaster = newTarget.DistanceFromMaster;
                        target.DistanceFromCharacter = newTarget.DistanceFromCharacter;
                    } else {
                        target = null;
                    }
                }

                // if no target is assigned, look for new resource
                if ((target == null || target.ResourceGameObject == null) && lookForResourcesTimer <= 0) {
                    // Rescans only when targetless and the timer has run out.
                    LookForResources();
                    AssignTargetResource();
                    // Adding instead of resetting keeps the one-second cadence even when the timer
                    // overshot.
                    lookForResourcesTimer += 1;
                }

                if (target != null && target.ResourceGameObject != null) {
                    // Tries the first MoveTo form, then the second; a hit needs one of them to
                    // return true, a distance of at most two units and a spent cooldown.
                    bool flag = !MoveTo(dt, target.NearestPoint, 0f, true);
                    if (!flag) {
                        flag = !MoveTo(dt, target.NearestPoint, 0f, false);
                    }
                    if (!flag && target.DistanceFromCharacter <= MinDistanceToAttack && attackTimer <= 0f) {
                        StopMoving();
                        LookAt(target.ResourceGameObject.transform.position);

                        Helper.TriggerAnim(m_character as Humanoid, "attack", 1f);

                        Helper.SpawnGameObject("sfx_neck_attack", m_character.transform.position, Quaternion.identity);

                        // Non-fish resources take a chop hit carrying Damage and ToolTier; the
                        // first matching component type receives it.
                        if (target.Resource.GetType() != typeof(Fish)) {
                            HitData hit = new HitData();
                            hit.SetAttacker(m_character);
                            hit.m_point = target.NearestPoint;
                            // Direction runs from the worker's center to the approach point.
                            hit.m_dir = (hit.m_point - m_character.GetCenterPoint()).normalized;
                            hit.m_damage.m_chop = Damage;
                            hit.m_toolTier = ToolTier;
                            if (target.Resource is Destructible destruct) {
                                destruct.Damage(hit);
                            } else if (target.Resource is TreeLog treelog) {
                                treelog.Damage(hit);
                            } else if (target.Resource is TreeBase tree) {
                                tree.Damage(hit);
                            }
                        } else {
                            // pickup -> create floating loot -> destroy gameobject
                            Helper.SpawnGameObject("fx_deatsquito_death", target.ResourceGameObject.transform.position, Quaternion.identity);
                            // Fish are not damaged; the fish's Pickup is called with Master.
                            target.ResourceGameObject.GetComponent<Fish>().Pickup((Humanoid)Master);
                        }
                        // Adding the cooldown keeps any overshoot, so a timer at -0.1 becomes 0.9.
                        attackTimer += AttackCooldown;
                    }
                }
                else if (Master != null) {
                    // With no target, the worker follows Master, or idles when there is none.
                    Follow(Master.gameObject, dt);
                } else {
                    IdleMovement(dt);
                }

            } else {
                // Alerted with fleeing on, the worker drops its target, so gathering resumes from
                // a fresh scan.
                target = null;
            }

            return true;
        }

        public override void OnDamaged(float damage, Character attacker) {
            base.OnDamaged(damage, attacker);

            // Damage alerts a fleeing-enabled worker, which also restarts dangerTimer through
            // SetAlerted.
            if (FleeFromEnemies) {
                SetAlerted(true);
            }
        }

        public override void SetAlerted(bool alert) {
            // Raising an alert restarts the danger count; clearing it leaves the count as is.
            if (FleeFromEnemies) {
                if (alert) {
                    dangerTimer = 0f;
                }
            }
            base.SetAlerted(alert);
        }

        /// <summary>
        /// Look for resources as well as destroy destructibles e.g. beehive, boulder, misc
        /// </summary>
        private void LookForResources() {

            // clear
            targets.Clear();

            // Shared by all four type scans, so an object accepted once is not examined again
            // through another collider or type.
            HashSet<GameObject> hashSet = new HashSet<GameObject>();

            // look for fish
            LookForResources(hashSet, typeof(Fish));

            // look for trees
            LookForResources(hashSet, typeof(TreeLog));

            // look for trees main
            LookForResources(hashSet, typeof(TreeBase));

            // look for destructibles
            LookForResources(hashSet, typeof(Destructible), DestructiblesPrefabs);

            // rank by distance, nearest -> furthest
            targets = targets.OrderBy(x => x.DistanceFromCharacter).ToList();

        }

        /// <summary>
        /// Look for resources to assign as target
        /// </summary>
        private void LookForResources(HashSet<GameObject> hashSet, Type type, string[] nameContains = null) {
            // collect possible targets e.g. Fish, TreeLog, TreeBase, Destructible
            Collider[] colliders = Physics.OverlapSphere(Master != null ? Master.transform.position : m_character.transform.position, LookForResourcesRadius, Cache.LayerMaskEverything, QueryTriggerInteraction.UseGlobal);
            // The sphere is centered on Master when present, so the scan area follows the player.
            foreach (Collider collider in colliders) {
                // Maps each collider to its owning object; several colliders of one object then
                // collapse through hashSet.
                GameObject hitobject = Projectile.FindHitObject(collider);
                if (hitobject != null && !hashSet.Contains(hitobject)) {
                    Component component = hitobject.GetComponent(type);
                    if (component != null) {

                        bool nameFilter = false;
                        if (nameContains != null) {
                            for (int i = 0; i < nameContains.Length; ++i) {
                                // Case-insensitive substring test, so a filter "Rock" would match
                                // an object named "rock4".
                                if (component.name.ToLowerInvariant().Contains(nameContains[i].ToLowerInvariant())) {
                                    nameFilter = true;
                                    break;
                                }
                            }
                        }

                        // A null or empty filter list accepts everything; otherwise one substring
                        // match is required.
                        if ((nameContains == null || nameContains.Length == 0) || nameFilter) {
                            // Fish have no tier here, so they stay at 0 and always pass.
                            int minToolTier = 0;
                            if (component is Destructible destruct) {
                                minToolTier = destruct.m_minToolTier;
                            } else if (component is TreeLog log) {
                                minToolTier = log.m_minToolTier;
                            } else if (component is TreeBase tree) {
                                minToolTier = tree.m_minToolTier;
                            }

                            // compare tool tier
                            if (ToolTier >= minToolTier) {
                                // Fish out of water are skipped; other types pass this check.
                                if (!(component is Fish fish) || !fish.IsOutOfWater()) {

                                    // check if target already assigned
                                    bool isTargetAssigned = false;
                                    // Skips resources already targeted by another WorkerAI within
                                    // the scan radius, so two workers do not pick the same object.
                                    List<Character> chars = new List<Character>();
                                    Character.GetCharactersInRange(Master != null ? Master.transform.position : m_character.transform.position, LookForResourcesRadius, chars);
                                    foreach (Character character in chars) {
                                        if (character != m_character) {
                                            WorkerAI AI = character.m_baseAI as WorkerAI;
                                            if (AI is object && AI != null && AI.target != null && AI.target.ResourceGameObject == component.gameObject) {
                                                isTargetAssigned = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (!isTargetAssigned) {

                                        // Accepted objects enter hashSet even when SetupTarget
                                        // finds no point, so they are not retried in this scan.
                                        Target targetResource = SetupTarget(component, collider);
                                        if (targetResource != null) {
                                            targets.Add(targetResource);
                                        }

                                        hashSet.Add(hitobject);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assign target to be passed to MoveTo()
        /// </summary>
        private void AssignTargetResource() {
            // Kept to tell whether the chosen target is a different object.
            GameObject oldTarget = target?.ResourceGameObject;

            target = null;
            // Takes the first candidate in distance order that is within attack range, or that has
            // a path and is not under water.
            for(int i = 0; i < targets.Count; ++i) {

                bool isNearbyTarget = false;

                if (targets[i].DistanceFromCharacter <= MinDistanceToAttack) {
                    isNearbyTarget = true;
                }

                bool isOnNavMesh = HavePath(targets[i].NearestPoint);

                bool isHiddenUnderwater;
                if (targets[i].Resource is Fish) {
                    isHiddenUnderwater = false;
                } else {
                    // Non-fish count as underwater when an upward ray from them hits the water
                    // layer within the scan radius.
                    isHiddenUnderwater = Physics.Raycast(targets[i].ResourceGameObject.transform.position, Vector3.up, out RaycastHit hitInfo, LookForResourcesRadius, Cache.LayerMaskWater);
                }

                if (isNearbyTarget || (isOnNavMesh && !isHiddenUnderwater)) {
                    target = targets[i];
                    if (!isNearbyTarget) {
                        break;
                    } else {
                        // a nearby target is always preferred
                        break;
                    }
                }
            }

            // The cue plays only when the target changes to a different object.
            if (target != null && target.ResourceGameObject != oldTarget) {
                Helper.SpawnGameObject("sfx_neck_idle", m_character.transform.position, Quaternion.identity);
            }
        }

        /// <summary>
        /// Populate Target component
        /// </summary>
        private Target SetupTarget(Component resource, Collider collider) {
            // Fish use the water surface found by a 10-unit ray from 5 above them. Trees use the
            // terrain height under the trunk. Other resources use the collider point nearest the
            // worker, if it is within 2 units of the terrain.
            Vector3? nearestPoint = null;
            if (resource is Fish) {
                if (Physics.Raycast(resource.transform.position + Vector3.up * MaxFishHeightDiff, Vector3.down, out RaycastHit hitInfo, 10f, Cache.LayerMaskWater)) {
                    nearestPoint = hitInfo.point;
                }
            } else if (resource is TreeBase) {
                Heightmap.GetHeight(resource.transform.position, out float height);
                nearestPoint = new Vector3(resource.transform.position.x, height, resource.transform.position.z);
            } else if (collider != null) {
                // Mesh colliders use their bounds, because Unity's ClosestPoint supports only
                // convex mesh colliders.
                Vector3 vector = collider is MeshCollider ? collider.ClosestPointOnBounds(m_character.transform.position) : collider.ClosestPoint(m_character.transform.position);
                Heightmap.GetHeight(vector, out float height);
                // Points too high above the ground are rejected; ground at 10 and a point at y 13
                // fails.
                if (vector.y - height <= 2f) {
                    nearestPoint = vector;
                }
            }

            if (nearestPoint.HasValue) {
                // Distances are measured from the approach point, not from the object's origin.
                return new Target(resource.gameObject, resource, collider, nearestPoint.Value, Vector3.Distance(nearestPoint.Value, m_character.transform.position), Master != null ? Vector3.Distance(nearestPoint.Value, Master.transform.position) : 0f);
            }
            return null;
        }

        public CurrentActivity GetCurrentActivity() {
            // Fleeing takes precedence; otherwise the target's type decides between fishing and
            // gathering.
            if (IsAlerted() && FleeFromEnemies) return CurrentActivity.FLEEING;
            if (target != null) {
                if (target.Resource.GetType() == typeof(Fish)) {
                    return CurrentActivity.FISHING;
                }
                return CurrentActivity.GATHERING;
            }
            return CurrentActivity.IDLE;
        }
    }
}
