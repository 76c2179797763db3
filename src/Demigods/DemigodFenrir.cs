/*
 * Grants demigod and unarmed skill experience to the owner for blocking while unarmed and for
 * landing unarmed hits, at rates that admins set through config entries. Most entries hold points
 * per 100 damage or per 100 levels, and the getters divide by 100 to get per-point rates.
 * OnBlocking and OnVictimDamage compute an amount from the hit, pass it to
 * DemigodStatusEffect.RaiseSkill, and then always run the base Demigod handler. The tree-punch and
 * wolf-hit getters expose rates without handling any event themselves.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;

namespace NorseDemigods.Demigods {
    // Fenrir demigod class
    public class DemigodFenrir : Demigod {
        // Experience Granting ConfigEntry<float>s
        private static ConfigEntry<float> SkillDemigodXpBlockedDmg;
        /// <summary>
        /// All entries stay null until SetupConfigs binds them, so every getter below throws a
        /// NullReferenceException if it is called before that.
        /// </summary>
        private static ConfigEntry<float> SkillDemigodXpInflictedDmg;
        private static ConfigEntry<float> SkillDemigodXpPunch;
        private static ConfigEntry<float> SkillUnarmedXpInflictedDmg;
        private static ConfigEntry<float> SkillUnarmedXpPunch;
        /// <summary>
        /// Percentage applied to the enemy-punch unarmed amount: 100 gives the same experience as
        /// punching an enemy, and 0 gives none.
        /// </summary>
        private static ConfigEntry<int> SkillUnarmedXpPunchTreesMod;
        /// <summary>
        /// Percentage of the per-inflicted-damage demigod rate: the default 200 becomes a
        /// multiplier of 2.0 through GetWolfHitExperienceMultiplier.
        /// </summary>
        private static ConfigEntry<int> WolfHitExperienceMultiplier;

        /// <summary>
        /// Binds every rate under one category, and AcceptableValueRange keeps each value within
        /// its stated bounds. Each key comes from Configs.GenerateConfigKey with a unit suffix that
        /// matches how the getters scale the value.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category) {
            // Experience granting Configs
            SkillDemigodXpBlockedDmg = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    "SkillDemigodXpBlockedDmg", " /100 dmg"
                ),
                2f,
                new ConfigDescription(
                    "Determines how many demigod skill points are gained per 100 damage points blocked when unarmed.",
                    new AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced
                )
            );
            SkillDemigodXpInflictedDmg = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    "SkillDemigodXpInflictedDmg", " /100 dmg"
                ),
                1f,
                new ConfigDescription(
                    "Determines how many demigod skill points are gained per 100 damage points inflicted.",
                    new AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced
                )
            );
            SkillDemigodXpPunch = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    "SkillDemigodXpPunch", " /100 lvl"
                ),
                0.5f,
                new ConfigDescription(
                    "Determines how many demigod skill points are gained per landed punch per 100 demigod skill levels. A value of '0.5' would mean 0.05 skill points per punch at level 10, or 0.25 skill points per punch at level 50.",
                    new AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced
                )
            );
            SkillUnarmedXpInflictedDmg = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    "SkillUnarmedXpInflictedDmg", " /100 dmg"
                ),
                1f,
                new ConfigDescription(
                    "Determines how many unarmed skill points are gained per 100 damage points inflicted when unarmed or using a fist weapon.",
                    new AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced
                )
            );
            // Unlike the other rates, this one is a flat amount per punch and is never divided by
            // 100 (see GetSkillUnarmedExperiencePerPunch).
            SkillUnarmedXpPunch = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    "SkillUnarmedXpPunch"
                ),
                0.1f,
                new ConfigDescription(
                    "Determines how many unarmed skill points are gained per landed punch. Default game value = 1.5.",
                    new AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced
                )
            );
            SkillUnarmedXpPunchTreesMod = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    "SkillUnarmedXpPunchTreesMod", "%"
                ),
                100,
                new ConfigDescription(
                    "Modifier, as a percentage, to the amount of unarmed skill points gained when punching trees (compared to punching enemies).",
                    new AcceptableValueRange<int>(0, 1000),
                    Configs.IsAdminOnlyAndAdvanced
                )
            );
            WolfHitExperienceMultiplier = config.Bind(
                category,
                Configs.GenerateConfigKey(
                    "WolfHitExperienceMultiplier", "%"
                ),
                200,
                new ConfigDescription(
                    "Modifier, as a percentage, to demigod skill points gained per damage inflicted by the summoned wolf. Takes the value of demigod skill points per inflicted damage as a reference.",
                    new AcceptableValueRange<int>(0, 1000),
                    Configs.IsAdminOnlyAndAdvanced
                )
            );
        }

        public override void OnBlocking(HitData hit) {
            // Nothing is granted while armed, but the base handler still runs below either way.
            if (Helper.IsPlayerUnarmed(Owner, false, false)) { // if unarmed, +XP per damage
                float damageMitigated = hit.GetTotalBlockableDamage();
                // Only a positive blockable total grants experience, so fully non-blockable hits
                // give nothing.
                if (damageMitigated > 0f) {
                    // With the default rate of 2 per 100, blocking 50 damage gives 50 * 0.02 = 1.0
                    // demigod skill point.
                    DemigodStatusEffect.RaiseSkill(
                        NorseDemigods.Instance.SkillDemigod, 
                        damageMitigated * GetSkillDemigodExperiencePerBlockedDamagePoint()
                    );
                }
            }
            base.OnBlocking(hit);
        }

        public override void OnVictimDamage(Character victim, HitData hit) {
            // A zero or negative total skips both grants entirely, including the level-based part.
            float victimDamaged = hit.GetTotalBlockableDamage();
            // Because the second term scales with the owner's current demigod level, experience
            // per hit grows as the skill rises. With defaults, 40 damage at level 20 gives 40 *
            // 0.01 + 20 * 0.005 = 0.5.
            if (victimDamaged > 0f && Helper.IsPlayerUnarmed(Owner, true, false)) {
                // Demigod XP: (1 / 100) * DamageDealt + (0.5 / 100) * demigodSkillLevel 
                DemigodStatusEffect.RaiseSkill(
                    NorseDemigods.Instance.SkillDemigod,
                    victimDamaged * GetSkillDemigodExperiencePerInflictedDamagePoint() + Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod) * GetSkillDemigodExperiencePerPunchPerLevel()
                );
                // Only melee hits tagged with the Unarmed skill also raise Unarmed. With defaults,
                // 40 damage gives 40 * 0.01 + 0.1 = 0.5 Unarmed points.
                if (hit.m_skill == Skills.SkillType.Unarmed && !hit.m_ranged) {
                    // Unarmed Effective hit - Hand to Hand Unarmed skill XP: (1 / 100) * DamageDealt + 0.1
                    DemigodStatusEffect.RaiseSkill(
                        Skills.SkillType.Unarmed, 
                        victimDamaged * GetSkillUnarmedExperiencePerInflictedDamagePoint() + GetSkillUnarmedExperiencePerPunch()
                    );
                }
            }
            // The base handler runs even when no experience was granted.
            base.OnVictimDamage(victim, hit);
        }

        public float GetSkillDemigodExperiencePerBlockedDamagePoint() {
            return SkillDemigodXpBlockedDmg.Value / 100.0f;
        }
        public float GetSkillDemigodExperiencePerInflictedDamagePoint() {
            return SkillDemigodXpInflictedDmg.Value / 100.0f;
        }
        public float GetSkillDemigodExperiencePerPunchPerLevel() {
            return SkillDemigodXpPunch.Value / 100.0f;
        }
        public float GetSkillUnarmedExperiencePerInflictedDamagePoint() {
            return SkillUnarmedXpInflictedDmg.Value / 100.0f;
        }
        public float GetSkillUnarmedExperiencePerPunch() {
            return SkillUnarmedXpPunch.Value;
        }
        /// <summary>
        /// Applies the enemy-punch formula and then scales it by the tree percentage. For 30 damage
        /// with defaults: (0.01 * 30 + 0.1) * 1.0 = 0.4, or 0.2 with the modifier at 50.
        /// </summary>
        public float GetSkillUnarmedExperiencePerPunchedTree(float damage) {
            return (GetSkillUnarmedExperiencePerInflictedDamagePoint() * damage + GetSkillUnarmedExperiencePerPunch()) * (SkillUnarmedXpPunchTreesMod.Value / 100.0f);            
        }
        public float GetWolfHitExperienceMultiplier() {
            return WolfHitExperienceMultiplier.Value / 100.0f;
        }
    }
}
