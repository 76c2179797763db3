/*
 * Grants the owner flat bonus eitr, skill-scaled bonus armor while no heavy armor is worn, and
 * frost damage bonus factors for bows and mostly-frost staves, plus a snow aura visual. The
 * getters only compute values from static config entries bound in SetupConfigs, and applying them
 * to eitr, armor and damage is left to their callers. Update spawns the aura while the owner
 * lives, and both death and destruction remove it, so a new one is spawned on a later Update once
 * the field reads null.
 */
namespace NorseDemigods.Attributes {
    using BepInEx.Configuration;
    using Jotunn.Entities;
    using UnityEngine;

    // FROST BODY - Armor.
    // ======================================================================= //
    public class AttributeFrostBody : DemigodAttribute {
        private static ConfigEntry<int>
            BaseEitr, BonusFrostDamageArrows, BonusFrostDamageShards;

        private static ConfigEntry<float> BonusArmorPerLevel;

        private GameObject fxAura;

        private static void SetupConfigs(ConfigFile config, string category) {
            BaseEitr = config.Bind(category, Configs.GenerateConfigKey("BaseEitr"), 25,
                new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusArmorPerLevel = config.Bind(category, Configs.GenerateConfigKey("BonusArmorPerLevel"), 0.4f,
                new ConfigDescription("Determines how much additional armor is given to the player per demigod skill level when not wearing any heavy armor. A value of '0.25' would mean a total of " +
                    "25 additional armor at the maximum level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            BonusFrostDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusFrostDamageArrows", "%"), 10,
                new ConfigDescription("Additional damage, as a percentage, a bow will cause as frost damage (based on the total bow's or crossbow's base damage including the launched arrow). " +
                    "A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 11.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            BonusFrostDamageShards = config.Bind(category, Configs.GenerateConfigKey("BonusFrostDamageShards", "%"), 70,
                new ConfigDescription("Additional damage, as a percentage, any staff with at least 75% of the total damage as frost (e.g. staff of frost) will cause.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        // Empty constructor required for cloning to work.
        public AttributeFrostBody() {
        }

        public AttributeFrostBody(object properties) : base(properties) {
        }

        public AttributeFrostBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) {
        }

        public override string GetTooltip() {
            // Arguments fill the base tooltip's placeholders by position: armor per level, arrow
            // bonus and staff bonus (both scaled by the global damage modifier), then base eitr.
            return Helper.SafeFormat(base.GetTooltip(), BonusArmorPerLevel.Value, BonusFrostDamageArrows.Value * Helper.GetDamageModifier(), BonusFrostDamageShards.Value * Helper.GetDamageModifier(), BaseEitr.Value);
        }

        public override string GetStatusTooltip() {
            // The second argument is a translated heavy-armor note only while at least one heavy
            // piece is worn, which is also exactly when GetBonusArmor reports zero.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetBonusArmor(), Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty);
        }

        public override void Update(float dt) {
            // Keeps at most one aura: once the field holds an object, later frames skip spawning.
            if (!Owner.IsDead() && fxAura == null && Configs.EnablePassiveSpecialEffects.Value) {
                if (Configs.EnablePassiveSpecialEffects.Value) {
                    fxAura = Helper.SpawnGameObject(Resources.FxSnowAura, Owner.transform);
                }
            }

            base.Update(dt);
        }

        public override void OnPlayerDeath() {
            Helper.DestroyFx(fxAura);

            base.OnPlayerDeath();
        }

        public override void OnDestroy() {
            Helper.DestroyFx(fxAura);

            base.OnDestroy();
        }

        public float GetBonusMaxEitr() {
            return BaseEitr.Value;
        }

        public float GetArmor(float skillLevel){
            // The skill level is floored before scaling and the result floored again: 0.4 per
            // level at level 57.8 gives floor(0.4 * 57) = floor(22.8) = 22.
            return Mathf.Floor(BonusArmorPerLevel.Value * Mathf.Floor(skillLevel));
        }

        public float GetBonusArmor() {
            // This should only apply if you are not wearing a heavy armor set.
            if (Helper.PlayerWearingHeavyArmorCount(Owner) != 0) {
                return 0;
            }

            return GetArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetBonusDamageFactorArrows() {
            // Returns a fraction, not a percentage: the default 10 gives 0.1 at a damage modifier
            // of 1.
            return (BonusFrostDamageArrows.Value / 100f) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorShards() {
            // The default 70 gives 0.7 at a damage modifier of 1.
            return (BonusFrostDamageShards.Value / 100f) * Helper.GetDamageModifier();
        }
    }
}
