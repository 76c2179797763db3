/*
 * Implements a stagger ability that, half a second after use, staggers enemies within a configured
 * radius of the owner and plays sledge hit effects chosen by a colour theme. When abilities are
 * infused, the pulse also deals blunt damage derived from the equipped weapon. The ability also
 * rewrites the weapon's secondary attack into a zero-stamina attack with a fixed animation
 * trigger, scaled from the primary attack's damage multiplier. Config entries are static and must
 * be bound by SetupConfigs before the player constructor reads them.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
	public class AbilityStagger : DemigodAbility
	{
		public enum AbilityTheme
		{
			BLUE,
			BROWN,
		}

		private static ConfigEntry<int> AbilityCooldown;
		private static ConfigEntry<int> AbilityEnergyCost;
		private static ConfigEntry<int> StaggerRadius;
		private static ConfigEntry<int> WeaponDamageModifier;
		private static ConfigEntry<int> InfusedDamageFraction;

		/// <summary>
		/// Holds the colour theme. Both constructors cast abilityInfo.Properties to this type, so
		/// any other object type throws there.
		/// </summary>
		public AbilityProperty AbilityProperties;

		private const string SecondaryAttackAnimTrigger = "atgeir_secondary";

		/// <summary>
		/// Countdown to the delayed stagger pulse. Any value of zero or less means no pulse is
		/// pending, which is why it starts at -1.
		/// </summary>
		private float staggerTimer = -1;

		public AbilityStagger(AbilityParametersStruct abilityInfo) :
			base(abilityInfo)
		{
			AbilityProperties = (AbilityProperty)abilityInfo.Properties;
		}

		public AbilityStagger(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) :
			base(player, demigod, abilityInfo)
		{
			AbilityProperties = (AbilityProperty)abilityInfo.Properties;

			Icon = Resources.IconAbilityStagger;
			Cooldown = AbilityCooldown.Value;
			EnergyCost = AbilityEnergyCost.Value;
		}

		public override string GetInfusedTooltip()
		{
			return Helper.SafeFormat(base.GetInfusedTooltip(),
				InfusedDamageFraction.Value * Helper.GetDamageModifier());
		}

		/// <summary>
		/// Only counts down while positive, so the pulse fires exactly once when the timer crosses
		/// zero and then stays idle until Execute re-arms it.
		/// </summary>
		public override void Update(float dt)
		{
			if (staggerTimer > 0)
			{
				staggerTimer -= dt;
				if (staggerTimer <= 0)
				{
					var hitData = new HitData();
					// Infused blunt damage is the weapon's total blockable damage times the
					// percentage, times the damage modifier. For example, 80 × 50/100 = 40 before
					// the modifier. Without infusion the blunt damage is 0 and the hit only
					// staggers.
					hitData.m_damage.m_blunt =
						Helper.AreAbilitiesInfused(Owner) ? (Owner.GetCurrentWeapon().GetDamage().GetTotalBlockableDamage() * (InfusedDamageFraction.Value / 100f) * Helper.GetDamageModifier()) : 0;
					hitData.m_point = Owner.transform.position;
					hitData.SetAttacker(Owner);

					Helper.DoAreaDamage(hitData, StaggerRadius.Value, true, false, false, true);

					// Themes not listed here spawn no effects, but the noise is still added below.
					switch (AbilityProperties.AbilityTheme)
					{
						case AbilityTheme.BLUE:
							Helper.SpawnGameObject("vfx_sledge_iron_hit", Owner.transform.position, Quaternion.identity);
							Helper.SpawnGameObject("sfx_sledge_iron_hit", Owner.transform.position, Quaternion.identity);
							break;

						case AbilityTheme.BROWN:
							Helper.SpawnGameObject("vfx_sledge_hit", Owner.transform.position, Quaternion.identity);
							Helper.SpawnGameObject("sfx_sledge_hit", Owner.transform.position, Quaternion.identity);
							break;
					}

					Owner.AddNoise(60);
				}
			}

			base.Update(dt);
		}

		public override bool CanExecute(bool showMessage = true)
		{
			if (Helper.IsPlayerBusy(Owner) || Owner.IsSitting())
			{
				return false;
			}

			return base.CanExecute(showMessage);
		}

		public override void Execute()
		{
			// Arms the delayed pulse that Update fires after 0.5 seconds; casting again before
			// then restarts the delay.
			staggerTimer = 0.5f;

			base.Execute();
		}

		/// <summary>
		/// Edits modifiedData in place and leaves originalData untouched.
		/// </summary>
		public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
		{
			// If currently equipped weapon has a special secondary attack, overwrite that
			if (modifiedData.m_secondaryAttack.m_attackProjectile != null)
			{
				// A projectile secondary attack is replaced by a copy of the primary attack, so
				// the fields set below apply to a melee attack.
				modifiedData.m_secondaryAttack = modifiedData.m_attack.Clone();
			}

			// Scales from the primary attack, not the secondary. For example, a primary multiplier
			// of 1.0 with the default 70% gives 0.7 times the damage modifier.
			modifiedData.m_secondaryAttack.m_damageMultiplier = modifiedData.m_attack.m_damageMultiplier * (WeaponDamageModifier.Value / 100f) *
				Helper.GetDamageModifier();
			modifiedData.m_secondaryAttack.m_attackAnimation = AbilityStagger.SecondaryAttackAnimTrigger;
			modifiedData.m_secondaryAttack.m_attackStamina = 0;
		}

		private static void SetupConfigs(ConfigFile config, string category)
		{
			AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 10,
				new ConfigDescription(
					"Determines the time, in seconds, that the player must wait before using the ability again.",
					new AcceptableValueRange<int>(0, 600),
					Configs.IsAdminOnlyAndAdvanced));
			AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 1, new ConfigDescription(
					"Determines the amount of energy required and consumed in order to cast the ability.",
					new AcceptableValueRange<int>(0, 20),
					Configs.IsAdminOnlyAndAdvanced));
			StaggerRadius = config.Bind(category, Configs.GenerateConfigKey("StaggerRadius"), 4, new ConfigDescription(
					"Determines the area radius within which nearby enemies will be staggered.",
					new AcceptableValueRange<int>(1, 10),
					Configs.IsAdminOnlyAndAdvanced));
			WeaponDamageModifier = config.Bind(category, Configs.GenerateConfigKey("WeaponDamageModifier", "%"), 70, new ConfigDescription(
					"Determines the damage that the player will inflict on their enemies when spinning around, relative to the total damage inflicted " +
					"per hit with the currently equipped weapon.",
					new AcceptableValueRange<int>(0, 500),
					Configs.IsAdminOnlyAndAdvanced));
			// Unlike the other entries, this one uses SetOrder rather than the admin-only advanced
			// flag.
			InfusedDamageFraction = config.Bind<int>(category, Configs.GenerateConfigKey("InfusedDamageFraction", "%"), 50,
				new ConfigDescription(
					"Determines the damage, relative to the base damage of the currently equipped weapon, caused as blunt to nearby enemies in " +
					"addition to staggering them. Only applicable once the ability has been infused.",
					new AcceptableValueRange<int>(0, 500),
					Configs.SetOrder(-1, true, true)));
		}

		/// <summary>
		/// Per-ability settings passed in through AbilityParametersStruct.Properties.
		/// </summary>
		public class AbilityProperty
		{
			public AbilityTheme AbilityTheme;
		}
	}
}
