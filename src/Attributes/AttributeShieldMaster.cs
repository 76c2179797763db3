/*
 * Shield-focused demigod attribute. OnBlocking reacts to each blocked hit while a left-hand item
 * is held: it rolls for an energy point and, on items without a timed block bonus, for staggering
 * the attacker. Getters convert config values into flat block armor scaled by demigod skill level
 * and into a blocking experience multiplier.
 */
using BepInEx.Configuration;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Attributes {
    public class AttributeShieldMaster : DemigodAttribute {
        private static ConfigEntry<float> BonusShieldBlockArmorPerLevel;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<int> ReflectionStaggerChance;
        private static ConfigEntry<int> SkillBlockingXpModifier;

        private static void SetupConfigs(ConfigFile config, string category) {
            BonusShieldBlockArmorPerLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusShieldBlockArmorPerLevel)), 0.5f,
                new ConfigDescription(
                    "Determines how much additional block armor is given to the player's shields per demigod's skill level.",
                    new AcceptableValueRange<float>(0.2f, 1.0f),
                    Configs.IsAdminOnly
                )
            );

            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey(nameof(EnergyRegenerationChance), Configs.PercentageKey), 70,
                new ConfigDescription(
                    "Determines the chance, in percentage, of regenerating one energy point when blocking an enemy.",
                    new AcceptableValueRange<int>(20, 100),
                    Configs.IsAdminOnly
                )
            );

            ReflectionStaggerChance = config.Bind(category, Configs.GenerateConfigKey(nameof(ReflectionStaggerChance), Configs.PercentageKey), 10,
                new ConfigDescription(
                    "Chance to stagger an enemy when blocking its attack with a tower shield.",
                    new AcceptableValueRange<int>(5, 20),
                    Configs.IsAdminOnly
                )
            );

            SkillBlockingXpModifier = config.Bind(category, Configs.GenerateConfigKey(nameof(SkillBlockingXpModifier), Configs.PercentageKey), 300,
                new ConfigDescription(
                    "Multiplies the experience obtained with this skill by this amount. Default game value = 100%.",
                    new AcceptableValueRange<int>(100, 500),
                    Configs.IsAdminOnly
                )
            );
        }

        public AttributeShieldMaster() : base() { }
        public AttributeShieldMaster(object properties) : base(properties) { }
        public AttributeShieldMaster(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public override string GetTooltip() {
            // Armor per level is formatted with one decimal. The argument order must match the
            // base tooltip placeholders.
            return string.Format(base.GetTooltip(), BonusShieldBlockArmorPerLevel.Value.ToString("0.0"), EnergyRegenerationChance.Value, ReflectionStaggerChance.Value);
        }

        public override void OnBlocking(HitData hit) {
            Character attacker = hit.GetAttacker();
            // Needs an attacker and a left-hand item; without either, neither roll happens and
            // only base handling runs.
            if (attacker != null && Owner.m_leftItem != null) {
                // Regenerate energy when successfully blocking
                if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod)
                    && Random.Range(0f,1f) <= EnergyRegenerationChance.Value / 100f) {
                    // Reached only when no draining ability is active and the roll passes: the
                    // default 70 gives a 0.7 chance per block.
                    Demigod.DemigodStatusEffect.AddEnergy(1);
                }
                
                // No timed block bonus damage (stagger)
                if (Owner.m_leftItem.m_shared.m_timedBlockBonus < 1f && Random.Range(0f,1f) <= ReflectionStaggerChance.Value / 100f) {
                    // Stagger needs a left item whose timed block bonus is below 1 and a passed
                    // roll (the default 10 gives a 0.1 chance). The push goes opposite the hit
                    // direction.
                    attacker.Stagger(hit.m_dir * -1);
                }
            }
            
            // Base handling runs whether or not either roll applied.
            base.OnBlocking(hit);
        }


        public float GetBonusShieldBlockArmor(float skillLevel) {
            // Both the level and the result are floored. Level 37.8 becomes 37, times the default
            // 0.5 gives 18.5, which floors to 18 armor.
            return Mathf.Floor(BonusShieldBlockArmorPerLevel.Value * Mathf.Floor(skillLevel));
        }

        public float GetBonusShieldBlockArmor() {
            // Reads the owner's current demigod skill level.
            return GetBonusShieldBlockArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetSkillBlockingExperienceModifier() {
            // The default 300 gives 3.0.
            return SkillBlockingXpModifier.Value / 100f;
        }
    }
}
