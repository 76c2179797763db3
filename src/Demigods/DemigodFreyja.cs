/*
 * Rewards blocking and inflicting damage with demigod skill XP at separate rates. On hits that
 * deal blockable damage it also pierces the victim's poison resistance via Helper. Blocking pays 3
 * per 100 by default, four times the 0.75 inflicted rate.
 */
using BepInEx.Configuration;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodFreyja : Demigod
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
            // The hit's blockable total is used as the blocked amount, and hits with none award
            // nothing.
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                // At 0.03 per point, blocking 40 damage earns 1.2 points.
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerBlockedDamagePoint());
            }
            base.OnBlocking(hit);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                // Only hits with blockable damage pierce, and piercing runs before the XP award.
                Helper.PierceDamageResistance(Owner, victim, HitData.DamageType.Poison);
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }
            base.OnVictimDamage(victim, hit);
        }

        public float GetSkillDemigodExperiencePerBlockedDamagePoint()
        {
            // A config range of 0 to 10 gives 0 to 0.1 points per blocked damage point.
            return SkillDemigodXpBlockedDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            // 0.75 per 100 gives 0.0075 per point, so 120 damage earns 0.9 points.
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
