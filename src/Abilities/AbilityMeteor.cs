/*
 * Drops a meteor projectile onto the point under the crosshair; it deals blunt and fire damage,
 * can chop trees, and on an enemy hit may give back one energy point. CanExecute first refreshes
 * the eitr cost, which is lower when abilities are infused, and then checks range and indoors.
 * Execute spawns the projectile high above the target and aims it straight at the target. It also
 * sets the projectile's owner, damage, tool tier and force. Damage, tree damage and cost are
 * worked out from the demigod skill level and the static config entries whenever they are needed.
 */
using System;
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using UnityEngine;
using Helper = NorseDemigods.Helper;
using Logger = Jotunn.Logger;

namespace NorseDemigods.Abilities
{
    public class AbilityMeteor : DemigodAbility
    {
        /// <summary>
        /// The meteor spawns 50 units above the target and moves at 75 units per second, so a
        /// straight fall takes about two thirds of a second.
        /// </summary>
        private const float MeteorVelocity = 75f, MeteorSpawnHeight = 50f;

        /// <summary>
        /// These static config entries are shared by every instance, so SetupConfigs must bind them
        /// before construction or any use.
        /// </summary>
        private static ConfigEntry<int> AbilityCooldown, EnergyRegenerationChance;
        private static ConfigEntry<int> AbilityEitrCost, AbilityRange;
        private static ConfigEntry<float> BaseDamage, DamagePerLevel;
        private static ConfigEntry<float> DamageToTreesBase, DamageToTreesPerLevel;
        private static ConfigEntry<int> InfusedAbilityEitrCostReduction;

        public AbilityMeteor(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        /// <summary>
        /// EitrCost starts at the config value without the infused reduction; CanExecute sets it
        /// again before each cast.
        /// </summary>
        public AbilityMeteor(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            this.Icon = Resources.IconAbilityMeteor;
            this.Cooldown = AbilityCooldown.Value;
            this.EitrCost = AbilityEitrCost.Value;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey(
                "AbilityCooldown", "seconds"), 5,
                new ConfigDescription(
                    "Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600),
                    Configs.IsAdminOnlyAndAdvanced)
            );
            
            AbilityEitrCost = config.Bind(category, Configs.GenerateConfigKey(
                "AbilityEitrCost"), 50,
                new ConfigDescription(
                    "Determines the amount of eitr required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced)
            );

            AbilityRange = config.Bind(category, Configs.GenerateConfigKey(
                "AbilityRange"), 30,
                new ConfigDescription("Determines how far away the ability can be cast.",
                    new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced)
            );

            BaseDamage = config.Bind(category, Configs.GenerateConfigKey(
                "BaseDamage"), 5f,
                new ConfigDescription("Damage, per type (blunt, fire), at demigod skill level zero.",
                    new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced)
            );

            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey(
                "DamagePerLevel"), 0.7f,
                new ConfigDescription("Damage, per type (blunt, fire), per demigod skill level.",
                    new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced)
            );

            DamageToTreesBase = config.Bind(category, Configs.GenerateConfigKey(
                "DamageToTreesBase"), 200f,
                new ConfigDescription("Determines the damage, at demigod skill level zero, the player will cause to trees.",
                    new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced)
            );

            DamageToTreesPerLevel = config.Bind(category, Configs.GenerateConfigKey(
                "DamageToTreesPerLevel"), 4f,
                new ConfigDescription("Determines the additional damage, per demigod skill level, the player will cause to trees.",
                    new AcceptableValueRange<float>(0f, MeteorSpawnHeight), Configs.IsAdminOnlyAndAdvanced)
            );
            
            // Stored as a whole-number percentage; OnProjectileHitEnemy divides it by 100.
            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey(
                    "EnergyRegenerationChance", "%"), 70,
                new ConfigDescription(
                    "Determines the chance, as a percentage, of regenerating one energy point" +
                    " whenever the ability hits an enemy.", new AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced)
            );
            
            // The reduction is taken off the base eitr cost only while abilities are infused, and
            // the result is clamped at zero.
            InfusedAbilityEitrCostReduction = config.Bind(category, Configs.GenerateConfigKey(
                    "InfusedAbilityEitrCostReduction"), 20,
                new ConfigDescription(
                    "Determines the amount of reduced eitr consumption when casting the ability." +
                    " Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 200),
                    Configs.IsAdminOnlyAndAdvanced)
            );
        }

