/*
 * Fire-themed demigod attribute. Its getters expose config-driven max eitr, fire damage fractions
 * for arrows, melee and swords, and sword experience. While the owner lives, Update drives two
 * independent timers: one spawns short flame visuals on the owner and one rolls each second for a
 * chance to add an energy point. The current flame component is kept in fxFlame, so a new flame,
 * death or destruction stops it first.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Attributes {
    public class AttributeBurningBody : DemigodAttribute {
        private static ConfigEntry<int> BaseEitr;
        private static ConfigEntry<int> BonusFireDamageArrows;
        private static ConfigEntry<int> BonusFireDamageMelee;
        private static ConfigEntry<int> BonusFireDamageSwords;
        private static ConfigEntry<int> ChanceToRegenerateEnergy;
        private static ConfigEntry<int> SkillSwordsXpModifier;

        /// <summary>
        /// Starts at a random 1.5 to 3 seconds, so the first flame does not appear at a fixed
        /// moment.
        /// </summary>
        private float fxUpdateTimer = Random.Range(1.5f, 3f);
        private float enUpdateTimer = 1f;

        /// <summary>
        /// Holds only the latest FlameEffect; any earlier one is stopped before it is replaced.
        /// </summary>
        private FlameEffect fxFlame = null;

        private static void SetupConfigs(ConfigFile config, string category) {
            BaseEitr = config.Bind(category, Configs.GenerateConfigKey(nameof(BaseEitr)), 25,
                new ConfigDescription(
                    "Determines the amount of base max eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.",
                    new AcceptableValueRange<int>(10, 50),
                    Configs.IsAdminOnly
                )
            );

            BonusFireDamageArrows = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusFireDamageArrows), Configs.PercentageKey), 10,
                new ConfigDescription(
                    "Additional damage, in percentage, a bow will cause as fire damage (based on the total bow's or crossbow's base damage including the launched arrow). " +
                    "A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 11.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );
            BonusFireDamageMelee = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusFireDamageMelee), Configs.PercentageKey), 5,
                new ConfigDescription(
                    "Additional damage, in percentage, melee weapons (except for knives and claws) will cause as fire damage. Does not stack with other modifiers in this section.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );
            BonusFireDamageSwords = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusFireDamageSwords), Configs.PercentageKey), 10,
                new ConfigDescription(
                    "Additional damage, in percentage, swords will cause as fire damage. Does not stack with other modifiers in this section.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );

            ChanceToRegenerateEnergy = config.Bind(category, Configs.GenerateConfigKey(nameof(ChanceToRegenerateEnergy), Configs.PercentagePerSecondKey), 10,
                new ConfigDescription(
                    "Chance, every second, to regenerate one energy point.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );

            SkillSwordsXpModifier = config.Bind(category, Configs.GenerateConfigKey(nameof(SkillSwordsXpModifier), Configs.PercentageKey), 150,
                new ConfigDescription(
                    "Multiplies the experience obtained with this skill by this amount. Default game value = 100%.",
                    new AcceptableValueRange<int>(100, 200),
                    Configs.IsAdminOnly
                )
            );
        }

        public AttributeBurningBody() : base() { }
        public AttributeBurningBody(object properties) : base(properties) { }
        public AttributeBurningBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        /// <summary>
        /// The argument order must match the placeholders in the base tooltip: arrows, swords,
        /// melee, eitr, then energy chance.
        /// </summary>
        public override string GetTooltip() {
            return string.Format(base.GetTooltip(), BonusFireDamageArrows.Value, BonusFireDamageSwords.Value, BonusFireDamageMelee.Value, BaseEitr.Value, ChanceToRegenerateEnergy.Value);
        }

        public override void Update(float dt) {
            // A dead owner skips both timers, which stay frozen until the owner is alive again;
            // base.Update still runs every time.
            if (!Owner.IsDead()) {
                fxUpdateTimer -= dt;
                if (fxUpdateTimer <= 0f) {
                    // No flame is spawned while sitting or crouching or on a failed roll. The
                    // timer is still rearmed below, so the next try waits a full new interval.
                    if (!Owner.IsSitting() && !Owner.IsCrouching() && Random.Range(0f, 1f) <= 0.7f) { // Chance = 70%
                        // Stopping the previous flame before adding a new component keeps only one
                        // tracked flame on the owner.
                        fxFlame?.Stop();
                        fxFlame = Owner.gameObject.AddComponent<FlameEffect>();
                        // The prefab depends on whether ZNetScene.instance exists, selecting the
                        // online or offline variant. The second argument is a random value between
                        // 0.5 and 0.75.
                        fxFlame.CreateFlameEffect(ZNetScene.instance != null ? Cache.FxFlameTransparentOnline : Cache.FxFlameTransparentOffline, Random.Range(0.5f, .75f));
                    }
                    // Adding to the timer instead of resetting it keeps any overshoot. At -0.2
                    // with a roll of 2, the next check comes 1.8 seconds later.
                    fxUpdateTimer += Random.Range(1.5f, 3f);
                }

                enUpdateTimer -= dt;
                if (enUpdateTimer <= 0f) {
                    // Energy is rolled only when ZNetScene.instance exists; the default 10 gives a
                    // 0.1 chance each second.
                    if (ZNetScene.instance != null && Random.Range(0f,1f) <= ChanceToRegenerateEnergy.Value / 100f) {
                        Demigod.DemigodStatusEffect.AddEnergy(1);
                    }
                    // Uses the same carry-over as the flame timer, so one roll happens per elapsed
                    // second regardless of frame rate.
                    enUpdateTimer += 1f;
                }
            }

            base.Update(dt);
        }
        
        public override void OnPlayerDeath() {
            // Stops the tracked flame when the owner dies.
            fxFlame?.Stop();
            base.OnPlayerDeath();
        }

        public override void OnDestroy() {
            fxFlame?.Stop();
            base.OnDestroy();
        }

        /// <summary>
        /// Returned as a flat amount, not a fraction: the default 25 means 25 extra max eitr.
        /// </summary>
        public float GetBonusMaxEitr() {
            return BaseEitr.Value;
        }

        /// <summary>
        /// These return fractions without +1: 10 gives 0.1, so 10 base damage adds 1 fire damage.
        /// </summary>
        public float GetBonusDamageFactorArrows() {
            return BonusFireDamageArrows.Value / 100f;
        }

        public float GetBonusDamageFactorMeleeWeapons() {
            return BonusFireDamageMelee.Value / 100f;
        }

        public float GetBonusDamageFactorSwords() {
            return BonusFireDamageSwords.Value / 100f;
        }

        /// <summary>
        /// The default 150 gives 1.5.
        /// </summary>
        public float GetSkillSwordsExperienceModifier() {
            return SkillSwordsXpModifier.Value / 100f;
        }
    }
}
