/*
 * Builds up demigod skill experience from each damaging hit the owner lands. It starts with a
 * general per-point rate and adds bonuses for bow or crossbow hits and for backstabs. The bonuses
 * stack, so one hit can earn all three, and the total is raised in a single call before the base
 * Demigod handler runs.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Demigods;

public class DemigodUllr : Demigod
{
    #region Configuration
    private static ConfigEntry<float> SkillDemigodXpBowDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpInflictedDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpStabbingDmg = null!;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        SkillDemigodXpBowDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpBowDmg"," /100 dmg"), 0.5f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted with a bow or crossbow (stacks with the experience gained from damage inflicted by any source).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpInflictedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg"," /100 dmg"), 0.75f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpStabbingDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpStabbingDmg"," /100 dmg"), 2.25f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted when 'backstabbing' an enemy (stacks with the experience gained from damage inflicted by any source).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
    }
    #endregion

    public override void OnVictimDamage(Character victim, HitData hit)
    {
        var totalDamage = hit.GetTotalBlockableDamage();
        if (totalDamage > 0f)
        {
            // Accumulating into one value keeps RaiseSkill to a single call per hit, however many
            // bonuses apply.
            var experienceToRaise = 0f;
            experienceToRaise += totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint();
            
            // Skill bow = 8, Skill crossbow = 14
            if (hit.m_skill == Skills.SkillType.Bows || hit.m_skill == Skills.SkillType.Crossbows)
            {
                // Default 0.5 per 100: a 60-damage arrow earns 60 × 0.0075 + 60 × 0.005 = 0.75
                // points.
                experienceToRaise += totalDamage * GetSkillDemigodExperiencePerBowDamagePoint();   
            }
            
            // Is the player backstabbing this enemy?
            if (Time.time == victim.m_backstabTime)
            {
                // Default 2.25 per 100: a 60-damage backstab adds 1.35, for 1.8 together with the
                // base rate, and it can stack with the bow bonus as well.
                experienceToRaise += totalDamage * GetSkillDemigodExperiencePerBackstabbingDamagePoint();
            }
            
            DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, experienceToRaise);
        }

        base.OnVictimDamage(victim, hit);
    }

    public float GetSkillDemigodExperiencePerBackstabbingDamagePoint() => SkillDemigodXpStabbingDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerBowDamagePoint() => SkillDemigodXpBowDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerInflictedDamagePoint() => SkillDemigodXpInflictedDmg.Value / 100f;
}
