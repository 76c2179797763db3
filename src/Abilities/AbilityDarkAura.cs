/*
 * Runs a timed buff. Casting spawns an aura visual on the owner and starts a countdown. While the
 * countdown runs, Update adds stamina at a configured rate whenever the owner is not running,
 * swimming or encumbered. Execute seeds both timers and the visual, Update drains them each frame
 * and calls Stop when the aura runs out, and Stop removes the visual. The static config entries
 * are bound in SetupConfigs and shared by every instance, and GetMovementSpeedBonus hands the
 * sprint bonus to other code as a fraction.
 */
using BepInEx.Configuration;
using JetBrains.Annotations;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityDarkAura : DemigodAbility
    {
        // CONFIG: ability
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityDuration;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> BonusMovementSpeed;
        private static ConfigEntry<int> InfusedAbilityDuration;
        private static ConfigEntry<int> StaminaRegeneration;

        // VARIABLE: temporary variables
        private float staminaRegenerationTimer;
        /// <summary>
        /// Seconds left before the aura ends. Execute sets it from the normal or infused duration,
        /// and it counts down only while the ability is active.
        /// </summary>
        private float auraTimer;

        /// <summary>
        /// Spawned in Execute as a child of the owner and destroyed in Stop. Update dereferences it
        /// while active, so Execute sets it before calling base.Execute.
        /// </summary>
        private GameObject vfxAura;

        // CONFIG: setup
           private static void SetupConfigs(ConfigFile config, string category)
        {
            // Each value is limited by its AcceptableValueRange. Cooldown and energy cost are
            // copied into an instance when it is constructed, so later changes reach only new
            // instances. Duration, regeneration and speed bonus are read on each use.
            AbilityCooldown = config.Bind(category, 
                Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 
                30, 
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", 
                new AcceptableValueRange<int>(0, 600),
                Configs.IsAdminOnlyAndAdvanced));

            AbilityDuration = config.Bind(category, 
                Configs.GenerateConfigKey("AbilityDuration", "seconds"),
                7,
                new ConfigDescription("Determines the time, in seconds, that the shield will last.",
                new AcceptableValueRange<int>(1, 300),
                Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, 
                Configs.GenerateConfigKey("AbilityEnergyCost"),
                2,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 20),
                Configs.IsAdminOnlyAndAdvanced));

            BonusMovementSpeed = config.Bind(category,
                Configs.GenerateConfigKey("BonusMovementSpeed", "%"),
                10,
                new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when sprinting.",
                new AcceptableValueRange<int>(0, 100),
                Configs.IsAdminOnlyAndAdvanced));

            InfusedAbilityDuration = config.Bind(category, 
                Configs.GenerateConfigKey("InfusedAbilityDuration","seconds"),
                10,
                new ConfigDescription("Determines the time, in seconds, that the shield will last. Overrides the default ability duration. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(1, 300),
                Configs.IsAdminOnlyAndAdvanced));

            StaminaRegeneration = config.Bind(category, 
                Configs.GenerateConfigKey("StaminaRegeneration"," /s"),
                10,
                new ConfigDescription("Determines the amount of stamina regenerated per second.",
                new AcceptableValueRange<int>(0, 100),
                Configs.IsAdminOnlyAndAdvanced));
        }

        // CONSTRUCTORS
        public AbilityDarkAura(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }
        public AbilityDarkAura(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            this.Icon = Resources.IconAbilityDarkAura;
            
            this.Cooldown = AbilityCooldown.Value;
            this.EnergyCost = AbilityEnergyCost.Value;
            this.IsBuff = true;
        }

        public override string GetTooltip()
        {
            // The movement bonus is shown as the configured percentage multiplied by
            // Helper.GetMovementSpeedModifier, so the displayed figure can differ from the raw
            // config value.
            return Helper.SafeFormat(base.GetTooltip(), AbilityDuration.Value, StaminaRegeneration.Value, BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier());
        }
        public override string GetInfusedTooltip()
        {
            // Passes both durations so the infused tooltip can show the normal value next to the
            // infused one.
            return Helper.SafeFormat(base.GetInfusedTooltip(), AbilityDuration.Value,InfusedAbilityDuration.Value);
        }

        // UPDATE: override
        public override void Update(float dt)
        {
            base.Update(dt);
            if (this.IsActive)
            {
                // The aura is parented to the owner, so its world rotation is reset every frame to
                // keep it from turning with the player.
                this.vfxAura.transform.rotation = Quaternion.identity;
                // A rate of zero skips regeneration entirely, which also keeps the per-point
                // period below from dividing by zero.
                if (StaminaRegeneration.Value > 0 && !Owner.IsRunning() && !Owner.IsSwimming() && !Owner.IsEncumbered())
                {
                    this.staminaRegenerationTimer -= dt;
                    float amount = 0.0f;
                    // Turns elapsed time into whole stamina points: each pass grants one point and
                    // moves the timer forward one period. At 10 per second the period is 0.1 s.
                    // With 0.1 s left and a 0.25 s frame, the timer goes to -0.15, then -0.05,
                    // then 0.05, granting 2 points and carrying the remainder to the next frame.
                    while(this.staminaRegenerationTimer <= 0.0f)
                    {
                        amount += 1.0f;
                        this.staminaRegenerationTimer += 1.0f / StaminaRegeneration.Value;
                    }
                    if (amount > 0.0f)
                    {
                        Owner.AddStamina(amount);
                    }
                }

                auraTimer -= dt;
                // Expiry goes through Stop, so the visual is removed exactly as on a manual stop.
                if (auraTimer <= 0f)
                {
                    this.Stop();
                }
            }
        }

        public override void Execute()
        {
            // The first point arrives one full period after casting. This is skipped at zero rate
            // to avoid dividing by zero.
            if (StaminaRegeneration.Value > 0)
            {
                this.staminaRegenerationTimer = 1.0f / StaminaRegeneration.Value;
            }
            // The infused or normal duration is chosen once, at cast time, and is not rechecked
            // while the aura runs.
            this.auraTimer = Helper.AreAbilitiesInfused(Owner) ? InfusedAbilityDuration.Value : AbilityDuration.Value;

            this.vfxAura = Helper.SpawnGameObject(Resources.FxDarkAura, Owner.GetCenterPoint(), Quaternion.identity);
            this.vfxAura.transform.SetParent(Owner.transform);

            Helper.PlaySoundEffect(Resources.SfxWoosh3, Owner.gameObject.transform);
            Helper.PlaySoundEffect(Resources.SfxImpact3, Owner.gameObject.transform);
            // The timers and visual are prepared before base.Execute, so they are ready whatever
            // state the base call sets.
            base.Execute();
        }
        public override void Stop(bool keyUp = false)
        {
            // The visual is torn down and the closing sound played only while the aura runs, so
            // stopping an inactive aura does nothing here beyond the base call.
            if (this.IsActive)
            {
                Helper.DestroyGameObject(vfxAura);
                Helper.PlaySoundEffect(Resources.SfxWoosh3, Owner.gameObject.transform);
            }
            base.Stop(keyUp);
        }

        public float GetMovementSpeedBonus()
        {
            // Converts the percentage to a fraction; for example, 10 gives 0.1.
            return BonusMovementSpeed.Value / 100f;
        }
    }
}
