/*
 * Converts the player's health into demigod energy while the buff runs, and once abilities are
 * infused also into stamina. CanExecute refuses to start when the health floor or full bars would
 * make the drain pointless. Update and OnBuffTick recheck the same three tests (IsHealthTooLow,
 * IsEnergyFull, IsStaminaFull) and call Stop as soon as one of them ends the drain. Stop and
 * OnDestroy both end the flame effect that Execute attached, and the static config entries are
 * shared by every instance.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
	public class AbilityDrainBlood : DemigodAbility
	{
		private static ConfigEntry<int> AbilityCooldown;

		private static ConfigEntry<int> HealthPointsPerEnergyPoint;

		private static ConfigEntry<int> MinHealthBeforeAbilityStops;

		private static ConfigEntry<int> InfusedStaminaRegenerationPerTick;

		private FlameEffect flameEffect;

		/// <summary>
		/// Must run before the three-argument constructor, which reads AbilityCooldown.Value; each
		/// entry is clamped to its range, so HealthPointsPerEnergyPoint is at least 1.
		/// </summary>
		private new static void SetupConfigs(ConfigFile config, string category)
		{
			AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 30, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
			HealthPointsPerEnergyPoint = config.Bind(category, Configs.GenerateConfigKey("HealthPointsPerEnergyPoint"), 15, new ConfigDescription("Number of health points required to convert into one energy point.", new AcceptableValueRange<int>(1, 500), Configs.IsAdminOnlyAndAdvanced));
			MinHealthBeforeAbilityStops = config.Bind(category, Configs.GenerateConfigKey("MinHealthBeforeAbilityStops"), 25, new ConfigDescription("Minimum number of health points required for the ability to stay active, so that it does not kill the player.", new AcceptableValueRange<int>(1, 500), Configs.IsAdminOnlyAndAdvanced));
			InfusedStaminaRegenerationPerTick = config.Bind(category, Configs.GenerateConfigKey("InfusedStaminaRegenerationPerTick"), 35, new ConfigDescription("Amount of stamina regenerated per tick (every time health is converted into one energy point). Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 500), Configs.SetOrder(-1, true, true)));

		}

		public AbilityDrainBlood(AbilityParametersStruct abilityInfo)
			: base(abilityInfo)
		{
		}

		/// <summary>
		/// Only this constructor sets the icon, cooldown and stoppable-buff flags; the one-argument
		/// form leaves them to the base class.
		/// </summary>
		public AbilityDrainBlood(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
			: base(player, demigod, abilityInfo)
		{
			base.Icon = Resources.IconAbilitySacrifice;
			base.Cooldown = AbilityCooldown.Value;
			base.IsBuff = true;
			this.CanBeStopped = true;
		}

		public override string GetTooltip()
		{
			return Helper.SafeFormat(base.GetTooltip(), HealthPointsPerEnergyPoint.Value);
		}

		public override string GetInfusedTooltip()
		{
			return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedStaminaRegenerationPerTick.Value);
		}

		public override void Update(float dt)
		{
			// Stops before the base update when another tick would push health under the floor, or
			// when energy is full and nothing else is left to refill: either not infused, or
			// infused with stamina already full.
			if (this.IsHealthTooLow() || (this.IsEnergyFull() && (!Helper.AreAbilitiesInfused(base.Owner) || this.IsStaminaFull())))
			{
				this.Stop();
			}
			base.Update(dt);
		}

		public override bool CanExecute(bool showMessage = true)
		{
			if (Helper.IsPlayerBusy(base.Owner, false, true, false))
			{
				return false;
			}
			if (this.IsHealthTooLow())
			{
				if (showMessage)
				{
					Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_drainblood_low_health"), 0, null, false);
				}
				return false;
			}
			// With full energy, an infused owner may still drain to refill stamina; the message
			// names whichever bar blocks the cast.
			if (this.IsEnergyFull())
			{
				if (!Helper.AreAbilitiesInfused(base.Owner) || this.IsStaminaFull())
				{
					if (showMessage)
					{
						if (!Helper.AreAbilitiesInfused(base.Owner))
						{
							Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_drainblood_full_energy"), 0, null, false);
						}
						else
						{
							Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_drainblood_full_stamina"), 0, null, false);
						}
					}
					return false;
				}
			}
			return base.CanExecute(showMessage);
		}

		public override void Execute()
		{
			// Kept in a field so Stop and OnDestroy can end the flame.
			this.flameEffect = Owner.gameObject.AddComponent<FlameEffect>();
			this.flameEffect.CreateFlameEffect(Cache.FxFlameWithSoundOnline, 0f);
			Helper.SpawnGameObject("sfx_dverger_fireball_rain_start", Owner.GetCenterPoint(), Quaternion.identity);
			Helper.SpawnGameObject("sfx_dverger_heal_finish", Owner.GetCenterPoint(), Quaternion.identity);
			base.Execute();
		}

		public override void OnBuffTick()
		{
			// Same test as Update, inverted: pay HealthPointsPerEnergyPoint health for one energy
			// point. With defaults, health 100 drops to 85 and energy rises by 1.
			if (!this.IsHealthTooLow() && (!this.IsEnergyFull() || (Helper.AreAbilitiesInfused(base.Owner) && !this.IsStaminaFull())))
			{
				// IsHealthTooLow was false above, so the new health stays at or above
				// MinHealthBeforeAbilityStops.
				Owner.SetHealth(Owner.GetHealth() - HealthPointsPerEnergyPoint.Value);
				Demigod.DemigodStatusEffect.AddEnergy(1);
				if (Helper.AreAbilitiesInfused(base.Owner))
				{
					Owner.AddStamina(InfusedStaminaRegenerationPerTick.Value);
					// An infused drain stops only when both energy and stamina are full; otherwise
					// a full energy bar alone ends it.
					if (this.IsEnergyFull() && this.IsStaminaFull())
					{
						this.Stop();
					}
				}
				else if (this.IsEnergyFull())
				{
					this.Stop();
				}
			}
			base.OnBuffTick();
		}

		public override void Stop(bool keyUp = false)
		{
			if (this.flameEffect != null)
			{
				this.flameEffect.Stop();
			}
			base.Stop(keyUp);
		}

		public override void OnDestroy()
		{
			if (this.flameEffect != null)
			{
				this.flameEffect.Stop();
			}
			base.OnDestroy();
		}

		private bool IsHealthTooLow()
		{
			// True when paying one more point would leave less than the floor. With defaults,
			// health 40 gives 25, which is not below 25, so one more tick is allowed; health 39
			// gives 24 and stops it.
			return Owner.GetHealth() - HealthPointsPerEnergyPoint.Value < MinHealthBeforeAbilityStops.Value;
		}

		private bool IsEnergyFull()
		{
			return Demigod.DemigodStatusEffect.Energy >= SE_Demigod.GetMaxEnergy(base.Owner);
		}

		private bool IsStaminaFull()
		{
			return Owner.GetStamina() >= Owner.GetMaxStamina();
		}
	}
}
