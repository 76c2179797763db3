/*
 * Heals the owning player in steps once per second while they sit alive, unsensed and not taking
 * damage, and gives them the resting status effect and a frost visual parented to them meanwhile.
 * Update drives this every frame: a countdown timer gates each heal, whose size comes from
 * GetHealthRegenerationPerSecond. Leaving that state resets the timer and removes the visual. The
 * heal percentage is a static config entry shared by every instance, so SetupConfigs must bind it
 * before any member reads it.
 */
namespace NorseDemigods.Attributes {
    using BepInEx.Configuration;
    using Jotunn.Entities;
    using UnityEngine;

    // BOILING BLOOD - Improved health regeneration while not in combat.
    // ======================================================================= //
    public class AttributeBoilingBlood : DemigodAttribute {
        private static ConfigEntry<int>
            HealthRegenerationWhileSitting;
        /// <summary>
        /// Seconds left until the next heal; starting at 1 means the first heal lands just over a
        /// second after resting begins.
        /// </summary>
        private float healthRegenerationTimer = 1f;
        private GameObject fxRegeneration;

        private static void SetupConfigs(ConfigFile config, string category) {
            HealthRegenerationWhileSitting = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationWhileSitting", "%/s"), 4,
                new ConfigDescription("Determines the approximate health fraction regenerated per second while sitting and resting (i.e. not in combat). " +
                    "A value of '4%' would mean it would take 25+ seconds for full regeneration from 0 health points.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        // Empty constructor required for cloning to work.
        public AttributeBoilingBlood() {
        }

        public AttributeBoilingBlood(object properties) : base(properties) {
        }

        public AttributeBoilingBlood(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) {
        }

        public override string GetTooltip() {
            return Helper.SafeFormat(base.GetTooltip(), HealthRegenerationWhileSitting.Value * Helper.GetHealingModifier());
        }

        public override void Update(float dt) {
            // All four conditions must hold on the same frame; failing any one falls to the else
            // branch, which restarts the countdown and drops the visual.
            if (Owner.IsDead() == false && Owner.IsSitting() && Owner.IsSensed() == false && Helper.IsPlayerTakingActiveDamage(Owner) == false) {
                // Activate a resting status effect for faster stamina recovery.
                if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectResting) == false) {
                    Owner.GetSEMan().AddStatusEffect(ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectResting), false);
                }

                healthRegenerationTimer -= dt;
                if (healthRegenerationTimer < 0) {
                    var healAmount = GetHealthRegenerationPerSecond(Owner.GetMaxHealth());
                    // Small health pools can floor to zero: at 4% and 20 max health, 0.8 floors to
                    // 0 and no heal is applied.
                    if (healAmount > 0) {
                        Owner.Heal(healAmount);
                    }

                    // Adding one instead of resetting to 1 keeps the overshoot, so heals stay one
                    // second apart on average: a timer of -0.02 becomes 0.98.
                    healthRegenerationTimer++;
                }

                if (fxRegeneration == null) {
                    fxRegeneration = Helper.SpawnGameObject("vfx_Freezing", Owner.transform.position, Quaternion.identity);
                    fxRegeneration.transform.SetParent(Owner.transform);
                    fxRegeneration.transform.localScale *= 0.75f;
                }
            }
            else {
                healthRegenerationTimer = 1f;
                Helper.DestroyFx(fxRegeneration);
            }

            base.Update(dt);
        }

        public override void OnDestroy() {
            Helper.DestroyFx(fxRegeneration);
            base.OnDestroy();
        }

        public float GetHealthRegenerationFactor() {
            return HealthRegenerationWhileSitting.Value / 100f;
        }

        public float GetHealthRegenerationPerSecond(float maxHealth) {
            // Flooring happens before the healing modifier is applied: at 4% and 130 max health,
            // 5.2 floors to 5, which is then scaled.
            return Mathf.Floor(GetHealthRegenerationFactor() * maxHealth) * Helper.GetHealingModifier();
        }
    }
}
