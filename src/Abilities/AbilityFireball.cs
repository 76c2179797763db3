/*
 * Turns the demigod's weapon into a fireball staff. The constructor takes the attack of the game's
 * StaffFireball prefab, and ModifyWeaponSharedData puts it on both the primary and secondary
 * attack. It also sets damage, chop damage, tool tier and eitr cost, computed from config and the
 * demigod skill level. Execute adds a short flame effect and sound, OnProjectileHitEnemy may
 * refund one energy point per hit, and the tooltip methods format the same values for display.
 */
using System;
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
	public class AbilityFireball : DemigodAbility
	{
		private static ConfigEntry<int> AbilityEitrCost;

		private static ConfigEntry<float> BaseDamage;

		private static ConfigEntry<float> DamagePerLevel;

		private static ConfigEntry<float> DamageToTreesBase;

		private static ConfigEntry<float> DamageToTreesPerLevel;

		private static ConfigEntry<int> EnergyRegenerationChance;

		private static ConfigEntry<int> InfusedAbilityEitrCostReduction;

		/// <summary>
		/// Held per instance; ModifyWeaponSharedData writes range, offset and eitr cost into it on
		/// every call.
		/// </summary>
		private readonly Attack attack;

		private new static void SetupConfigs(ConfigFile config, string category)
		{
			AbilityEitrCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEitrCost"), 20, new ConfigDescription("Determines the amount of eitr required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
			BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 2.5f, new ConfigDescription("Damage, per type (blunt, fire), at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));
			DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel"), 0.475f, new ConfigDescription("Damage, per type (blunt, fire), per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
			DamageToTreesBase = config.Bind(category, Configs.GenerateConfigKey("DamageToTreesBase"), 50f, new ConfigDescription("Determines the damage, at demigod skill level zero, the player will cause to trees.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));
			DamageToTreesPerLevel = config.Bind(category, Configs.GenerateConfigKey("DamageToTreesPerLevel"), 1f, new ConfigDescription("Determines the additional damage, per demigod skill level, the player will cause to trees.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
			EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 30, new ConfigDescription("Determines the chance, as a percentage, of regenerating one energy point whenever the ability hits an enemy.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
			InfusedAbilityEitrCostReduction = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityEitrCostReduction"), 5, new ConfigDescription("Determines the amount of reduced eitr consumption when casting the ability. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
		}

		public AbilityFireball(AbilityParametersStruct abilityInfo)
			: base(abilityInfo)
		{
		}

		public AbilityFireball(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
			: base(player, demigod, abilityInfo)
		{
			// Requires ZNetScene.instance and a StaffFireball prefab carrying an ItemDrop when
			// this constructor runs.
			this.attack = ZNetScene.instance.GetPrefab("StaffFireball").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.Clone();
		}

		public override string GetTooltip()
		{
			// Figures are doubled because the fireball deals the same amount twice, once as blunt
			// and once as fire.
			return Helper.SafeFormat(base.GetTooltip(), BaseDamage.Value * Helper.GetDamageModifier(base.Owner) * 2f, DamagePerLevel.Value * Helper.GetDamageModifier(base.Owner) * 2f, EnergyRegenerationChance.Value);
		}

		public override string GetInfusedTooltip()
		{
			return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityEitrCostReduction.Value);
		}

		public override string GetStatusTooltip()
		{
			return Helper.SafeFormat(base.GetStatusTooltip(), (this.GetDamage() * 2f).ToString("0"));
		}

		public override void Execute()
		{
			base.Execute();
			Owner.gameObject.AddComponent<FlameEffect>().CreateFlameEffect(Cache.FxFlameOnline, 0.5f);
			Helper.PlaySoundEffect(Resources.SfxFireballWoosh1, Owner.transform.position);
		}
		public void OnProjectileHitEnemy()
		{
			// The Value > 0 guard matters because Random.Range(0f, 1f) can return exactly 0, which
			// would pass the <= test at 0%. No refund is given while
			// Helper.IsAnyDrainingAbilityActive is true, and the default of 30 becomes a 0.3 roll.
			if (EnergyRegenerationChance.Value > 0 && !Helper.IsAnyDrainingAbilityActive(Demigod) && UnityEngine.Random.Range(0f, 1f) <= EnergyRegenerationChance.Value / 100f)
			{
				Demigod.DemigodStatusEffect.AddEnergy(1);
			}
		}

		public float GetDamage(float skillLevel)
		{
			// Linear in skill level: with defaults at level 20 this is 2.5 + 0.475 × 20 = 12,
			// times the owner's damage modifier, per damage type.
			return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(base.Owner);
		}

		public float GetDamage()
		{
			return this.GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}

		public float GetDamageToTrees(float skillLevel)
		{
			// With defaults at level 20 this is 50 + 1 × 20 = 70, scaled by the resource damage
			// modifier; the result fills m_chop.
			return (skillLevel * DamageToTreesPerLevel.Value + DamageToTreesBase.Value) * Configs.GetSpecialDamageToResourcesModifier();
		}

		public float GetDamageToTrees()
		{
			return this.GetDamageToTrees(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}

		public int GetAbilityEitrCost(bool infusedAbilities)
		{
			// Clamped at zero so a reduction larger than the cost cannot go negative: the defaults
			// give 20, or 15 once infused, while a cost of 5 with a reduction of 10 gives 0.
			return Math.Max(infusedAbilities ? (AbilityEitrCost.Value - InfusedAbilityEitrCostReduction.Value) : AbilityEitrCost.Value, 0);
		}

		public int GetAbilityEitrCost()
		{
			return this.GetAbilityEitrCost(Helper.AreAbilitiesInfused(base.Owner));
		}

		public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
		{
			// Both attack slots hold the same Attack object, so the range, offset and eitr cost
			// set at the end apply to both.
			modifiedData.m_attack = attack;
			modifiedData.m_secondaryAttack = attack;
			// Replaces the weapon's damages entirely, with blunt and fire each set to GetDamage.
			modifiedData.m_damages = new HitData.DamageTypes
			{
				m_blunt = GetDamage(),
				m_fire = GetDamage(),
				m_chop = GetDamageToTrees()
			};
			short toolTier = 1;
			AttributeInfusedEarthbreaker attributeInfusedEarthbreaker;
			// The Earthbreaker attribute raises the tier above 1 when present; for example, a
			// bonus of 2 gives tier 3.
			if (Helper.TryGetDemigodAttribute<AttributeInfusedEarthbreaker>(Owner, out attributeInfusedEarthbreaker))
			{
				toolTier = (short)(toolTier + attributeInfusedEarthbreaker.GetBonusToolTier());
			}
			modifiedData.m_toolTier = toolTier;
			modifiedData.m_skillType = Skills.SkillType.None;
			attack.m_attackRange = 0.5f;
			attack.m_attackOffset = 0f;
			// Recomputed on every call, so a change in infusion shows up the next time the data is
			// modified.
			attack.m_attackEitr = GetAbilityEitrCost();
		}
	}
}
