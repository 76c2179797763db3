/*
 * Strikes one enemy under the crosshair with equal fire and spirit damage that grows with the
 * demigod skill level, for an eitr cost that infusion lowers. CanExecute refreshes the cost, picks
 * the target and stores it in targetCharacter. Execute then damages that stored character, may
 * refund one energy point, and spawns the strike effect, which Update keeps moving onto the
 * target. The tooltips reuse the same damage and cost formulas and double the per-type damage to
 * show the combined total.
 */
using System;
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NorseDemigods.Abilities
{
    public class AbilityHolyStrike : DemigodAbility
    {
        #region Configs

        private static ConfigEntry<int> AbilityEitrCost;
        private static ConfigEntry<int> AbilityRange;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<int> InfusedAbilityEitrCostReduction;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityEitrCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEitrCost"), 20, new ConfigDescription(
                "Determines the amount of eitr required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));

            AbilityRange = config.Bind(category, Configs.GenerateConfigKey("AbilityRange"), 20, new ConfigDescription(
                "Determines how far away the ability can be cast.",
                new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 2.5f, new ConfigDescription(
                "Damage, per type (fire, spirit), at demigod skill level zero.",
                new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel"), 0.725f, new ConfigDescription(
                "Damage, per type (fire, spirit), per demigod skill level.",
                new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 30, new ConfigDescription(
                "Determines the chance, as a percentage, of regenerating one energy point every time the ability causes damage to enemies.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            InfusedAbilityEitrCostReduction = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityEitrCostReduction"), 5, new ConfigDescription(
                "Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion

        #region Constants

        private const string AttackAnimTrigger = "knife_stab2";

        #endregion

        /// <summary>
        /// Assigned by CanExecute before the enemy check, then read by Execute for the hit and by
        /// Update to place the effect.
        /// </summary>
        private Character targetCharacter;
        /// <summary>
        /// Most recent strike effect, kept so Update can move it along with the target.
        /// </summary>
        private GameObject fxHolyStrike;

        public AbilityHolyStrike(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        public AbilityHolyStrike(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            // Starts at the unreduced setting; each CanExecute call replaces it with the current,
            // possibly infused, cost.
            EitrCost = AbilityEitrCost.Value;
        }

        public override string GetTooltip()
        {
            // Both damage figures are doubled because the strike applies them once as fire and
            // once as spirit; with a damage modifier of 1 the defaults show 5 base and 1.45 per
            // level.
            return Helper.SafeFormat(base.GetTooltip(),
                BaseDamage.Value * Helper.GetDamageModifier(Owner) * 2,
                DamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2,
                EnergyRegenerationChance.Value);
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityEitrCostReduction.Value);
        }

        public override string GetStatusTooltip()
        {
            // Combined current damage, for example skill 20 gives 17 per type, shown as 34.
            return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamage() * 2).ToString("0"));
        }

        public override void Update(float dt)
        {
            // Moves the effect onto the target each frame while both still exist.
            if (fxHolyStrike != null && targetCharacter != null)
            {
                fxHolyStrike.transform.position = targetCharacter.transform.position;
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Refreshed on every check so that the cost follows the current infusion state, for
            // example 20 minus 5 gives 15 with default settings once infused.
            EitrCost = GetAbilityEitrCost();

            // A target qualifies when the player isn't busy, a crosshair hit within AbilityRange
            // (searching characters with radius 0.5) has a collider, that collider resolves to an
            // object with a Character, and that character is hostile to the owner; only then do
            // the base checks run.
            if (!Helper.IsPlayerBusy(Owner, true, true, true) && Helper.FindCrosshairTarget(Owner, AbilityRange.Value, out var hit, radiusCharacters: 0.5f) && hit.Collider != null)
            {
                var target = Projectile.FindHitObject(hit.Collider);
                if (target != null)
                {
                    targetCharacter = target.GetComponent<Character>();
                    if (targetCharacter != null && Helper.AreCharactersEnemies(Owner, targetCharacter))
                    {
                        return base.CanExecute(showMessage);
                    }
                }
            }

            return false;
        }

        public override void Execute()
        {
            if (targetCharacter != null) // Sanity check
            {
                // Create the hitdata and damage the enemy
                var data = new HitData
                {
                    m_point = targetCharacter.GetCenterPoint(),
                    m_dir = (targetCharacter.GetCenterPoint() - Owner.GetCenterPoint()).normalized,
                    m_backstabBonus = 4f,
                    m_damage = new HitData.DamageTypes
                    {
                        m_fire = GetDamage(),
                        m_spirit = GetDamage()
                    }
                };
                data.SetAttacker(Owner);

                targetCharacter.Damage(data);

                // Regenerate energy
                if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f)
                {
                    // Energy comes back only when the chance is above zero, no draining ability is
                    // active, and the roll is at or below the chance over 100 (0.3 by default).
                    Demigod.DemigodStatusEffect.AddEnergy(1);
                }

                // Holy Strike Animation and Aura/VFX/SFX
                Owner.FaceLookDirection();
                Helper.TriggerAnim(Owner, AttackAnimTrigger);

                // Spawned at the target's transform position rather than its centre point.
                fxHolyStrike = Helper.SpawnGameObject(Resources.FxHolyStrike, targetCharacter.transform.position, Quaternion.identity);
                Helper.DestroyFx(fxHolyStrike);

                for (var i = 0; i < 2; i++)
                {
                    Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxHolyAura, Random.Range(0.5f, 0.75f));
                }

                Helper.PlaySoundEffect(Resources.SfxHolyStrike, fxHolyStrike.transform.position);

                // Shake effect
                GameCamera.instance.AddShake(Owner.transform.position, 25f, 1f);

                // Base execute method
                base.Execute();
            }
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // Makes the weapon's secondary attack use the same stab animation as the cast.
            modifiedData.m_secondaryAttack.m_attackAnimation = AttackAnimTrigger;
        }

        /// <summary>
        /// Damage per type is (base + per-level × skill) × owner damage modifier; with the defaults
        /// and a modifier of 1, skill 40 gives 2.5 + 29 = 31.5.
        /// </summary>
        public float GetDamage(float skillLevel)
        {
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public int GetAbilityEitrCost(bool infusedAbilities)
        {
            // Infusion subtracts the reduction, clamped at zero, so a reduction larger than the
            // cost makes the cast free instead of negative.
            return Math.Max(infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value, 0);
        }

        public int GetAbilityEitrCost()
        {
            return GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
        }
    }
}