        /// <summary>
        /// Doubled because the value is applied as both blunt and fire damage.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), 
                BaseDamage.Value * Helper.GetDamageModifier(Owner) * 2f,
                DamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2f, 
                EnergyRegenerationChance.Value);
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityEitrCostReduction.Value);
        }

        public override string GetStatusTooltip()
        {
            // Total per hit across both types: with base 5, 0.7 per level and skill 100 the damage
            // is 75 per type, so 150 is shown, before the modifier.
            return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamage() * 2f).ToString("0"));
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Sets the cost before any other check, so the base check and the tooltips use the
            // current infused or plain cost.
            this.EitrCost = GetAbilityEitrCost();
            
            if (Helper.IsPlayerBusy(this.Owner))
                return false;
            
            if (this.Owner.InInterior())
            {
                if (showMessage)
                    this.Owner.Message(MessageHud.MessageType.Center,
                        NorseDemigods.Localization.TryTranslate("$ability_meteor_interior"));
                return false;
            }
            
            // The cast is refused when the camera's forward ray hits nothing within range; this is
            // checked separately from the crosshair search in Execute.
            if (!Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward,
                out RaycastHit raycastHit, AbilityRange.Value, Cache.LayerMaskEverything))
            {
                if (showMessage)
                    this.Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_outofrange_message"));
                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Without a crosshair target the cast stops here, before anything spawns and before
            // base.Execute.
            if (!Helper.FindCrosshairTarget(this.Owner, AbilityRange.Value, out Helper.HitInfo rayData, 0.2f, 0.5f))
                return;
            
            Owner.FaceLookDirection();
            // The projectile is placed straight above the target, so the velocity set below points
            // straight down.
            GameObject meteor = Helper.SpawnGameObject("projectile_meteor", rayData.Target + Vector3.up * MeteorSpawnHeight, Quaternion.identity);

            Projectile body = meteor.GetComponent<Projectile>();
            body.m_owner = this.Owner;
            body.m_damage = new HitData.DamageTypes
            {
                m_blunt = GetDamage(), 
                m_fire = GetDamage(),
            };
            
            // The same resource-protection check as the sun ability; when it applies, the meteor
            // deals only blunt and fire damage.
            if (!Helper.PreventSpecialDamageToResources(this.Owner, rayData.Target, 10f, 6f))
                body.m_damage.m_chop = GetDamageToTrees();

            // The tier starts at 1 and rises only with the Earthbreaker attribute bonus; infusion
            // does not raise it here.
            short toolTier = 1;
            if (Helper.TryGetDemigodAttribute(this.Owner, out AttributeInfusedEarthbreaker attributeInfusedEarthbreaker))
                toolTier += attributeInfusedEarthbreaker.GetBonusToolTier();
            // The tool tier goes through m_originalHitData because the projectile's damage types
            // have no tier field.
            body.m_originalHitData = new HitData {m_toolTier = toolTier};
            
            body.m_backstabBonus = 1f;
            body.m_attackForce = 300f;
            // Normalising the offset and scaling it by 75 gives a straight path to the target at a
            // fixed speed.
            body.m_vel = (rayData.Target - meteor.transform.position).normalized * MeteorVelocity;

            this.Owner.StartEmote("cheer", true);
            this.Owner.gameObject.AddComponent<FlameEffect>().CreateFlameEffect(Cache.FxFlameOnline, 0.5f);
            Helper.SpawnGameObject("sfx_dverger_fireball_rain_shot", Owner.GetCenterPoint(), Quaternion.identity);
            this.Owner.AddNoise(100f);
            
            base.Execute();
        }

        /// <summary>
        /// Adds one energy point by chance; it does nothing when the chance is 0, or while a
        /// draining ability is active for this demigod.
        /// </summary>
        public void OnProjectileHitEnemy()
        {
            // Random.Range with float arguments can return both ends, so 70 gives a 70% chance,
            // because a roll of up to 0.7 passes, and 100 always succeeds.
            if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(this.Demigod) &&
                UnityEngine.Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f)
                this.Demigod.DemigodStatusEffect.AddEnergy(1);
        }

        public float GetDamage(float skillLevel)
        {
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(this.Owner);
        }
        
        public float GetDamage()
        {
            return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
        
        /// <summary>
        /// The default is 200 + 4 * skill, scaled by the global resource damage modifier, and it is
        /// applied as chop damage.
        /// </summary>
        public float GetDamageToTrees(float skillLevel)
        {
            return (skillLevel * DamageToTreesPerLevel.Value + DamageToTreesBase.Value) *
                   Configs.GetSpecialDamageToResourcesModifier();
        }

        public float GetDamageToTrees()
        {
            return GetDamageToTrees(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
        
        /// <summary>
        /// With the defaults the infused cost is max(50 - 20, 0) = 30; a reduction larger than the
        /// base cost gives 0.
        /// </summary>
        public int GetAbilityEitrCost(bool infusedAbilities)
        {
            return Math.Max(infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value, 0);
        }
        
        public int GetAbilityEitrCost()
        {
            return GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
        }

    }
}
