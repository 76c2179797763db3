/*
 * Gives the owner a visible aura and a steadily extended Rested status effect while it is night
 * and the owner is alive and outdoors. Whenever those conditions fail, and on death or
 * destruction, the aura is removed. The aura object is the only per-instance state, and the base
 * Update still runs every frame.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeChildOfDarkness : DemigodAttribute
    {
        private static ConfigEntry<int> StatusEffectRestedPerSecond;

        private GameObject fxNightAura;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            StatusEffectRestedPerSecond = config.Bind(category, Configs.GenerateConfigKey("StatusEffectRestedPerSecond"), 3, new ConfigDescription("Duration increase, per second, by which the rested status effect will be extended during the night.", new AcceptableValueRange<int>(0, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeChildOfDarkness()
        {
        }

        public AttributeChildOfDarkness(object properties) : base(properties)
        {
        }

        public AttributeChildOfDarkness(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override void Update(float dt)
        {
            if (EnvMan.instance != null && EnvMan.IsNight() && !Owner.InInterior() && !Owner.IsDead())
            {
                // Spawned once and then kept while the conditions hold, so each frame does not
                // create a new aura.
                if (fxNightAura == null)
                {
                    fxNightAura = Helper.SpawnGameObject(Resources.FxNightAura, Owner.transform);
                }

                var seRested = (SE_Rested)Owner.GetSEMan().GetStatusEffect(SEMan.s_statusEffectRested);

                if (seRested == null)
                {
                    seRested = (SE_Rested)Owner.GetSEMan().AddStatusEffect(SEMan.s_statusEffectRested);
                    // A freshly added Rested effect has its m_time pushed to one second short of
                    // m_ttl, clamped at zero.
                    seRested.m_time = Mathf.Max(seRested.m_ttl - 1, 0);
                }
                else
                {
                    // Winds m_time back by the configured rate times the frame time, never below
                    // zero. At the default 3, that is 3 seconds per real second.
                    seRested.m_time = Mathf.Max(seRested.m_time - (StatusEffectRestedPerSecond.Value * dt), 0);
                }
            }
            else
            {
                Helper.DestroyFx(fxNightAura, true);
            }

            base.Update(dt);
        }

        public override void OnPlayerDeath()
        {
            Helper.DestroyFx(fxNightAura, true);
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            Helper.DestroyFx(fxNightAura, true);
            base.OnDestroy();
        }
    }
}
