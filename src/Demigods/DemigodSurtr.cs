/*
 * Awards demigod skill XP three ways. It pays for blockable damage the owner inflicts on others,
 * counts the fire part of that hit a second time at its own rate, and pays for blockable damage
 * the owner takes. Taking damage pays most by default, at 2 per 100. The rates are static config
 * entries bound in SetupConfigs and converted to per-point rates by the getters.
 */
using BepInEx.Configuration;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodSurtr : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpFireDmg;
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;
        private static ConfigEntry<float> SkillDemigodXpTakenDmg;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpFireDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpFireDmg", " /100 dmg"), 0.5f, new ConfigDescription("Determines how many demigod skill points are gained per 100 fire damage points inflicted (stacks with the experience gained from damage inflicted by any source).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 0.75f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpTakenDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpTakenDmg", " /100 dmg"), 2f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points taken.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Self-hits are excluded, so damage the owner deals to itself never counts as
            // inflicted; taken damage is handled separately by OnTakingDamage.
            if (victim != Owner)
            {
                float totalDamage = hit.GetTotalBlockableDamage();
                if (totalDamage > 0)
                {
                    // At defaults, 60 damage of which 30 is fire gives 60 * 0.0075 + 30 * 0.005 =
                    // 0.45 + 0.15 = 0.6 points.
                    DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint() + hit.m_damage.m_fire * GetSkillDemigodExperiencePerFireDamagePoint());
                }
            }
            base.OnVictimDamage(victim, hit);
        }

        public override void OnTakingDamage(HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                // The default 0.02 per point turns 50 damage taken into 1 point.
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerTakenDamagePoint());
            }
            base.OnTakingDamage(hit);
        }

        public float GetSkillDemigodExperiencePerFireDamagePoint()
        {
            // 0.5 per 100 becomes 0.005 per fire point.
            return SkillDemigodXpFireDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerTakenDamagePoint()
        {
            return SkillDemigodXpTakenDmg.Value / 100f;
        }
    }
}
