/*
 * Rewards going without heavy armor and heals slash wounds over time. OnTakingDamage adds each
 * hit's slash damage to a pending total and starts a one-second timer. Update then heals once per
 * second, capped at a configured percent of max health, until the pending total is used up or
 * health is full. The armor and damage-reduction getters scale with the demigod skill level and
 * give nothing while any heavy armor is worn. When passive effects are enabled, Update also plays
 * a blood aura at random intervals.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeRegenerativeFlesh : DemigodAttribute
    {
        // Configs
        private static ConfigEntry<float> BonusArmorPerLevel;
        private static ConfigEntry<float> DamageTakenReductionPerLevel;
        private static ConfigEntry<int> SlashDamageHealingCap;

        public AttributeRegenerativeFlesh() { }

        public AttributeRegenerativeFlesh(object properties) : base(properties) { }

        public AttributeRegenerativeFlesh(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        // Misc
        private float healthRegenerationTimer = -1f;
        /// <summary>
        /// The random start spreads the first blood aura between 2.5 and 5 seconds after creation.
        /// </summary>
        private float fxUpdateTimer = Random.Range(2.5f, 5f);

        private AuraEffect fxAura = null;
        /// <summary>
        /// Slash damage taken but not yet healed. It can drop below zero after a minimum heal of 1,
        /// and Update then clears it.
        /// </summary>
        private float slashDamageHealingRemaining;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusArmorPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusArmorPerLevel)), 0.2f,
                new ConfigDescription("Determines how much additional armor is given to the player per demigod skill level when not wearing any heavy armor. A value of '0.2' would mean a total of 20 additional armor at the maximum level.",
                new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            DamageTakenReductionPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(DamageTakenReductionPerLevel), "%"), 0.2f,
                new ConfigDescription("Determines the percentage reduction in damage taken by the player per demigod skill level when not wearing any heavy armor. A value of '0.2' would mean a total of 20% damage reduction at the maximum level.",
                new AcceptableValueRange<float>(0f, 1f), Configs.IsAdminOnlyAndAdvanced));

            SlashDamageHealingCap = config.Bind(category, Configs.GenerateConfigKey(nameof(SlashDamageHealingCap), "%/s"), 2,
                new ConfigDescription("Determines the maximum slash damage healed per second, as a percentage of maximum health.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public override string GetTooltip()
        {
            // Localization versions from 152 on receive the healing cap as a third argument,
            // scaled by the global healing modifier. Lower versions get only the two armor values.
            if (NorseDemigods.LocalizationVersion >= 152)
            {
                return Helper.SafeFormat(base.GetTooltip(), BonusArmorPerLevel.Value, DamageTakenReductionPerLevel.Value, SlashDamageHealingCap.Value * Helper.GetHealingModifier());
            }
            else
            {
                return Helper.SafeFormat(base.GetTooltip(), BonusArmorPerLevel.Value, DamageTakenReductionPerLevel.Value);
            }
        }

        public override string GetStatusTooltip()
        {
            // Shows the current armor bonus and the reduction as a one-decimal percentage, e.g. a
            // factor of 0.9 gives 10.0. It ends with a heavy-armor note or an empty string.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetBonusArmor(), ((1f - GetReducedDamageFactor()) * 100f).ToString("0.0"), Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty);
        }

        public override void Update(float dt)
        {
            if (!Owner.IsDead())
            {
                if (Configs.EnablePassiveSpecialEffects.Value)
                {
                    fxUpdateTimer -= dt;
                    if (fxUpdateTimer <= 0f)
                    {
                        // Each time the timer runs out there is a 70% chance of a new aura while
                        // standing. The previous AuraEffect is stopped first so that only the
                        // newest one is tracked in fxAura.
                        if (!Owner.IsSitting() && !Owner.IsCrouching() && Random.Range(0f, 1f) <= 0.70f)
                        {
                            fxAura?.Stop();
                            fxAura = Owner.gameObject.AddComponent<AuraEffect>();
                            fxAura.CreateAuraEffect(Resources.FxBloodAura, Random.Range(0.25f, 0.75f));
                        }

                        // Adding to the timer instead of setting it carries this frame's
                        // overshoot, so the next check comes 2.5 to 5 seconds after the previous
                        // deadline.
                        fxUpdateTimer += Random.Range(2.5f, 5f);
                    }
                }

                if (SlashDamageHealingCap.Value > 0)
                {
                    // Heal for slashing damage over time, capped at a certain maximum per second
                    if (healthRegenerationTimer > 0f && slashDamageHealingRemaining > 0f && Owner.GetHealth() < Owner.GetMaxHealth())
                    {
                        // Track time for healing
                        healthRegenerationTimer -= dt;

                        if (healthRegenerationTimer <= 0f)
                        {
                            // Only heal for it the total remaining amount, for 1 second (so be lenient of framerates higher than 1/s)
                            // Only heal if there is something remaining, obviously
                            var healing = Mathf.Max(Mathf.Min(slashDamageHealingRemaining, ((float)SlashDamageHealingCap.Value / 100) * Owner.GetMaxHealth()), 1f);

                            // Heal, taking other healing factors into account
                            Owner.Heal(healing * Helper.GetHealingModifier());

                            // Track total amount of damage healed
                            slashDamageHealingRemaining -= healing;

                            // Adding one second instead of setting 1 keeps the overshoot, e.g.
                            // -0.02 becomes 0.98, so heals stay on a one-second cadence.
                            healthRegenerationTimer++; // prevent time drift
                        }
                    }
                    else
                    {
                        // After the time has expired or all the healing is completed, reset everything
                        slashDamageHealingRemaining = 0;
                        // This branch also runs when health is full, so slash damage still pending
                        // at full health is dropped rather than healed later.
                        healthRegenerationTimer = -1f;
                    }
                }
            }

            base.Update(dt);
        }

        public override void OnTakingDamage(HitData hit)
        {
            // Track the total amount of slashing damage taken, so it can be healed gradually
            slashDamageHealingRemaining += hit.m_damage.m_slash;

            // Start the healing timer if it's not already running, as the victim takes slash damage
            if (healthRegenerationTimer < 0)
            {
                // Only the first hit of a cycle sets the timer. Later hits add to the pending
                // amount without delaying the next heal.
                healthRegenerationTimer = 1f;
            }

            base.OnTakingDamage(hit);
        }

        public float GetBonusArmor(float skillLevel)
        {
            // The skill level is floored before scaling and the result floored again: 0.2 per
            // level at level 57.9 gives 0.2 * 57 = 11.4, shown as 11.
            return Mathf.Floor(BonusArmorPerLevel.Value * Mathf.Floor(skillLevel));
        }

        public float GetBonusArmor()
        {
            // If wearing heavy armor, don't apply bonus
            if (Helper.PlayerWearingHeavyArmorCount(Owner) != 0)
            {
                // A single heavy armor piece is enough to remove the whole armor bonus.
                return 0f;
            }

            return GetBonusArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetReducedDamageFactor(float skillLevel)
        {
            // If wearing heavy armor, don't apply reduction
            if (Helper.PlayerWearingHeavyArmorCount(Owner) != 0)
            {
                return 1f;
            }

            // The config is a percent per level, so it is divided by 100 and multiplied by the
            // unfloored skill level. For example, 0.2 at level 50 gives 1 - 0.002 * 50 = 0.9, a
            // 10% reduction; heavy armor gives 1, meaning no reduction.
            return 1f - (DamageTakenReductionPerLevel.Value / 100f) * skillLevel;
        }

        public float GetReducedDamageFactor()
        {
            // Reads the owner's current demigod skill level and delegates to the overload above.
            return GetReducedDamageFactor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
