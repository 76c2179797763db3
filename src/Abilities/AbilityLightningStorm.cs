/*
 * A channelled buff that, while active, strikes a random nearby enemy with lightning several times
 * per second. Update counts down a strike timer, deals the hit and may chain an infused fire burst
 * around the target. It also grants Thor skill experience for damage dealt and stops the ability
 * when a strike hurts nothing. Execute arms the timer and starts the lightning visuals, which Stop
 * ends; energy is drawn through the base class's drain settings.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Abilities
{
	public class AbilityLightningStorm : DemigodAbility
	{
		private static ConfigEntry<int> AbilityCooldown;

		private static ConfigEntry<int> EnergyDrainTimePeriod;

		private static ConfigEntry<float> LightningStrikeDamageBase;

		private static ConfigEntry<float> LightningStrikeDamagePerLevel;

		private static ConfigEntry<int> LightningStrikeRange;

		private static ConfigEntry<int> LightningStrikesPerSecond;

		private static ConfigEntry<int> InfusedChanceToInflictAoeDamage;

		private static ConfigEntry<int> InfusedAoeDamageRadius;

		/// <summary>
		/// Seconds until the next strike; Execute sets it and Update counts it down.
		/// </summary>
		private float lightningStrikeTimer;

		/// <summary>
		/// The LightningEffect component added by Execute, kept so it can be stopped later.
		/// </summary>
		private LightningEffect fxLightning;

		private new static void SetupConfigs(ConfigFile config, string category)
		{
			AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 10, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
			EnergyDrainTimePeriod = config.Bind(category, Configs.GenerateConfigKey("EnergyDrainTimePeriod", "seconds"), 1, new ConfigDescription("Determines the required time, in seconds, to drain one energy point.", new AcceptableValueRange<int>(1, 60), Configs.IsAdminOnlyAndAdvanced));
			LightningStrikeDamageBase = config.Bind(category, Configs.GenerateConfigKey("LightningStrikeDamageBase"), 5f, new ConfigDescription("Determines the damage at demigod skill level zero caused by each lightning strike.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));
			LightningStrikeDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("LightningStrikeDamagePerLevel"), 0.45f, new ConfigDescription("Determines the damage per demigod skill level caused by each lightning strike.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
			LightningStrikeRange = config.Bind(category, Configs.GenerateConfigKey("LightningStrikeRange"), 10, new ConfigDescription("Determines the maximum distance from the player at which an enemy can be struck by lightning.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
			LightningStrikesPerSecond = config.Bind(category, Configs.GenerateConfigKey("LightningStrikesPerSecond"), 4, new ConfigDescription("Determines the number of lightning strikes per second.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
			// The range allows up to 500, and any value of 100 or more makes the burst certain,
			// since the roll never exceeds 1.
			InfusedChanceToInflictAoeDamage = config.Bind(category, Configs.GenerateConfigKey("InfusedChanceToInflictAoeDamage", "%"), 10, new ConfigDescription("Determines the chance, as a percentage, that a lightning strike will cause fire damage to all nearby targets (for the same damage amount as lightning). Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 500), Configs.SetOrder(-1, true, true)));
			InfusedAoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("InfusedAoeDamageRadius"), 3, new ConfigDescription("Determines the radius within which nearby enemies will be struck with the area of effect damage. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(1, 10), Configs.SetOrder(-2, true, true)));

		}

		public AbilityLightningStorm(AbilityParametersStruct abilityInfo)
			: base(abilityInfo)
		{
		}

		public AbilityLightningStorm(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
			: base(player, demigod, abilityInfo)
		{
			base.Icon = Resources.IconAbilityLightningStorm;
			base.Cooldown = AbilityCooldown.Value;
			base.EnergyDrainPeriod = EnergyDrainTimePeriod.Value;
			base.EnergyRequired = 1;
			base.IsBuff = true;
			this.CanBeStopped = true;
		}

		public override string GetTooltip()
		{
			return Helper.SafeFormat(base.GetTooltip(), LightningStrikesPerSecond.Value, LightningStrikeDamageBase.Value * Helper.GetDamageModifier(base.Owner), LightningStrikeDamagePerLevel.Value * Helper.GetDamageModifier(base.Owner));
		}

		public override string GetInfusedTooltip()
		{
			return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedChanceToInflictAoeDamage.Value);
		}

		public override string GetStatusTooltip()
		{
			return Helper.SafeFormat(base.GetStatusTooltip(), this.GetDamagePerSecond().ToString("0"));
		}

		public override void Update(float dt)
		{
			// The base update runs first, and strikes only happen if IsActive is still true after
			// it.
			base.Update(dt);
			if (!base.IsActive)
			{
				return;
			}
			this.lightningStrikeTimer -= dt;
			// Waits until the timer reaches zero, so at most one strike happens per frame even if
			// dt spans several periods.
			if (!(this.lightningStrikeTimer <= 0f))
			{
				return;
			}
			bool infused = Helper.AreAbilitiesInfused(base.Owner);
			float damage = this.GetDamage();
			HitData hit = new HitData();
			hit.m_damage.m_lightning = damage;
			hit.SetAttacker(Owner);
			float damageDealt = 0f;
			List<Character> characters = new List<Character>();
			Character.GetCharactersInRange(Owner.GetCenterPoint(), LightningStrikeRange.Value, characters);
			if (characters.Count > 0)
			{
				// Only characters that Helper.AreCharactersEnemies marks as hostile to the owner
				// are candidates; the integer Random.Range excludes its upper bound, so the index
				// is always valid.
				List<Character> enemies = characters.FindAll((Character x) => Helper.AreCharactersEnemies(base.Owner, x));
				if (enemies.Count > 0)
				{
					Character character = enemies[UnityEngine.Random.Range(0, enemies.Count)];
					hit.m_point = character.GetCenterPoint();
					character.Damage(hit);
					damageDealt += hit.GetTotalDamage();
					Helper.SpawnGameObject("fx_himminafl_hit", character.transform.position, Quaternion.identity);
					// The default of 10 becomes a 0.1 roll, one in ten per strike, and the burst
					// deals fire damage equal to the lightning damage.
					if (infused && UnityEngine.Random.Range(0f, 1f) <= InfusedChanceToInflictAoeDamage.Value / 100f)
					{
						HitData aoeHit = new HitData();
						aoeHit.SetAttacker(Owner);
						aoeHit.m_damage.m_fire = damage;
						aoeHit.m_point = character.GetCenterPoint();
						// The struck target sits at the burst's center, so it is hit again by the
						// fire damage.
						Character.GetCharactersInRange(character.GetCenterPoint(), InfusedAoeDamageRadius.Value, characters);
						enemies = characters.FindAll((Character x) => Helper.AreCharactersEnemies(base.Owner, x));
						foreach (Character item in enemies)
						{
							// Each victim's hit direction points away from the struck target's
							// center.
							aoeHit.m_dir = (item.GetCenterPoint() - character.GetCenterPoint()).normalized;
							item.Damage(aoeHit);
							damageDealt += aoeHit.GetTotalDamage();
						}
						Helper.SpawnGameObject("fx_shaman_fireball_expl", character.transform.position, Quaternion.identity);
					}
					Owner.AddNoise(60f);
				}
			}
			// Damage dealt feeds Thor's skill as total damage ×
			// GetSkillDemigodExperiencePerAbilityDamagePoint. A strike that hits nothing ends the
			// ability, whether there was no enemy in range or the damage was zero.
			if (damageDealt > 0f)
			{
				if (Demigod is DemigodThor demigodThor)
				{
					Demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, damageDealt * demigodThor.GetSkillDemigodExperiencePerAbilityDamagePoint());
				}
			}
			else
			{
				this.Stop();
			}
			// Adds one period instead of resetting, so overshoot carries over and the rate holds:
			// at 4 strikes per second the period is 0.25 s, and a timer at −0.05 becomes 0.2.
			this.lightningStrikeTimer += 1f / LightningStrikesPerSecond.Value;
		}

		public override bool CanExecute(bool showMessage = true)
		{
			if (Helper.IsPlayerBusy(base.Owner, true, true, true))
			{
				return false;
			}
			if (Owner.InInterior())
			{
				if (showMessage)
				{
					Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_lightningstorm_interior"), 0, null, false);
				}
				return false;
			}
			return base.CanExecute(showMessage);
		}

		public override void Execute()
		{
			// The first strike lands one period after casting, not at once.
			this.lightningStrikeTimer = 1f / LightningStrikesPerSecond.Value;
			Helper.SpawnGameObject("fx_himminafl_aoe", Owner.transform.position, Quaternion.identity).transform.SetParent(Owner.transform);
			// Any earlier lightning component is stopped before a new one is added.
			if (this.fxLightning != null)
			{
				this.fxLightning.Stop();
			}
			this.fxLightning = Owner.gameObject.AddComponent<LightningEffect>();
			this.fxLightning.CreateLightningEffects(Cache.FxLightningWithoutSoundOnline, 4, 0f);
			Helper.PlaySoundEffect(Resources.SfxThunder, Owner.gameObject.transform.position);
			base.Execute();
		}

		public override void Stop(bool keyUp = false)
		{
			// The effect is only stopped while the ability is active, so calling Stop on an
			// inactive ability leaves the component alone.
			if (base.IsActive && this.fxLightning != null)
			{
				this.fxLightning.Stop();
			}
			base.Stop(keyUp);
		}

		public float GetDamage(float skillLevel)
		{
			// With defaults at level 30 this is 5 + 0.45 × 30 = 18.5 per strike, times the damage
			// modifier.
			return (LightningStrikeDamageBase.Value + LightningStrikeDamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(base.Owner);
		}

		public float GetDamage()
		{
			return this.GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}

		public float GetDamagePerSecond()
		{
			// Per-strike damage times strike rate, leaving out infused bursts: 18.5 × 4 = 74 with
			// the example above.
			return this.GetDamage() * LightningStrikesPerSecond.Value;
		}
	}
}
