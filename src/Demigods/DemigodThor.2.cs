/*
 * Awards demigod skill experience for blockable damage the owner inflicts and for damage it takes,
 * each at its own rate, before deferring to the base Demigod handlers. A third setting supplies a
 * per-point rate for ability damage through its own getter. Every rate is configured per 100
 * damage points.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Demigods;

public class DemigodThor : Demigod
{
    #region Configuration
    private static ConfigEntry<float> SkillDemigodXpAbilityDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpInflictedDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpTakenDmg = null!;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        SkillDemigodXpAbilityDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpAbilityDmg"," /100 dmg"), 1.5f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted with an ability (stacks with the experience gained from damage inflicted by any source).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpInflictedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg"," /100 dmg"), 0.75f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpTakenDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpTakenDmg"," /100 dmg"), 2f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points taken.", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
    }
    #endregion
    
    public override void OnVictimDamage(Character victim, HitData hit)
    {
        var totalDamage = hit.GetTotalBlockableDamage();
        // Hits without blockable damage are skipped, so RaiseSkill is only called for hits that
        // carry damage.
        if (totalDamage > 0f)
        {
            DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
        }
        
        base.OnVictimDamage(victim, hit);
    }

    public override void OnTakingDamage(HitData hit)
    {
        // Taken damage earns more by default than inflicted damage: 2 per 100 versus 0.75. Taking
        // 60 damage therefore grants 1.2 points, while dealing 60 grants 0.45.
        var totalDamage = hit.GetTotalBlockableDamage();
        if (totalDamage > 0f)
        {
            DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                totalDamage * GetSkillDemigodExperiencePerTakenDamagePoint());
        }

        base.OnTakingDamage(hit);
    }
    
    /// <summary>
    /// The default 1.5 per 100 becomes 0.015 per point.
    /// </summary>
    public float GetSkillDemigodExperiencePerAbilityDamagePoint() => SkillDemigodXpAbilityDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerInflictedDamagePoint() => SkillDemigodXpInflictedDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerTakenDamagePoint() => SkillDemigodXpTakenDmg.Value / 100f;
}
