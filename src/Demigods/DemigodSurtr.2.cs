/*
 * Raises the demigod skill from two directions. The first is damage the owner deals to others,
 * with a fire bonus stacked on the general rate. The second is blockable damage the owner takes.
 * Every rate is configured per 100 damage points and divided by 100 before use.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Demigods;

public class DemigodSurtr : Demigod
{
    #region Configuration
    private static ConfigEntry<float> SkillDemigodXpFireDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpInflictedDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpTakenDmg = null!;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        SkillDemigodXpFireDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpFireDmg"," /100 dmg"), 0.5f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 fire damage points inflicted (stacks with the experience gained from damage inflicted by any source).", 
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
        // Hits landing on the owner itself earn no inflicted-damage experience.
        if (victim != Owner)
        {
            var totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0f)
            {
                // With defaults, an 80-damage hit carrying 50 fire earns 80 × 0.0075 + 50 × 0.005
                // = 0.85 points.
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                    totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint() +
                    hit.m_damage.m_fire * GetSkillDemigodExperiencePerFireDamagePoint());
            }
        }

        base.OnVictimDamage(victim, hit);
    }

    public override void OnTakingDamage(HitData hit)
    {
        // Taken damage has no victim check. At the default 2 per 100, taking 50 damage grants 1.0
        // point, and hits with no blockable damage are ignored.
        var totalDamage = hit.GetTotalBlockableDamage();
        if (totalDamage > 0f)
        {
            DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                totalDamage * GetSkillDemigodExperiencePerTakenDamagePoint());
        }

        base.OnTakingDamage(hit);
    }

    /// <summary>
    /// Each getter converts its per-100 setting into the per-point factor used by the two handlers
    /// above.
    /// </summary>
    public float GetSkillDemigodExperiencePerFireDamagePoint() => SkillDemigodXpFireDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerInflictedDamagePoint() => SkillDemigodXpInflictedDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerTakenDamagePoint() => SkillDemigodXpTakenDmg.Value / 100f;
}
