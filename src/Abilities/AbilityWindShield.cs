/*
 * Grants a timed healing shield status effect. When abilities are infused and the crosshair finds
 * a friendly player within range, that player is shielded by sending the
 * NorseDemigods-ApplyWindShield RPC, whose arguments match RPC_ApplyWindShield. In every other
 * case the caster shields themself. Both paths refuse to stack, so a target that already has the
 * effect keeps it unchanged. The healing amount is interpolated between the base-level and
 * max-level settings by demigod skill level and scaled by the owner's healing modifier.
 */
using BepInEx.Configuration;
using NorseDemigods.StatusEffects;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityWindShield : DemigodAbility
    {
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AbilityRange;
        private static ConfigEntry<int> HealAmountAtBaseLevel;
        private static ConfigEntry<int> HealAmountAtMaxLevel;
        private static ConfigEntry<int> ShieldDuration;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityCooldown), "seconds"), 25, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityEnergyCost)), 2, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            // Maximum crosshair distance, from 1 to 50 units, used only when abilities are
            // infused.
            AbilityRange = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityRange)), 25, new ConfigDescription("Determines how far away the ability can be cast.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
            // The base and max healing settings bound the linear scale in GetHealingAmount; the
            // defaults give 2 at level 0 and 7 at level 100.
            HealAmountAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(HealAmountAtBaseLevel), "/s"), 2, new ConfigDescription("Determines the healing amount per second at demigod skill level zero.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            HealAmountAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey(nameof(HealAmountAtMaxLevel), "/s"), 7, new ConfigDescription("Determines the healing amount per second at the maximum demigod skill level.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            ShieldDuration = config.Bind(category, Configs.GenerateConfigKey(nameof(ShieldDuration), "seconds"), 10, new ConfigDescription("Determines the time, in seconds, that the shield will last.", new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
        }
        /// <summary>
        /// Leaves Icon, Cooldown and EnergyCost unset; only the player constructor fills them.
        /// </summary>
        public AbilityWindShield(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        public AbilityWindShield(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityWindShield;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            // Fills the template with the duration and with the base and max healing, both scaled
            // by the owner's healing modifier.
            return Helper.SafeFormat(base.GetTooltip(), ShieldDuration.Value, (HealAmountAtBaseLevel.Value * Helper.GetHealingModifier(Owner)), (HealAmountAtMaxLevel.Value * Helper.GetHealingModifier(Owner)));
        }
        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), (GetHealingAmount().ToString("0")));
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Busy players cannot cast; unlike the two attack abilities, sitting is not checked
            // here.
            if (Helper.IsPlayerBusy(Owner, true, true, true)) return false;
            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            bool success;
            // Targeting another player needs infusion, a crosshair hit within range and a
            // collider; any failure falls back to the caster.
            if (Helper.AreAbilitiesInfused(Owner) && Helper.FindCrosshairTarget(Owner, AbilityRange.Value, out Helper.HitInfo hitInfo, 0.2f, 0.5f) && hitInfo.Collider != null)
            {
                GameObject hitObject = Projectile.FindHitObject(hitInfo.Collider);
                if (hitObject != null)
                {
                    Character character = hitObject.GetComponent<Character>();
                    // Only non-enemy players qualify; creatures and enemies under the crosshair
                    // leave the shield on the caster.
                    if (character != null && character is Player && !Helper.AreCharactersEnemies(Owner, character))
                    {
                        success = ApplyShield(character);
                    }
                    else
                    {
                        success = ApplyShield(Owner);
                    }
                }
                else
                {
                    success = ApplyShield(Owner);
                }
            }
            else
            {
                success = ApplyShield(Owner);
            }
            
            // base.Execute runs only on success, so casting on oneself while already shielded
            // never reaches it.
            if (success)
            {
                base.Execute();
            }
        }

        private bool ApplyShield(Character target)
        {
            // Another player's status effects live on their own client: the shield is handed to it.
            if (target != Owner)
            {
                // Returns true without knowing whether the receiving side applied the shield, so
                // base.Execute runs even if that player already has one.
                target.m_nview.InvokeRPC("NorseDemigods-ApplyWindShield", target.GetZDOID(), (float)ShieldDuration.Value, GetHealingAmount());
                return true;
            }
            // An existing shield is left untouched and its timer is not refreshed; the false
            // result stops base.Execute.
            if (!TryGetWindShieldStatusEffect(target, out StatusEffects.SE_WindShield statusEffect))
            {
                statusEffect = (SE_WindShield) target.GetSEMan().AddStatusEffect(ScriptableObject.CreateInstance<SE_WindShield>());
                statusEffect.Setup(target, ShieldDuration.Value, GetHealingAmount());
                return true;
            }
            return false;
        }

        public static bool TryGetWindShieldStatusEffect(Character character, out StatusEffects.SE_WindShield windShieldStatusEffect)
        {
            // A null hash makes the lookup report no shield without querying the status effect
            // manager.
            if (StatusEffects.SE_WindShield.StatusEffectHash != null && character.GetSEMan().HaveStatusEffect(StatusEffects.SE_WindShield.StatusEffectHash.Value))
            {
                windShieldStatusEffect = (StatusEffects.SE_WindShield)character.GetSEMan().GetStatusEffect(StatusEffects.SE_WindShield.StatusEffectHash.Value);
                return true;
            }

            windShieldStatusEffect = null;
            return false;
        }

        /// <summary>
        /// Looks the character up by its network id; nothing happens if it is not loaded here, has
        /// no Character, or already has a shield.
        /// </summary>
        public static void RPC_ApplyWindShield(long sender, ZDOID characterId, float duration, float healthRegenerationPerTick)
        {
            GameObject characterObj = ZNetScene.instance.FindInstance(characterId);

            if (characterObj != null && characterObj.TryGetComponent(out Character character) && !TryGetWindShieldStatusEffect(character, out _))
            {
                var statusEffect = (SE_WindShield)character.GetSEMan().AddStatusEffect(ScriptableObject.CreateInstance<SE_WindShield>());
                statusEffect.Setup(character, duration, healthRegenerationPerTick);
            }
        }

        #region accessors
        /// <summary>
        /// Linear from the base value at level 0 to the max value at level 100, e.g. level 50 gives
        /// 2 + (7 - 2) * 0.5 = 4.5 before the healing modifier.
        /// </summary>
        public float GetHealingAmount(float skillLevel) { return (HealAmountAtBaseLevel.Value + ((HealAmountAtMaxLevel.Value - HealAmountAtBaseLevel.Value) * (skillLevel / 100))) * Helper.GetHealingModifier(Owner); }
        /// <summary>
        /// Uses the caster's demigod skill, so a shield given to another player heals according to
        /// the caster's level.
        /// </summary>
        public float GetHealingAmount() { return GetHealingAmount(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod)); }
        #endregion
    }
}
