/*
 * Turns damage the owner inflicts into demigod skill experience at a configurable rate per 100
 * damage points, then hands the hit on to the base Demigod handler.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Demigods;

public class DemigodBrokkr : Demigod
{
    #region Configuration
    private static ConfigEntry<float> SkillDemigodXpInflictedDmg = null!;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        SkillDemigodXpInflictedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg"," /100 dmg"), 1.0f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
    }
    #endregion

    public override void OnVictimDamage(Character victim, HitData hit)
    {
        var totalDamage = hit.GetTotalBlockableDamage();
        if (totalDamage > 0f)
        {
            DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
        }

        base.OnVictimDamage(victim, hit);
    }

    /// <summary>
    /// Converts the per-100 setting to a per-point rate. The default 1.0 gives 0.01, so a hit with
    /// 250 blockable damage yields 2.5 skill points.
    /// </summary>
    public float GetSkillDemigodExperiencePerInflictedDamagePoint() => SkillDemigodXpInflictedDmg.Value / 100f;
}
