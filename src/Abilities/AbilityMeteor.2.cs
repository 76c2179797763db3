using System;
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
	/// <summary>
	/// Dagðr: Meteor.
	/// </summary>
	public class AbilityMeteor : DemigodAbility
	{
		// Config Entries
		private static ConfigEntry<int> AbilityCooldown;
		private static ConfigEntry<int> AbilityEitrCost;
		private static ConfigEntry<int> AbilityRange;
		private static ConfigEntry<float> BaseDamage;
		private static ConfigEntry<float> DamagePerLevel;
		private static ConfigEntry<float> DamageToTreesBase;
		private static ConfigEntry<float> DamageToTreesPerLevel;
		private static ConfigEntry<int> EnergyRegenerationChance;
		private static ConfigEntry<int> InfusedAbilityEitrCostReduction;

		// Constants
		private const float MeteorVelocity = 75f;
		private const float MeteorSpawnHeight = 50f;

		/// <summary>
		/// Required for instantiating during automatic attribute deserialization, do not remove!
		/// </summary>
		public AbilityMeteor(AbilityParametersStruct abilityInfo) : base(abilityInfo)
		{
		}

		public AbilityMeteor(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
		{
			Icon = Resources.IconAbilityMeteor;
			Cooldown = AbilityCooldown.Value;
			EitrCost = AbilityEitrCost.Value;
		}

		/// <summary>
		/// Gets the ability tooltip that describes the normal ability. Variables should be exposed appropriately.
		/// </summary>
		/// <returns>String that will be used as an ability tooltip.</returns>
		public override string GetTooltip()
		{
			// Return the tooltip. DO NOT use new lines.
			return Helper.SafeFormat(base.GetTooltip(), BaseDamage.Value * Helper.GetDamageModifier(Owner) * 2, DamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2, EnergyRegenerationChance.Value);
		}

		/// <summary>
		/// Gets the ability tooltip that describes the infused ability. Variables should be exposed appropriately.
		/// </summary>
		/// <returns>String that will be used as an ability tooltip.</returns>
		public override string GetInfusedTooltip()
		{
			// Return the tooltip. DO NOT use new lines.
			return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityEitrCostReduction.Value);
		}

		/// <summary>
		/// Gets the status tooltip that describes the casting and usage of the ability. Variables should be exposed appropriately.
		/// </summary>
		/// <returns>String that will be used as a status tooltip.</returns>
		public override string GetStatusTooltip()
		{
			// Return the tooltip. DO NOT use new lines.
			return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamage() * 2).ToString("0"));
		}

		/// <summary>
		/// Called to determine if the demigod has enough resources to activate the ability and if all conditions are met to do so.
		/// </summary>
		/// <param name="showMessage">Indicates whether to show a quick message on the HUD that explains why the ability won't activate.</param>
		/// <returns><b>True</b> if the ability is ready to execute, <b>false</b> otherwise.</returns>
		public override bool CanExecute(bool showMessage = true)
		{
			// Check if the demigod is busy.
			if (Helper.IsPlayerBusy(Owner))
				return false;

			// Check if the demigod is inside a building.
			if (Owner.InInterior())
			{
				if (showMessage)
					Owner.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$ability_meteor_interior"));

				return false;
			}

			// Check if a valid target exists within range.
			if (!Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward,
				out var hitInfo, AbilityRange.Value, Cache.LayerMaskEverything))
			{
				if (showMessage)
					Owner.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$ability_outofrange_message"));

				return false;
			}

			EitrCost = GetAbilityEitrCost();
			return base.CanExecute(showMessage);
		}

		/// <summary>
		/// Executes the current ability. Prepares the ability params, animations, sounds and consumes resources.
		/// </summary>
		public override void Execute()
		{
			// Check if a horizontal surface is pointed at.
			if (Helper.FindCrosshairTarget(Owner, AbilityRange.Value, out var hitInfo, 0.2f, 0.5f))
			{
				Owner.FaceLookDirection();

				// Spawn meteor and set damage values.
				var collider = Helper.SpawnGameObject("projectile_meteor", hitInfo.Target + Vector3.up * MeteorSpawnHeight, Quaternion.identity);
				var projectile = collider.GetComponent<Projectile>();
				projectile.m_owner = Owner;
				projectile.m_damage = new HitData.DamageTypes
				{
					m_blunt = GetDamage(),
					m_fire = GetDamage()
				};
				
				// Check if special rules apply to the damage given to resources.
				if (!Helper.PreventSpecialDamageToResources(Owner, hitInfo.Target, 10f, 6f))
				{
					projectile.m_damage.m_chop = GetDamageToTrees();
				}
				
				projectile.m_backstabBonus = 4f;
				projectile.m_attackForce = 300;
				projectile.m_vel = (hitInfo.Target - collider.transform.position).normalized * MeteorVelocity;
								
				// Animate, activate and consume the ability and its effects.
				Owner.StartEmote("cheer", true);
				Owner.gameObject.AddComponent<FlameEffect>().CreateFlameEffect(Cache.FxFlameOnline, 0.5f);
				Helper.SpawnGameObject("sfx_dverger_fireball_rain_shot", Owner.GetCenterPoint(), Quaternion.identity);
				Owner.AddNoise(100f);

				base.Execute();
			}
		}

		/// <summary>
		/// Called by the demigod mod on player update whenever a projectile created by this ability hits an enemy.
		/// </summary>
		public void OnProjectileHitEnemy()
		{
			// Regenerate energy if possible.
			if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && UnityEngine.Random.Range(0f, 1f) <= (EnergyRegenerationChance.Value / 100f))
				Demigod.DemigodStatusEffect.AddEnergy();
		}

		/// <summary>
		/// Gets the damage caused by the ability in one tick at the specified skill level.
		/// </summary>
		/// <param name="skillLevel">Skill level of which to calculate the damage.</param>
		/// <returns>Total computed damage.</returns>
		public float GetDamage(float skillLevel)
		{
			return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
		}

		/// <summary>
		/// Gets the damage caused by the ability at the current skill level.
		/// </summary>
		/// <returns>Total computed damage.</returns>
		public float GetDamage()
		{
			return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}
		
		/// <summary>
		/// Gets the damage caused to trees by the ability in one tick at the specified skill level.
		/// </summary>
		/// <param name="skillLevel">Skill level of which to calculate the damage.</param>
		/// <returns>Total computed damage.</returns>
		public float GetDamageToTrees(float skillLevel)
		{
			return ((skillLevel * DamageToTreesPerLevel.Value) + DamageToTreesBase.Value) * Configs.GetSpecialDamageToResourcesModifier();
		}

		/// <summary>
		/// Gets the damage caused to trees by the ability at the current skill level.
		/// </summary>
		/// <returns>Total computed damage.</returns>
		public float GetDamageToTrees()
		{
			return GetDamageToTrees(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}

		/// <summary>
		/// Calculates the amount of eitr required and consumed to use this ability.
		/// </summary>
		/// <param name="infusedAbilities">Indicates whether to calculate the eitr cost when the ability is infused.</param>
		/// <returns>Amount of eitr consumed when infused.</returns>
		public int GetAbilityEitrCost(bool infusedAbilities)
		{
			return Math.Max(infusedAbilities ? AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value : AbilityEitrCost.Value, 0);
		}

		/// <summary>
		/// Calculates the amount of eitr required and consumed to use this ability based on the owner's infused level.
		/// </summary>
		/// <returns>Amount of eitr consumed when infused.</returns>
		public int GetAbilityEitrCost()
		{
			return GetAbilityEitrCost(Helper.AreAbilitiesInfused(Owner));
		}

		/// <summary>
		/// Loads (bind) the config entries.
		/// </summary>
		/// <param name="config">Configuration file to bind to.</param>
		/// <param name="category">Main category for organization purposes.</param>
		private static void SetupConfigs(ConfigFile config, string category)
		{
			AbilityCooldown = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(AbilityCooldown), "seconds"),
				5,
				new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

			AbilityEitrCost = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(AbilityEitrCost)),
				50,
				new ConfigDescription("Determines the amount of eitr required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));

			AbilityRange = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(AbilityRange)),
				30,
				new ConfigDescription("Determines how far away the ability can be cast.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));

			BaseDamage = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(BaseDamage)),
				5f,
				new ConfigDescription("Damage, per type (blunt, fire), at demigod skill level zero.", new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

			DamagePerLevel = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(DamagePerLevel)),
				0.7f,
				new ConfigDescription("Damage, per type (blunt, fire), per demigod skill level.", new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));
						
			DamageToTreesBase = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(DamageToTreesBase)),
				200f,
				new ConfigDescription("Determines the damage, at demigod skill level zero, the player will cause to trees.", new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

			DamageToTreesPerLevel = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(DamageToTreesPerLevel)),
				4f,
				new ConfigDescription("Determines the additional damage, per demigod skill level, the player will cause to trees.", new AcceptableValueRange<float>(0, MeteorSpawnHeight), Configs.IsAdminOnlyAndAdvanced));

			EnergyRegenerationChance = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(EnergyRegenerationChance), "%"),
				70,
				new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever the ability hits an enemy.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

			InfusedAbilityEitrCostReduction = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(InfusedAbilityEitrCostReduction)),
				20,
				new ConfigDescription("Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
		}
	}
}
