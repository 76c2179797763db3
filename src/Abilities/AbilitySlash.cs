/*
 * An instant slash attack in front of the player that damages enemies and trees in an area, themed
 * as fire, frost or lightning. Damage comes from the Titan Arms attribute when the owner has it,
 * otherwise from the equipped weapon, and is scaled by the config percentages. Execute looks up
 * that attribute, builds one HitData, applies it in two area passes and heals the owner when
 * infused. GetTooltip and Execute fill the cached attribute field, which the damage getters read,
 * so status values shown before either call use the weapon path.
 */
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using NorseDemigods.Attributes;

namespace NorseDemigods.Abilities
{
    public class AbilitySlash : DemigodAbility
    {
        /// <summary>
        /// Set as the weapon's secondary attack animation by ModifyWeaponSharedData.
        /// </summary>
        public const string SecondaryAttackAnimTrigger = "knife_stab0";

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> DamageModifierToEnemies;
        private static ConfigEntry<int> DamageModifierToTrees;
        private static ConfigEntry<int> InfusedLifeSteal;
        private static ConfigEntry<int> InfusedLifeStealCap;

        /// <summary>
        /// Cast from abilityInfo.Properties in both constructors; its theme picks the icon, the
        /// slash effect and the elemental part of the damage.
        /// </summary>
        public AbilityProperty AbilityProperties; // Necessary because there is no activation method

        /// <summary>
        /// Stays null when the owner has no Titan Arms attribute, so the lookup is retried on every
        /// tooltip and Execute call and the damage getters fall back to the weapon.
        /// </summary>
        private AttributeTitanArms attributeTitanArms;

        public enum AbilityTheme
        {
            FIRE,
            FROST,
            LIGHTNING
        }

        public class AbilityProperty
        {
            public AbilityTheme AbilityTheme;
        }

        /// <summary>
        /// Percent values are stored as integers and divided by 100 where used. A tree modifier of
        /// 0 disables chop damage, and a life steal cap of 0 means no cap.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 3, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            DamageModifierToEnemies = config.Bind(category, Configs.GenerateConfigKey("DamageModifierToEnemies", "%"), 100, new ConfigDescription("Determines the damage that the player will inflict on their enemies, relative to the damage inflicted with a punch or equipped weapon.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamageModifierToTrees = config.Bind(category, Configs.GenerateConfigKey("DamageModifierToTrees", "%"), 500, new ConfigDescription("Determines the damage that the player will inflict on trees, relative to the damage inflicted with a punch or equipped weapon.", new AcceptableValueRange<int>(0, 1000), Configs.IsAdminOnlyAndAdvanced));

