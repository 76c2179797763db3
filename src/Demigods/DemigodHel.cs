/*
 * Awards demigod skill XP for blockable damage the owner inflicts on characters other than itself.
 * It also binds a second, higher default rate for damage dealt by minions, which is exposed
 * through its own getter.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodHel : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;
        private static ConfigEntry<float> SkillDemigodXpMinionsDmg;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 0.75f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpMinionsDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpMinionsDmg", " /100 dmg"), 1.5f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted by minions (e.g. summoned skeleton).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Hits where the victim is the owner are skipped entirely, but the base hook still
            // runs.
            if (victim != Owner)
            {
                float totalDamage = hit.GetTotalBlockableDamage();
                if (totalDamage > 0)
                {
                    DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
                }
            }
            base.OnVictimDamage(victim, hit);
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            // 0.75 per 100 gives 0.0075 per point, so 400 damage earns 3 points.
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerMinionDamagePoint()
        {
            // Uses the same per-100 to per-point conversion: the default 1.5 becomes 0.015 per
            // minion damage point, twice the direct rate.
            return SkillDemigodXpMinionsDmg.Value / 100f;
        }
    }
}
