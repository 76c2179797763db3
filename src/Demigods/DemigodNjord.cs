/*
 * Awards demigod skill XP on hits the owner lands on others, combining a base rate for all
 * blockable damage with extra rates for the frost and lightning parts of the same hit. The three
 * rates are static config entries bound in SetupConfigs. Each getter divides its per-100 value by
 * 100 to get a per-point rate.
 */
using BepInEx.Configuration;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodNjord : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpFrostDmg;
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;
        private static ConfigEntry<float> SkillDemigodXpLightningDmg;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpFrostDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpFrostDmg", " /100 dmg"), 0.5f, new ConfigDescription("Determines how many demigod skill points are gained per 100 frost damage points inflicted (stacks with the experience gained from damage inflicted by any source).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 0.75f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpLightningDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpLightningDmg", " /100 dmg"), 0.5f, new ConfigDescription("Determines how many demigod skill points are gained per 100 lightning damage points inflicted (stacks with the experience gained from damage inflicted by any source).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Hits on the owner itself are excluded, so no XP is earned from them, while the base
            // hook still runs.
            if (victim != Owner)
            {
                float totalDamage = hit.GetTotalBlockableDamage();
                if (totalDamage > 0)
                {
                    // Frost and lightning are counted again on top of the total, so they stack:
                    // 100 total damage with 40 frost at defaults gives 100 * 0.0075 + 40 * 0.005 =
                    // 0.95 points. The element bonus is paid only when the blockable total is
                    // above zero.
                    DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint() + hit.m_damage.m_frost * GetSkillDemigodExperiencePerFrostDamagePoint() + hit.m_damage.m_lightning * GetSkillDemigodExperiencePerLightningDamagePoint());
                }
            }
            base.OnVictimDamage(victim, hit);
        }

        public float GetSkillDemigodExperiencePerFrostDamagePoint()
        {
            // The default 0.5 per 100 becomes 0.005 per frost point, and the same holds for
            // lightning.
            return SkillDemigodXpFrostDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerLightningDamagePoint()
        {
            return SkillDemigodXpLightningDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
