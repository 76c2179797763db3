/*
 * Grants demigod skill XP to a Hraesvelgr player while airborne, checked on a fixed timer in
 * Update, and for each blockable damage point the owner inflicts. Both rates are static config
 * entries bound in SetupConfigs, which must have run before either hook reads them.
 */
using BepInEx.Configuration;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodHraesvelgr : Demigod
    {
        /// <summary>
        /// Used both as the tick period and as the per-tick multiplier, so the per-second gain does
        /// not depend on its value.
        /// </summary>
        public const float GLIDING_CHECK_INTERVAL = 0.1f;

        private static ConfigEntry<float> SkillDemigodXpGliding;
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;

        private float glidingCheckTimer = GLIDING_CHECK_INTERVAL;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpGliding = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpGliding", "%/s"), 0.25f, new ConfigDescription("Determines how many demigod skill points, as a percentage, are gained per second while gliding.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 0.75f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void Update()
        {
            // At a rate of 0 the timer is not advanced at all.
            if (SkillDemigodXpGliding.Value > 0f)
            {
                glidingCheckTimer -= Time.deltaTime;
                if (glidingCheckTimer <= 0f)
                {
                    // Adding the interval instead of resetting keeps the overshoot: at -0.03 the
                    // timer becomes 0.07, so ticks average one per 0.1 s. A long frame fires only
                    // one tick, and later frames catch up.
                    glidingCheckTimer += GLIDING_CHECK_INTERVAL;
                    if (Helper.IsPlayerAirborne(Owner))
                    {
                        // The default 0.25 %/s passes 0.25 / 100 * 0.1 = 0.00025 per airborne
                        // tick.
                        DemigodStatusEffect.RaiseSkillPct(NorseDemigods.Instance.SkillDemigod, SkillDemigodXpGliding.Value / 100f * GLIDING_CHECK_INTERVAL);
                    }
                }
            }
            base.Update();
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }
            base.OnVictimDamage(victim, hit);
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            // 0.75 per 100 gives 0.0075 per point, so 200 damage earns 1.5 points.
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
