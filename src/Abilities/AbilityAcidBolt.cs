/*
 * Turns the player's weapon into an acid bolt caster. ModifyWeaponSharedData overwrites the
 * weapon's attacks, damage, tool tier and skill type with values built from the static config
 * entries, the owner's demigod skill level and damage modifiers. GetDamage feeds GetPoisonDamage,
 * and both feed the weapon data and the status tooltip. The eitr cost is written onto the held
 * attack object each time the weapon data is rebuilt, so a change in infusion shows up on the next
 * rebuild. OnProjectileHitEnemy handles the per-hit energy roll and noise.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using System;
using UnityEngine;
using static NorseDemigods.Configs;

namespace NorseDemigods.Abilities
{
    public class AbilityAcidBolt : DemigodAbility
    {
        /// <summary>
        /// Static entries are shared by every instance and hold values only after SetupConfigs has
        /// bound them.
        /// </summary>
        static ConfigEntry<int> AbilityEitrCost;
        static ConfigEntry<int> AoeDamageRadius;
        static ConfigEntry<float> BaseDamage;
        static ConfigEntry<float> DamagePerLevel;
        static ConfigEntry<int> DamagePoisonFraction;
        static ConfigEntry<int> EnergyRegenerationChance;
        static ConfigEntry<int> InfusedAbilityEitrCostReduction;
        /// <summary>
        /// Set only by the player-bound constructor. It fills both attack slots of the weapon, and
        /// its eitr cost is rewritten on every ModifyWeaponSharedData call.
        /// </summary>
        private readonly Attack attack;
        
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityEitrCost = config.Bind(category, GenerateConfigKey(nameof(AbilityEitrCost)), 15,
                new ConfigDescription("Determines the amount of eitr required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 200), IsAdminOnlyAndAdvanced));
            AoeDamageRadius = config.Bind(category, GenerateConfigKey(nameof(AoeDamageRadius)), 2,
                new ConfigDescription("Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.",
                    new AcceptableValueRange<int>(1, 10), IsAdminOnlyAndAdvanced));
            BaseDamage = config.Bind(category, GenerateConfigKey(nameof(BaseDamage)), 5f,
                new ConfigDescription("True damage at demigod skill level zero.",
                    new AcceptableValueRange<float>(0, 500f), IsAdminOnlyAndAdvanced));
            DamagePerLevel = config.Bind(category, GenerateConfigKey(nameof(DamagePerLevel)), 0.7f,
                new ConfigDescription("True damage per demigod skill level.",
                    new AcceptableValueRange<float>(0, 10f), IsAdminOnlyAndAdvanced));
            // The extra "%" argument goes into the generated key, since the value is read as a
            // percentage and divided by 100 where it is used.
            DamagePoisonFraction = config.Bind(category, GenerateConfigKey(nameof(DamagePoisonFraction), "%"), 20,
                new ConfigDescription("Fraction, as a percentage, of the total damage caused as poison (on top of the true damage, meaning, additional damage).",
                    new AcceptableValueRange<int>(0, 100), IsAdminOnlyAndAdvanced));
            EnergyRegenerationChance = config.Bind(category, GenerateConfigKey(nameof(EnergyRegenerationChance), "%"), 30,
                new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever the ability hits an enemy.",
                    new AcceptableValueRange<int>(0, 100), IsAdminOnlyAndAdvanced));
            InfusedAbilityEitrCostReduction = config.Bind(category, GenerateConfigKey(nameof(InfusedAbilityEitrCostReduction)), 5,
                new ConfigDescription("Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 200), IsAdminOnlyAndAdvanced));
        }

        public AbilityAcidBolt(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityAcidBolt(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            this.attack = Cache.AcidBoltAttack.Clone();
        }

        public override string GetTooltip()
        {
            // Base and per-level damage are scaled by the owner's damage modifier, while the
            // poison percentage uses the parameterless GetDamageModifier, which matches the extra
            // factor inside GetPoisonDamage.
            return Helper.SafeFormat(base.GetTooltip(),
                                     BaseDamage.Value * Helper.GetDamageModifier(Owner),
                                     DamagePerLevel.Value * Helper.GetDamageModifier(Owner),
                                     DamagePoisonFraction.Value * Helper.GetDamageModifier(),
                                     EnergyRegenerationChance.Value);
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityEitrCostReduction.Value);
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage().ToString("0"), GetPoisonDamage().ToString("0"));
        }

        public override void Execute()
        {
            base.Execute();

            // Two aura effects stack on the caster, each with its own random duration between 0.5
            // and 0.75.
            for (int i = 0; i < 2; i++)
            {
                this.Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxPoisonAura, UnityEngine.Random.Range(0.5f, 0.75f));
            }

            Helper.PlaySoundEffect(Resources.SfxWoosh2, Owner.transform.position);
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            modifiedData.m_attack = attack;
            modifiedData.m_secondaryAttack = attack;
            // Only plain and poison damage are set, so every other damage type in the new
            // DamageTypes stays at its default.
            modifiedData.m_damages = new HitData.DamageTypes() { m_damage = GetDamage(), m_poison = GetPoisonDamage() };
            // The tool tier starts at 1 and is raised by the bonus tier of the infused
            // Earthbreaker attribute when the owner has it.
            short toolTier = 1;
            if (Helper.TryGetDemigodAttribute(Owner, out AttributeInfusedEarthbreaker attribute))
            {
                toolTier += attribute.GetBonusToolTier();
            }
            modifiedData.m_toolTier = toolTier;
            modifiedData.m_skillType = Skills.SkillType.None;
            // Recomputed on each call, so the infused reduction applies to the attack once
            // infusion changes.
            attack.m_attackEitr = GetAbilityEitrCost();
        }

        public void OnProjectileHitEnemy()
        {
            // The roll is skipped when the chance is 0 or a draining ability is active. The noise
            // below is added in every case.
            if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(this.Demigod))
            {
                // With a chance of 30 the threshold is 0.3, so a roll of 0.25 grants one energy
                // point and a roll of 0.31 does not.
                if (UnityEngine.Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f)
                {
                    this.Demigod.DemigodStatusEffect.AddEnergy(1);
                }
            }
            Owner.AddNoise(40);
        }

        public static int GetAoeDamageRadius()
        {
            return AbilityAcidBolt.AoeDamageRadius.Value;
        }

        public float GetDamage(float skillLevel)
        {
            // Example: base 5, 0.7 per level, skill 50 and modifier 1 give (5 + 35) × 1 = 40.
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetPoisonDamage()
        {
            // This builds on GetDamage, which already holds the owner modifier, and then
            // multiplies again by the parameterless modifier. With 40 damage, 20% and a modifier
            // of 1, the result is 8.
            return GetDamage() * (DamagePoisonFraction.Value / 100f) * Helper.GetDamageModifier();
        }

        public int GetAbilityEitrCost(bool infusedAbilities)
        {
            // Example: a cost of 15 with a reduction of 5 gives 10 when infused. A reduction
            // larger than the cost would go negative, so the Max below clamps it to 0.
            int cost = infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value;
            return Math.Max(cost, 0);
        }

        public int GetAbilityEitrCost()
        {
            return GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
        }
    }
}
