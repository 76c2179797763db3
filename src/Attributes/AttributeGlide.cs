/*
 * Keeps the slow-fall status effect on the living owner, rechecked every 0.1 s, and shows a
 * feather effect while the owner descends after a long time in the air. Landing fades the feathers
 * out. OnDestroy removes the feathers and the status effect.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeGlide : DemigodAttribute
    {
        private float buffCheckTimer = 0.1f;
        private GameObject vfxFeathers;
        /// <summary>
        /// Set once DestroyFx has been called on the current feathers. This lets Update spawn a
        /// fresh effect without waiting for the old one to go, and stops OnDestroy from destroying
        /// it twice.
        /// </summary>
        private bool isDestroyingEffect = false;

        private static void SetupConfigs(ConfigFile config, string category) { }

        public AttributeGlide() : base() { }
        public AttributeGlide(object properties) : base(properties) { }
        public AttributeGlide(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public override void Update(float dt)
        {
            base.Update(dt);

            // While Owner is playing and alive, apply status effect if necessary.
            if (ZNetScene.instance != null && !this.Owner.IsDead())
            {
                this.buffCheckTimer -= dt;
                if (this.buffCheckTimer <= 0)
                {
                    // Re-adds the effect whenever something else has removed it.
                    if (!this.Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectSlowFall))
                        this.Owner.GetSEMan().AddStatusEffect(Cache.s_statusEffectSlowFall);

                    // Destroy VFX if applicable.
                    if (this.Owner.IsOnGround())
                    {
                        if (this.vfxFeathers != null)
                        {
                            Helper.DestroyFx(this.vfxFeathers, true);
                            this.isDestroyingEffect = true;
                        }
                    }
                    // Only spawn VFX if it's been at least 1.5s in the air.
                    else if (this.Owner.m_lastGroundTouch >= 1.5f && this.Owner.m_body.linearVelocity.y < 0.0f)
                        if (this.vfxFeathers == null || this.isDestroyingEffect)
                        {
                            this.vfxFeathers = Helper.SpawnGameObject(Resources.FxFeathers, this.Owner.transform);
                            this.isDestroyingEffect = false;
                        }

                    // Adding keeps the 0.1 s cadence even when a frame overshoots.
                    this.buffCheckTimer += 0.1f;
                }
            }
        }

        public override void OnDestroy()
        {
            if (this.vfxFeathers != null && !this.isDestroyingEffect)
            {
                Helper.DestroyFx(this.vfxFeathers, true);
                this.isDestroyingEffect = true;
            }

            // The Owner check lets teardown run even when the attribute has no player.
            if (this.Owner != null
                && this.Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectSlowFall)
            )
                this.Owner.GetSEMan().RemoveStatusEffect(Cache.s_statusEffectSlowFall);

            base.OnDestroy();
        }
    }
}
