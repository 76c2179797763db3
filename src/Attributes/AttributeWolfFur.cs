/*
 * Grants bonus armor and a damage-taken reduction that scale with the demigod skill level, but
 * only while the owner wears no heavy armor. The admin-only config entries are bound once and read
 * live by every calculation. A passive snow aura effect is attached to the owner while alive and
 * released on death or destruction. Other code reads the armor and damage factors through the
 * public getters, and the status tooltip shows the same values.
 */
using Jotunn.Extensions;
using UnityEngine;
using static NorseDemigods.Resources;
using static NorseDemigods.Helper;
using Jotunn.Configs;
using BepInEx.Configuration;
using System;

namespace NorseDemigods.Attributes {
    public class AttributeWolfFur : DemigodAttribute {
        private static ConfigEntry<float> BonusArmorPerLevel;
        private static ConfigEntry<float> DamageTakenReductionPerLevel;

        private GameObject fxAura;

        /// <summary>
        /// Both entries are static, so every instance shares the server's values; the getters
        /// assume this ran before they are called.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category) {
            BonusArmorPerLevel = config.Bind<float>(category, Configs.GenerateConfigKey("BonusArmorPerLevel"), 0.2f, new ConfigDescription("Determines how much additional armor is given to the player per demigod skill level when not wearing any heavy armor. A value of '0.25' would mean a total of 25 additional armor at the maximum level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            DamageTakenReductionPerLevel = config.Bind<float>(category, Configs.GenerateConfigKey("DamageTakenReductionPerLevel", unit: "%"), 0.2f, new ConfigDescription("Determines the percentage reduction in damage taken by the player per demigod skill level when not wearing any heavy armor. A value of '0.2' would mean a total of 20% damage reduction at the maximum level.", new AcceptableValueRange<float>(0f, 1f), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeWolfFur() {}

        public AttributeWolfFur(object properties) : base(properties) {}

        public AttributeWolfFur(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) {}

        public override string GetTooltip() {
            return Helper.SafeFormat(base.GetTooltip(), BonusArmorPerLevel.Value, DamageTakenReductionPerLevel.Value);
        }

        public override string GetStatusTooltip() {
            // The factor is turned into a percentage with one decimal; at skill 50 and the default
            // 0.2 the factor is 0.9, shown as "10.0".
            return Helper.SafeFormat(base.GetStatusTooltip(), GetBonusArmor(), ((1f - GetReducedDamageFactor()) * 100f).ToString("0.0"),
                (Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : String.Empty));
        }

        public override void Update(float dt) {
            // The null check keeps one aura per attribute; it is only spawned while the owner is
            // alive and passive effects are enabled.
            if (!Owner.IsDead() && fxAura == null && Configs.EnablePassiveSpecialEffects.Value) {
                fxAura = Helper.SpawnGameObject(FxSnowAura, Owner.transform);
                Helper.MarkPassiveEffect(fxAura);
            }
            base.Update(dt);
        }

        public override void OnPlayerDeath() {
            DestroyFx(fxAura);
            base.OnPlayerDeath();
        }

        public override void OnDestroy() {
            DestroyFx(fxAura);
            base.OnDestroy();
        }

        /// <summary>
        /// Both the level and the product are floored: at skill 37.6 and 0.2 per level, floor(0.2 ×
        /// 37) = floor(7.4) = 7 armor.
        /// </summary>
        public float GetBonusArmor(float skillLevel) {
            return Mathf.Floor(BonusArmorPerLevel.Value * Mathf.Floor(skillLevel));
        }

        /// <summary>
        /// The heavy-armor check lives here, so the level-based overload above always returns the
        /// unconditional value.
        /// </summary>
        public float GetBonusArmor() {
            if (Helper.PlayerWearingHeavyArmorCount(Owner) > 0) {
                return 0f;
            }

            return GetBonusArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Unlike the armor overload, this one checks heavy armor itself and returns the neutral
        /// factor 1. Otherwise 0.2 per level at skill 100 gives 1 − 0.2/100 × 100 = 0.8, so damage
        /// is multiplied by 0.8.
        /// </summary>
        public float GetReducedDamageFactor(float skillLevel) {
            if (Helper.PlayerWearingHeavyArmorCount(Owner) > 0) {
                return 1f;
            }

            return 1f - (DamageTakenReductionPerLevel.Value / 100f * skillLevel);
        }

        public float GetReducedDamageFactor() {
            return GetReducedDamageFactor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
