/*
 * Adds two sources of demigod skill experience, both scaled by admin config entries bound in
 * SetupConfigs: time spent airborne and damage dealt. Update checks every GLIDING_CHECK_INTERVAL
 * seconds whether the owner is airborne and raises the skill by a percentage on each such check.
 * OnVictimDamage turns a hit's blockable damage into skill points. Both overrides read the config
 * entries, so SetupConfigs must bind them first, and both call the base class afterwards.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Demigods
{
    public class DemigodHraesvelgr : Demigod
    {
        public const float GLIDING_CHECK_INTERVAL = 0.1f;

        private static ConfigEntry<float> SkillDemigodXpGliding;
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpGliding = config.Bind(
                category,
                Configs.GenerateConfigKey("SkillDemigodXpGliding", "%/s"),
                0.25f,
                new ConfigDescription("Determines how many demigod skill points, as a percentage, are gained per second while gliding.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            SkillDemigodXpInflictedDmg = config.Bind(
                category,
                Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"),
                0.75f,
                new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        private float glidingCheckTimer = GLIDING_CHECK_INTERVAL;

        public override void Update()
        {
            // A value of 0 turns gliding experience off and also stops the timer.
            if (SkillDemigodXpGliding.Value > 0f)
            {
                glidingCheckTimer -= Time.deltaTime;

                if (glidingCheckTimer <= 0f)
                {
                    // Adding the interval back instead of resetting keeps the average at ten
                    // checks per second when a frame overshoots; at most one check runs per frame.
                    glidingCheckTimer += GLIDING_CHECK_INTERVAL;

                    if (Owner.IsPlayerAirborne())
                    {
                        // Each check gains Value/100 times the interval: with the default 0.25
                        // that is 0.0025 × 0.1 = 0.00025, or 0.0025 per second of continuous
                        // gliding.
                        DemigodStatusEffect.RaiseSkillPct(NorseDemigods.Instance.SkillDemigod, SkillDemigodXpGliding.Value / 100f * GLIDING_CHECK_INTERVAL);
                    }
                }
            }

            base.Update();
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDmg = hit.GetTotalBlockableDamage();

            if (totalDmg > 0f)
            {
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDmg * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }

            base.OnVictimDamage(victim, hit);
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            // Converts the per-100-damage setting to a per-point rate: the default 0.75 gives
            // 0.0075, so a 200-damage hit yields 1.5 skill points.
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
