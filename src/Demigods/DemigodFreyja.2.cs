/*
 * Converts damage blocked and damage inflicted into demigod skill experience at separate per-100
 * rates. It also lowers a victim's poison resistance whenever an inflicted hit carries damage.
 * Each handler finishes by calling its base Demigod version.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Demigods;

public class DemigodFreyja : Demigod
{
    #region Configuration
    private static ConfigEntry<float> SkillDemigodXpBlockedDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpInflictedDmg = null!;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        SkillDemigodXpBlockedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpBlockedDmg"," /100 dmg"), 3f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points blocked (e.g. with a shield).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpInflictedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg"," /100 dmg"), 0.75f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted (e.g. with a weapon).", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
    }
    #endregion

    public override void OnBlocking(HitData hit)
    {
        var totalDamage = hit.GetTotalBlockableDamage();
        // Blocks that stop no blockable damage earn nothing.
        if (totalDamage > 0f)
        {
            DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                totalDamage * GetSkillDemigodExperiencePerBlockedDamagePoint());
        }

        base.OnBlocking(hit);
    }

    public override void OnVictimDamage(Character victim, HitData hit)
    {
        var totalDamage = hit.GetTotalBlockableDamage();
        if (totalDamage > 0f)
        {
            // Immune and very resistant poison modifiers are overwritten with Resistant on the
            // victim object itself, so later hits see the lowered value. Weaker modifiers stay as
            // they are, and the change happens only for hits with blockable damage.
            if (victim.m_damageModifiers.m_poison == HitData.DamageModifier.Immune ||
                victim.m_damageModifiers.m_poison == HitData.DamageModifier.VeryResistant)
            {
                victim.m_damageModifiers.m_poison = HitData.DamageModifier.Resistant;
            }
            
            DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint());
        }
        
        base.OnVictimDamage(victim, hit);
    }

    /// <summary>
    /// Default 3 per 100: blocking 50 damage earns 1.5 points.
    /// </summary>
    public float GetSkillDemigodExperiencePerBlockedDamagePoint() => SkillDemigodXpBlockedDmg.Value / 100f;
    /// <summary>
    /// Default 0.75 per 100: inflicting 80 damage earns 0.6 points.
    /// </summary>
    public float GetSkillDemigodExperiencePerInflictedDamagePoint() => SkillDemigodXpInflictedDmg.Value / 100f;
}
