/*
 * Runs a toggled fire buff for the owning player. Execute primes the countdown timers and spawns
 * the visual and looping sound effects. While the ability is active, Update restores stamina, plus
 * health and eitr when the player has the infused-abilities attribute, and deals area fire damage
 * once per second. Stop takes one energy point and removes the effects. The damage, range, speed
 * bonus and regeneration rates are static config entries that every instance shares.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities;

public class AbilityFireAura : DemigodAbility
{
    private static ConfigEntry<float> AoeDamageBase;
    private static ConfigEntry<float> AoeDamagePerLevel;
    private static ConfigEntry<int> AoeDamageRange;
    private static ConfigEntry<int> BonusMovementSpeed;
    private static ConfigEntry<int> EnergyDrainTimePeriod;
    private static ConfigEntry<int> InfusedEitrRegeneration;
    private static ConfigEntry<int> InfusedHealthRegeneration;
    private static ConfigEntry<int> StaminaRegeneration;

    /// <summary>
    /// Sound players created by Execute for each audio source in the aura effect; they are stopped
    /// and cleared both in Stop and before Execute adds new ones, so loops never stack.
    /// </summary>
    private readonly List<AudioPlayer> sfxBuff = new ();

    /// <summary>
    /// These timers count down in seconds; each reaching zero or below means one point or one
    /// damage tick is due.
    /// </summary>
    private float staminaRegenerationTimer;
    private float healthRegenerationTimer;
    private float eitrRegenerationTimer;
    private float auraDamageTimer;

    private GameObject vfxBuff;

    private static void SetupConfigs(ConfigFile config, string category)
    {
        AoeDamageBase = config.Bind(category, Configs.GenerateConfigKey("AoeDamageBase", unit: " /s"), 1f,
            new ConfigDescription(
                "Damage base caused as fire to nearby enemies per second.",
                new AcceptableValueRange<float>(1f, 3f), Configs.IsAdminOnly));

        AoeDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("AoeDamagePerLevel", unit: " /s"), 0.14f,
            new ConfigDescription(
                "Damage per demigod's skill level caused as fire to nearby enemies per second.",
                new AcceptableValueRange<float>(0.1f, 0.3f), Configs.IsAdminOnly));

        AoeDamageRange = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRange"), 5,
            new ConfigDescription(
                "Determines the range of the area of effect damage.",
                new AcceptableValueRange<int>(3, 7), Configs.IsAdminOnly));

        BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusMovementSpeed", unit: "%"), 40,
            new ConfigDescription(
                "Determines the additional movement speed, in percentage, given to the player when sprinting for " +
                "as long as the ability is active.",
                new AcceptableValueRange<int>(10, 50), Configs.IsAdminOnly));

        EnergyDrainTimePeriod = config.Bind(category, Configs.GenerateConfigKey("EnergyDrainTimePeriod", unit: "seconds"), 3,
            new ConfigDescription(
                "Determines the required time, in seconds, to drain one energy point for as long as the " +
                "ability is active.",
                new AcceptableValueRange<int>(2, 5), Configs.IsAdminOnly));

        InfusedEitrRegeneration = config.Bind(category, Configs.GenerateConfigKey("InfusedEitrRegeneration", unit: " /s"), 3,
            new ConfigDescription(
                "Determines the amount of eitr regenerated per second for as long as the ability is active. " +
                "Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(1, 5), Configs.IsAdminOnly));

        InfusedHealthRegeneration = config.Bind(category, Configs.GenerateConfigKey("InfusedHealthRegeneration", unit: " /s"), 1,
            new ConfigDescription(
                "Determines the amount of health regenerated per second for as long as the ability is active. " +
                "Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(1, 3), Configs.IsAdminOnly));

        StaminaRegeneration = config.Bind(category, Configs.GenerateConfigKey("StaminaRegeneration", unit: " /s"), 5,
            new ConfigDescription(
                "Determines the amount of stamina regenerated per second for as long as the ability is active.",
                new AcceptableValueRange<int>(0, 10), Configs.IsAdminOnly));
    }

    public AbilityFireAura(AbilityParametersStruct abilityInfo) : base(abilityInfo)
    {
    }
    
    /// <summary>
    /// The energy drain period comes from config (2–5 seconds), and one energy point is needed to
    /// activate.
    /// </summary>
    public AbilityFireAura(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod,
        abilityInfo)
    {
        EnergyDrainPeriod = EnergyDrainTimePeriod.Value;
        EnergyRequired = 1;
        IsBuff = true;
        CanBeStopped = true;
    }

    public override string GetTooltip()
    {
        // Argument order must match the placeholders in the base tooltip text: base damage,
        // per-level damage, speed bonus, stamina rate.
        return string.Format(base.GetTooltip(),
            AoeDamageBase.Value.ToString("0.0"),
            AoeDamagePerLevel.Value.ToString("0.00"),
            BonusMovementSpeed.Value,
            StaminaRegeneration.Value);
    }

    public override string GetInfusedTooltip()
    {
        return string.Format(base.GetInfusedTooltip(),
            InfusedEitrRegeneration.Value,
            InfusedHealthRegeneration.Value);
    }

    public override string GetStatusTooltip()
    {
        return string.Format(base.GetStatusTooltip(), GetAuraDamagePerSecond().ToString("0"));
    }

    public override void Update(float dt)
    {
        base.Update(dt);
        if (IsActive)
        {
            float amount;

            // The zero check skips regeneration entirely, which also keeps the division by the
            // rate below from dividing by zero; stamina is not restored while running.
            if (StaminaRegeneration.Value > 0 && !Owner.IsRunning())
            {
                staminaRegenerationTimer -= dt;
                amount = 0f;
                // Catches up on every whole point that came due this frame. For example, at 5 per
                // second the period is 0.2 s: a timer of 0.1 after a 0.5 s frame is -0.4, and
                // three loop passes (-0.2, 0.0, 0.2) yield 3 stamina.
                while (staminaRegenerationTimer <= 0f)
                {
                    amount += 1f;
                    staminaRegenerationTimer += 1f / StaminaRegeneration.Value;
                }

                if (amount > 0f)
                {
                    Owner.AddStamina(amount);
                }
            }

            // The health and eitr rates have a config minimum of 1, so the periods 1 / rate are
            // always finite.
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeInfusedAbilities _))
            {
                healthRegenerationTimer -= dt;

                amount = 0f;
                while (healthRegenerationTimer <= 0f)
                {
                    amount += 1f;
                    healthRegenerationTimer += 1f / InfusedHealthRegeneration.Value;
                }

                if (amount > 0f)
                {
                    Owner.Heal(amount);
                }

                eitrRegenerationTimer -= dt;

                amount = 0f;
                while (eitrRegenerationTimer <= 0f)
                {
                    amount += 1f;
                    eitrRegenerationTimer += 1f / InfusedEitrRegeneration.Value;
                }

                if (amount > 0f)
                {
                    Owner.AddEitr(amount);
                }
            }

            auraDamageTimer -= dt;
            // At most one hit per frame: the timer gains exactly one second rather than looping,
            // so a long frame delays ticks instead of bunching them.
            if (auraDamageTimer <= 0f)
            {
                HitData hitData = new HitData();
                // The per-second value is dealt in each one-second tick. With base 1, 0.14 per
                // level and skill 50, each hit does 1 + 7 = 8 fire damage.
                hitData.m_damage.m_fire = GetAuraDamagePerSecond();
                hitData.m_skill = NorseDemigods.Instance.SkillDemigod;
                hitData.m_point = Owner.GetCenterPoint();
                hitData.SetAttacker(Owner);
                Helper.DoAreaDamage(hitData, AoeDamageRange.Value, true);

                // Each damage tick also clears the Wet status, so being wet never lasts while the
                // aura is active.
                if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet))
                {
                    Owner.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectWet);
                }

                auraDamageTimer++;
            }
        }
    }

    public override bool CanExecute(bool showMessage = true)
    {
        // The ability cannot start while swimming, whatever the base checks say.
        if (Owner.IsSwimming()) return false;

        return base.CanExecute(showMessage);
    }

    public override void Execute()
    {
        // Each timer starts at one full period, so the first point arrives one period after
        // activation rather than immediately.
        if (StaminaRegeneration.Value > 0)
        {
            staminaRegenerationTimer = 1f / StaminaRegeneration.Value;
        }

        if (Helper.TryGetDemigodAttribute(Owner, out AttributeInfusedAbilities _))
        {
            healthRegenerationTimer = 1f / InfusedHealthRegeneration.Value;
            eitrRegenerationTimer = 1f / InfusedEitrRegeneration.Value;
        }

        // The first damage tick comes one second after activation.
        auraDamageTimer = 1f;

        Owner.gameObject.AddComponent<FlameEffect>().CreateFlameEffect(Cache.FxFlameOnline, 0.5f);

        Object.Instantiate(ZNetScene.instance.GetPrefab("sfx_dverger_fireball_rain_start"), Owner.GetCenterPoint(),
            Quaternion.identity);

        vfxBuff = Object.Instantiate(Resources.FxFireAura, Owner.transform.position, Quaternion.identity);
        // The aura effect is parented to the player so it follows them, then shrunk to 60% of the
        // prefab's scale.
        vfxBuff.transform.parent = Owner.transform;
        vfxBuff.transform.localScale *= 0.6f;

        foreach (var sfx in sfxBuff)
        {
            sfx.Stop();
        }
        
        sfxBuff.Clear();

        AudioSource[] allFxAudioSources = vfxBuff.GetComponentsInChildren<AudioSource>();
        for (int i = 0; i < allFxAudioSources.Length; i++)
        {
            // On its own child object: an AudioPlayer destroys its game object once its audio ends.
            AudioPlayer audioPlayer = new GameObject(nameof(AudioPlayer)).AddComponent<AudioPlayer>();
            // With worldPositionStays false, each player sits at the owner's origin.
            audioPlayer.transform.SetParent(Owner.transform, false);
            audioPlayer.PlaySteadyLoopAudio(allFxAudioSources[i], i == 0 ? 0.5f : 0.5f, 0.5f);
            sfxBuff.Add(audioPlayer);
        }

        // Called last, after all timers and effects are set up.
        base.Execute();
    }

    public override void Stop(bool keyUp = false)
    {
        // The energy cost and cleanup apply only when the buff was running; calling Stop while
        // inactive just reaches the base.
        if (IsActive)
        {
            Demigod.DemigodStatusEffect?.RemoveEnergy(1);
            Helper.DestroyFx(vfxBuff, true);
            foreach (var sfx in sfxBuff)
            {
                sfx.Stop();
            }

            sfxBuff.Clear();
        }

        base.Stop(keyUp);
    }

    /// <summary>
    /// Turns the percentage into a multiplier, for example 40% becomes 0.4 + 1 = 1.4.
    /// </summary>
    public float GetMovementSpeedFactor() => BonusMovementSpeed.Value / 100f + 1f;

    public float GetAuraDamagePerSecond(float skillLevel) => AoeDamageBase.Value + AoeDamagePerLevel.Value * skillLevel;

    public float GetAuraDamagePerSecond() => GetAuraDamagePerSecond(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
}
