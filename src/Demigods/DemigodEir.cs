/*
 * Gives demigod skill XP both for damage the owner blocks and for damage the owner inflicts, each
 * at its own rate. On inflicting hits it also pierces the victim's spirit resistance via Helper.
 * Blocking pays far more by default, 3 per 100 against 0.75.
 */
using BepInEx.Configuration;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodEir : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpBlockedDmg;
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpBlockedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpBlockedDmg", " /100 dmg"), 3f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points blocked (e.g. with a shield).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 0.75f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void OnBlocking(HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                // At the default 0.03 per point, blocking a 50-damage hit earns 1.5 points.
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerBlockedDamagePoint());
            }
            base.OnBlocking(hit);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                // Piercing happens only on hits with blockable damage and runs before the XP
                // award.
                Helper.PierceDamageResistance(Owner, victim, HitData.DamageType.Spirit);
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }
            base.OnVictimDamage(victim, hit);
        }

        public float GetSkillDemigodExperiencePerBlockedDamagePoint()
        {
            // The per-100 config value is divided by 100, so the 0 to 10 range keeps the rate
            // between 0 and 0.1 per point.
            return SkillDemigodXpBlockedDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            // The default 0.75 gives 0.0075 per point, so 200 damage earns 1.5 points.
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
