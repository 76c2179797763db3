/*
 * Grants demigod skill experience for damage the owner deals to anyone but itself, adding frost
 * and lightning bonuses on top of the general rate. Each rate is a per-100 setting divided down to
 * a per-point factor before use.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Demigods;

public class DemigodNjord : Demigod
{
    #region Configuration
    private static ConfigEntry<float> SkillDemigodXpFrostDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpInflictedDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpLightningDmg = null!;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        
        SkillDemigodXpFrostDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpFrostDmg"," /100 dmg"), 0.5f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 frost damage points inflicted (stacks with the experience gained from damage inflicted by any source).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpInflictedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg"," /100 dmg"), 0.75f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpLightningDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpLightningDmg"," /100 dmg"), 0.5f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 lightning damage points inflicted (stacks with the experience gained from damage inflicted by any source).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
    }
    #endregion

    public override void OnVictimDamage(Character victim, HitData hit)
    {
        // Hits landing on the owner itself earn no experience; the base handler is still called.
        if (victim != Owner)
        {
            var totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0f)
            {
                // The three terms add up, so the frost and lightning bonuses stack with the
                // general rate and only apply when the hit has blockable damage. With defaults,
                // 100 total including 30 frost and 20 lightning gives 100 × 0.0075 + 30 × 0.005 +
                // 20 × 0.005 = 1.0 point.
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                    totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint() +
                    hit.m_damage.m_frost * GetSkillDemigodExperiencePerFrostDamagePoint() +
                    hit.m_damage.m_lightning * GetSkillDemigodExperiencePerLightningDamagePoint());
            }
        }

        base.OnVictimDamage(victim, hit);
    }

    /// <summary>
    /// Frost and lightning rates both default to 0.5 per 100, i.e. 0.005 per point.
    /// </summary>
    public float GetSkillDemigodExperiencePerFrostDamagePoint() => SkillDemigodXpFrostDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerLightningDamagePoint() => SkillDemigodXpLightningDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerInflictedDamagePoint() => SkillDemigodXpInflictedDmg.Value / 100f;
}
