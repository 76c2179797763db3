/*
 * Gives a player a water shield that switches on after a configured time without dealing or taking
 * hostile damage. It switches off again on combat, teleporting, death or a campfire status effect.
 * While on, Update refreshes the wet status effect every 0.2 seconds, rolls once per second for an
 * energy point, heals every two seconds while the player is not taking active damage, and the
 * owner tolerates fire. Activation and deactivation share timers reset through ResetTimers, add or
 * remove a parented shield effect and usually play a splash. A short cooldown after a campfire
 * shutdown stops the shield from coming straight back.
 */
using System;
using BepInEx.Configuration;
using Jotunn.Configs;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeWaterShield : DemigodAttribute
    {
        /// <summary>
        /// Interval, in seconds, at which the wet status effect is refreshed while the shield is
        /// on.
        /// </summary>
        private const float BUFF_UPDATE_PERIOD = 0.2f;
        /// <summary>
        /// Seconds after a campfire-caused shutdown during which ActivateShield refuses to run.
        /// </summary>
        private const float FIRE_PROXIMITY_COOLDOWN = 2f;
        private static ConfigEntry<bool> PlayFireProximityEffects;
        private static ConfigEntry<int> HealthRegeneration;
        private static ConfigEntry<int> BonusAttackSpeedPickaxes;
        private static ConfigEntry<int> BonusMovementSpeed;
        private static ConfigEntry<int> ChanceToRegEnergyOutOfCombat;
        private static ConfigEntry<int> TimeToBeConsideredOutOfCombat;
        /// <summary>
        /// Seconds accumulated while inactive and alive; reaching TimeToBeConsideredOutOfCombat
        /// triggers activation, and every deactivation not caused by the campfire check sets it
        /// back to zero.
        /// </summary>
        private float outOfCombatTimer;
        private float buffUpdateTimer = BUFF_UPDATE_PERIOD;
        /// <summary>
        /// Countdown to the next energy roll; ResetTimers sets it to one second.
        /// </summary>
        private float tickTimer;
        private float healthRegenerationTimer = 2f;
        /// <summary>
        /// Blocks activation while above zero; counted down on every Update regardless of shield
        /// state.
        /// </summary>
        private float fireProximityCooldownTimer;
        /// <summary>
        /// Set when the last deactivation came from the campfire check, so the next activation can
        /// skip its splash when fire-proximity effects are disabled.
        /// </summary>
        private bool suspendedByFire;
        private GameObject vfxShield;

        /// <summary>
        /// Guards ActivateShield against a second activation and limits DeactivateShield's effect
        /// and fire-tolerance changes to an active shield.
        /// </summary>
        public bool Activated { get; private set; }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            PlayFireProximityEffects = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(PlayFireProximityEffects)),
                true,
                new ConfigDescription(
                    "Play the one-time splash visual effect and sound when nearby fire deactivates the water shield " +
                    "or leaving the fire allows it to reactivate. Other shield transitions always play these effects. " +
                    "Client-side only.",
                    null,
                    Configs.SetOrder(2, false, false)));
            HealthRegeneration = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    nameof(HealthRegeneration),
                    " /2s"),
                2,
                new ConfigDescription(
                    "Determines the amount of health regenerated per two seconds when the aura is active.",
                    new AcceptableValueRange<int>(0, 500),
                    Configs.SetOrder(1, true)));
            BonusAttackSpeedPickaxes = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    nameof(BonusAttackSpeedPickaxes),
                    "%"),
                30,
                new ConfigDescription(
                    "Determines the increase, as a percentage, to the attack speed with a pickaxe when the aura is active.",
                    new AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced));
            BonusMovementSpeed = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    nameof(BonusMovementSpeed),
                    "%"),
                10,
                new ConfigDescription(
                    "Determines the additional movement speed, as a percentage, given to the player " +
                        "when sprinting while the aura is active.",
                    new AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced));
            ChanceToRegEnergyOutOfCombat = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    nameof(ChanceToRegEnergyOutOfCombat),
                    " /s"),
                15,
                new ConfigDescription(
                    "Chance to regenerate one energy point out of combat.", 
                    new AcceptableValueRange<int>(0, 100),
                        Configs.IsAdminOnlyAndAdvanced));
            TimeToBeConsideredOutOfCombat = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    nameof(TimeToBeConsideredOutOfCombat),
                    "seconds"),
                5,
                 new ConfigDescription(
                    "Determines the minimum time, in seconds, required to be considered out of combat.", 
                    new AcceptableValueRange<int>(0, 60),
                        Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeWaterShield()
        {
        }

        public AttributeWaterShield(object properties) : base(properties)
        {
        }

        public AttributeWaterShield(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Argument order must match the placeholders of the base tooltip text: combat delay,
            // scaled healing, scaled movement and attack speed, then energy chance.
            return Helper.SafeFormat(
                base.GetTooltip(),
                TimeToBeConsideredOutOfCombat.Value,
                HealthRegeneration.Value * Helper.GetHealingModifier(Owner),
                BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(),
                BonusAttackSpeedPickaxes.Value * Helper.GetAttackSpeedModifier(),
                ChanceToRegEnergyOutOfCombat.Value);
        }

        public override void Update(float dt)
        {
            // Without a live scene nothing advances, including the base update, so all timers
            // freeze.
            if (ZNetScene.instance == null)
            {
                return;
            }

            fireProximityCooldownTimer = Mathf.Max(fireProximityCooldownTimer - dt, 0f);

            // Dead players accumulate no out-of-combat time. If ActivateShield refuses because of
            // the cooldown or campfire effect, the timer keeps growing, so activation follows on
            // the first frame after the block clears.
            if (!Activated && !Owner.IsDead())
            {
                outOfCombatTimer += dt;
                if (outOfCombatTimer >= TimeToBeConsideredOutOfCombat.Value)
                {
                    ActivateShield();
                }
            }

            if (Activated)
            {
                buffUpdateTimer -= dt;
                if (buffUpdateTimer <= 0f)
                {
                    // Resetting the existing wet effect's elapsed time keeps it from expiring; if
                    // none is present a new one is added.
                    if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet))
                        Owner.GetSEMan().GetStatusEffect(SEMan.s_statusEffectWet).m_time = 0;
                    else
                        Owner.GetSEMan().AddStatusEffect(SEMan.s_statusEffectWet);
                    // Adding the period rather than assigning it carries any overshoot forward, so
                    // uneven frame times don't drift the 0.2-second cadence.
                    buffUpdateTimer += BUFF_UPDATE_PERIOD;
                }

                tickTimer -= dt;
                if (tickTimer <= 0f)
                {
                    // One roll per tick: with a chance of 15, a roll at or below 0.15 adds one
                    // energy point on about 15% of ticks.
                    if (ChanceToRegEnergyOutOfCombat.Value > 0 &&
                        UnityEngine.Random.Range(0f, 1f) <= ChanceToRegEnergyOutOfCombat.Value / 100f)
                    {
                        this.Demigod.DemigodStatusEffect.AddEnergy(1);
                    }

                    // Adds one second to the countdown, keeping the once-per-second rhythm.
                    tickTimer++;
                }

                // The heal countdown only runs while the player is not taking active damage, so it
                // pauses during damage rather than restarting.
                if (GetHealthRegenerationPerTwoSeconds() > 0f && !Helper.IsPlayerTakingActiveDamage(Owner))
                {
                    healthRegenerationTimer -= dt;
                    if (healthRegenerationTimer <= 0f)
                    {
                        // Heals the scaled amount, for example 2 with a healing modifier of 1.5
                        // gives 3 health every two seconds.
                        Owner.Heal(GetHealthRegenerationPerTwoSeconds(), true);
                        healthRegenerationTimer += 2f;
                    }
                }

                // if player has campfire buff, deactivate shield for duration of buff
                if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectCampFire))
                {
                    // Passing false keeps outOfCombatTimer, so once the campfire effect ends and
                    // the two-second cooldown expires the shield can return at once.
                    DeactivateShield(false, true);
                }
            }

            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Dealing damage counts as combat even when the shield is already off, restarting the
            // out-of-combat countdown.
            DeactivateShield();
            base.OnVictimDamage(victim, hit);
        }

        public override void OnTakingDamage(HitData hit)
        {
            // Only enemy, player and Ashlands ocean hits with positive total damage count as
            // combat; other damage leaves the shield and timers alone.
            if (hit.m_hitType == HitData.HitType.EnemyHit || hit.m_hitType == HitData.HitType.PlayerHit || hit.m_hitType == HitData.HitType.AshlandsOcean)
            {
                if (hit.GetTotalDamage() > 0)
                {
                    DeactivateShield();
                }
            }

            base.OnTakingDamage(hit);
        }

        public override void OnPlayerTeleporting()
        {
            DeactivateShield();
            base.OnPlayerTeleporting();
        }

        public override void OnPlayerDeath()
        {
            DeactivateShield();
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            // Removes the effect and fire tolerance directly, without the splash or timer changes
            // DeactivateShield would make.
            Helper.DestroyGameObject(vfxShield);
            if (Activated)
            {
                Owner.m_tolerateFire = false;
                Activated = false;
            }

            base.OnDestroy();
        }

        private void ActivateShield()
        {
            // Don't try to (re)activate if campfire buff still active
            if (Activated || fireProximityCooldownTimer > 0f || Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectCampFire))
            {
                return;
            }

            // The effect is placed at the owner's centre, lifted by 0.2 units and parented to the
            // owner so it follows movement.
            vfxShield = Helper.SpawnGameObject(Resources.FxWaterShield2, Owner.GetCenterPoint(), Quaternion.identity);
            vfxShield.transform.localPosition += new Vector3(0f, 0.2f, 0f);
            vfxShield.transform.SetParent(Owner.transform);
            // The splash is skipped only when returning from a fire suspension with fire-proximity
            // effects disabled.
            if (!suspendedByFire || PlayFireProximityEffects.Value)
            {
                SpawnWaterImpact(Owner.GetCenterPoint());
            }

            suspendedByFire = false;
            // False leaves outOfCombatTimer as it is; the energy and heal countdowns restart at
            // one and two seconds.
            ResetTimers(false);
            // Fire tolerance lasts exactly as long as Activated is true; both DeactivateShield and
            // OnDestroy clear the two together.
            Owner.m_tolerateFire = true;
            Activated = true;
        }

        /// <summary>
        /// The timer and suspension bookkeeping runs even when the shield is already off, so every
        /// call records whether the latest shutdown came from fire.
        /// </summary>
        private void DeactivateShield(bool resetTimer = true, bool causedByFire = false)
        {
            if (Activated)
            {
                if (causedByFire)
                {
                    // Starts the two-second block that ActivateShield checks.
                    fireProximityCooldownTimer = FIRE_PROXIMITY_COOLDOWN;
                }

                Helper.DestroyGameObject(vfxShield);
                if (PlayFireProximityEffects.Value || !causedByFire)
                {
                    SpawnWaterImpact(Owner.GetCenterPoint());
                }

                Owner.m_tolerateFire = false;
                Activated = false;
            }

            // A call not caused by fire clears the flag, so the next activation plays its splash
            // again.
            suspendedByFire = causedByFire;
            ResetTimers(resetTimer);
        }

        private void ResetTimers(bool resetOutOfCombattimer = true)
        {
            if (resetOutOfCombattimer)
            {
                outOfCombatTimer = 0f;
            }

            tickTimer = 1f;
            healthRegenerationTimer = 2f;
        }

        private void SpawnWaterImpact(Vector3 spawnPoint)
        {
            Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxWaterImpact, spawnPoint, Quaternion.identity), false, false);
            Helper.PlaySoundEffect(Resources.SfxWaterSplash, spawnPoint);
        }

        public float GetHealthRegenerationPerTwoSeconds()
        {
            // Recomputed on each call from the config value and the owner's current healing
            // modifier.
            return HealthRegeneration.Value * Helper.GetHealingModifier(Owner);
        }

        public float GetAttackSpeedIncreaseFactor()
        {
            // Converts the percentage to a fraction, for example 30 becomes 0.3; unlike the
            // tooltip, no attack speed modifier is applied here.
            return BonusAttackSpeedPickaxes.Value / 100f;
        }

        public float GetMovementSpeedBonus()
        {
            // Fraction of extra sprint speed, for example 10 becomes 0.1.
            return BonusMovementSpeed.Value / 100f;
        }
    }
}
