/*
 * Keeps damaging a tree or log after a melee chop hit: it copies the triggering hit at a reduced
 * strength and reapplies it every 0.5 seconds from a mist orb placed at the hit point.
 * OnTreeBaseDamaged and OnTreeLogDamaged choose the target, SetupTarget arms both timers,
 * CreateEffects spawns the orb and sound, and Update drives the ticks until the curse expires or
 * the target or orb is gone. Only one target is cursed at a time, because both hooks return while
 * targetType is not NONE. ResetTarget returns every field to the idle state, in which both timers
 * are -1.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeCursedHands : DemigodAttribute
    {
        public enum TargetType
        {
            NONE,
            TREE_BASE,
            TREE_LOG
        }

        /// <summary>
        /// Percentage of the original hit reapplied on each 0.5-second tick, from 0 to 500; 35
        /// scales the copied hit by 0.35.
        /// </summary>
        private static ConfigEntry<int> DamageFraction;
        private static ConfigEntry<int> LifeTimeMax;

        /// <summary>
        /// A value of -1 means inactive, because Update only counts down positive timers.
        /// </summary>
        private float damageTimer = -1;
        private float lifeTimer = -1;
        private TargetType targetType = TargetType.NONE;
        private TreeBase targetTreeBase;
        private TreeLog targetTreeLog;
        /// <summary>
        /// Scaled copy of the triggering hit, reused unchanged for every tick except its m_point.
        /// </summary>
        private HitData targetHitData;

        /// <summary>
        /// Parented to the target, so its world position follows a moving log; Update uses it as
        /// the tick hit point.
        /// </summary>
        private GameObject vfxOrb;
        private AudioPlayer sfxCurse;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            DamageFraction = config.Bind(category,
                Configs.GenerateConfigKey(nameof(DamageFraction), "%/0.5s"),
                35,
                new ConfigDescription("Fraction of the damage, as a percentage per second, applied to the destructible.",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            LifeTimeMax = config.Bind(category,
                Configs.GenerateConfigKey(nameof(LifeTimeMax), "seconds"),
                15,
                new ConfigDescription("Maximum duration of the curse, in seconds.",
                    new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
        }
        
        public AttributeCursedHands()
        {
        }

        public AttributeCursedHands(object properties) : base(properties)
        {
        }

        public AttributeCursedHands(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // The tooltip placeholders are filled in this order: damage percentage, then duration.
            return Helper.SafeFormat(base.GetTooltip(), new object[] { DamageFraction.Value, LifeTimeMax.Value });
        }

        public override void Update(float dt)
        {
            // When the curse expires, ResetTarget sets damageTimer to -1, so the damage block
            // below skips this frame.
            if (lifeTimer > 0)
            {
                lifeTimer -= dt;
                // curse expired
                if (lifeTimer <= 0)
                {
                    ResetTarget();
                }
            }

            if (damageTimer > 0)
            {
                damageTimer -= dt;
                // The 0.5 s is added to the overshoot rather than assigned, so the tick rate holds
                // under uneven frames: damageTimer 0.1 with dt 0.15 gives -0.05 and then 0.45.
                if (damageTimer <= 0)
                {
                    if (IsTargetStillAlive())
                    {
                        // The orb's current position stands in for the hit point, so a log that
                        // has rolled is still hit where the orb sits.
                        targetHitData.m_point = vfxOrb.transform.position;
                        switch (targetType)
                        {
                            case TargetType.TREE_BASE:
                                // we want to disable the hit effects
                                EffectList.EffectData[] tempTreeBaseHitEffect = targetTreeBase.m_hitEffect.m_effectPrefabs;
                                // The original prefab array is restored straight after Damage, so
                                // ordinary hits on this object keep their effects.
                                targetTreeBase.m_hitEffect.m_effectPrefabs = new EffectList.EffectData[0];
                                targetTreeBase.Damage(targetHitData);
                                targetTreeBase.m_hitEffect.m_effectPrefabs = tempTreeBaseHitEffect;
                                break;
                            case TargetType.TREE_LOG:
                                // we want to disable the hit effects
                                EffectList.EffectData[] tempTreeLogHitEffect = targetTreeLog.m_hitEffect.m_effectPrefabs;
                                targetTreeLog.m_hitEffect.m_effectPrefabs = new EffectList.EffectData[0];
                                targetTreeLog.Damage(targetHitData);
                                targetTreeLog.m_hitEffect.m_effectPrefabs = tempTreeLogHitEffect;
                                break;
                        }
                    }
                    else
                    {
                        // ResetTarget sets damageTimer to -1, and the 0.5 added below leaves -0.5,
                        // which is not positive, so no further ticks occur.
                        ResetTarget();
                    }
                    // 0.5 seconds before the next hit
                    damageTimer += 0.5f;
                }
            }

            base.Update(dt);
        }

        public override void OnPlayerDeath()
        {
            // Removes the orb and sound only; the target fields stay as they are.
            DestroyEffects();
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            DestroyEffects();
            base.OnDestroy();
        }

        public void OnTreeBaseDamaged(TreeBase treeBase, HitData hit)
        {
            // A hit is ignored while a curse is active, when the target is already dead, when the
            // hit is ranged, when it has no chop damage, or when its tool tier is too low.
            if (targetType != TargetType.NONE ||
                treeBase.m_health <= 0 ||
                hit.m_ranged ||
                hit.m_damage.m_chop <= 0 ||
                !hit.CheckToolTier(treeBase.m_minToolTier))
            {
                return;
            }

            // it's not the same hit that applied the curse
            if (vfxOrb == null || vfxOrb.transform.position != hit.m_point)
            {
                // Any leftover orb is cleared before the new target is armed; CreateEffects runs
                // last so that the orb attaches to the new target's transform.
                ResetTarget();

                SetupTarget(hit);
                targetType = TargetType.TREE_BASE;
                targetTreeBase = treeBase;
                CreateEffects(treeBase.transform, hit.m_point);
            }
        }

        public void OnTreeLogDamaged(TreeLog treeLog, HitData hit)
        {
            if (targetType != TargetType.NONE ||
                treeLog.m_health <= 0 ||
                hit.m_ranged ||
                hit.m_damage.m_chop <= 0 ||
                !hit.CheckToolTier(treeLog.m_minToolTier))
            {
                return;
            }

            // it's not the same hit that applied the curse
            if (vfxOrb == null || vfxOrb.transform.position != hit.m_point)
            {
                ResetTarget();

                SetupTarget(hit);
                targetType = TargetType.TREE_LOG;
                targetTreeLog = treeLog;
                CreateEffects(treeLog.transform, hit.m_point);
            }
        }

        private void SetupTarget(HitData hit)
        {
            targetHitData = hit.Clone();
            // Dividing by 100f keeps the fraction: an integer 35/100 would be 0 and remove all
            // damage.
            targetHitData.ApplyModifier(DamageFraction.Value / 100f);
            // the weapon or the stagger makes it super explode
            targetHitData.m_dir = Vector3.zero;
            // Direction and push force are zeroed so that the repeated hits apply no knockback.
            targetHitData.m_pushForce = 0f;

            // start the curse
            lifeTimer = LifeTimeMax.Value;
            // The first tick comes 0.5 s after the curse starts; with LifeTimeMax 15 there are
            // about 30 ticks.
            damageTimer = 0.5f;
        }

        private void ResetTarget()
        {
            targetType = TargetType.NONE;
            targetTreeBase = null;
            targetTreeLog = null;
            targetHitData = null;

            damageTimer = -1;
            lifeTimer = -1;

            DestroyEffects();
        }

        /// <summary>
        /// The orb is made a child of the target; its local position is the hit point converted
        /// into the target's space, so in world space it sits exactly where the hit landed.
        /// </summary>
        private void CreateEffects(Transform parent, Vector3 hitPoint)
        {
            vfxOrb = Helper.SpawnGameObject(Resources.FxMistOrb, parent);
            vfxOrb.transform.localPosition = parent.transform.InverseTransformPoint(hitPoint);

            var fxHit = Helper.SpawnGameObject(Resources.FxMistImpact, vfxOrb.transform.position, Quaternion.identity);
            Helper.DestroyFx(fxHit, false);

            // Stops any earlier curse sound before starting a new one, so two loops never overlap.
            if (sfxCurse != null && sfxCurse.gameObject != null)
            {
                sfxCurse.Stop();
            }
            sfxCurse = Helper.PlaySoundEffect(Resources.SfxCurse, vfxOrb.transform);
        }

        private void DestroyEffects()
        {
            // A final impact burst is played at the orb's position before the orb is removed; if
            // there is no orb, nothing happens.
            if (vfxOrb != null)
            {
                if (sfxCurse != null && sfxCurse.gameObject != null)
                {
                    sfxCurse.Stop();
                }

                var fxHit = Helper.SpawnGameObject(Resources.FxMistImpact, vfxOrb.transform.position, Quaternion.identity);
                Helper.DestroyFx(fxHit);

                Helper.DestroyGameObject(vfxOrb);
            }
        }

        /// <summary>
        /// Returns false when the orb is missing (unless includeOrbEffect is false), when no target
        /// type is set, or when the target is null, has no health or has lost its GameObject.
        /// </summary>
        private bool IsTargetStillAlive(bool includeOrbEffect = true)
        {
            if (includeOrbEffect && vfxOrb == null)
            {
                // curse effect dead
                return false;
            }

            switch (targetType)
            {
                case TargetType.TREE_BASE:
                    // target dead
                    if (targetTreeBase == null || targetTreeBase.m_health <= 0 || targetTreeBase.gameObject == null)
                    {
                        return false;
                    }
                    break;
                case TargetType.TREE_LOG:
                    // target dead
                    if (targetTreeLog == null || targetTreeLog.m_health <= 0 || targetTreeLog.gameObject == null)
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
