/*
 * Converts each blockable damage point the owner inflicts into demigod skill XP at a single
 * configurable rate, bound in SetupConfigs.
 */
using BepInEx.Configuration;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodBrokkr : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 1f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            // Hits with no blockable damage award nothing but still reach the base hook.
            if (totalDamage > 0)
            {
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }
            base.OnVictimDamage(victim, hit);
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            // The default 1 per 100 gives 0.01 per point, so a 250-damage hit earns 2.5 points.
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
