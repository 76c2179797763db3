/*
 * Turns the demigod's weapon use into a poison javelin throw. Each call to ModifyWeaponSharedData
 * rewrites the weapon data, giving both attack slots this instance's attack along with pierce and
 * poison damage, ore damage, a tool tier and the current eitr cost. Execute plays a throttled
 * whoosh sound, and Update counts the throttle down. OnProjectileHitEnemy may refund one energy
 * point per enemy hit. The damage and the ore damage share one level-scaled base value.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using System;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityPoisonJavelin : DemigodAbility
    {
        private static ConfigEntry<int> AbilityEitrCost;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> BaseDamagePerLevel;
        /// <summary>
        /// The percentage of the doubled base damage that is dealt as pickaxe damage to ores; 0
        /// turns off mining damage.
        /// </summary>
        private static ConfigEntry<int> DamageModifierToOres;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<int> InfusedAbilityEitrCostReduction;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityEitrCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEitrCost"), 15,
                new ConfigDescription("Determines the amount of eitr required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 5.0f,
                new ConfigDescription("Damage, per type (pierce, poison), at demigod skill level zero.",
                new AcceptableValueRange<float>(0.0f, 500.0f), Configs.IsAdminOnlyAndAdvanced));

            BaseDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("BaseDamagePerLevel"), 0.95f,
                new ConfigDescription("Damage, per type (pierce, poison), per demigod skill level.",
                new AcceptableValueRange<float>(0.0f, 10.0f), Configs.IsAdminOnlyAndAdvanced));

            DamageModifierToOres = config.Bind(category, Configs.GenerateConfigKey("DamageModifierToOres", "%"), 100,
                new ConfigDescription("Amount, as a percentage, of the damage additionally caused to ores.\n" +
                    "The javelin uses tool tier 1 (raised by Infused Earthbreaker), which in vanilla mines the same rocks and ores as tier 0: stone, copper, tin and muddy scrap piles.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 30,
                new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever the ability hits an enemy.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            InfusedAbilityEitrCostReduction = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityEitrCostReduction"), 5,
                new ConfigDescription("Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
        }

        private Attack attack;
        /// <summary>
        /// Counts down in Update. Execute plays the whoosh only when it has reached zero, so rapid
        /// casts produce at most one sound every half second.
        /// </summary>
        private float sfxTimer = 0.0f;

        public AbilityPoisonJavelin(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityPoisonJavelin(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            // Each instance works on its own clone of the cached attack, and
            // ModifyWeaponSharedData writes the eitr cost into it.
            attack = Cache.PoisonJavelinAttack.Clone();
        }

        public override string GetTooltip()
        {
            // Doubled because the damage is applied once as pierce and once as poison. At skill
            // level 20 the base is 5 + 0.95 × 20 = 24, shown as 48 before the modifier.
            return Helper.SafeFormat(base.GetTooltip(), new object[]
            {
                BaseDamage.Value * Helper.GetDamageModifier(Owner) * 2,
                BaseDamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2,
                EnergyRegenerationChance.Value
            });
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), new object[]
            {
                InfusedAbilityEitrCostReduction.Value
            });
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), new object[]
            {
                (GetDamage() * 2.0f).ToString("0")
            });
        }

        public override void Update(float dt)
        {
            if (sfxTimer > 0.0f)
                sfxTimer -= dt;

            base.Update(dt);
        }
        
        public override void Execute()
        {
            if (sfxTimer <= 0.0f)
            {
                Helper.SpawnGameObject(Helper.GetSFXGameObject(Resources.SfxWoosh1), Owner.transform.position, Quaternion.identity);
                sfxTimer = 0.5f;
            }

            base.Execute();
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            modifiedData.m_attack = attack;
            modifiedData.m_secondaryAttack = attack;
            modifiedData.m_backstabBonus = 4.0f;
            // Ore damage comes from the unmodified base value rather than from GetDamage, so the
            // general damage modifier does not apply to mining.
            modifiedData.m_damages = new HitData.DamageTypes { m_pierce = GetDamage(), m_poison = GetDamage(), m_pickaxe = GetDamageToOres() };
            // Tier 1, plus any bonus from the infused earthbreaker attribute.
            short toolTier = 1;
            if (Helper.TryGetDemigodAttribute<AttributeInfusedEarthbreaker>(Owner, out var earthbreaker))
                toolTier += earthbreaker.GetBonusToolTier();
            modifiedData.m_toolTier = toolTier;
            modifiedData.m_skillType = Skills.SkillType.None;
            // The eitr cost is refreshed on every call, so infusing abilities lowers it the next
            // time the weapon data is rebuilt.
            attack.m_attackEitr = GetAbilityEitrCost();
        }

        public void OnProjectileHitEnemy()
        {
            // The zero check matters because Random.Range can return exactly 0, which would pass
            // the comparison even at 0%. No energy is refunded while a draining ability is active.
            if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) &&
                UnityEngine.Random.Range(0.0f, 1.0f) <= EnergyRegenerationChance.Value / 100.0f)
                Demigod.DemigodStatusEffect.AddEnergy(1);
        }

        private float GetBaseDamage(float skillLevel)
        {
            return BaseDamage.Value + BaseDamagePerLevel.Value * skillLevel;
        }

        public float GetDamage(float skillLevel)
        {
            return GetBaseDamage(skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetDamageToOres(float skillLevel)
        {
            // At 100% and skill level 20 this gives 1.0 × 2 × 24 = 48, times the resource
            // modifier.
            return DamageModifierToOres.Value / 100.0f * 2.0f * Configs.GetSpecialDamageToResourcesModifier() * GetBaseDamage(skillLevel);
        }

        public float GetDamageToOres()
        {
            return GetDamageToOres(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public int GetAbilityEitrCost(bool infusedAbilities)
        {
            // Infused casts subtract the reduction, which by default gives 15 - 5 = 10. The result
            // is clamped at 0 when the reduction exceeds the cost.
            return Math.Max(infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value, 0);
        }

        public int GetAbilityEitrCost()
        {
            return GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
        }
    }
}
