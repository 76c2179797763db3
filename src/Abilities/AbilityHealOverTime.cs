/*
 * Heals the player each buff tick at a rate interpolated between two configured values by demigod
 * skill level, with the visual and sound theme chosen by AbilityProperties. Execute plays the
 * theme's cast effects and attaches a lingering regeneration effect. OnBuffTick heals and stops
 * once health is full, and Stop destroys that effect.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities
{
	public class AbilityHealOverTime : DemigodAbility
	{
		public enum AbilityTheme
		{
			BLOOD,
			FROST,
			NATURE
		}

		public class AbilityProperty
		{
			public AbilityTheme AbilityTheme;
		}

		/// <summary>
		/// Cast from abilityInfo.Properties in both constructors, so that object must be an
		/// AbilityProperty; Execute reads its theme.
		/// </summary>
		public AbilityProperty AbilityProperties;

		private static ConfigEntry<int> HealAmountPerSecAtBaseLevel;

		private static ConfigEntry<int> HealAmountPerSecAtMaxLevel;

		private GameObject fxRegeneration;

		private new static void SetupConfigs(ConfigFile config, string category)
		{
			HealAmountPerSecAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("HealAmountPerSecAtBaseLevel"), 15, new ConfigDescription("Determines the healing amount per second at demigod skill level zero.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
			HealAmountPerSecAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("HealAmountPerSecAtMaxLevel"), 30, new ConfigDescription("Determines the healing amount per second at the maximum demigod skill level.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
		}

		public AbilityHealOverTime(AbilityParametersStruct abilityInfo)
			: base(abilityInfo)
		{
			AbilityProperties = (AbilityProperty)abilityInfo.Properties;
		}

		public AbilityHealOverTime(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
			: base(player, demigod, abilityInfo)
		{
			AbilityProperties = (AbilityProperty)abilityInfo.Properties;
			base.EnergyDrainPeriod = 1f;
			base.EnergyRequired = 1;
			base.IsBuff = true;
			// The ability ends through the full-health checks in OnBuffTick rather than by being
			// stoppable.
			this.CanBeStopped = false;
		}

		public override string GetTooltip()
		{

			string tooltip = Helper.SafeFormat(base.GetTooltip(), HealAmountPerSecAtBaseLevel.Value * Helper.GetHealingModifier(base.Owner), HealAmountPerSecAtMaxLevel.Value * Helper.GetHealingModifier(base.Owner));

			return tooltip;
		}

		public override string GetStatusTooltip()
		{
			return Helper.SafeFormat(base.GetStatusTooltip(), this.GetHealingAmount().ToString("0"));
		}

		public override bool CanExecute(bool showMessage = true)
		{
			// No cast at full health, and no message is shown for it.
			if (Owner.GetHealth() >= Owner.GetMaxHealth())
			{
				return false;
			}
			return base.CanExecute(showMessage);
		}

		public override void Execute()
		{
			switch (AbilityProperties.AbilityTheme)
			{
				case AbilityTheme.BLOOD:
					Helper.PlaySoundEffect(Resources.SfxBlood1, Owner.transform);
					Helper.PlaySoundEffect(Resources.SfxBlood2, Owner.transform);
					break;
				case AbilityTheme.FROST:
					Helper.SpawnGameObject("fx_Potion_frostresist", Owner.transform.position, Quaternion.identity);
					break;
				case AbilityTheme.NATURE:
					Helper.PlaySoundEffect(Resources.SfxHealing, Owner.transform);
					break;
			}
			// The regeneration effect is spawned only while the field is empty and is then reused;
			// parenting makes it follow the player. Nature uses the feet position, the other
			// themes the center point.
			if (fxRegeneration == null)
			{
				switch (AbilityProperties.AbilityTheme)
				{
					case AbilityTheme.BLOOD:
						fxRegeneration = Helper.SpawnGameObject(Resources.FxBloodHealing, Owner.GetCenterPoint(), Quaternion.identity);
						break;
					case AbilityTheme.FROST:
						fxRegeneration = Helper.SpawnGameObject("vfx_Freezing", Owner.GetCenterPoint(), Quaternion.identity);
						break;
					case AbilityTheme.NATURE:
						fxRegeneration = Helper.SpawnGameObject(Resources.FxNatureHealing, Owner.transform.position, Quaternion.identity);
						break;
				}
				fxRegeneration.transform.SetParent(Owner.transform);
			}
			base.Execute();
		}

		public override void OnBuffTick()
		{
			if (Owner.GetHealth() < Owner.GetMaxHealth())
			{
				Owner.Heal(this.GetHealingAmount(), true);
				// Infused healing also clears the burning status on each tick that heals.
				if (Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectBurning) && Helper.AreAbilitiesInfused(base.Owner))
				{
					Owner.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectBurning, false);
				}
				// Stops on the tick that tops health off, and also on any tick that starts at full
				// health.
				if (Owner.GetHealth() >= Owner.GetMaxHealth())
				{
					this.Stop();
				}
			}
			else
			{
				this.Stop();
			}
			base.OnBuffTick();
		}

		public override void Stop(bool keyUp = false)
		{
			// Once the effect object is destroyed it compares equal to null in Unity, so a later
			// Execute spawns a fresh one.
			Helper.DestroyFx(this.fxRegeneration, true, false);
			base.Stop(keyUp);
		}

		public float GetHealingAmount(float skillLevel)
		{
			// Linear interpolation over skill 0 to 100: with defaults at level 50 this is 15 + (30
			// − 15) × 0.5 = 22.5 per tick, times the healing modifier, and level 100 gives the
			// max-level value.
			return (HealAmountPerSecAtBaseLevel.Value + (HealAmountPerSecAtMaxLevel.Value - HealAmountPerSecAtBaseLevel.Value) * (skillLevel / 100f)) * Helper.GetHealingModifier(base.Owner);
		}

		public float GetHealingAmount()
		{
			return this.GetHealingAmount(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}
	}
}