            InfusedLifeSteal = config.Bind(category, Configs.GenerateConfigKey("InfusedLifeSteal", "%"), 5, new ConfigDescription("Determines the fraction, as a percentage, of the health stolen from slashed enemies based on the total damage caused. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            InfusedLifeStealCap = config.Bind(category, Configs.GenerateConfigKey("InfusedLifeStealCap"), 20, new ConfigDescription("Determines the maximum amount of health that can be stolen (e.g. in a situation where the player would be healed by 30 points, with a cap value of '20', that amount will be capped to 20). Enter '0' to remove the cap. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
        }

        public AbilitySlash(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
            this.AbilityProperties = (AbilityProperty)abilityInfo.Properties;
        }

        /// <summary>
        /// Cooldown and energy cost are copied from config once here, so later config changes do
        /// not reach an instance that already exists.
        /// </summary>
        public AbilitySlash(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            this.AbilityProperties = (AbilityProperty)abilityInfo.Properties;

            switch (this.AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.FIRE:
                    this.Icon = Resources.IconAbilitySlashRed;
                    break;
                case AbilityTheme.FROST:
                // FROST falls through to LIGHTNING, so both themes use the blue icon.
                case AbilityTheme.LIGHTNING:
                    this.Icon = Resources.IconAbilitySlashBlue;
                    break;
            }
            this.Cooldown = AbilityCooldown.Value;
            this.EnergyCost = AbilityEnergyCost.Value;
        }
        
        // Modified tooltip
        public override string GetTooltip()
        {
            // With no owner the attribute lookup is skipped and the damage source in the tooltip
            // reads "unknown".
            if (this.Owner != null)
            {
                // Fetch relevant attribute if needed/not fetched already
                if (this.attributeTitanArms == null)
                {
                    Helper.TryGetDemigodAttribute(this.Owner, out this.attributeTitanArms);
                }
            }

            // Calculate procedural strings
            // Replacement strings start at {1}
            return Helper.SafeFormat(
                base.GetTooltip(this.Owner != null ? (this.attributeTitanArms != null ? "claws" : "weapon") : "unknown"),
                DamageModifierToEnemies.Value * (this.attributeTitanArms != null ? 1f : Helper.GetDamageModifier()),
                DamageModifierToTrees.Value // Replacement string at {2}
            );
        }

        public override string GetInfusedTooltip()
        {
            // Both values are scaled by the healing modifier. This matches Execute, where the cap
            // is applied before the modifier, so the effective cap is cap times modifier.
            return Helper.SafeFormat(
                base.GetInfusedTooltip(),
                InfusedLifeSteal.Value * Helper.GetHealingModifier(),
                InfusedLifeStealCap.Value * Helper.GetHealingModifier()
            );
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(
                base.GetStatusTooltip(),
                this.GetDamageToEnemies().ToString("0")
            );
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(this.Owner, true, true, false) || this.Owner.IsSitting())
            {
                return false;
            }
            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Looked up again on each cast so an attribute gained after an earlier lookup switches
            // damage to the claws path.
            if (this.attributeTitanArms == null)
            {
                Helper.TryGetDemigodAttribute(this.Owner, out this.attributeTitanArms);
            }

            // Turning first makes transform.forward and rotation below follow the look direction.
            this.Owner.FaceLookDirection();

            // Centre of the area damage, half a unit ahead of the character's centre.
            Vector3 hitPoint = this.Owner.GetCenterPoint() + this.Owner.transform.forward * 0.5f;
            // Orientation for the slash effect only: the player's rotation tilted 5 degrees and
            // turned -110 degrees.
            Quaternion hitRotation = this.Owner.transform.rotation * Quaternion.Euler(5f, -110f, 0f);

            // FX
            Helper.SpawnGameObject("sfx_claw_swing", hitPoint, Quaternion.identity);
            switch (this.AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.FIRE:
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFireSlash, hitPoint, hitRotation), false, false);
                    break;
                case AbilityTheme.FROST:
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFrostSlash, hitPoint, hitRotation), false, false);
                    break;
                case AbilityTheme.LIGHTNING:
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxLightningSlash, hitPoint, hitRotation), false, false);
                    break;
            }

            // Perform attack
            float damageToEnemies = this.GetDamageToEnemies();

            HitData hit = new HitData();
            // Damage is split 75/25 between slash and the theme's element; for example 40 becomes
            // 30 slash plus 10 fire, frost or lightning.
            hit.m_damage.m_slash = damageToEnemies * 0.75f;
            switch (this.AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.FIRE:
                    hit.m_damage.m_fire = damageToEnemies * 0.25f;
                    break;
                case AbilityTheme.FROST:
                    hit.m_damage.m_frost = damageToEnemies * 0.25f;
                    break;
                case AbilityTheme.LIGHTNING:
                    hit.m_damage.m_lightning = damageToEnemies * 0.25f;
                    break;
            }

            // Chop damage and tool tier are set only when the tree modifier is above zero, so
            // trees take nothing at 0%.
            if (DamageModifierToTrees.Value > 0)
            {
                hit.m_damage.m_chop = this.GetDamageToTrees();

                // Tree tier damage bonus
                // From claws if the attribute exists, otherwise a base tier of 1
                // From Infused Earthbreaker as well if infused attribute exists
                short bonusTier = (this.attributeTitanArms != null) ? this.attributeTitanArms.GetToolTier() : (short)1;
                // Tier starts at the claws' tool tier, or 1 without them, plus any Earthbreaker
                // bonus; for example a claw tier of 2 plus a bonus of 1 gives tier 3.
                if (Helper.TryGetDemigodAttribute(this.Owner, out AttributeInfusedEarthbreaker infusedEarthbreaker))
                {
                    bonusTier += infusedEarthbreaker.GetBonusToolTier();
                }
                hit.m_toolTier = bonusTier;
            }

            // Taken from the current weapon, which is the unarmed weapon when nothing is equipped.
            hit.m_backstabBonus = this.Owner.GetCurrentWeapon().m_shared.m_backstabBonus;
            hit.m_skill = Skills.SkillType.None;
            hit.m_point = hitPoint;
            hit.m_pushForce = 50;
            hit.SetAttacker(this.Owner);

            // The 3.5 radius pass returns the damage used both for life steal and for deciding
            // whether hit feedback plays.
            float damageHealable = Helper.DoAreaDamage(hit, 3.5f, true, false, false);
            if (damageHealable > 0f && this.Demigod.HasAttribute<AttributeInfusedAbilities>())
            {
                // Life steal is damage times percent, capped when the cap is above 0, then times
                // the healing modifier; for example 300 damage at 5% gives 15, under a cap of 20,
                // while 600 gives 30, capped to 20.
                this.Owner.Heal(((InfusedLifeStealCap.Value > 0) ? Mathf.Min((damageHealable * (InfusedLifeSteal.Value / 100f)), InfusedLifeStealCap.Value) : (damageHealable * (InfusedLifeSteal.Value / 100f))) * Helper.GetHealingModifier(), true);
            }

            // Knockback attempt on enemies
            Helper.DoAreaDamage(hit, 2f, false, true, true);

            // VFX/SFX and alert
            if (damageHealable > 0f)
            {
                // The hit sound and the noise happen only when the first pass reported damage.
                Helper.SpawnGameObject("sfx_fenring_claw_hit", hitPoint, Quaternion.identity);
                this.Owner.AddNoise(30f);
            }

            // Runs after the attack, so the hit is resolved even though base bookkeeping comes
            // last.
            base.Execute();
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // The secondary attack gets this trigger, half the damage multiplier and no stamina
            // cost, written into modifiedData.
            modifiedData.m_secondaryAttack.m_attackAnimation = SecondaryAttackAnimTrigger;
            modifiedData.m_secondaryAttack.m_damageMultiplier = 0.5f;
            modifiedData.m_secondaryAttack.m_attackStamina = 0f;
        }

        // Some ability tooltips communicate how much damage is inflicted but this could be confusing because the final amount doesn't mean much without knowing the enemy's resistances
        // The damage to trees should be okay

        public float GetDamageToEnemies()
        {
            // With Titan Arms, damage is half the unarmed damage per second (60 gives 30) and the
            // damage modifier is not applied. Otherwise it is the weapon's total blockable damage
            // times the damage modifier; for example 50 at 100% stays 50 before that modifier.
            // Unarmed without the attribute gives 0.
            return ((this.attributeTitanArms != null) ? this.attributeTitanArms.GetUnarmedDamagePerSecond() / 2f : (this.Owner.GetCurrentWeapon() != this.Owner.m_unarmedWeapon.m_itemData) ? this.Owner.GetCurrentWeapon().GetDamage().GetTotalBlockableDamage() : 0f) * (DamageModifierToEnemies.Value / 100f) * (this.attributeTitanArms != null ? 1f : Helper.GetDamageModifier());
        }

        public float GetDamageToTrees()
        {
            // The tree damage source is the claws' tree damage or the weapon's total blockable
            // damage, times the tree percent, with no damage modifier; for example 50 at 500%
            // gives 250 chop. Unarmed without claws gives 0.
            return ((this.attributeTitanArms != null) ? this.attributeTitanArms.GetDamageToTrees() : (this.Owner.GetCurrentWeapon() != this.Owner.m_unarmedWeapon.m_itemData) ? this.Owner.GetCurrentWeapon().GetDamage().GetTotalBlockableDamage() : 0f) * (DamageModifierToTrees.Value / 100f);
        }
    }
}
