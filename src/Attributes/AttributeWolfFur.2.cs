/*
 * Gives the owner bonus armor and a damage reduction that both scale with demigod skill level, but
 * only while no heavy armor is worn. It also keeps a snow aura effect attached to the owner.
 * Update spawns the aura when the owner is alive, none exists and passive effects are enabled;
 * death and destruction release it. The getters produce the armor and damage factors that other
 * code applies.
 */
using static ItemDrop;
using UnityEngine;
using BepInEx.Configuration;
using Jotunn.Managers;
using HarmonyLib;
using static Skills;

namespace NorseDemigods.Attributes
{
    public class AttributeWolfFur : DemigodAttribute
    {
        private static ConfigEntry<float> BonusArmorPerLevel;
        private static ConfigEntry<float> DamageTakenReductionPerLevel;

        /// <summary>
        /// Per-instance effect handle. When it compares equal to null, the next eligible Update
        /// spawns a new aura.
        /// </summary>
        private GameObject fxAura;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusArmorPerLevel = config.Bind(category, Configs.GenerateConfigKey("BonusArmorPerLevel"), 0.2f,
                new ConfigDescription("Determines how much additional armor is given to the player per demigod skill level when not wearing any heavy armor. " +
                "A value of '0.25' would mean a total of 25 additional armor at the maximum level.",
                new AcceptableValueRange<float>(0.0f, 10.0f), Configs.IsAdminOnlyAndAdvanced));

            DamageTakenReductionPerLevel = config.Bind(category, Configs.GenerateConfigKey("DamageTakenReductionPerLevel", "%"), 0.2f,
                new ConfigDescription("Determines the percentage reduction in damage taken by the player per demigod skill level when not wearing any heavy armor. " +
                "A value of '0.2' would mean a total of 20% damage reduction at the maximum level.",
                new AcceptableValueRange<float>(0.0f, 1.0f), Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeWolfFur()
        {
        }

        public AttributeWolfFur(object properties) :
            base(properties)
        {
        }

        public AttributeWolfFur(Player owner, Demigod demigod, object properties) :
            base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(),
                BonusArmorPerLevel.Value,
                DamageTakenReductionPerLevel.Value);
        }

        public override string GetStatusTooltip()
        {
            // The reduction is shown as a percentage: a factor of 0.9 displays as "10.0". The last
            // argument is a heavy-armor note or empty.
            return Helper.SafeFormat(base.GetStatusTooltip(),
                GetBonusArmor(),
                ((1.0f - GetReducedDamageFactor()) * 100.0f).ToString("0.0"),
                Helper.PlayerWearingHeavyArmorCount(Owner) > 0 ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty);
        }
        
        public override void Update(float dt)
        {
            // No aura is spawned while the owner is dead. Once the old aura object is destroyed it
            // compares equal to null in Unity, so a later Update can spawn a fresh one.
            if (!Owner.IsDead() && fxAura == null && Configs.EnablePassiveSpecialEffects.Value)
            {
                fxAura = Helper.SpawnGameObject(Resources.FxSnowAura, Owner.transform);
            }
            base.Update(dt);
        }

        public override void OnPlayerDeath()
        {
            Helper.DestroyFx(fxAura, true, false);
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            Helper.DestroyFx(fxAura, true, false);
            base.OnDestroy();
        }

        public float GetBonusArmor(float skillLevel)
        {
            // The skill level is floored before multiplying: 0.2 × floor(37.6) = 7.4, which floors
            // to 7.
            return Mathf.Floor(BonusArmorPerLevel.Value * Mathf.Floor(skillLevel));
        }

        public float GetBonusArmor()
        {
            // Returns 0 whenever any heavy armor is worn; the float overload itself does not check
            // armor.
            return Helper.PlayerWearingHeavyArmorCount(Owner) == 0 ? GetBonusArmor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod)) : 0;
        }

        public float GetReducedDamageFactor(float skillLevel)
        {
            // The per-level value is a percentage, so it is divided by 100. With 0.2 at level 50
            // the factor is 1 − 0.002 × 50 = 0.9. Heavy armor gives 1.0, meaning no reduction.
            return Helper.PlayerWearingHeavyArmorCount(Owner) == 0 ?
                1.0f - DamageTakenReductionPerLevel.Value / 100.0f * skillLevel :
                1.0f;
        }
        
        public float GetReducedDamageFactor()
        {
            return GetReducedDamageFactor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
