/*
 * Runs a toggled frost rage buff that drains one energy point per configured period while it is
 * active. Execute resets the per-activation timers and attaches the aura visuals and wind sound.
 * Update then pays out stamina each frame and, once abilities are infused, a pulsing spirit aura.
 * Stop tears the effects down. While the buff is active, OnVictimDamage turns each unarmed melee
 * hit into extra spirit damage plus a frost splash around the victim, and GetReducedDamageFactor
 * exposes the damage-taken multiplier for callers to apply.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityEnraged : DemigodAbility
    {
        /// <summary>
        /// Static, so every instance reads the same values that SetupConfigs binds. The percentage
        /// settings are whole numbers that are divided by 100 where they are used.
        /// </summary>
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<int> BonusSpiritDamage;
        private static ConfigEntry<int> DamageTakenReduction;
        private static ConfigEntry<int> EnergyDrainTimePeriod;
        private static ConfigEntry<int> StaminaRegeneration;
        private static ConfigEntry<float> InfusedAuraDamagePerLevel;
        private static ConfigEntry<int> InfusedAuraDamageRange;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Allowed up to 500%, so the splash can exceed the punch that caused it.
            AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey("AoeDamageFactor", "%"), 50,
                new ConfigDescription("Determines the fraction of the total damage applied as area of effect " +
                "(converted to pure frost and spirit damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 3,
                new ConfigDescription("Determines the radius of the area of effect damage.",
                    new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            BonusSpiritDamage = config.Bind(category, Configs.GenerateConfigKey("BonusSpiritDamage", "%"), 50,
                new ConfigDescription("Determines the additional spirit damage as a percentage. A value of 20% " +
                "would mean 120% damage in total (20% as spirit damage).", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            // Capped at 100 so that GetReducedDamageFactor stays between 0 and 1.
            DamageTakenReduction = config.Bind(category, Configs.GenerateConfigKey("DamageTakenReduction", "%"), 50,
                new ConfigDescription("Determines the percentage reduction in damage taken by the player.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            EnergyDrainTimePeriod = config.Bind(category, Configs.GenerateConfigKey("EnergyDrainTimePeriod", "seconds"), 2,
                new ConfigDescription("Determines the required time, in seconds, to drain one energy point.",
                    new AcceptableValueRange<int>(1, 60), Configs.IsAdminOnlyAndAdvanced));

            // A value of 0 switches regeneration off: both Update and Execute skip their timer
            // work, which also avoids dividing by zero.
            StaminaRegeneration = config.Bind(category, Configs.GenerateConfigKey("StaminaRegeneration", " /s"), 5,
                new ConfigDescription("Determines the amount of stamina regenerated per second when not sprinting or swimming.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            // Multiplied by the demigod skill level in Update, so the aura grows with the skill.
            InfusedAuraDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("InfusedAuraDamagePerLevel", " /s"), 0.25f,
                new ConfigDescription("Determines the damage per second as spirit caused to nearby enemies. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<float>(0.0f, 10.0f), Configs.SetOrder(-1, true, true)));

            InfusedAuraDamageRange = config.Bind(category, Configs.GenerateConfigKey("InfusedAuraDamageRange"), 5,
                new ConfigDescription("Determines the range of the aura that causes damage to nearby enemies. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(1, 10), Configs.SetOrder(-2, true, true)));
        }

        public AbilityEnraged(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityEnraged(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            // The period is read from config when the ability is built, so later config changes
            // only reach abilities built afterwards.
            EnergyDrainPeriod = EnergyDrainTimePeriod.Value;
            EnergyRequired = 1;
            IsBuff = true;
            CanBeStopped = true;
        }

        public override string GetTooltip()
        {
            // The placeholder order in the base tooltip text must match this array: spirit bonus,
            // splash share, damage reduction, stamina rate.
            return Helper.SafeFormat(base.GetTooltip(), new object[]
            {
                BonusSpiritDamage.Value * Helper.GetDamageModifier(),
                AoeDamageFactor.Value * Helper.GetDamageModifier(),
                DamageTakenReduction.Value,
                StaminaRegeneration.Value
            });
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), new object[]
            {
                InfusedAuraDamagePerLevel.Value * Helper.GetDamageModifier(Owner)
            });
        }

        /// <summary>
        /// Countdowns in seconds. Execute resets them, and Update advances them only while the buff
        /// is active.
        /// </summary>
        private float staminaRegenerationTimer;
        private float auraDamageTimer;
        private GameObject vfxBuff;
        private AudioPlayer sfxBuff;

        public override void Update(float dt)
        {
            base.Update(dt);

            if (IsActive)
            {
                // Regeneration pauses while the player is running, swimming or encumbered. During
                // that time the timer is frozen rather than reset.
                if (StaminaRegeneration.Value > 0 && !Owner.IsRunning() && !Owner.IsSwimming() && !Owner.IsEncumbered())
                {
                    staminaRegenerationTimer -= dt;
                    float staminaRegenerationValue = 0.0f;

                    // Adds one stamina point for each elapsed interval of 1/rate seconds and
                    // carries the leftover time forward. At 5 /s, with the timer at 0.1 and dt of
                    // 0.5, the timer drops to -0.4; three passes then add 3 stamina and leave the
                    // timer at 0.2.
                    while (staminaRegenerationTimer <= 0.0f)
                    {
                        ++staminaRegenerationValue;
                        staminaRegenerationTimer += 1.0f / StaminaRegeneration.Value;
                    }

                        if (staminaRegenerationValue > 0.0f)
                        Owner.AddStamina(staminaRegenerationValue);
                }

                if (Demigod.HasAttribute<AttributeInfusedAbilities>())
                {
                    auraDamageTimer -= dt;

                    // Fires at most one pulse per frame and then adds a full second, so the aura
                    // hits about once per second. At 0.25 per level and skill level 40, each pulse
                    // carries 10 spirit before the damage modifier.
                    if (auraDamageTimer <= 0.0f)
                    {
                        HitData auraHit = new HitData();
                        auraHit.m_damage.m_spirit = InfusedAuraDamagePerLevel.Value * Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod) * Helper.GetDamageModifier(Owner);
                        auraHit.m_point = Owner.GetCenterPoint();
                        auraHit.SetAttacker(Owner);

                        Helper.DoAreaDamage(auraHit, InfusedAuraDamageRange.Value, true, false, false, false);

                        ++auraDamageTimer;
                    }
                }
            }
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Refuses activation while the player is busy, before
            // deferring to the base checks.
            if (Helper.IsPlayerBusy(Owner))
                return false;

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Restarting the timers here makes the first stamina point arrive one interval after
            // activation and the first aura pulse one second after it, instead of firing at once
            // from leftover values.
            if (StaminaRegeneration.Value > 0)
                staminaRegenerationTimer = 1.0f / StaminaRegeneration.Value;

            if (Demigod.HasAttribute<AttributeInfusedAbilities>())
                auraDamageTimer = 1.0f;

            Helper.SpawnGameObject("vfx_dragon_ice_hit", Owner.GetCenterPoint(), Quaternion.identity);
            Helper.SpawnGameObject("sfx_dragon_alerted", Owner.GetCenterPoint(), Quaternion.identity);

            vfxBuff = Helper.SpawnGameObject(Resources.FxFrostAura, Owner.transform);

            // Stops any previous wind sound before its reference is replaced, so a re-activation
            // does not leave an untracked sound playing.
            if (sfxBuff != null && sfxBuff.gameObject != null)
                sfxBuff.Stop();

            sfxBuff = Helper.PlaySoundEffect(Resources.SfxWind, Owner.gameObject.transform);

            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // The effects are only torn down if the buff was running, but the base Stop runs
            // either way.
            if (IsActive)
            {
                Helper.DestroyFx(vfxBuff, true, false);

                if (sfxBuff != null && sfxBuff.gameObject != null)
                    sfxBuff.Stop();
            }

            base.Stop(keyUp);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Only unarmed melee hits qualify. The splash below is tagged with no skill, so if it
            // is reported back here it cannot trigger another splash.
            if (IsActive && !hit.m_ranged && hit.m_skill == Skills.SkillType.Unarmed && Helper.IsPlayerUnarmed(Owner, false, false))
            {
                HitData aoeHit = hit.Clone();
                // The splash is built from the hit before the spirit bonus is added, so the bonus
                // never feeds into it. With 40 blockable damage and a 50% factor, the splash
                // carries 20 frost times the modifier.
                aoeHit.m_damage = new HitData.DamageTypes { m_frost = hit.GetTotalBlockableDamage() * AoeDamageFactor.Value / 100.0f * Helper.GetDamageModifier() };
                aoeHit.m_skill = Skills.SkillType.None;
                aoeHit.m_backstabBonus = 1f;

                // With a 50% bonus, the same 40-damage punch gains 20 spirit, added in place to
                // the original hit.
                float spiritDamage = BonusSpiritDamage.Value / 100.0f * hit.m_damage.GetTotalBlockableDamage() * Helper.GetDamageModifier();
                hit.m_damage.m_spirit += spiritDamage;

                Helper.PierceDamageResistance(Owner, victim, HitData.DamageType.Spirit);
                // The struck victim is excluded so that its own splash does not damage it a second
                // time.
                Helper.DoAreaDamage(aoeHit, AoeDamageRadius.Value, true, false, false, false, characterToIgnore: victim);

                var gameObject = Helper.SpawnGameObject(Resources.FxTitanPunchHit, hit.m_point, Quaternion.identity);
                Helper.DestroyFx(gameObject, false, false);

                Helper.SpawnGameObject("sfx_sledge_iron_hit", hit.m_point, Quaternion.identity);
            }

            base.OnVictimDamage(victim, hit);
        }

        public float GetReducedDamageFactor()
        {
            // Converts the percentage into a multiplier: 50% gives 0.5, 100% gives 0, and 0%
            // leaves damage unchanged.
            return 1.0f - DamageTakenReduction.Value / 100.0f;
        }
    }
}
