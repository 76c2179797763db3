/*
 * Awards demigod skill XP for inflicted blockable damage and adds a bonus when the hit's skill is
 * bows or crossbows. It pays a separate, larger rate through the backstab callback, which passes
 * only a damage amount. All three per-100 rates are config entries bound in SetupConfigs and
 * turned into per-point rates by the getters.
 */
using BepInEx.Configuration;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodUllr : Demigod
    {
        private static ConfigEntry<float> SkillDemigodXpBowDmg;
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;
        private static ConfigEntry<float> SkillDemigodXpStabbingDmg;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            SkillDemigodXpBowDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpBowDmg", " /100 dmg"), 0.5f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted with a bow or crossbow (stacks with the experience gained from damage inflicted by any source).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpInflictedDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg", " /100 dmg"), 0.75f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            SkillDemigodXpStabbingDmg = config.Bind(category, Configs.GenerateConfigKey("SkillDemigodXpStabbingDmg", " /100 dmg"), 2.25f, new ConfigDescription("Determines how many demigod skill points are gained per 100 damage points inflicted when 'backstabbing' an enemy (stacks with the experience gained from damage inflicted by any source).", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            float totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0)
            {
                // The XP is summed first, so a bow hit still makes a single RaiseSkill call.
                float xpDemigodPts = 0f;
                xpDemigodPts += totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint();

                // The bow bonus keys off the skill recorded on the hit, not off any weapon check.
                Skills.SkillType usedSkill = hit.m_skill;
                if (usedSkill == Skills.SkillType.Bows || usedSkill == Skills.SkillType.Crossbows)
                {
                    // At defaults, an 80-damage arrow earns 80 * 0.0075 + 80 * 0.005 = 0.6 + 0.4 =
                    // 1.0 points.
                    xpDemigodPts += totalDamage * GetSkillDemigodExperiencePerBowDamagePoint();
                }

                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, xpDemigodPts);
            }

            base.OnVictimDamage(victim, hit);
        }

        public override void OnVictimBackstab(float damage)
        {
            // Zero or negative backstab damage earns nothing. This award is separate from whatever
            // OnVictimDamage grants.
            if (damage > 0)
            {
                // The default 2.25 per 100 gives 0.0225 per point, so a 100-damage backstab earns
                // 2.25 points.
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, damage * GetSkillDemigodExperiencePerBackstabbingDamagePoint());
            }
            base.OnVictimBackstab(damage);
        }

        public float GetSkillDemigodExperiencePerBackstabbingDamagePoint()
        {
            return SkillDemigodXpStabbingDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerBowDamagePoint()
        {
            // The default 0.5 gives 0.005 per bow damage point.
            return SkillDemigodXpBowDmg.Value / 100f;
        }

        public float GetSkillDemigodExperiencePerInflictedDamagePoint()
        {
            return SkillDemigodXpInflictedDmg.Value / 100f;
        }
    }
}
