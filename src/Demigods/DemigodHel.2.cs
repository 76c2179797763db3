/*
 * Credits demigod skill experience for damage the owner deals to others, skipping any hit whose
 * victim is the owner. It also exposes a separate per-100 rate for minion damage, whose default is
 * twice the inflicted rate.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Demigods;

public class DemigodHel : Demigod
{
    #region Configuration
    private static ConfigEntry<float> SkillDemigodXpInflictedDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpMinionsDmg = null!;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        SkillDemigodXpInflictedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg"," /100 dmg"), 0.75f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpMinionsDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpMinionsDmg"," /100 dmg"), 1.5f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted by minions (e.g. summoned skeleton).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
    }
    #endregion

    public override void OnVictimDamage(Character victim, HitData hit)
    {
        // Hits the owner lands on itself earn nothing; the base handler still runs in both cases.
        if (victim != Owner)
        {
            var totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0f)
            {
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                    totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
            }
        }

        base.OnVictimDamage(victim, hit);
    }

    /// <summary>
    /// Default 0.75 per 100 gives 0.0075 per point, so 120 damage earns 0.9 points.
    /// </summary>
    public float GetSkillDemigodExperiencePerInflictedDamagePoint() => SkillDemigodXpInflictedDmg.Value / 100f;
    /// <summary>
    /// Default 1.5 per 100 gives 0.015 per point of damage dealt by minions.
    /// </summary>
    public float GetSkillDemigodExperiencePerMinionDamagePoint() => SkillDemigodXpMinionsDmg.Value / 100f;
}
