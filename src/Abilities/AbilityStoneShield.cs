/*
 * A timed buff that wraps the owner in a stone shield visual while it heals, restores stamina and
 * sometimes grants energy. Execute sets the shield timer to the infused or normal duration, sets
 * the stamina interval and spawns the visual parented to the owner. Update then regenerates
 * stamina and counts the timer down, calling Stop when it reaches zero. OnBuffTick handles energy
 * and healing, and Stop removes the visual only while the buff is active.
 */
using BepInEx.Configuration;
using System;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityStoneShield : DemigodAbility
    {
        /// <summary>
        /// Static entries shared by all instances and read through .Value on each use, except the
        /// cooldown, which the constructor copies.
        /// </summary>
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityDuration;
        private static ConfigEntry<int> BonusMovementSpeed;
        private static ConfigEntry<int> EnergyRegChancePerSecond;
        private static ConfigEntry<int> HealAmountPerSecAtBaseLevel;
        private static ConfigEntry<int> HealAmountPerSecAtMaxLevel;
        private static ConfigEntry<int> InfusedAbilityDuration;
        private static ConfigEntry<int> StaminaRegeneration;


        #region Config Setup

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 30, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityDuration = config.Bind(category, Configs.GenerateConfigKey("AbilityDuration", "seconds"), 5, new ConfigDescription("Determines the time, in seconds, that the shield will last.", new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
            BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusMovementSpeed", "%"), 20, new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when sprinting.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            EnergyRegChancePerSecond = config.Bind(category, Configs.GenerateConfigKey("EnergyRegChancePerSecond", "%"), 50, new ConfigDescription("Chance, as a percentage, to regenerate one energy point per second while the shield is active.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            HealAmountPerSecAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("HealAmountPerSecAtBaseLevel"), 8, new ConfigDescription("Determines the healing amount per second at demigod skill level zero.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            HealAmountPerSecAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("HealAmountPerSecAtMaxLevel"), 15, new ConfigDescription("Determines the healing amount per second at the maximum demigod skill level.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            InfusedAbilityDuration = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityDuration", "seconds"), 8, new ConfigDescription("Determines the time, in seconds, that the shield will last. Overrides the default ability duration. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
            StaminaRegeneration = config.Bind(category, Configs.GenerateConfigKey("StaminaRegeneration", " /s"), 20, new ConfigDescription("Determines the amount of stamina regenerated per second.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion Config Setup




        public AbilityStoneShield(AbilityParametersStruct abilityInfo) : base (abilityInfo) { }
        public AbilityStoneShield(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base (player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityHolyShield;

            Cooldown = AbilityCooldown.Value;
            IsBuff = true;
        }

        /// <summary>
        /// Seconds left until the next point of stamina; it can go negative within one Update
        /// before the loop refills it.
        /// </summary>
        private float staminaRegenerationTimer;
        /// <summary>
        /// Seconds of shield left; set in Execute and counted down in Update.
        /// </summary>
        private float shieldTimer;

        /// <summary>
        /// Shield visual parented to the owner; created in Execute and destroyed in Stop.
        /// </summary>
        private GameObject vfxShield;

        public override string GetTooltip()
        {
            // Newer templates take six arguments, including the max-level healing and the energy
            // chance. A template gets only four when the version is below 140 and its text has no
            // {5}. Heal values include the owner's healing modifier, and the speed bonus includes
            // the movement speed modifier.
            if (NorseDemigods.LocalizationVersion >= 140 || base.GetTooltip().Contains("{5}"))
                return Helper.SafeFormat(base.GetTooltip(), AbilityDuration.Value, HealAmountPerSecAtBaseLevel.Value * Helper.GetHealingModifier(Owner), HealAmountPerSecAtMaxLevel.Value * Helper.GetHealingModifier(Owner), StaminaRegeneration.Value, EnergyRegChancePerSecond.Value, BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier());
            else
                return Helper.SafeFormat(base.GetTooltip(), AbilityDuration.Value, HealAmountPerSecAtBaseLevel.Value * Helper.GetHealingModifier(Owner), StaminaRegeneration.Value, BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier());
        }

        public override string GetInfusedTooltip()
        {
            // Gives the template both the normal and the infused duration.
            return Helper.SafeFormat(base.GetInfusedTooltip(), AbilityDuration.Value, InfusedAbilityDuration.Value);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (IsActive)
            {
                // The visual is parented to the owner, so its world rotation is reset every update
                // to keep it from turning with the owner.
                vfxShield.transform.rotation = Quaternion.identity;
             
                // Stamina regeneration.
                if (StaminaRegeneration.Value > 0 && !Owner.IsRunning() && !Owner.IsSwimming() && !Owner.IsEncumbered())
                {
                    // Grants one stamina per 1/rate seconds. At 20/s the interval is 0.05:
                    // starting from 0.05, a 0.12 s update gives −0.07, the loop adds two intervals
                    // to reach 0.03, and 2 stamina are restored. While running, swimming or
                    // encumbered, the timer pauses.
                    staminaRegenerationTimer -= dt;
                    float staminaToRegenerate = 0;
                    while (staminaRegenerationTimer <= 0)
                    {
                        staminaToRegenerate++;
                        staminaRegenerationTimer += 1f / StaminaRegeneration.Value;
                    }
                    if (staminaToRegenerate > 0)
                        Owner.AddStamina(staminaToRegenerate);
                }

                // Remove ability near the end of the duration.
                shieldTimer -= dt;
                // Stop removes the visual and plays the closing effects when the shield runs out.
                if (shieldTimer <= 0)
                    Stop();
            }
        }

        /// <summary>
        /// Rolls the energy chance (50% passes when the random value from 0 to 1 is below 0.5) and
        /// heals only while health is below the maximum.
        /// </summary>
        public override void OnBuffTick()
        {
            // Energy regeneration.
            if (EnergyRegChancePerSecond.Value > 0 && UnityEngine.Random.Range(0f, 1f) < EnergyRegChancePerSecond.Value / 100f)
                Demigod.DemigodStatusEffect.AddEnergy(1);

            // Health regeneration.
            if (Owner.GetHealth() < Owner.GetMaxHealth())
                Owner.Heal(GetHealingAmount());

            base.OnBuffTick();
        }

        public override void Execute()
        {
            // The guard avoids dividing by zero; with a rate of 0, Update skips regeneration
            // anyway.
            if (StaminaRegeneration.Value > 0)
                staminaRegenerationTimer = 1f / StaminaRegeneration.Value;
            // Infusion is checked at cast time, so the chosen duration holds for the whole cast.
            shieldTimer = Helper.AreAbilitiesInfused(Owner) ? InfusedAbilityDuration.Value : AbilityDuration.Value;

            // Placed slightly above the owner's center point and parented so that it follows the
            // owner.
            vfxShield = Helper.SpawnGameObject(Resources.FxStoneShield, Owner.GetCenterPoint() + Vector3.up * 0.1f, Quaternion.identity);
            vfxShield.transform.SetParent(Owner.transform);

            SpawnSpecialEffects();

            base.Execute();
        }
        
        public override void Stop(bool keyUp = false)
        {
            // Guard so that calling Stop on an inactive ability neither destroys a missing visual
            // nor replays the effects.
            if (IsActive)
            {
                Helper.DestroyGameObject(vfxShield);
                SpawnSpecialEffects();
            }

            base.Stop(keyUp);
        }

        /// <summary>
        /// A lightning burst at the owner's center plus two sounds on the owner, played both on
        /// activation and on removal.
        /// </summary>
        private void SpawnSpecialEffects()
        {
            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxLightningExplosion2, Owner.GetCenterPoint(), Quaternion.identity));
            Helper.PlaySoundEffect(Resources.SfxThunderImpact, Owner.gameObject.transform);
            Helper.PlaySoundEffect(Resources.SfxRocks, Owner.gameObject.transform);
        }










        public float GetMovementSpeedBonus()
        {
            // Converts the percentage to a fraction, so 20 becomes 0.2.
            return BonusMovementSpeed.Value / 100f;
        }

        public float GetHealingAmount(float skillLevel)
        {
            // Linear rather than curved: with 8 and 15 at skill 50, the result is 8 + 7 × 0.5 =
            // 11.5, then scaled by the healing modifier. The skill level is not floored.
            return (HealAmountPerSecAtBaseLevel.Value + (HealAmountPerSecAtMaxLevel.Value - HealAmountPerSecAtBaseLevel.Value) * (skillLevel / 100.0f)) * Helper.GetHealingModifier(Owner);
        }
        
        public float GetHealingAmount()
        {
            // Uses the owner's current demigod skill level.
            return GetHealingAmount(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
