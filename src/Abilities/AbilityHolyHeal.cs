/*
 * A heal with a cooldown and an energy cost. It targets an injured, non-hostile player under the
 * crosshair within range, and falls back to the caster when the caster is injured. The amount
 * scales linearly with the caster's demigod skill, from the base-level value at skill 0 to the
 * max-level value at skill 100. Infusion swaps in the infused cooldown in CanExecute and makes
 * each heal also remove burning and poison. base.Execute is called only when a heal actually
 * happened.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;
using static NorseDemigods.Configs;

namespace NorseDemigods.Abilities
{
    public class AbilityHolyHeal : DemigodAbility
    {
        static ConfigEntry<int> AbilityCooldown;
        static ConfigEntry<int> AbilityEnergyCost;
        static ConfigEntry<int> AbilityRange;
        static ConfigEntry<int> HealAmountAtBaseLevel;
        static ConfigEntry<int> HealAmountAtMaxLevel;
        static ConfigEntry<int> InfusedAbilityCooldown;
        
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, GenerateConfigKey(nameof(AbilityCooldown), "seconds"), 45,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600), IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, GenerateConfigKey(nameof(AbilityEnergyCost)), 2,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 20), IsAdminOnlyAndAdvanced));
            AbilityRange = config.Bind(category, GenerateConfigKey(nameof(AbilityRange)), 25,
                new ConfigDescription("Determines how far away the ability can be cast.",
                    new AcceptableValueRange<int>(1, 50), IsAdminOnlyAndAdvanced));
            HealAmountAtBaseLevel = config.Bind(category, GenerateConfigKey(nameof(HealAmountAtBaseLevel)), 50,
                new ConfigDescription("Determines the healing amount at demigod skill level zero.",
                    new AcceptableValueRange<int>(0, 500), IsAdminOnlyAndAdvanced));
            HealAmountAtMaxLevel = config.Bind(category, GenerateConfigKey(nameof(HealAmountAtMaxLevel)), 300,
                new ConfigDescription("Determines the healing amount at the maximum demigod skill level.",
                    new AcceptableValueRange<int>(0, 500), IsAdminOnlyAndAdvanced));
            InfusedAbilityCooldown = config.Bind(category, GenerateConfigKey(nameof(InfusedAbilityCooldown), "seconds"), 30,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again. Overrides the default ability cooldown. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 600), IsAdminOnlyAndAdvanced));
        }

        public AbilityHolyHeal(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityHolyHeal(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            this.Icon = Resources.IconAbilityHolyHeal;
            // Cooldown and energy cost are read from config when the ability is built, and
            // CanExecute may replace the cooldown later.
            this.Cooldown = AbilityCooldown.Value;
            this.EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(),
                                     HealAmountAtBaseLevel.Value * Helper.GetHealingModifier(Owner),
                                     HealAmountAtMaxLevel.Value * Helper.GetHealingModifier(Owner));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityCooldown.Value);
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetHealingAmount().ToString("0"));
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, true, true)) return false;
            // Once abilities are infused, Cooldown is replaced with the infused value. No code in
            // this class sets it back to AbilityCooldown.
            if (this.Cooldown != InfusedAbilityCooldown.Value && Helper.AreAbilitiesInfused(Owner))
            {
                this.Cooldown = InfusedAbilityCooldown.Value;
            }
            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            bool didExecute = false;
            Helper.HitInfo targetInfo;
            // The target must be found within AbilityRange and must have a collider before the hit
            // object is looked up.
            if (Helper.FindCrosshairTarget(Owner, AbilityRange.Value, out targetInfo, 0.2f, 0.5f) && targetInfo.Collider != null)
            {
                GameObject gameObject = Projectile.FindHitObject(targetInfo.Collider);
                if (gameObject != null)
                {
                    Character componentInParent = gameObject.GetComponent<Character>();
                    // Only players qualify, and only when below max health and not hostile to the
                    // caster. A full-health ally is skipped, and the caster is considered instead.
                    if (componentInParent != null && componentInParent is Player && componentInParent.GetHealth() < componentInParent.GetMaxHealth() && !Helper.AreCharactersEnemies(Owner, componentInParent))
                    {
                        HealTarget(componentInParent);
                        didExecute = true;
                    }
                }
            }

            // The caster is healed only when no other player was healed and the caster is missing
            // health. If neither case applies, nothing happens and base.Execute is not called.
            if (!didExecute && Owner.GetHealth() < Owner.GetMaxHealth())
            {
                HealTarget(Owner);
                didExecute = true;
            }

            if (didExecute)
                base.Execute();
        }

        public float GetHealingAmount(float skillLevel)
        {
            // Linear interpolation over skill 0–100. Example: 50 base, 300 max and skill 50 give
            // 50 + 250 × 0.5 = 175, times the owner's healing modifier.
            return (HealAmountAtBaseLevel.Value + (HealAmountAtMaxLevel.Value - HealAmountAtBaseLevel.Value) * (skillLevel / 100f)) * Helper.GetHealingModifier(Owner);
        }

        public float GetHealingAmount()
        {
            return GetHealingAmount(this.Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        private void HealTarget(Character target)
        {
            // The amount always comes from the caster's skill and modifier, whichever character is
            // healed.
            target.Heal(GetHealingAmount());

            if (Helper.AreAbilitiesInfused(Owner))
            {
                // When infused, burning and poison are each removed only if present.
                if (target.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectBurning))
                {
                    target.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectBurning);
                }
                if (target.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison))
                {
                    target.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectPoison);
                }
            }

            // The effect is spawned at the target with a −90° X rotation and parented to the
            // target so it follows it, and then it is handed to DestroyFx.
            GameObject gameObject = Helper.SpawnGameObject(Resources.FxHolyHealing, target.transform.position, Quaternion.Euler(-90, 0, 0));
            gameObject.transform.SetParent(target.transform);

            Helper.DestroyFx(gameObject, false, false);
            Helper.PlaySoundEffect(Resources.SfxHolyHeal, target.gameObject.transform);
            // A second sound is spawned by prefab name at the caster's center, in addition to the
            // one played on the target.
            Helper.SpawnGameObject("sfx_dverger_heal_finish", this.Owner.GetCenterPoint(), Quaternion.identity);

            // The aura effects and the facing change happen only when healing another player,
            // while the cheer emote below plays for every heal.
            if (target != Owner)
            {
                for (int i = 0; i < 2; i++)
                {
                    this.Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxHolyAura, UnityEngine.Random.Range(0.5f, 0.75f));
                }
                Owner.FaceLookDirection();
            }
            this.Owner.StartEmote("cheer", true);
        }
    }
}
