/*
 * Defines a demigod ability that fires frost-and-pierce projectiles while the owner is unarmed,
 * taking its numbers from static BepInEx config entries bound in SetupConfigs. Before each cast,
 * Execute stores the events of two cached fireball clips, plus a copy without the fire staff
 * launch sound, in static arrays shared by all instances, then hands over to the base ability.
 * ModifyWeaponSharedData swaps the weapon's attacks for this instance's attack and fills in
 * damage, tool tier, accuracy and eitr cost from the current skill level and infusion state.
 * OnProjectileHitEnemy may grant one energy point per hit.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Demigods;
using System;
using UnityEngine;

namespace NorseDemigods.Abilities;

public class AbilityIceshards : DemigodAbility
{
    /// <summary>
    /// Static entries shared by every instance; they stay null until SetupConfigs binds them, so
    /// the tooltip and damage methods rely on that having run.
    /// </summary>
    private static ConfigEntry<int> AbilityEitrCost;
    private static ConfigEntry<float> BaseDamage;
    private static ConfigEntry<float> BaseDamagePerLevel;
    private static ConfigEntry<int> DamageModifierToOres;
    private static ConfigEntry<int> EnergyRegenerationChance;
    private static ConfigEntry<int> InfusedAbilityEitrCostReduction;
    private static ConfigEntry<float> ProjectileAccuracy;

    /// <summary>
    /// Assigned only by the player constructor; ModifyWeaponSharedData installs it as both attacks
    /// and rewrites its accuracy and eitr each time.
    /// </summary>
    private readonly Attack attack;

    /// <summary>
    /// Each pair is filled at most once by CacheAndModifyAnimationEvents: suffix 1 belongs to
    /// CachedAnimFireball1 and suffix 2 to CachedAnimFireball2.
    /// </summary>
    public static AnimationEvent[] CachedOriginalAnimationEvents1;
    public static AnimationEvent[] CachedModifiedAnimationEvents1;
    public static AnimationEvent[] CachedOriginalAnimationEvents2;
    public static AnimationEvent[] CachedModifiedAnimationEvents2;

    private new static void SetupConfigs(ConfigFile config, string category)
    {
        AbilityEitrCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEitrCost"), 7,
            new ConfigDescription("Determines the amount of eitr required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 200),
                Configs.IsAdminOnlyAndAdvanced));
        BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 2.5f,
            new ConfigDescription("Damage, per type (pierce, frost), at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f),
                Configs.IsAdminOnlyAndAdvanced));
        BaseDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("BaseDamagePerLevel"), 0.375f,
            new ConfigDescription("Damage, per type (pierce, frost), per demigod skill level.", new AcceptableValueRange<float>(0f, 10f),
                Configs.IsAdminOnlyAndAdvanced));
        DamageModifierToOres = config.Bind(category, Configs.GenerateConfigKey("DamageModifierToOres", "%"), 100,
            new ConfigDescription("Amount, as a percentage, of the damage caused to ores.", new AcceptableValueRange<int>(0, 500),
                Configs.IsAdminOnlyAndAdvanced));
        EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 10,
            new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever the ability hits an enemy.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        InfusedAbilityEitrCostReduction = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityEitrCostReduction"), 2,
            new ConfigDescription("Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
        ProjectileAccuracy = config.Bind(category, Configs.GenerateConfigKey("ProjectileAccuracy"), 1.5f,
            new ConfigDescription("Precision at which the projectile will be fired. The higher the value, the lower the precision.",
                new AcceptableValueRange<float>(0f, 20f), Configs.IsAdminOnlyAndAdvanced));
    }

    public AbilityIceshards(AbilityParametersStruct abilityInfo) : base(abilityInfo)
    {
    }

    public AbilityIceshards(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
    {
        attack = Cache.IceshardsAttack.Clone();
    }

    public override string GetTooltip()
    {
        // Both figures are doubled because pierce and frost each receive the full value; with
        // defaults and a modifier of 1 the tooltip shows 5 base and 0.75 per level.
        return Helper.SafeFormat(base.GetTooltip(), BaseDamage.Value * Helper.GetDamageModifier(Owner) * 2f, BaseDamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2f, EnergyRegenerationChance.Value);
    }

    public override string GetInfusedTooltip()
    {
        return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityEitrCostReduction.Value);
    }

    public override string GetStatusTooltip()
    {
        return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamage() * 2f).ToString("0"));
    }

    public override bool CanExecute(bool showMessage = true)
    {
        // The current weapon must be the unarmed item data object itself, compared by reference,
        // before the base checks and their messages run.
        return !ReferenceEquals(Owner.GetCurrentWeapon(), Owner.m_unarmedWeapon.m_itemData)
            ? false
            : base.CanExecute(showMessage);
    }

    public override void Execute()
    {
        // These run before base.Execute; once both arrays are set, the null guard turns later
        // calls into no-ops.
        CacheAndModifyAnimationEvents(Cache.CachedAnimFireball1, ref CachedOriginalAnimationEvents1, ref CachedModifiedAnimationEvents1);
        CacheAndModifyAnimationEvents(Cache.CachedAnimFireball2, ref CachedOriginalAnimationEvents2, ref CachedModifiedAnimationEvents2);

        base.Execute();
    }

    public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
    {
        modifiedData.m_attack = attack;
        modifiedData.m_secondaryAttack = attack;
        modifiedData.m_damages = new HitData.DamageTypes
        {
            m_pierce = GetDamage(),
            m_frost = GetDamage(),
            m_pickaxe = GetDamageToOres()
        };

        // Tool tier starts at 1 and rises by the bonus of an AttributeInfusedEarthbreaker when the
        // owner has one.
        short toolTier = 1;
        if (Helper.TryGetDemigodAttribute(Owner, out AttributeInfusedEarthbreaker attributeInfusedEarthbreaker))
        {
            toolTier += attributeInfusedEarthbreaker.GetBonusToolTier();
        }

        modifiedData.m_toolTier = toolTier;
        modifiedData.m_skillType = Skills.SkillType.None;
        attack.m_projectileAccuracy = ProjectileAccuracy.Value;
        // Recomputed here so that a change in infusion state takes effect on the next weapon data
        // update.
        attack.m_attackEitr = GetAbilityEitrCost();
    }

    public void OnProjectileHitEnemy()
    {
        // Skipped at 0% or while a draining ability is active; at the default 10%, a
        // Random.Range(0,1) roll of 0.1 or less grants one energy point.
        if (EnergyRegenerationChance.Value > 0 && Helper.IsAnyDrainingAbilityActive(Demigod) == false && UnityEngine.Random.Range(0f, 1f) <= (EnergyRegenerationChance.Value / 100f))
        {
            Demigod.DemigodStatusEffect.AddEnergy(1);
        }
    }

    private float GetBaseDamage(float skillLevel)
    {
        // Linear in skill level: with defaults, skill 20 gives 2.5 + 0.375 × 20 = 10 per damage
        // type, before the owner's damage modifier.
        return BaseDamage.Value + (BaseDamagePerLevel.Value * skillLevel);
    }

    public float GetDamage(float skillLevel)
    {
        return GetBaseDamage(skillLevel) * Helper.GetDamageModifier(Owner);
    }

    public float GetDamage()
    {
        return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }

    public float GetDamageToOres(float skillLevel)
    {
        // Uses the base damage rather than GetDamage, so the owner's damage modifier does not
        // apply to ores; at skill 20 with defaults and a resource modifier of 1 this gives 1 × 2 ×
        // 1 × 10 = 20.
        return (DamageModifierToOres.Value / 100f) * 2f * Configs.GetSpecialDamageToResourcesModifier() * GetBaseDamage(skillLevel); // Times 2 because the damage will be equally split between both pierce and frost damages at some point,
                                                                                                                                   // but the ore modifier is also later applied to that damage. This results
                                                                                                                                   // in a damage output that is lower than desired, so we compensate by multiplying
                                                                                                                                   // by 2.
    }

    public float GetDamageToOres()
    {
        return GetDamageToOres(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }

    public int GetAbilityEitrCost(bool infusedAbilities)
    {
        // Infused casts subtract the reduction and clamp at zero: defaults give 7 − 2 = 5, while a
        // reduction of 10 on a cost of 7 gives 0 rather than −3.
        return Math.Max(infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value, 0);
    }

    public int GetAbilityEitrCost()
    {
        return GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
    }

    private static void CacheAndModifyAnimationEvents(AnimationClip clip, ref AnimationEvent[] originalEvents, ref AnimationEvent[] modifiedEvents)
    {
        // Caching happens once per array pair; if the clip is missing or destroyed, both arrays
        // stay null and a later call tries again.
        if (originalEvents == null && clip)
        {
            // Cache original (non modified) animation events.
            originalEvents = clip.events;

            // Modify animation events by leaving out the fire staff launch sound.
            System.Collections.Generic.List<AnimationEvent> modifiedEventsList = new();
            foreach (AnimationEvent eventObject in originalEvents)
            {
                // Events with no object reference are always kept; the others are dropped only
                // when the referenced object's name contains the launch sound name.
                if (eventObject.objectReferenceParameter == null || !eventObject.objectReferenceParameter.name.Contains("sfx_firestaff_launch"))
                {
                    modifiedEventsList.Add(eventObject);
                }
            }

            modifiedEvents = modifiedEventsList.ToArray();
        }
    }
}
