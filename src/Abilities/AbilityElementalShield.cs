/*
 * Grants the player shield stacks held in an SE_ElementalShield status effect, capped by config,
 * and plays fire, holy or arcane visuals on each cast. Execute creates the status effect on first
 * use and links it back to this ability; later casts find the existing effect by its hash and top
 * up its stacks. Incoming hits and the ability's own destruction are forwarded to that effect.
 * Getters expose config-derived values: damage reduction, reflected damage, regeneration, speed
 * bonus and the threshold at which a hit uses up a stack.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using NorseDemigods.StatusEffects;
using UnityEngine;

namespace NorseDemigods.Abilities;

public class AbilityElementalShield : DemigodAbility
{
    /// <summary>
    /// Bound by SetupConfigs and shared by every instance; the constructor copies cooldown and
    /// energy cost, and the rest are read on each use.
    /// </summary>
    private static ConfigEntry<int> AbilityCooldown = null!;
    private static ConfigEntry<int> AbilityEnergyCost = null!;
    private static ConfigEntry<int> BonusMovementSpeed = null!;
    private static ConfigEntry<int> HealthRegeneration = null!;
    private static ConfigEntry<float> ReducedBaseDamage = null!;
    private static ConfigEntry<float> ReducedDamagePerLevel = null!;
    private static ConfigEntry<int> StackConsumptionThreshold = null!;
    private static ConfigEntry<int> StacksCap = null!;
    private static ConfigEntry<int> StacksPerCasting = null!;
    private static ConfigEntry<int> InfusedEitrRegeneration = null!;
    private static ConfigEntry<int> InfusedStaminaRegeneration = null!;
    private static ConfigEntry<float> InfusedReflectedDamagePerLevel = null!;

    public AbilityProperty AbilityProperties;
    /// <summary>
    /// Shield visual chosen by theme in the full constructor; the settings-only constructor leaves
    /// it null.
    /// </summary>
    public GameObject FxShieldPrefab;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 15, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
        AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 2, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
        BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusMovementSpeed", "%"), 10, new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when sprinting.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        HealthRegeneration = config.Bind(category, Configs.GenerateConfigKey("HealthRegeneration", " /2s"), 1, new ConfigDescription("Determines the amount of health regenerated per two seconds.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        ReducedBaseDamage = config.Bind(category, Configs.GenerateConfigKey("ReducedBaseDamage"), 2f, new ConfigDescription("Determines the amount of damage reduced per hit at demigod skill level zero. Scales up with the mod's set difficulty.", new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        ReducedDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("ReducedDamagePerLevel"), .1f, new ConfigDescription("Determines the amount of additional damage reduced per hit per demigod skill level. Scales up with the mod's set difficulty.", new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));
        StackConsumptionThreshold = config.Bind(category, Configs.GenerateConfigKey("StackConsumptionThreshold", "%"), 10, new ConfigDescription("Determines the approximate minimum percentage of the player's health (ignoring resistances) an attack would need to take in order to consume a shield stack.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        StacksCap = config.Bind(category, Configs.GenerateConfigKey("StacksCap"), 3, new ConfigDescription("Determines the maximum number of shield stacks.", new AcceptableValueRange<int>(1, 100), Configs.IsAdminOnlyAndAdvanced));
        StacksPerCasting = config.Bind(category, Configs.GenerateConfigKey("StacksPerCasting"), 3, new ConfigDescription("Determines how many shield stacks are given to the player per cast.", new AcceptableValueRange<int>(1, 100), Configs.IsAdminOnlyAndAdvanced));
        InfusedEitrRegeneration = config.Bind(category, Configs.GenerateConfigKey("InfusedEitrRegeneration", " /s"), 1, new ConfigDescription("Determines the amount of eitr regenerated per second. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 500), Configs.SetOrder(-1, true, true)));
        InfusedStaminaRegeneration = config.Bind(category, Configs.GenerateConfigKey("InfusedStaminaRegeneration", " /s"), 2, new ConfigDescription("Determines the amount of stamina regenerated per second when not sprinting. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 500), Configs.SetOrder(-2, true, true)));
        InfusedReflectedDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("InfusedReflectedDamagePerLevel"), .5f, new ConfigDescription("Elemental damage per demigod skill level, reflected on an enemy every time it hits the player. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0, 10), Configs.SetOrder(-3, true, true)));
    }

    /// <summary>
    /// Sets only the properties, leaving icon, prefab, cooldown and energy cost unset.
    /// </summary>
    public AbilityElementalShield(AbilityParametersStruct abilityInfo) : base(abilityInfo)
    {
        AbilityProperties = (AbilityProperty)abilityInfo.Properties;
    }

    /// <summary>
    /// Uses the holy shield icon for every theme.
    /// </summary>
    public AbilityElementalShield(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
    {
        AbilityProperties = (AbilityProperty)abilityInfo.Properties;
        Icon = Resources.IconAbilityHolyShield;
        Cooldown = AbilityCooldown.Value;
        EnergyCost = AbilityEnergyCost.Value;

        switch (AbilityProperties.AbilityTheme)
        {
            case AbilityTheme.FIRE:
                FxShieldPrefab = Resources.FxFireShield;
                break;
            case AbilityTheme.HOLY:
                FxShieldPrefab = Resources.FxHolyShield;
                break;
            case AbilityTheme.ARCANE:
                FxShieldPrefab = Resources.FxArcaneShield;
                break;
        }
    }

    /// <summary>
    /// Localization version 120 and later has a health regeneration placeholder, so older texts get
    /// one fewer argument and the speed bonus moves to the third slot.
    /// </summary>
    public override string GetTooltip()
    {
        if (NorseDemigods.LocalizationVersion >= 120)
        {
            return Helper.SafeFormat(base.GetTooltip(),
                GetDamageReduction(0).ToString("0"),
                GetDamageReduction(100).ToString("0"),
                HealthRegeneration.Value * Helper.GetHealingModifier(Owner),
                BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier()
            );
        }
        else
        {
            return Helper.SafeFormat(base.GetTooltip(),
                GetDamageReduction(0).ToString("0"),
                GetDamageReduction(100).ToString("0"),
                BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier()
            );
        }
    }

    public override string GetInfusedTooltip()
    {
        return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedReflectedDamagePerLevel.Value * Helper.GetDamageModifier(Owner), InfusedEitrRegeneration.Value, InfusedStaminaRegeneration.Value);
    }

    public override string GetStatusTooltip()
    {
        // Shows the current reduction scaled by the difficulty damage modifier with one decimal,
        // and the reflected damage, which is zero unless infused.
        return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamageReduction() * Helper.GetDifficultyDamageModifier(null, Owner)).ToString("0.0"), GetReflectedDamage().ToString("0"));
    }

    public override bool CanExecute(bool showMessage = true)
    {
        // Unlike the dash, flying counts as busy here.
        if (Helper.IsPlayerBusy(Owner, ignoreFlying: false))
            return false;

        // Casting is refused once the stacks reach the cap, with a centered message unless
        // showMessage is false.
        if (TryGetElementalShieldStatusEffect(out var seElementalShield) && seElementalShield.ShieldStacks >= StacksCap.Value)
        {
            if (showMessage)
                Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_elementalshield_stacks_capped"));

            return false;
        }

        return base.CanExecute(showMessage);
    }

    public override void Execute()
    {
        // The first cast adds a new status effect and links it to this ability; later casts reuse
        // the one found by hash.
        if (!TryGetElementalShieldStatusEffect(out var seElementalShield))
        {
            seElementalShield = (SE_ElementalShield)Owner.GetSEMan().AddStatusEffect(ScriptableObject.CreateInstance(typeof(SE_ElementalShield)) as StatusEffect, false);
            seElementalShield.Ability = this;
        }

        // Stacks add up but are clamped: with 1 stack, 3 per cast and a cap of 3, Setup receives
        // 3.
        seElementalShield.Setup(Mathf.Min(seElementalShield.ShieldStacks + StacksPerCasting.Value, StacksCap.Value));

        switch (AbilityProperties.AbilityTheme)
        {
            case AbilityTheme.FIRE:
                Owner.gameObject.AddComponent<FlameEffect>().CreateFlameEffect(Cache.FxFlameOnline, .5f);

                Helper.SpawnGameObject("sfx_dverger_fireball_rain_start", Owner.GetCenterPoint(), Quaternion.identity);

                break;
            case AbilityTheme.HOLY:
                for (var i = 0; i < 2; i++)
                    Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxHolyAura, UnityEngine.Random.Range(0.5f, 0.75f));

                Helper.PlaySoundEffect(Resources.SfxHolyShield, Owner.transform);

                break;
            case AbilityTheme.ARCANE:
                Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxShadowAura, UnityEngine.Random.Range(0.3f, 0.5f));

                Helper.PlaySoundEffect(Resources.SfxHolyShield, Owner.transform);

                break;
        }

        base.Execute();
    }

    public override void OnTakingDamage(HitData hit)
    {
        // Hits are forwarded only while the shield effect exists.
        if (TryGetElementalShieldStatusEffect(out var seElementalShield))
            seElementalShield.OnTakingDamage(hit);

        base.OnTakingDamage(hit);
    }

    public override void OnDestroy()
    {
        // Stops the status effect when the ability is destroyed, so the shield ends with it.
        if (TryGetElementalShieldStatusEffect(out var seElementalShield))
            seElementalShield.Stop();

        base.OnDestroy();
    }

    /// <summary>
    /// Defaults give 2 + 0.1 × skill: 2 at skill 0 and 12 at skill 100. The tooltip shows this raw,
    /// and the status tooltip after the difficulty modifier.
    /// </summary>
    public float GetDamageReduction(float skillLevel)
    {
        return ReducedBaseDamage.Value + ReducedDamagePerLevel.Value * skillLevel;
    }

    public float GetDamageReduction()
    {
        return GetDamageReduction(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }

    /// <summary>
    /// Zero unless abilities are infused; infused at skill 40 with defaults it is 0.5 × 40 = 20,
    /// then times the damage modifier.
    /// </summary>
    public float GetReflectedDamage(float skillLevel)
    {
        return (Helper.AreAbilitiesInfused(Owner) ? InfusedReflectedDamagePerLevel.Value * skillLevel : 0) * Helper.GetDamageModifier(Owner);
    }

    public float GetReflectedDamage()
    {
        return GetReflectedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }

    /// <summary>
    /// Scaled by the owner's healing modifier, while the stamina and eitr getters return the config
    /// values unscaled.
    /// </summary>
    public float GetHealthRegenerationPerTwoSeconds()
    {
        return HealthRegeneration.Value * Helper.GetHealingModifier(Owner);
    }

    public float GetStaminaRegenerationPerSecond()
    {
        return InfusedStaminaRegeneration.Value;
    }

    public float GetEitrRegenerationPerSecond()
    {
        return InfusedEitrRegeneration.Value;
    }

    /// <summary>
    /// Converts the percent setting to a fraction, so 10 becomes 0.1.
    /// </summary>
    public float GetMovementSpeedBonus()
    {
        return BonusMovementSpeed.Value / 100f;
    }

    /// <summary>
    /// Compares damage as a fraction of health with the percent threshold; health below 1 counts as
    /// 1, so there is no division by zero or a tiny number. Example: 8 damage at 80 health is 0.1,
    /// which meets the default 10%.
    /// </summary>
    public bool ShouldConsumeStack(float damage, float health)
    {
        return damage / (health < 1 ? 1 : health) >= StackConsumptionThreshold.Value / 100f;
    }

    public bool ShouldConsumeStack(float damage)
    {
        return ShouldConsumeStack(damage, Owner.GetHealth());
    }

    /// <summary>
    /// Returns false with a null result when the status effect hash is not yet set or the owner
    /// lacks the effect.
    /// </summary>
    public bool TryGetElementalShieldStatusEffect(out SE_ElementalShield elementalShieldStatusEffect)
    {
        if (SE_ElementalShield.StatusEffectHash.HasValue && Owner.GetSEMan().HaveStatusEffect(SE_ElementalShield.StatusEffectHash.Value))
        {
            elementalShieldStatusEffect = (SE_ElementalShield)Owner.GetSEMan().GetStatusEffect(SE_ElementalShield.StatusEffectHash.Value);

            return true;
        }

        elementalShieldStatusEffect = null;

        return false;
    }

    /// <summary>
    /// Cast from AbilityParametersStruct.Properties; the theme chooses the shield prefab and the
    /// cast visuals and sound.
    /// </summary>
    public class AbilityProperty
    {
        public AbilityTheme AbilityTheme;
    }

    public enum AbilityTheme
    {
        FIRE,
        HOLY,
        ARCANE
    }
}
