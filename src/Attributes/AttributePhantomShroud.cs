/*
 * Grants a mist aura after a configured time out of combat. Update counts an out-of-combat timer
 * up to the threshold. Once the threshold is reached, the owner is alive, not sitting and wearing
 * no heavy armor, Update spawns an effect parented to the player and sets Activated. Landing a
 * hit, taking a direct hit or dying clears the aura, and the damage paths also zero the timer so
 * the wait starts over. The public getters turn the percentage configs into fractions and a damage
 * multiplier for use while Activated is set.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributePhantomShroud : DemigodAttribute
    {
        // Configs
        private static ConfigEntry<int> BonusMovementSpeed;
        private static ConfigEntry<int> BonusRegenerationEitr;
        private static ConfigEntry<int> BonusRegenerationStamina;
        private static ConfigEntry<int> PhysicalDamageTakenReduction;
        private static ConfigEntry<int> TimeToBeConsideredOutOfCombat;

        public AttributePhantomShroud() { }

        public AttributePhantomShroud(object properties) : base(properties) { }

        public AttributePhantomShroud(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public bool Activated { get; private set; }

        /// <summary>
        /// Starts at the threshold, so a newly created attribute can activate on its first eligible
        /// Update without waiting out the delay.
        /// </summary>
        private float outOfCombatTimer = TimeToBeConsideredOutOfCombat.Value;

        private GameObject vfxAura = null;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusMovementSpeed), "%"), 10,
                new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when sprinting while the aura is active.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            BonusRegenerationEitr = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusRegenerationEitr), "%"), 100,
                new ConfigDescription("Determines the additional eitr regeneration as a percentage when the aura is active.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusRegenerationStamina = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusRegenerationStamina), "%"), 100,
                new ConfigDescription("Determines the additional stamina regeneration as a percentage when the aura is active.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            PhysicalDamageTakenReduction = config.Bind(category, Configs.GenerateConfigKey(nameof(PhysicalDamageTakenReduction), "%"), 50,
                new ConfigDescription("Determines the percentage reduction in physical damage taken by the player when the aura is active (so just the first hit).",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            TimeToBeConsideredOutOfCombat = config.Bind(category, Configs.GenerateConfigKey(nameof(TimeToBeConsideredOutOfCombat), "seconds"), 5,
                new ConfigDescription("Determines the minimum time, in seconds, required to be considered out of combat.",
                new AcceptableValueRange<int>(0, 60), Configs.IsAdminOnlyAndAdvanced));
        }

        public override string GetTooltip()
        {
            // Values are passed in the order the tooltip text uses them. The movement bonus is
            // multiplied by the global movement speed modifier so the text shows the effective
            // percentage.
            return Helper.SafeFormat(base.GetTooltip(),
                TimeToBeConsideredOutOfCombat.Value, BonusRegenerationEitr.Value, BonusRegenerationStamina.Value,
                BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(), PhysicalDamageTakenReduction.Value);
        }

        public override void OnPlayerSpawned()
        {
            // Passing false leaves the out-of-combat timer as it is, so spawning does not restart
            // the wait.
            ResetTimers(false);
            base.OnPlayerSpawned();
        }

        public override void Update(float dt)
        {
            // Make sure ZNetScene exists so we don't get nullpointers below, as they appear to ignore the nullsafety check below
            if (ZNetScene.instance == null)
            {
                return;
            }

            // The timer only counts while below the threshold and then stops. With a threshold of
            // 5 it ends at 5 or at most one frame past it, rather than growing during long quiet
            // periods.
            if (outOfCombatTimer < TimeToBeConsideredOutOfCombat.Value)
            {
                outOfCombatTimer += dt;
            }

            // Sitting or heavy armor drops the aura but passes false, so the timer is kept.
            // Standing up or removing the armor lets the aura return on the next frame if the
            // threshold was already met.
            if (Owner.IsSitting() || Helper.PlayerWearingHeavyArmorCount(Owner) > 0)
            {
                DeactivateAura(false);
            }
            else if (!Activated && !Owner.IsDead() && outOfCombatTimer >= TimeToBeConsideredOutOfCombat.Value)
            {
                ActivateAura();
            }

            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Landing any hit on a victim ends the aura and restarts the out-of-combat wait from
            // zero.
            DeactivateAura();
            base.OnVictimDamage(victim, hit);
        }

        public override void OnTakingDamage(HitData hit)
        {
            // Only when hit with direct damage
            if (hit.m_hitType == HitData.HitType.EnemyHit || hit.m_hitType == HitData.HitType.PlayerHit || hit.m_hitType == HitData.HitType.AshlandsOcean)
            {
                // Only enemy, player and Ashlands ocean hits count here. Other hit types leave
                // both the aura and the timer untouched.
                DeactivateAura();
            }

            base.OnTakingDamage(hit);
        }

        public override void OnPlayerDeath()
        {
            DeactivateAura();

            // Set after DeactivateAura has zeroed it, so once the owner is alive again the aura
            // can return at once instead of after the full delay.
            outOfCombatTimer = TimeToBeConsideredOutOfCombat.Value;

            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            // Removes the effect object whether or not the aura is currently active.
            Helper.DestroyGameObject(vfxAura);

            base.OnDestroy();
        }

        private void ActivateAura()
        {
            // Guard against spawning a second effect object while one is already tracked.
            if (Activated)
            {
                return;
            }

            // FX
            vfxAura = Helper.SpawnGameObject(Resources.FxMistAura, Owner.GetCenterPoint(), Quaternion.identity);
            // Parenting to the player keeps the mist moving with the owner.
            vfxAura.transform.SetParent(Owner.transform);

            // SFX
            Helper.PlaySoundEffect(Resources.SfxWoosh4, Owner.gameObject.transform);

            ResetTimers(false);

            Activated = true;
        }

        private void DeactivateAura(bool resetTimer = true)
        {
            // Only an active aura has an effect to remove and a sound to play. The timer reset
            // below runs either way, so every hit pushes activation back again.
            if (Activated)
            {
                Helper.DestroyFx(vfxAura);

                // SFX
                Helper.PlaySoundEffect(Resources.SfxWoosh4, Owner.gameObject.transform);
                
                Activated = false;
            }

            ResetTimers(resetTimer);
        }

        private void ResetTimers(bool resetOutOfCombatTimer = true)
        {
            if (resetOutOfCombatTimer)
            {
                outOfCombatTimer = 0f;
            }
        }

        public float GetMovementSpeedBonus()
        {
            // Converts the percentage to a fraction, e.g. 10 gives 0.1.
            return BonusMovementSpeed.Value / 100f;
        }

        public float GetEitrRegenerationBonus()
        {
            return BonusRegenerationEitr.Value / 100f;
        }

        public float GetStaminaRegenerationBonus()
        {
            return BonusRegenerationStamina.Value / 100f;
        }

        public float GetReducedDamageFactor()
        {
            // Multiplier for incoming physical damage: a 50% reduction gives 1 - 0.5 = 0.5, and
            // 100 gives 0.
            return 1f - PhysicalDamageTakenReduction.Value / 100f;
        }
    }
}
