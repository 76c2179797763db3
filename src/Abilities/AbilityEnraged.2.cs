/*
 * Provides a toggled buff: IsBuff and CanBeStopped are set, and energy drains each
 * EnergyDrainPeriod seconds. While active it regenerates stamina and boosts unarmed melee hits
 * with extra spirit damage plus a frost blast around the victim. With infused abilities it also
 * pulses spirit damage around the owner once per second. Execute primes both timers and spawns the
 * aura and sound. Update runs base.Update first and then ticks those timers only while IsActive.
 * Stop removes the effects while the buff is still active, then calls base.Stop.
 * GetReducedDamageFactor returns the damage-taken multiplier for callers outside this file.
 */
using Jotunn.Managers;
using NorseDemigods.Attributes;
using UnityEngine;
using static NorseDemigods.Abilities.AbilityEnraged;
using static NorseDemigods.Controllers.DemigodController;

namespace NorseDemigods.Abilities
{
    public class AbilityEnraged : DemigodAbility
    {
        /// <summary>
        /// Static entries are shared by all instances and bound in SetupConfigs.
        /// </summary>
        private static BepInEx.Configuration.ConfigEntry<int> AoeDamageFactor;
        private static BepInEx.Configuration.ConfigEntry<int> AoeDamageRadius;
        private static BepInEx.Configuration.ConfigEntry<int> BonusSpiritDamage;
        private static BepInEx.Configuration.ConfigEntry<int> DamageTakenReduction;
        private static BepInEx.Configuration.ConfigEntry<int> EnergyDrainTimePeriod;
        private static BepInEx.Configuration.ConfigEntry<int> StaminaRegeneration;

        // Infused Config variables

        private static BepInEx.Configuration.ConfigEntry<float> InfusedAuraDamagePerLevel;
        private static BepInEx.Configuration.ConfigEntry<int> InfusedAuraDamageRange;

        

        // Local variables

        private float staminaRegenerationTimer;
        /// <summary>
        /// Counts down to the next infused aura pulse. Execute resets it to one second.
        /// </summary>
        private float auraDamageTimer;
        /// <summary>
        /// The aura effect is parented to the owner's transform and destroyed in Stop.
        /// </summary>
        private GameObject vfxBuff = null;
        /// <summary>
        /// The looping wind sound. It is stopped in Stop, and in Execute before being replaced.
        /// </summary>
        private Controllers.AudioPlayer sfxBuff = null;

        // Configuration Setup

