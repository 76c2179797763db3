/*
 * Grants a wind aura after the owner has stayed out of combat for a configured time. While the
 * aura is off and the owner is alive, Update counts the out-of-combat timer and activates the aura
 * at the threshold. While the aura is active, Update regenerates stamina in whole points at a
 * configured rate. Hitting something, taking a direct hit, teleporting, dying or swimming ends the
 * aura, and DeactivateShield zeros the timer so the wait restarts. The public getters turn the
 * attack and movement percentages into fractions.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeWindAura : DemigodAttribute
    {
        // Configs
        private static ConfigEntry<int> BonusAttackSpeedTools;
        /// <summary>
        /// Configs are static and shared by every instance, bound once through SetupConfigs.
        /// </summary>
        private static ConfigEntry<int> BonusMovementSpeed;
        private static ConfigEntry<int> StaminaRegeneration;
        private static ConfigEntry<int> TimeToBeConsideredOutOfCombat;

        public AttributeWindAura() { }

        public AttributeWindAura(object properties) : base(properties) { }

        public AttributeWindAura(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        /// <summary>
        /// Seconds left until the next stamina point; it is refilled in steps of 1 / rate.
        /// </summary>
        private float staminaRegenerationTimer = 0f;
        /// <summary>
        /// Counts up only while the aura is off and the owner is alive, and is not capped.
        /// </summary>
        private float outOfCombatTimer = 0f;

        private GameObject vfxAura = null;

        public bool Activated { get; private set; }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusAttackSpeedTools = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusAttackSpeedTools), "%"), 30,
                new ConfigDescription("Determines the increase, as a percentage, to the attack speed with an axe or a pickaxe when the aura is active.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusMovementSpeed), "%"), 10,
                new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when sprinting while the aura is active.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            StaminaRegeneration = config.Bind(category, Configs.GenerateConfigKey(nameof(StaminaRegeneration), " /s"), 10,
                new ConfigDescription("Determines the amount of stamina regenerated per second when the aura is active.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            TimeToBeConsideredOutOfCombat = config.Bind(category, Configs.GenerateConfigKey(nameof(TimeToBeConsideredOutOfCombat), "seconds"), 5,
                new ConfigDescription("Determines the minimum time, in seconds, required to be considered out of combat.",
                new AcceptableValueRange<int>(0, 60), Configs.IsAdminOnlyAndAdvanced));
        }

        public override string GetTooltip()
        {
            // The attack and movement bonuses are multiplied by global modifiers so the tooltip
            // shows effective values, in the order the text uses them.
            return Helper.SafeFormat(base.GetTooltip(),
                BonusAttackSpeedTools.Value * Helper.GetAttackSpeedModifier(),
                BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(),
                StaminaRegeneration.Value);
        }

        public override void Update(float dt)
        {
            // Make sure ZNetScene exists so we don't get nullpointers below, as they appear to ignore the nullsafety check below
            if (ZNetScene.instance == null)
            {
                return;
            }

            // Shield out of combat actions
            if (!Activated && !Owner.IsDead())
            {
                // Activation keeps this value because ActivateShield passes false; only
                // DeactivateShield zeros it.
                outOfCombatTimer += dt;
                if (outOfCombatTimer >= TimeToBeConsideredOutOfCombat.Value)
                {
                    ActivateShield();
                }
            }

            // Active shield actions
            if (Activated)
            {
                // Deactivate when swimming
                if (Owner.IsSwimming())
                {
                    // Swimming ends the aura and zeros the timer. The out-of-combat wait still
                    // counts while swimming.
                    DeactivateShield();
                }

                // Stamina regeneration
                if (StaminaRegeneration.Value > 0)
                {
                    // Regenerates while airborne, or on the ground when the owner is not running,
                    // swimming or encumbered.
                    if (Helper.IsPlayerAirborne(Owner) || (!Owner.IsRunning() && !Owner.IsSwimming() && !Owner.IsEncumbered()))
                    {
                        staminaRegenerationTimer -= dt;

                        var staminaGained = 0f;
                        // Adds one point per elapsed interval. At 10 per second the interval is
                        // 0.1, so with 0.1 left and a 0.25 second frame the timer goes to -0.15,
                        // -0.05, then 0.05, giving 2 points and carrying 0.05 over.
                        while (staminaRegenerationTimer <= 0f)
                        {
                            staminaGained++;
                            staminaRegenerationTimer += 1f / StaminaRegeneration.Value;
                        }

                        if (staminaGained > 0f)
                        {
                            Owner.AddStamina(staminaGained);
                        }
                    }
                }
            }

            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Any hit dealt with a defined hit type ends the aura and restarts the wait.
            if (hit.m_hitType != HitData.HitType.Undefined)
            {
                DeactivateShield();
            }

            base.OnVictimDamage(victim, hit);
        }

        public override void OnTakingDamage(HitData hit)
        {
            // Only when hit with direct damage
            if (hit.m_hitType == HitData.HitType.EnemyHit || hit.m_hitType == HitData.HitType.PlayerHit || hit.m_hitType == HitData.HitType.AshlandsOcean)
            {
                // Ignore when dying
                if (hit.GetTotalDamage() > 0f)
                {
                    DeactivateShield();
                }
            }

            base.OnTakingDamage(hit);
        }

        public override void OnPlayerTeleporting()
        {
            // Teleporting ends the aura and restarts the out-of-combat wait from zero.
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
            // Removes the effect object whether or not the aura is currently active.
            Helper.DestroyGameObject(vfxAura);

            base.OnDestroy();
        }

        private void ActivateShield()
        {
            // Guard against spawning a second effect while one is already tracked.
            if (Activated)
            {
                return;
            }

            // FX
            vfxAura = Helper.SpawnGameObject(Resources.FxWindAura, Owner.GetCenterPoint(), Quaternion.identity);
            // Parenting keeps the wind effect moving with the owner.
            vfxAura.transform.SetParent(Owner.transform);

            // SFX
            Helper.PlaySoundEffect(Resources.SfxWoosh4, Owner.GetCenterPoint());

            if (StaminaRegeneration.Value > 0)
            {
                // Starting the countdown at a full interval means the first stamina point arrives
                // one interval after activation.
                staminaRegenerationTimer = 1f / StaminaRegeneration.Value;
            }

            // Passing false keeps the out-of-combat timer; only the stamina countdown is
            // refreshed.
            ResetTimers(false);

            Activated = true;
        }

        private void DeactivateShield(bool resetTimer = true)
        {
            // Effect removal and sound happen only when the aura is active. The timer reset runs
            // either way, so each hit while inactive also restarts the out-of-combat wait.
            if (Activated)
            {
                Helper.DestroyFx(vfxAura);

                // SFX
                Helper.PlaySoundEffect(Resources.SfxWoosh4, Owner.GetCenterPoint());

                Activated = false;
            }

            ResetTimers(resetTimer);
        }

        private void ResetTimers(bool resetOutOfCombattimer = true)
        {
            if (resetOutOfCombattimer)
            {
                outOfCombatTimer = 0f;
            }

            // Delay stamina regeneration
            if (StaminaRegeneration.Value > 0)
            {
                // Guarded because a rate of 0 would make the interval infinite. Refreshing the
                // countdown here delays the next stamina point by a full interval.
                staminaRegenerationTimer = 1f / StaminaRegeneration.Value;
            }
        }

        public float GetAttackSpeedIncreaseFactor()
        {
            // Converts the percentage to a fraction, e.g. 30 gives 0.3.
            return BonusAttackSpeedTools.Value / 100f;
        }

        public float GetMovementSpeedBonus()
        {
            // Converts the percentage to a fraction, e.g. 10 gives 0.1.
            return BonusMovementSpeed.Value / 100f;
        }
    }
}
