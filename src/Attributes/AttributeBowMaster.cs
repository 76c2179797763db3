/*
 * Supplies bow bonuses for a demigod attribute. Three admin-only config entries are bound per
 * category by SetupConfigs. Each getter reads its entry on every call and turns it into a
 * multiplier or fraction that other code applies to draw speed, arrow damage and bow experience.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Attributes {
    public class AttributeBowMaster : DemigodAttribute {
        private static ConfigEntry<int> BonusDrawSpeedBows;
        private static ConfigEntry<int> BonusPoisonDamageArrows;
        private static ConfigEntry<int> SkillBowsXpModifier;

        /// <summary>
        /// Each key comes from Configs.GenerateConfigKey with the percentage suffix. The acceptable
        /// range of each entry bounds what the getters below can return.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category) {
            BonusDrawSpeedBows = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusDrawSpeedBows), Configs.PercentageKey), 30,
                new ConfigDescription(
                    "Determines how faster bows will be drawn.",
                    new AcceptableValueRange<int>(10, 30),
                    Configs.IsAdminOnly
                )
            );

            BonusPoisonDamageArrows = config.Bind(category, Configs.GenerateConfigKey(nameof(BonusPoisonDamageArrows), Configs.PercentageKey), 30,
                new ConfigDescription(
                    "Additional damage, in percentage, a bow will cause as frost damage (based on the total bow's or crossbow's base damage including the launched arrow). " +
                    "A value of '20%' on a bow and arrow with a total of 10 damage would result in a final damage of 12.",
                    new AcceptableValueRange<int>(10, 50),
                    Configs.IsAdminOnly
                )
            );

            SkillBowsXpModifier = config.Bind(category, Configs.GenerateConfigKey(nameof(SkillBowsXpModifier), Configs.PercentageKey), 200,
                new ConfigDescription(
                    "Multiplies the experience obtained with this skill by this amount. Default game value = 100%.",
                    new AcceptableValueRange<int>(100, 200),
                    Configs.IsAdminOnly
                )
            );
        }

        public AttributeBowMaster() : base() { }
        public AttributeBowMaster(object properties) : base(properties) { }
        public AttributeBowMaster(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        /// <summary>
        /// The base tooltip is the format string, so its {0} receives the draw speed bonus and {1}
        /// the arrow damage bonus. Swapping the arguments changes the text.
        /// </summary>
        public override string GetTooltip() {
            return string.Format(base.GetTooltip(), BonusDrawSpeedBows.Value, BonusPoisonDamageArrows.Value);
        }

        /// <summary>
        /// Returns a full multiplier rather than a bonus: the default 30 gives 30 / 100 + 1 = 1.3.
        /// </summary>
        public float GetDrawSpeedFactor() {
            return BonusDrawSpeedBows.Value / 100f + 1f;
        }

        /// <summary>
        /// Returns only the extra fraction, with no +1: the default 30 gives 0.3.
        /// </summary>
        public float GetBonusDamageFactorArrows() {
            return BonusPoisonDamageArrows.Value / 100f;
        }

        /// <summary>
        /// The default 200 gives 2.0, doubling bow experience. The range floor of 100 keeps the
        /// result at 1.0 or above.
        /// </summary>
        public float GetSkillBowsExperienceModifier() {
            return SkillBowsXpModifier.Value / 100f;
        }
    }
}
