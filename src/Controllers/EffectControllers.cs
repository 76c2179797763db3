/*
 * Unity components that drive the lifetime and motion of visual effects. AuraEffect,
 * FxTimedDestroyer, FxPointerTrail and FxAbilityTrail each spawn or hold an effect object, advance
 * it every frame by Time.deltaTime, and destroy it when their timer runs out or their target
 * disappears. Torpedo steers a Projectile's velocity toward an enemy that it searches for on a
 * fixed cadence. FxBoneAttachment stores a player id, a bone and a local transform in the effect's
 * ZDO. That lets non-owner clients reparent their copy onto the same animator bone, while the
 * owner keeps only a coarse ZDO position. FxSyncThrottle keeps a static registry keyed by
 * ZSyncTransform that reports when an owner's sync of a child effect can be skipped.
 */
using System.Collections.Generic;
using System.Linq;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Controllers {

    /// <summary>
    /// `AuraEffect` controls the lifetime and state of an ongoing aura effect made as a child of the player (or 
    /// other entity.) Monitors for the duration of the effect and destroys it when complete. Also provides
    /// for thorough cleanup of the aura game object and any other attached game objects.
    /// </summary>
    public class AuraEffect : MonoBehaviour {
        /// <summary>
        /// Read only while the aura is spawned, so it must be set before CreateAuraEffect is
        /// called.
        /// </summary>
        public bool IsPassive;
        private GameObject auraEffect;
        private Character character;
        private float elapsedTime;
        /// <summary>
        /// A value of zero or less means no timeout, and the aura then lasts until Stop is called.
        /// </summary>
        private float duration;

        private void Update() {
            if (duration > 0) {
                elapsedTime += Time.deltaTime;
                if (elapsedTime >= duration) {
                    Stop();
                }
            }
        }

        /// <summary>
        /// The character is looked up on the same GameObject. If none is found, the aura spawns at
        /// this object's own position instead.
        /// </summary>
        public void CreateAuraEffect(GameObject prefab, float duration = 0f) {
            this.duration = duration;
            gameObject.TryGetComponent(out character); // get character from this instance
            auraEffect = CreateAuraEffect(prefab, character);
        }

        /// <summary>
        /// Removes only the spawned aura and this component, never the host GameObject.
        /// </summary>
        public void Stop() {
            if (auraEffect != null) {
                Helper.DestroyFx(auraEffect, true);
            }
            Destroy(this);
        }

        /// <summary>
        /// Create an aura effect given a prefab and optionally, a character.
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="character"></param>
        /// <returns></returns>
        private GameObject CreateAuraEffect(GameObject prefab, Character character = null) {
            // Spawned with identity rotation at world position. SetParent keeps that world
            // position by default, so the aura starts centred on the host.
            GameObject auraEffect = Helper.SpawnGameObject(
                prefab,
                character != null ? character.transform.position : gameObject.transform.position,
                Quaternion.identity
            );
            // Parenting makes the aura follow the host and be torn down with it.
            auraEffect.transform.SetParent(gameObject.transform);
            if (IsPassive) {
                Helper.MarkPassiveEffect(auraEffect);
            }
            return auraEffect;
        }
    }

    // moves the game object to the teleport point, then destroys it
    public class DashTeleporter : MonoBehaviour {
        private Vector3 teleportPoint;

        /// <summary>
        /// Runs once, on the first frame after the component is added. StartDashEffect must be
        /// called before then, otherwise the object snaps to the default Vector3.zero.
        /// </summary>
        private void Update() {
            gameObject.transform.position = teleportPoint;
            Helper.DestroyFx(gameObject, true);
            Destroy(this);
        }

        public void StartDashEffect(Vector3 teleportPoint) {
            this.teleportPoint = teleportPoint;
        }
    }

    // makes a Game Object last for a set time
    public class FxTimedDestroyer : MonoBehaviour {
        public float TimeOut;
        /// <summary>
        /// Time accumulates only on frames where the object is active. A TimeOut left at 0 destroys
        /// the object on its first active frame.
        /// </summary>
        private float lifeTime = 0f;

        private void Update() {
            if (!gameObject.activeSelf) {
                return;
            }
            
            lifeTime += Time.deltaTime;
            if (lifeTime >= TimeOut) {
                Helper.DestroyGameObject(gameObject);
            }
        }
    }

    // A trail between the caster (enemy) and target
    public class FxPointerTrail : MonoBehaviour {
        private GameObject effect;
        private Vector3 direction;
        private Vector3 spawnPoint;
        private float distanceToTravel;
        private float timeToTravel;
        private float lifeTimer;

        public void CreateEffect(GameObject prefab, Vector3 target, Vector3 origin, float distanceToTravel, float timeToTravel) {
            this.distanceToTravel = distanceToTravel;
            this.timeToTravel = timeToTravel;
            lifeTimer = timeToTravel;
            direction = (target - origin).normalized;
            // The spawn point is pulled back behind the origin, away from the target, by 70% of
            // the travel distance. Example: origin (0,0,0), target (10,0,0) and distance 10 give a
            // spawn at (-7,0,0), and after timeToTravel the effect ends at (3,0,0).
            spawnPoint = origin - (direction * distanceToTravel * 0.7f);
            effect = Helper.SpawnGameObject(prefab, spawnPoint, Quaternion.identity);
        }

        private void Update() {
            if (effect != null) {
                // The speed is constant, so the effect covers exactly distanceToTravel over
                // timeToTravel seconds.
                float speed = distanceToTravel / timeToTravel;
                effect.transform.position += direction * speed * Time.deltaTime;
                lifeTimer -= Time.deltaTime;
                // Once the effect is destroyed, a later frame finds it null and the else branch
                // removes this component.
                if (lifeTimer <= 0) {
                    Helper.DestroyFx(effect, true);
                    return;
                }
            } else {
                // abort mission
                Destroy(this);
            }
        }

        /// <summary>
        /// Also tears down the effect if the component is removed before its timer ends.
        /// </summary>
        private void OnDestroy() {
            Helper.DestroyFx(effect, true);
        }
    }

    // torpedo controller
    public class Torpedo : MonoBehaviour {
        private const float LookForTargetsPeriod = 0.1f;

        private Character owner;
        private Character target;
        private Projectile projectile;
        private bool orderByAsc;
        private float targetSeekRadius;
        private float rotationSpeed;

        /// <summary>
        /// Starts at the Setup delay, so the first target search waits that long. A target passed
        /// to Setup gets steered toward from the first frame.
        /// </summary>
        private float updateTimer;

        public void Setup(Character owner, Vector3 initialDirection, float targetSeekRadius, float rotationSpeed, float speed, float delay, bool orderByAsc = false, Character target = null) {
            this.owner = owner;
            this.targetSeekRadius = targetSeekRadius;
            this.rotationSpeed = rotationSpeed;
            this.orderByAsc = orderByAsc;
            this.target = target;
            this.updateTimer = delay;

            // Requires a Projectile component on the same object. The initial velocity sets both
            // the direction and the speed that steering keeps.
            projectile = GetComponent<Projectile>();
            projectile.m_vel = initialDirection * speed;
        }

        private void Update() {
            // Without an owner, enemies cannot be judged, so the projectile just flies straight.
            if (owner == null) {
                return;
            }

            updateTimer -= Time.deltaTime;

            // Adding the period, rather than resetting the timer, keeps a steady cadence. A timer
            // at -0.03 becomes 0.07, so the next search comes sooner.
            if (updateTimer <= 0) { // staggered updates start here
                if (target == null) {
                    List<Character> list = [];
                    Character.GetCharactersInRange(transform.position, targetSeekRadius, list);
                    // True picks the nearest visible enemy first, and the default false picks the
                    // farthest.
                    if (orderByAsc) {
                        list = list.OrderBy(x => Vector3.Distance(x.transform.position, transform.position)).ToList();
                    } else {
                        list = list.OrderByDescending(x => Vector3.Distance(x.transform.position, transform.position)).ToList();
                    }
                    foreach (Character character in list) {
                        if (!Helper.AreCharactersEnemies(owner, character)) {
                            continue;
                        }
                        // An enemy is chosen only when no environment collider lies between the
                        // projectile and the enemy's centre. Once chosen, a target is kept until
                        // it becomes null.
                        if (!Physics.Raycast(transform.position, (character.GetCenterPoint() - transform.position).normalized,
                                out _, Vector3.Distance(transform.position, character.GetCenterPoint()), Cache.LayerMaskEnvironment)) {
                            target = character;
                            break;
                        }
                    }
                }
                updateTimer += LookForTargetsPeriod;
            }

            if (target != null) {
                // Turns the velocity by at most rotationSpeed times Time.deltaTime radians
                // per Update. A magnitude delta of 0 keeps the speed unchanged.
                projectile.m_vel = Vector3.RotateTowards(projectile.m_vel, (target.GetCenterPoint() - transform.position).normalized * projectile.m_vel.magnitude, rotationSpeed * Time.deltaTime, 0.0f);
            }
        }
    }

    public class FxWatcher : MonoBehaviour {
        /// <summary>
        /// Removing this component destroys the whole GameObject it sits on.
        /// </summary>
        private void OnDestroy() {
            Helper.DestroyGameObject(gameObject);
        }
    }

    public class FxBoneAttachment : MonoBehaviour {
        /// <summary>
        /// The owner writes the effect's world position into the ZDO at least once per period.
        /// </summary>
        private const float PositionRefreshPeriod = 1f;
        /// <summary>
        /// A move larger than this many units from the stored position is written immediately,
        /// without waiting for the period.
        /// </summary>
        private const float PositionJumpDistance = 10f;
        /// <summary>
        /// Stable hashes let every client read the same ZDO keys.
        /// </summary>
        private static readonly int BoneHash = "NorseDemigods_Bone".GetStableHashCode();
        private static readonly int LocalPositionHash = "NorseDemigods_BoneLocalPosition".GetStableHashCode();
        private static readonly int LocalRotationHash = "NorseDemigods_BoneLocalRotation".GetStableHashCode();
        private static readonly int LocalScaleHash = "NorseDemigods_BoneLocalScale".GetStableHashCode();
        private const string PlayerKey = "NorseDemigods_BonePlayer";

        private ZNetView nView;
        private ZSyncTransform syncTransform;
        /// <summary>
        /// True on non-owner clients, whose copy must find the player and reparent itself onto the
        /// bone.
        /// </summary>
        private bool isRemoteCopy;
        private ZDOID playerId;
        private HumanBodyBones bone;
        private float positionRefreshTimer;

        private void LateUpdate() {
            if (nView == null || !nView.IsValid()) {
                return;
            }
            // Remote copies retry every frame until the player instance exists. After a successful
            // attach, or a missing bone, the component disables itself.
            if (isRemoteCopy) {
                TryAttachToPlayer();
                return;
            }

            RefreshStoredPosition(Time.deltaTime);
        }

        /// <summary>
        /// Only the ZDO owner writes the attachment data. The local transform values are reapplied
        /// relative to the bone on remote clients, so they match only if fx is already a child of
        /// that bone.
        /// </summary>
        public static void Attach(GameObject fx, Player player, HumanBodyBones bone) {
            if (fx == null || player == null || !fx.TryGetComponent(out ZNetView nView)
                    || !nView.IsValid() || !nView.IsOwner()) {
                return;
            }

            ZDO zdo = nView.GetZDO();
            zdo.Set(PlayerKey, player.GetZDOID());
            zdo.Set(BoneHash, (int)bone);
            zdo.Set(LocalPositionHash, fx.transform.localPosition);
            zdo.Set(LocalRotationHash, fx.transform.localRotation);
            zdo.Set(LocalScaleHash, fx.transform.localScale);
            fx.AddComponent<FxBoneAttachment>().Setup(nView, false);
        }

        /// <summary>
        /// Applies only to non-owner copies whose ZDO already carries a bone entry. Any other
        /// effect is left untouched.
        /// </summary>
        public static void AttachRemoteCopy(GameObject fx) {
            if (fx == null || !fx.TryGetComponent(out ZNetView nView) || !nView.IsValid() || nView.IsOwner()
                    || !nView.GetZDO().GetInt(BoneHash, out _)) {
                return;
            }

            FxBoneAttachment attachment = fx.AddComponent<FxBoneAttachment>();
            attachment.Setup(nView, true);
            // Attaches at once when the player is already in the scene, and otherwise lets
            // LateUpdate keep retrying.
            attachment.TryAttachToPlayer();
        }

        private void Setup(ZNetView nView, bool isRemoteCopy) {
            this.nView = nView;
            this.isRemoteCopy = isRemoteCopy;
            TryGetComponent(out syncTransform);

            ZDO zdo = nView.GetZDO();
            playerId = zdo.GetZDOID(PlayerKey);
            bone = (HumanBodyBones)zdo.GetInt(BoneHash);
            // On the owner, ZSyncTransform is turned off so the transform is not streamed.
            // RefreshStoredPosition keeps only the ZDO position current instead.
            if (!isRemoteCopy && syncTransform != null) {
                syncTransform.enabled = false;
            }
        }

        private void RefreshStoredPosition(float dt) {
            if (!nView.IsOwner()) {
                return;
            }

            positionRefreshTimer -= dt;
            ZDO zdo = nView.GetZDO();
            Vector3 position = transform.position;
            // Example: a stored position of (0,0,0) and a current position of (12,0,0) are 12
            // units apart, which exceeds 10, so the position is written now and the timer resets
            // to 1.
            if (positionRefreshTimer <= 0f || Vector3.Distance(zdo.GetPosition(), position) > PositionJumpDistance) {
                zdo.SetPosition(position);
                positionRefreshTimer = PositionRefreshPeriod;
            }
        }

        private void TryAttachToPlayer() {
            if (ZNetScene.instance == null) {
                return;
            }

            GameObject playerObject = ZNetScene.instance.FindInstance(playerId);
            if (playerObject == null) {
                return;
            }

            Transform boneTransform = GetBoneTransform(playerObject);
            if (boneTransform == null) {
                // Without a humanoid bone, attaching can never succeed, so retries stop for good.
                enabled = false;
                return;
            }

            ZDO zdo = nView.GetZDO();
            // Passing false makes the stored local values apply directly in bone space.
            transform.SetParent(boneTransform, false);
            transform.localPosition = zdo.GetVec3(LocalPositionHash, Vector3.zero);
            transform.localRotation = zdo.GetQuaternion(LocalRotationHash, Quaternion.identity);
            transform.localScale = zdo.GetVec3(LocalScaleHash, Vector3.one);
            // Keeps network transform sync from overriding the bone-driven placement.
            if (syncTransform != null) {
                syncTransform.enabled = false;
            }
            enabled = false;
        }

        private Transform GetBoneTransform(GameObject playerObject) {
            // Returns null unless the player has a humanoid Animator. Animator.GetBoneTransform
            // can itself return null for an unmapped bone.
            ZSyncAnimation animation = playerObject.GetComponent<ZSyncAnimation>();
            if (animation == null) {
                return null;
            }

            Animator animator = animation.GetComponentInChildren<Animator>();
            if (animator == null || !animator.isHuman) {
                return null;
            }

            return animator.GetBoneTransform(bone);
        }
    }

    public class FxSyncThrottle : MonoBehaviour {
        private const float PositionRefreshPeriod = 1f;
        /// <summary>
        /// Awake registers each throttle and OnDestroy removes it, so the static lookup finds only
        /// live components.
        /// </summary>
        private static readonly Dictionary<ZSyncTransform, FxSyncThrottle> Instances = new();

        private ZSyncTransform syncTransform;
        private Transform lastParent;
        private ZNetView lastParentNView;
        private bool hasSynced;
        private float lastSyncTime;
        private Vector3 lastLocalPosition;
        private Quaternion lastLocalRotation;
        private Vector3 lastLocalScale;

        private void Awake() {
            if (TryGetComponent(out syncTransform)) {
                Instances[syncTransform] = this;
            }
        }

        private void OnDestroy() {
            // The pattern check compares the reference itself and not Unity's destroyed-object
            // equality, so the entry is removed even if the ZSyncTransform was destroyed first.
            if (syncTransform is not null) {
                Instances.Remove(syncTransform);
            }
        }

        public static bool ShouldSkipOwnerSync(ZSyncTransform syncTransform) {
            // The Count check avoids any lookup while no throttles exist.
            return Instances.Count > 0 && Instances.TryGetValue(syncTransform, out FxSyncThrottle instance)
                && instance.ShouldSkipOwnerSync();
        }

        /// <summary>
        /// Skips only when all of these hold: a sync has happened, the parent has a valid ZNetView
        /// and character-parent sync is on, this client owns the object, less than a second has
        /// passed, and the local pose is unchanged. An unchanged pose therefore still syncs about
        /// once per second.
        /// </summary>
        private bool ShouldSkipOwnerSync() {
            Transform parent = transform.parent;
            // A new parent clears hasSynced, so the first call after reparenting always allows a
            // sync.
            if (parent != lastParent) {
                lastParent = parent;
                lastParentNView = parent != null ? parent.GetComponent<ZNetView>() : null;
                hasSynced = false;
            }

            bool canSendCharacterParentTransform = syncTransform.m_characterParentSync && lastParentNView != null
                && lastParentNView.IsValid();
            if (hasSynced && canSendCharacterParentTransform && syncTransform.m_nview.IsOwner()
                    && Time.time - lastSyncTime < PositionRefreshPeriod
                    && transform.localPosition == lastLocalPosition
                    && transform.localRotation == lastLocalRotation
                    && transform.localScale == lastLocalScale) {
                return true;
            }

            // Every allowed sync records the time and pose that later calls compare against.
            hasSynced = true;
            lastSyncTime = Time.time;
            lastLocalPosition = transform.localPosition;
            lastLocalRotation = transform.localRotation;
            lastLocalScale = transform.localScale;
            return false;
        }
    }

    // spawns the fx at the origin, moves it towards the target after a delay and destroys it on arrival
    public class FxAbilityTrail : MonoBehaviour {
        /// <summary>
        /// For this many seconds after spawning, the effect holds at the origin before moving.
        /// </summary>
        public const float FxTrailDelayBeforeMoving = 0.75f;

        private GameObject effect;
        private Character target;
        private Vector3 origin;
        private float fxLifeTime;
        private float fxLifeTimer;

        public void CreateEffect(GameObject prefab, Character target, Vector3 origin, float lifeTime = 2f) {
            this.target = target;
            this.origin = origin;
            fxLifeTime = fxLifeTimer = lifeTime;
            effect = Helper.SpawnGameObject(prefab, origin, Quaternion.identity);
        }

        private void Update() {
            if (effect != null && target != null) {
                fxLifeTimer -= Time.deltaTime;
                // During the first 0.75 seconds, the effect is pinned to the origin.
                if (fxLifeTimer > fxLifeTime - FxTrailDelayBeforeMoving) {
                    effect.transform.position = origin;                   
                    return;
                } else {
                    if (fxLifeTimer > 0) {
                        // Interpolates toward the target's current centre, so the effect follows a
                        // moving target. With a lifetime of 2, the movement phase lasts 1.25
                        // seconds, and at a timer of 0.625 the effect is halfway there.
                        effect.transform.position = origin + ((target.GetCenterPoint() - origin) * (1 - (fxLifeTimer / (fxLifeTime - FxTrailDelayBeforeMoving))));
                        return;
                    } else {
                        // Snaps onto the target before destroying the effect. On a later frame the
                        // effect reads as null, and the component removes itself.
                        effect.transform.position = target.GetCenterPoint();
                        Helper.DestroyFx(effect, true);
                        return;
                    }
                }
            } else {
                // Also triggered when the target is lost mid-flight, and OnDestroy then cleans up
                // any remaining effect.
                Destroy(this);
            }
        }

        private void OnDestroy() {
            Helper.DestroyFx(effect, true);
        }
    }
}