        private static void SetupConfigs(BepInEx.Configuration.ConfigFile config, string category)
        {
            // Percentage of the original hit's blockable damage that becomes frost around the
            // victim. At 50%, a 40-damage punch yields 20 frost before the damage modifier.
            AoeDamageFactor = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(AoeDamageFactor), "%"),
                50,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the fraction of the total damage applied as area of effect (converted to pure frost and spirit damage).",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 500),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            AoeDamageRadius = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(AoeDamageRadius)),
                3,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the radius of the area of effect damage.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(1, 10),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            // Percentage of blockable damage added to the hit as spirit. At 50%, a 40-damage punch
            // gains 20 spirit before the modifier.
            BonusSpiritDamage = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(BonusSpiritDamage), "%"),
                50,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the additional spirit damage as a percentage. A value of 20% would mean 120% damage in total (20% as spirit damage).",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 500),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            // Read by GetReducedDamageFactor: 50 gives 0.5, 100 gives 0, and 0 leaves damage
            // unchanged.
            DamageTakenReduction = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(DamageTakenReduction), "%"),
                50,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the percentage reduction in damage taken by the player.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            EnergyDrainTimePeriod = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(EnergyDrainTimePeriod), "seconds"),
                2,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the required time, in seconds, to drain one energy point.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(1, 60),
                    Configs.IsAdminOnlyAndAdvanced));

            // A value of 0 disables regeneration. The > 0 checks in Update and Execute keep 1 /
            // value from being computed for zero.
            StaminaRegeneration = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(StaminaRegeneration), " /s"),
                5,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the amount of stamina regenerated per second.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced));

            // Damage per pulse, and pulses come once per second. At level 60, 0.25 × 60 = 15
            // spirit per pulse before the modifier.
            InfusedAuraDamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(InfusedAuraDamagePerLevel), " /s"),
                0.25f,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the damage per second as spirit caused to nearby enemies. Only applicable once the ability has been infused.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 10f),
                    Configs.SetOrder(-1, true, true)));

            InfusedAuraDamageRange = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(InfusedAuraDamageRange)),
                5,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the range of the aura that causes damage to nearby enemies. Only applicable once the ability has been infused.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(1, 10), 
                    Configs.SetOrder(-2, true, true)));
        }

        public AbilityEnraged(AbilityParametersStruct abilityInfo)
            : base(abilityInfo)
        {
        }

        /// <summary>
        /// Uses the drain period from config and needs just one energy point to start.
        /// </summary>
        public AbilityEnraged(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            this.EnergyDrainPeriod = EnergyDrainTimePeriod.Value;
            this.EnergyRequired = 1;

            this.IsBuff = true;
            this.CanBeStopped = true;
        }

        public override string GetTooltip()
        {
            // The two percentages are scaled by the damage modifier. The damage-taken reduction is
            // shown unscaled.
            return Helper.SafeFormat(
                base.GetTooltip(),
                BonusSpiritDamage.Value * Helper.GetDamageModifier(),
                AoeDamageFactor.Value * Helper.GetDamageModifier(),
                DamageTakenReduction.Value);
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(
                base.GetInfusedTooltip(),
                InfusedAuraDamagePerLevel.Value * Helper.GetDamageModifier(this.Owner));
        }

        public override void Update(float dt)
        {
            // Base update runs first, so the IsActive check below sees whatever state it leaves.
            base.Update(dt);

            if (this.IsActive)
            {
                // Stamina regeneration
                if (StaminaRegeneration.Value > 0 && !this.Owner.IsRunning() && !this.Owner.IsSwimming() && !this.Owner.IsEncumbered())
                {
                    // The timer only advances while the owner is not running, swimming or
                    // encumbered, so regeneration pauses in those states.
                    this.staminaRegenerationTimer -= dt;

                    float staminaRegenerationAmount = 0;

                    // Each whole interval elapsed adds one stamina, which catches up after long
                    // frames. With value 5 (0.2 s interval), timer 0.1 and dt 0.5: -0.4, -0.2,
                    // 0.0, 0.2, giving 3 stamina.
                    while (this.staminaRegenerationTimer <= 0.0f)
                    {
                        staminaRegenerationAmount++;
                        this.staminaRegenerationTimer += 1.0f / StaminaRegeneration.Value;
                    }

                    if (staminaRegenerationAmount > 0)
                    {
                        // Stamina is granted in one call for all intervals crossed this frame.
                        this.Owner.AddStamina(staminaRegenerationAmount);
                    }
                }

                // Infused: damage to nearby enemies
                if (this.Demigod.HasAttribute<AttributeInfusedAbilities>())
                {
                    // Skipped entirely when not infused, so the timer keeps whatever value it last
                    // had.
                    auraDamageTimer -= dt;
                    if (auraDamageTimer <= 0.0f)
                    {
                        HitData hitData = new HitData();
                        // Recomputed every pulse from the current skill level and modifier.
                        hitData.m_damage.m_spirit = InfusedAuraDamagePerLevel.Value * this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod) * Helper.GetDamageModifier(this.Owner);
                        hitData.m_point = this.Owner.GetCenterPoint();
                        hitData.SetAttacker(this.Owner);
                        Helper.DoAreaDamage(hitData, InfusedAuraDamageRange.Value);

                        // Adding one second keeps the cadence. At most one pulse fires per frame,
                        // and a timer still below zero fires again on the next frame.
                        auraDamageTimer += 1f;
                    }
                }
            }
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(this.Owner))
            {
                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            if (StaminaRegeneration.Value > 0)
            {
                // Primes the countdown to one interval, so the first stamina point arrives 1 /
                // value seconds after casting.
                this.staminaRegenerationTimer = 1.0f / StaminaRegeneration.Value;
            }

            if (this.Demigod.HasAttribute<AttributeInfusedAbilities>())
            {
                // The first pulse lands one second after the cast.
                this.auraDamageTimer = 1;
            }

            // Green ice explosion
            Helper.SpawnGameObject("vfx_dragon_ice_hit", this.Owner.GetCenterPoint(), Quaternion.identity);
            // The sound is spawned at the owner's center point without a parent, while the aura
            // below is attached to the owner.
            Helper.SpawnGameObject("sfx_dragon_alerted", this.Owner.GetCenterPoint(), Quaternion.identity);

            // Buff vfx
            this.vfxBuff = Helper.SpawnGameObject(Resources.FxFrostAura, this.Owner.transform);

            // Stops any previous wind sound before its reference is overwritten below, so it isn't
            // left playing.
            if (this.sfxBuff != null && this.sfxBuff.gameObject != null)
            {
                this.sfxBuff.Stop();
            }

            this.sfxBuff = Helper.PlaySoundEffect(Resources.SfxWind, this.Owner.gameObject.transform);

            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // Cleanup happens only while active. Stopping an inactive buff just forwards to
            // base.Stop.
            if (this.IsActive)
            {
                Helper.DestroyFx(vfxBuff, true);

                if (this.sfxBuff != null && sfxBuff.gameObject != null)
                {
                    this.sfxBuff.Stop();
                }
            }

            base.Stop(keyUp);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Applies only to active, non-ranged hits using the Unarmed skill while the owner
            // really is unarmed.
            if (this.IsActive && !hit.m_ranged && hit.m_skill == Skills.SkillType.Unarmed && Helper.IsPlayerUnarmed(this.Owner))
            {
                // Adding AoE at victim palce in Area Damage
                HitData sharedHitData = hit.Clone();
                // The frost amount is taken from the hit before the spirit bonus is added below.
                // The clone's damage is replaced entirely, leaving only frost.
                sharedHitData.m_damage = new HitData.DamageTypes
                {
                    m_frost = hit.GetTotalBlockableDamage() * (AoeDamageFactor.Value / 100f) * Helper.GetDamageModifier()
                };
                sharedHitData.m_skill = Skills.SkillType.None;

                // Adding extra damage of spirit to the player hit

                float spiritDamage = (BonusSpiritDamage.Value / 100f) * hit.m_damage.GetTotalBlockableDamage() * Helper.GetDamageModifier();
                // The spirit bonus is added to the original hit, which then continues to
                // base.OnVictimDamage.
                hit.m_damage.m_spirit += spiritDamage;

                // Setting victim's spirit damage modifier
                if (victim.m_damageModifiers.m_spirit == HitData.DamageModifier.Immune ||
                    victim.m_damageModifiers.m_spirit == HitData.DamageModifier.VeryResistant)
                {
                    // Immune and VeryResistant spirit modifiers are lowered to Resistant on the
                    // victim's own modifiers, and nothing in this method changes them back.
                    victim.m_damageModifiers.m_spirit = HitData.DamageModifier.Resistant;
                }

                // Adding area damage
                Helper.DoAreaDamage(sharedHitData, AoeDamageRadius.Value, hitSame: true, centerAtOwner: false, ignoreLevel: false, damageOwner: false, ignored1: victim);

                // Effects
                Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxTitanPunchHit, hit.m_point, Quaternion.identity));
                // The impact sound is spawned at the hit point, the same place as the effect.
                Helper.SpawnGameObject("sfx_sledge_iron_hit", hit.m_point, Quaternion.identity);
            }

            base.OnVictimDamage(victim, hit);
        }

        public float GetReducedDamageFactor()
        {
            // Converts the percentage into a multiplier: 50 becomes 1 − 0.5 = 0.5.
            return 1f - DamageTakenReduction.Value / 100f;
        }
    }
}
