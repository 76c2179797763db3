/*
 * Awards demigod skill XP for blockable damage the owner inflicts and for blockable damage the
 * owner takes, each at its own configurable rate. A third rate for ability damage is bound and
 * exposed through its own getter. The hooks here apply only the inflicted and taken rates.
 */
using BepInEx.Configuration;
using HarmonyLib;
using NorseDemigods.Attributes;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodThor : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpAbilityDmg;
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;
        private static ConfigEntry<float> SkillDemigodXpTakenDmg;

        /// <summary>
        /// All three entries share the 0 to 10 range, so each per-point rate lies between 0 and
        /// 0.1.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpAbilityDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpAbilityDmg", " /100 dmg"), 1.5f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted with an ability (stacks with the experience gained from damage inflicted by any source).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 0.75f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpTakenDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpTakenDmg", " /100 dmg"), 2f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points taken.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            // Hits with no blockable damage award nothing but still reach the base hook.
            if (totalDamage > 0)
            {
                // 0.75 per 100 gives 0.0075 per point, so a 200-damage hit earns 1.5 points.
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }
            base.OnVictimDamage(victim, hit);
        }

        public override void OnTakingDamage(HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                // The default 2 per 100 gives 0.02 per point, so taking 75 damage earns 1.5
                // points.
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerTakenDamagePoint());
            }
            base.OnTakingDamage(hit);
        }

        public float GetSkillDemigodExperiencePerAbilityDamagePoint()
        {
            // The default 1.5 per 100 becomes 0.015 per ability damage point.
            return SkillDemigodXpAbilityDmg.Value / 100f;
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
