/*
 * Ties demigod and unarmed skill gains to fighting without weapons. Blocking earns demigod
 * experience only while the owner is unarmed. A hit landed while unarmed earns demigod experience
 * from its damage plus a bonus that grows with the current demigod level, and melee unarmed hits
 * also raise the Unarmed skill. Extra getters expose a tree-punching formula and a wolf damage
 * multiplier built from the same settings.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Demigods;

public class DemigodFenrir : Demigod
{
    #region Configuration
    private static ConfigEntry<float> SkillDemigodXpBlockedDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpInflictedDmg = null!;
    private static ConfigEntry<float> SkillDemigodXpPunch = null!;
    private static ConfigEntry<float> SkillUnarmedXpInflictedDmg = null!;
    private static ConfigEntry<float> SkillUnarmedXpPunch = null!;
    private static ConfigEntry<int> SkillUnarmedXpPunchTreesMod = null!;
    private static ConfigEntry<int> WolfHitExperienceMultiplier = null!;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        SkillDemigodXpBlockedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpBlockedDmg"," /100 dmg"), 2f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points blocked when unarmed.", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpInflictedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpInflictedDmg"," /100 dmg"), 1f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per 100 damage points inflicted.", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillDemigodXpPunch = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillDemigodXpPunch"," /100 lvl"), 0.5f, 
            new ConfigDescription(
            "Determines how many demigod skill points are gained per landed punch per 100 demigod skill levels. A value of '0.5' would mean 0.05 skill points per punch at level 10, or 0.25 skill points per punch at level 50.", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillUnarmedXpInflictedDmg = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillUnarmedXpInflictedDmg"," /100 dmg"), 1f, 
            new ConfigDescription(
            "Determines how many unarmed skill points are gained per 100 damage points inflicted when unarmed or using a fist weapon.", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillUnarmedXpPunch = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillUnarmedXpPunch"), 0.1f, 
            new ConfigDescription(
            "Determines how many unarmed skill points are gained per landed punch. Default game value = 1.5.", 
            new AcceptableValueRange<float>(0f, 10f), 
            Configs.IsAdminOnlyAndAdvanced));
        
        SkillUnarmedXpPunchTreesMod = config.Bind(
            category,
            Configs.GenerateConfigKey("SkillUnarmedXpPunchTreesMod","%"), 100, 
            new ConfigDescription(
            "Modifier, as a percentage, to the amount of unarmed skill points gained when punching trees (compared to punching enemies).", 
            new AcceptableValueRange<int>(0, 1000), 
            Configs.IsAdminOnlyAndAdvanced));
        
        WolfHitExperienceMultiplier = config.Bind(
            category,
            Configs.GenerateConfigKey("WolfHitExperienceMultiplier","%"), 200, 
            new ConfigDescription(
            "Modifier, as a percentage, to demigod skill points gained per damage inflicted by the summoned wolf. Takes the value of demigod skill points per inflicted damage as a reference.", 
            new AcceptableValueRange<int>(0, 1000), 
            Configs.IsAdminOnlyAndAdvanced));
    }
    #endregion
    
    public override void OnBlocking(HitData hit)
    {
        // Blocked damage counts only when Helper.IsPlayerUnarmed reports the owner as unarmed; the
        // base handler runs regardless.
        if (Helper.IsPlayerUnarmed(Owner, false, false))
        {
            var totalDamage = hit.GetTotalBlockableDamage();
            if (totalDamage > 0f)
            {
                DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                    totalDamage * GetSkillDemigodExperiencePerBlockedDamagePoint());
            }
        }

        base.OnBlocking(hit);
    }

    public override void OnVictimDamage(Character victim, HitData hit)
    {
        var totalDamage = hit.GetTotalBlockableDamage();
        // The damage test comes first, so the unarmed check is skipped for hits without blockable
        // damage.
        if (totalDamage > 0f && Helper.IsPlayerUnarmed(Owner, true, false))
        {
            // Demigod gain is damage × inflicted rate plus current demigod level × per-punch rate.
            // With defaults, a 40-damage punch at level 20 gives 40 × 0.01 + 20 × 0.005 = 0.5
            // points, so higher levels earn more per punch.
            DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod,
                totalDamage * GetSkillDemigodExperiencePerInflictedDamagePoint() +
                Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod) *
                GetSkillDemigodExperiencePerPunchPerLevel());
            
            // The Unarmed skill is raised only for melee hits tagged with the Unarmed skill type;
            // a ranged hit, or one using another skill, still earns the demigod gain above. With
            // defaults, a 40-damage punch gives 40 × 0.01 + 0.1 = 0.5 points.
            if (hit.m_skill == Skills.SkillType.Unarmed && !hit.m_ranged)
            {
                DemigodStatusEffect.RaiseSkill(Skills.SkillType.Unarmed,
                    totalDamage * GetSkillUnarmedExperiencePerInflictedDamagePoint() +
                    GetSkillUnarmedExperiencePerPunch());
            }
        }

        base.OnVictimDamage(victim, hit);
    }

    public float GetSkillDemigodExperiencePerBlockedDamagePoint() => SkillDemigodXpBlockedDmg.Value / 100f;
    public float GetSkillDemigodExperiencePerInflictedDamagePoint() => SkillDemigodXpInflictedDmg.Value / 100f;
    /// <summary>
    /// The default 0.5 becomes 0.005 per demigod level.
    /// </summary>
    public float GetSkillDemigodExperiencePerPunchPerLevel() => SkillDemigodXpPunch.Value / 100f;
    public float GetSkillUnarmedExperiencePerInflictedDamagePoint() => SkillUnarmedXpInflictedDmg.Value / 100f;
    /// <summary>
    /// Returned as is rather than divided by 100, because the setting is already a flat amount per
    /// punch.
    /// </summary>
    public float GetSkillUnarmedExperiencePerPunch() => SkillUnarmedXpPunch.Value;
    /// <summary>
    /// Uses the same formula as a punch on an enemy, scaled by the tree percentage. With defaults,
    /// a 30-damage punch gives (30 × 0.01 + 0.1) × 1.0 = 0.4 points, and a setting of 0% yields
    /// nothing.
    /// </summary>
    public float GetSkillUnarmedExperiencePerPunchedTree(float damage) =>
        ((GetSkillUnarmedExperiencePerInflictedDamagePoint() * damage) + GetSkillUnarmedExperiencePerPunch()) *
        (SkillUnarmedXpPunchTreesMod.Value / 100f);
    /// <summary>
    /// Converts the percentage to a factor; the default 200 gives 2.0.
    /// </summary>
    public float GetWolfHitExperienceMultiplier() => WolfHitExperienceMultiplier.Value / 100f;
}
