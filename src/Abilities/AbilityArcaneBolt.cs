/*
 * Turns the owner's weapon into an arcane projectile attack with blunt damage, an eitr cost and a
 * chance to refund energy on hits. SetupConfigs binds static settings that every instance reads.
 * ModifyWeaponSharedData installs the instance's attack and updates it, and OnProjectileHitEnemy
 * is the hit callback. Damage and eitr cost are recomputed from the owner's current skill level
 * and infusion state on each call.
 */
using BepInEx.Configuration;
using System;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityArcaneBolt : DemigodAbility
    {
        // Admin
        private static ConfigEntry<Int32> AbilityEitrCost;
        private static ConfigEntry<Int32> AoeDamageRadius;
        private static ConfigEntry<Single> BaseDamage;
        private static ConfigEntry<Single> DamagePerLevel;
        private static ConfigEntry<Int32> EnergyRegenerationChance;
        private static ConfigEntry<Int32> InfusedAbilityEitrCostReduction;

        // Calculated
        private readonly Attack attack;

        public AbilityArcaneBolt(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        public AbilityArcaneBolt(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            attack = Cache.ArcaneBoltAttack.Clone();
        }

        /// <summary>
        /// Binds each tunable under the given category. The fields are static, so every instance
        /// reads the same live values within the ranges (eitr 0–200, radius 1–10).
        /// </summary>
        private static void SetupConfigs(ConfigFile config, String category)
        {
            AbilityEitrCost = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityEitrCost"), 20,
                new ConfigDescription("Determines the amount of eitr required and consumed in order to cast the ability.",
                    new AcceptableValueRange<Int32>(0, 200), Configs.IsAdminOnlyAndAdvanced));

            AoeDamageRadius = config.Bind(
                category,
                Configs.GenerateConfigKey("AoeDamageRadius"), 2,
                new ConfigDescription("Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.",
                new AcceptableValueRange<Int32>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(
                category,
                Configs.GenerateConfigKey("BaseDamage"), 5f,
                new ConfigDescription("Blunt damage at demigod skill level zero.",
                    new AcceptableValueRange<Single>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey("DamagePerLevel"), 0.7f,
                new ConfigDescription("Blunt damage per demigod skill level.",
                    new AcceptableValueRange<Single>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            EnergyRegenerationChance = config.Bind(
                category,
                Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 15,
                new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever the ability hits an enemy.",
                new AcceptableValueRange<Int32>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            InfusedAbilityEitrCostReduction = config.Bind(
                category,
                Configs.GenerateConfigKey("InfusedAbilityEitrCostReduction"), 5,
                new ConfigDescription("Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.",
                new AcceptableValueRange<Int32>(0, 200), Configs.IsAdminOnlyAndAdvanced));
        }

        /// <summary>
        /// Base and per-level damage are shown already scaled by the owner's damage modifier; the
        /// energy chance is the raw percentage.
        /// </summary>
        public override String GetTooltip() => Helper.SafeFormat(base.GetTooltip(),
            BaseDamage.Value * Helper.GetDamageModifier(Owner),
            DamagePerLevel.Value * Helper.GetDamageModifier(Owner),
            EnergyRegenerationChance.Value
        );

        public override String GetInfusedTooltip() => Helper.SafeFormat(base.GetInfusedTooltip(),
            InfusedAbilityEitrCostReduction.Value
        );

        public override String GetStatusTooltip() => Helper.SafeFormat(base.GetStatusTooltip(),
            GetDamage().ToString("0")
        );

        public override void Execute()
        {
            // Add shadow aura fx
            for (var i = 0; i < 2; i++)
            {
                // Each aura gets its own random value between 0.5 and 0.75.
                Owner.gameObject.AddComponent<Controllers.AuraEffect>().CreateAuraEffect(Resources.FxShadowAura, UnityEngine.Random.Range(0.5f, 0.75f));
            }
            Helper.PlaySoundEffect(Resources.SfxLaser, Owner.transform.position);

            base.Execute();
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // The same attack object fills both slots, so the animation and eitr edits made later
            // in this method also reach modifiedData.
            modifiedData.m_attack = attack;
            modifiedData.m_secondaryAttack = attack;

            // Replaces all weapon damage with blunt damage only. With default values, skill 50 and
            // a modifier of 1, this gives 5 + 0.7 * 50 = 40.
            modifiedData.m_damages = new HitData.DamageTypes
            {
                m_blunt = GetDamage()
            };

            modifiedData.m_skillType = Skills.SkillType.None;

            // With the titan arms attribute, the bolt uses the owner's unarmed attack animation.
            if (Helper.TryGetDemigodAttribute<Attributes.AttributeTitanArms>(Owner, out _))
            {
                attack.m_attackAnimation = Owner.m_unarmedWeapon.m_itemData.m_shared.m_attack.m_attackAnimation;
            }

            // Eitr
            attack.m_attackEitr = GetAbilityEitrCost();
        }

        public void OnProjectileHitEnemy()
        {
            // The chance must be above zero because Random.Range(0f, 1f) can return 0, which would
            // pass the <= test. No energy is refunded while a draining ability is active.
            if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod))
            {
                if (UnityEngine.Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f)
                {
                    Demigod.DemigodStatusEffect.AddEnergy(1);
                }
            }
            // Noise is added on every hit, whether or not energy was gained.
            Owner.AddNoise(40);
        }

        public static Int32 GetAoeDamageRadius() => AoeDamageRadius.Value;

        public Single GetDamage(Single skillLevel) => (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);

        public Single GetDamage() => GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));

        /// <summary>
        /// Infusion subtracts the reduction and clamps at zero: 20 - 5 = 15 by default, while a
        /// reduction of 30 gives max(-10, 0) = 0.
        /// </summary>
        public Int32 GetAbilityEitrCost(Boolean infusedAbilities) => Math.Max(infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value, 0);

        public Int32 GetAbilityEitrCost() => GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
    }
}
