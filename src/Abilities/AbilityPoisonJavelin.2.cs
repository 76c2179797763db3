/*
 * Turns the owner's weapon into a javelin throw. ModifyWeaponSharedData assigns a per-instance
 * Attack to both attack slots and replaces damage, backstab bonus, tool tier and skill type. It
 * also sets the attack's eitr cost. Damage grows with demigod skill level and is given equally as
 * pierce and poison, which is why the tooltips show twice the per-type value. Execute plays a
 * throw sound at most once every half second via sfxTimer, which Update counts down.
 * OnProjectileHitEnemy may refund one energy point when a throw lands.
 */
using NorseDemigods.Attributes;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityPoisonJavelin : DemigodAbility
    {
        // Configuration variables

        private static BepInEx.Configuration.ConfigEntry<int> AbilityEitrCost;
        /// <summary>
        /// Damage per type, so the total at level zero is twice this value. The tooltips apply the
        /// × 2.
        /// </summary>
        private static BepInEx.Configuration.ConfigEntry<float> BaseDamage;
        private static BepInEx.Configuration.ConfigEntry<float> BaseDamagePerLevel;
        private static BepInEx.Configuration.ConfigEntry<int> DamageModifierToOres;
        /// <summary>
        /// Compared against a uniform roll in 0 to 1. The default of 30 succeeds when the roll is
        /// at most 0.3.
        /// </summary>
        private static BepInEx.Configuration.ConfigEntry<int> EnergyRegenerationChance;

        // Infused Config variables

        private static BepInEx.Configuration.ConfigEntry<int> InfusedAbilityEitrCostReduction;

        // Local variables

        private Attack attack;
        /// <summary>
        /// Throttles the throw sound. While it is positive, Execute skips the sound.
        /// </summary>
        private float sfxTimer;

        // Configuration Setup

        private static void SetupConfigs(BepInEx.Configuration.ConfigFile config, string category)
        {
            AbilityEitrCost = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(AbilityEitrCost)),
                15,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the amount of eitr required and consumed in order to cast the ability.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 200),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            BaseDamage = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(BaseDamage)),
                5f,
                new BepInEx.Configuration.ConfigDescription(
                    "Damage, per type (pierce, poison), at demigod skill level zero.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 500f),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            BaseDamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(BaseDamagePerLevel)),
                0.95f,
                new BepInEx.Configuration.ConfigDescription(
                    "Damage, per type (pierce, poison), per demigod skill level.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            // Feeds GetDamageToOres. At level 0 with 100%, the result is 1 × 2 × resource modifier
            // × 5 = 10 × resource modifier.
            DamageModifierToOres = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(DamageModifierToOres), "%"),
                100,
                new BepInEx.Configuration.ConfigDescription(
                    "Amount, as a percentage, of the damage additionally caused to ores (only tier 0 - rocks and copper).",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 500),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            EnergyRegenerationChance = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(EnergyRegenerationChance), "%"),
                30,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the chance, as a percentage, of regenerating one energy point whenever the ability hits an enemy.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced)
                );

            // Subtracted from AbilityEitrCost when infused, and the result is floored at zero.
            // With the defaults, 15 − 5 = 10.
            InfusedAbilityEitrCostReduction = config.Bind(
                category,
                Configs.GenerateConfigKey(nameof(InfusedAbilityEitrCostReduction)),
                5,
                new BepInEx.Configuration.ConfigDescription(
                    "Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.",
                    new BepInEx.Configuration.AcceptableValueRange<int>(0, 200),
                    Configs.IsAdminOnlyAndAdvanced)
                );
        }

        public AbilityPoisonJavelin(AbilityParametersStruct abilityInfo)
            : base(abilityInfo)
        {
        }

        public AbilityPoisonJavelin(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            // Cloned once per instance. ModifyWeaponSharedData puts this same object into both
            // attack slots and sets its eitr cost.
            this.attack = Cache.PoisonJavelinAttack.Clone();
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(
                base.GetTooltip(),
                BaseDamage.Value * Helper.GetDamageModifier(this.Owner) * 2f,
                BaseDamagePerLevel.Value * Helper.GetDamageModifier(this.Owner) * 2f,
                EnergyRegenerationChance.Value);
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(
                base.GetInfusedTooltip(),
                InfusedAbilityEitrCostReduction.Value);
        }

        public override string GetStatusTooltip()
        {
            // Per-type damage doubled to give the pierce plus poison total, rounded to a whole
            // number.
            return Helper.SafeFormat(base.GetStatusTooltip(), (this.GetDamage() * 2f).ToString("0"));
        }

        public override void Update(float dt)
        {
            if (sfxTimer > 0.0f)
            {
                sfxTimer -= dt;
            }

            base.Update(dt);
        }

        public override void Execute()
        {
            // Rapid casts within 0.5 seconds of each other reuse one sound instead of stacking
            // them.
            if (sfxTimer <= 0)
            {
                Helper.SpawnGameObject(Helper.GetSFXGameObject(Resources.SfxWoosh1), this.Owner.transform.position, Quaternion.identity);
                sfxTimer = 0.5f;
            }

            base.Execute();
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // Primary and secondary attacks are the same object, so the eitr cost set below
            // applies to both.
            modifiedData.m_attack = this.attack;
            modifiedData.m_secondaryAttack = this.attack;
            modifiedData.m_backstabBonus = 4.0f;
            // A new DamageTypes replaces all of the original weapon damage, leaving only pierce,
            // poison and pickaxe.
            modifiedData.m_damages = new HitData.DamageTypes
            {
                m_pierce = this.GetDamage(),
                m_poison = this.GetDamage(),
                m_pickaxe = this.GetDamageToOres()
            };

            // The base tool tier is 1, raised by the earthbreaker attribute's bonus when the owner
            // has it.
            short toolTier = 1;

            if (Helper.TryGetDemigodAttribute(this.Owner, out AttributeInfusedEarthbreaker earthbreakerAttribute))
            {
                toolTier += earthbreakerAttribute.GetBonusToolTier();
            }

            modifiedData.m_toolTier = toolTier;
            modifiedData.m_skillType = Skills.SkillType.None;
            // Recomputed on every call, so gaining or losing infusion changes the cost the next
            // time weapon data is modified.
            this.attack.m_attackEitr = this.GetAbilityEitrCost();
        }

        public void OnProjectileHitEnemy()
        {
            // No roll happens while a draining ability is active. Short-circuit order means
            // Random.Range is only called after the other checks pass.
            if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(this.Demigod) && Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f)
            {
                this.Demigod.DemigodStatusEffect.AddEnergy(1);
            }
        }

        // Getters

        private float GetBaseDamage(float skillLevel)
        {
            // The unscaled damage shared by GetDamage and GetDamageToOres. Ore damage is therefore
            // not multiplied by the owner's damage modifier.
            return BaseDamage.Value + BaseDamagePerLevel.Value * skillLevel;
        }

        public float GetDamage(float skillLevel)
        {
            return this.GetBaseDamage(skillLevel) * Helper.GetDamageModifier(this.Owner);
        }

        public float GetDamage()
        {
            return this.GetDamage(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetDamageToOres(float skillLevel)
        {
            // Worked example: level 10 at 100% gives 1 × 2 × resource modifier × (5 + 9.5) = 29 ×
            // resource modifier.
            return (float)DamageModifierToOres.Value / 100f * 2f * Configs.GetSpecialDamageToResourcesModifier() * this.GetBaseDamage(skillLevel);
        }

        public float GetDamageToOres()
        {
            return this.GetDamageToOres(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public int GetAbilityEitrCost(bool infusedAbilities)
        {
            // Clamped at zero, so a reduction larger than the cost gives a free cast rather than a
            // negative cost.
            return System.Math.Max(infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value, 0);
        }

        public int GetAbilityEitrCost()
        {
            return this.GetAbilityEitrCost(Helper.AreAbilitiesInfused(this.Owner));
        }
    }
}
