/*
 * Runs a timed area attack: Execute picks a surface under the crosshair, spawns the sun effect
 * above it and arms three timers. Update then deals fire and spirit damage around that point every
 * half second until the life timer runs out. When experimental features are on, each damage tick
 * also collects tar puddles in range, and a faster timer shrinks their depths. Config entries
 * bound in SetupConfigs supply every tunable value, and the constructor and the damage formulas
 * read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
	/// <summary>
	/// N¸murussa: The Holy Sun.
	/// </summary>
	public class AbilityHolySun : DemigodAbility
	{
		/// <summary>
		/// Wraps one tar LiquidVolume with its total depth, measured once when the wrapper is
		/// created.
		/// </summary>
		public struct TarPuddle
		{
			public LiquidVolume LiquidVolume;
			/// <summary>
			/// Holds the same list object as the volume's m_depths, because List is a reference
			/// type, so changes made through Depths change the puddle itself.
			/// </summary>
			public List<float> Depths;
			public float Volume;

			public TarPuddle(LiquidVolume liquidVolume)
			{
				LiquidVolume = liquidVolume;
				Depths = liquidVolume.m_depths;
				Volume = 0;
				CalculateVolume();
			}

			/// <summary>
			/// Sums every depth entry, so a puddle with depths 2, 3 and 5 gets a Volume of 10.
			/// </summary>
			public void CalculateVolume()
			{
				float volume = 0;

				for (var i = Depths.Count - 1; i >= 0; i--)
					volume += Depths[i];

				Volume = volume;
			}

			/// <summary>
			/// Subtracts the same amount from each entry above 0.001 and clamps the result at
			/// 0.001. Entries already at that floor are skipped, so no depth ever goes below it.
			/// Volume is not recomputed here and keeps its value from construction.
			/// </summary>
			public void DecreaseVolume(float amount)
			{
				for (var i = Depths.Count - 1; i >= 0; i--)
				
					if (Depths[i] > 0.001f)
					{
						Depths[i] = Mathf.Max(Depths[i] - amount, 0.001f);
					}            			
			} 
		}
		
		private const float DamageStartTime = 0.5f;
		/// <summary>
		/// Sets the active window: the effect runs while lifeTimer, counted down from this value,
		/// stays at or above zero.
		/// </summary>
		private const float DamageEndTime = 3.5f;
		private const float TickInterval = 0.5f;
		private const float SunSpawnHeight = 9f;
		private const float InfusedSizeModifier = 1.35f;
		private const float TarPuddleUpdateInterval = 0.1f;
		/// <summary>
		/// Scales the per-update burn. With TarVolumeBurned 15 and a puddle Volume of 300, each 0.1
		/// s step removes 15 / 300 / 6 ≈ 0.0083 from each depth entry, or about 0.0113 when
		/// infused.
		/// </summary>
		private const float TarBurnFactor = 1f / 6f;

		private static ConfigEntry<int> AbilityCooldown;
		private static ConfigEntry<int> AbilityEnergyCost;
		private static ConfigEntry<int> AbilityRange;
		private static ConfigEntry<int> AoeDamageRadius;
		private static ConfigEntry<float> BaseDamage;
		private static ConfigEntry<float> DamagePerLevel;
		private static ConfigEntry<float> DamageToResourcesBase;
		private static ConfigEntry<float> DamageToResourcesPerLevel;
		private static ConfigEntry<int> TarVolumeBurned;
		private static ConfigEntry<int> InfusedAoeDamageRadius;
		private static ConfigEntry<short> InfusedToolTier;

		private GameObject sunFx;
		/// <summary>
		/// A negative value means the ability is idle; Execute sets it to DamageEndTime.
		/// </summary>
		private float lifeTimer = -1f;
		private float tickTimer = -1f;
		private float tarpTimer = -1f;
		/// <summary>
		/// Marks the damage centre, which Update can move downward when a lower surface is found.
		/// </summary>
		private Helper.HitInfo abilityTarget;

		/// <summary>
		/// Refilled on each damage tick, so tar is burned only in puddles found by the latest scan.
		/// </summary>
		private readonly List<TarPuddle> tarPuddles = new List<TarPuddle> { };

		/// <summary>
		/// Required for automatic instantiation, do not remove!
		/// </summary>
		public AbilityHolySun(AbilityParametersStruct abilityInfo) : base(abilityInfo)
		{
		}
		
		/// <summary>
		/// Reads the config entries, so SetupConfigs must have bound them first; it is the only
		/// code here that assigns them.
		/// </summary>
		public AbilityHolySun(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
		{
			Icon = Resources.IconAbilityHolySun;
			Cooldown = AbilityCooldown.Value;
			EnergyCost = AbilityEnergyCost.Value;
		}
		
		public override string GetTooltip()
		{
			// The two damage values are doubled because each tick deals that amount once as fire
			// and once as spirit.
			return Helper.SafeFormat(base.GetTooltip(), BaseDamage.Value * Helper.GetDamageModifier(Owner) * 2, DamagePerLevel.Value * Helper.GetDamageModifier(Owner) * 2, TickInterval);
		}		

		public override string GetStatusTooltip()
		{
			// Turns per-tick damage into damage per second for both types. At base 1, 0.24 per
			// level, skill 50 and modifier 1, a tick deals 13 per type, so the tooltip shows 13 ×
			// 2 / 0.5 = 52.
			return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamagePerTick() * 2 / TickInterval).ToString("0"));
		}

		public override void Update(float dt)
		{
			if (lifeTimer >= 0)
			{
				lifeTimer -= dt;
				tickTimer -= dt;
				tarpTimer -= dt;
	            
				// Adding TickInterval to tickTimer, rather than resetting it, keeps the
				// half-second rhythm when a frame overshoots. Ticks fire from 0.5 s to about 3.5 s
				// after the cast, roughly seven in all, depending on frame timing.
				if (tickTimer <= 0)
				{					
					var range = Helper.AreAbilitiesInfused(Owner) ? InfusedAoeDamageRadius.Value : AoeDamageRadius.Value;
					var indicatorHeight = GetSpawnHeight();									

					// Calculate the damage.
					var mainHitData = new HitData
					{
						m_backstabBonus = 4,
						m_point = abilityTarget.Target,
						m_damage = new HitData.DamageTypes
						{
							m_fire = GetDamagePerTick(),
							m_spirit = GetDamagePerTick()
						}
					};
					// Starts from tier 1, or from the configured tier when infused, and then adds
					// any Earthbreaker attribute bonus.
					var toolTier = Helper.AreAbilitiesInfused(Owner) ? InfusedToolTier.Value : (short) 1;
					if (Helper.TryGetDemigodAttribute<AttributeInfusedEarthbreaker>(Owner, out var infusedEarthbreaker))
					{
						toolTier += infusedEarthbreaker.GetBonusToolTier();
					}

					mainHitData.m_toolTier = toolTier;
					mainHitData.SetAttacker(Owner);
					
					// Check if special rules apply to the damage given to resources.
					var preventSpecialDamageToResources = Helper.PreventSpecialDamageToResources(Owner, abilityTarget.Target, 10f, 6f);

					// Chop and pickaxe damage are added only when the special-resource rules allow
					// it, and the same condition makes DoAreaDamage apply that damage.
					if (!preventSpecialDamageToResources)
					{
						mainHitData.m_damage.m_chop = GetDamageToResources();
						mainHitData.m_damage.m_pickaxe = GetDamageToResources();
					}

					// Deal area damage.
					Helper.DoAreaDamage(
						mainHitData,
						range,
						true,
						!preventSpecialDamageToResources && GetDamageToResources() > 0,
						true,
						false,
						null,
						null);

					if (!preventSpecialDamageToResources && GetDamageToResources() > 0)
					{
						var rockHitData = mainHitData;
						rockHitData.m_damage = new HitData.DamageTypes
						{
							m_pickaxe = GetDamageToResources()
						};
						
						// Deal rock-only area damage.
						Helper.DoRockDamage(mainHitData, range);
					}
					
					// Burn the tar within range.
					if (Configs.EnableExperimentalFeatures.Value && TarVolumeBurned.Value > 0)
					{
						// Clearing first stops puddles that have left the area from being burned
						// further.
						tarPuddles.Clear();

						// Scans a capsule as tall as the sun height and as wide as the damage
						// radius, limited to water-volume layers.
						foreach (var collider in Physics.OverlapCapsule(abilityTarget.Target, abilityTarget.Target + Vector3.up * indicatorHeight, range, Cache.LayerMaskWaterVolume))
						{
							var gameObject = Projectile.FindHitObject(collider);

							if (gameObject != null)
							{
								var liquidVolume = gameObject.GetComponentInParent<LiquidVolume>();

								// Keeps a volume only if it is tar, its surface at the target is
								// at or above the target point, and it is not already listed,
								// since several colliders can lead to one volume.
								if (liquidVolume != null && liquidVolume.m_liquidType == LiquidType.Tar
								                         && liquidVolume.GetSurface(abilityTarget.Target) >= abilityTarget.Target.y
								                         && !tarPuddles.Any(x => x.LiquidVolume == liquidVolume))
								{
									tarPuddles.Add(new TarPuddle(liquidVolume));
								}
							}
						}
					}

					// Adjust the height of the ability animation.
					if (Physics.Raycast(abilityTarget.Target + Vector3.up * TarPuddleUpdateInterval, Vector3.down, out var hitInfo, indicatorHeight / 2, Cache.LayerMaskEnvironment))
					{
						// Only a lower hit moves the target, so the centre can sink onto the
						// ground beneath it but never rise. The sun effect is moved to stay
						// indicatorHeight above the new point.
						if (hitInfo.point.y < abilityTarget.Target.y)
						{
							abilityTarget = new Helper.HitInfo(hitInfo.point, hitInfo.collider);
							sunFx.transform.position = abilityTarget.Target + Vector3.up * indicatorHeight;
						}						
					}
					
					tickTimer += TickInterval;
				}

				// Decrease the volume of the affected tar puddles.
				if (Configs.EnableExperimentalFeatures.Value && TarVolumeBurned.Value > 0 && tarpTimer <= 0)
				{
					foreach (var tarPuddle in tarPuddles)
					{
						// Dividing by the puddle's Volume makes the per-entry amount smaller for
						// larger puddles.
						var amount = ((TarVolumeBurned.Value / tarPuddle.Volume) * TarBurnFactor);
						
						if (Helper.AreAbilitiesInfused(Owner))
							amount *= InfusedSizeModifier;
						
						// The foreach hands out copies of the struct, but DecreaseVolume writes
						// through the shared Depths list, so the change still reaches the tar.
						tarPuddle.DecreaseVolume(amount);
					}

					// Uses the same carry-over timing as tickTimer, giving ten burn steps per
					// second while active.
					tarpTimer += TarPuddleUpdateInterval;
				}
			}

			// The base update runs every frame, whether or not the effect is active.
			base.Update(dt);
		}

		/// <summary>
		/// Checks, in this order, whether the player is busy, indoors, or has no hit on any layer
		/// within range along the camera ray. Only when all three pass does the base class make its
		/// own check.
		/// </summary>
		public override bool CanExecute(bool showMessage = true)
		{
			// Check if the demigod is busy.
			if (Helper.IsPlayerBusy(Owner))
				return false;

			// Check if the demigod is inside a building.
			if (Owner.InInterior())
			{
				if (showMessage)
					Owner.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$ability_holysun_interior"));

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

			return base.CanExecute(showMessage);
		}

		/// <summary>
		/// Sets up the cast: effects, emote, two aura effects with random durations of 0.5 to 0.75,
		/// and then the base Execute.
		/// </summary>
		public override void Execute()
		{			
			// Check if a horizontal surface is pointed at.
			if (!Helper.FindCrosshairTarget(Owner, AbilityRange.Value, out abilityTarget, 0.2f, 0.5f))
			{
				// Returning here skips base.Execute and leaves the timers untouched, so the
				// ability is neither consumed nor started.
				return;
			}

			// Removes puddles left over from an earlier cast before the new effect begins.
			tarPuddles.Clear();
			Owner.FaceLookDirection();
			
			// Animate, activate and consume the ability and its effects.
			sunFx = Helper.SpawnGameObject(Resources.FxHolySun, abilityTarget.Target + Vector3.up * GetSpawnHeight(), Quaternion.identity);
			
			if (Helper.AreAbilitiesInfused(Owner))
				sunFx.transform.localScale *= InfusedSizeModifier;
							
			Helper.SpawnGameObject("sfx_dverger_fireball_rain_shot", Owner.GetCenterPoint(), Quaternion.identity);
			Helper.PlaySoundEffect(Resources.SfxFireBeam, sunFx.transform);
			Helper.DestroyFx(sunFx);

			Owner.AddNoise(60f);
			Owner.StartEmote("cheer", true);

			// Add the aura effects.
			for (var i = 0; i < 2; i++)
			{
				Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxHolyAura, UnityEngine.Random.Range(0.5f, 0.75f));				
			}
            
			base.Execute();
						
			// Arming the timers last starts the damage loop in Update: the first damage tick comes
			// after 0.5 s and the first tar step after 0.1 s.
			lifeTimer = DamageEndTime;
			tickTimer = TickInterval;
			tarpTimer = TarPuddleUpdateInterval;
		}

		public float GetDamagePerTick(float skillLevel)
		{
			// Linear in skill level. For example, base 1 plus 0.24 × 20 gives 5.8 per type per
			// tick before the owner's modifier.
			return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
		}

		public float GetDamagePerTick()
		{
			return GetDamagePerTick(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}
		
		public float GetDamageToResources(float skillLevel)
		{
			// At skill 20 with the defaults this is (20 × 1 + 50) = 70, scaled by the global
			// resource-damage modifier.
			return ((skillLevel * DamageToResourcesPerLevel.Value) + DamageToResourcesBase.Value) * Configs.GetSpecialDamageToResourcesModifier();
		}

		public float GetDamageToResources()
		{
			return GetDamageToResources(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}
		
		private float GetSpawnHeight()
		{
			// Gives 9 m normally and 12.15 m when infused. This value sets the effect's position,
			// the tar capsule height and the length of the downward ray.
			return Helper.AreAbilitiesInfused(Owner) ? (SunSpawnHeight * InfusedSizeModifier) : (SunSpawnHeight);
		}
		
		// Config & Lifecycle
		private static void SetupConfigs(ConfigFile config, string category)
		{
			AbilityCooldown = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(AbilityCooldown), "seconds"),
				5,
				new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

			AbilityEnergyCost = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(AbilityEnergyCost)),
				1,
				new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

			AbilityRange = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(AbilityRange)),
				25,
				new ConfigDescription("Determines how far away the ability can be cast.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
			
			AoeDamageRadius = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(AoeDamageRadius)),
				3,
				new ConfigDescription("Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

			// The key gets a " /0.5s" suffix built from TickInterval, so the shown unit follows
			// the tick length.
			BaseDamage = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(BaseDamage), $" /{TickInterval.ToString("0.0")}s"),
				1f,
				new ConfigDescription("Damage, per type (fire, spirit), at demigod skill level zero.", new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

			DamagePerLevel = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(DamagePerLevel), $" /{TickInterval.ToString("0.0")}s"),
				0.24f,
				new ConfigDescription("Damage, per type (fire, spirit), per demigod skill level.", new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));
			
			DamageToResourcesBase = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(DamageToResourcesBase), $" /{TickInterval.ToString("0.0")}s"),
				50f,
				new ConfigDescription("Determines the damage, at demigod skill level zero, the player will cause to trees and ores.", new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

			DamageToResourcesPerLevel = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(DamageToResourcesPerLevel), $" /{TickInterval.ToString("0.0")}s"),
				1f,
				new ConfigDescription("Determines the additional damage, per demigod skill level, the player will cause to trees and ores.", new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

			// A value of 0 turns off both the tar scan and the burn steps in Update, even when
			// experimental features are enabled.
			TarVolumeBurned = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(TarVolumeBurned), "u/s"),
				15,
				new ConfigDescription("Determines the approximate speed at which the ability will burn tar. Enter '0' to disable this entirely.", new AcceptableValueRange<int>(0, 50), Configs.IsAdminOnlyAndAdvanced));

			InfusedAoeDamageRadius = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(InfusedAoeDamageRadius)),
				4,
				new ConfigDescription("Determines the radius within which nearby enemies will be struck with the area of effect damage. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(1, 10), Configs.SetOrder(-1, true, true)));
			
			InfusedToolTier = config.Bind(
				category,
				Configs.GenerateConfigKey(nameof(InfusedToolTier)),
				(short) 2,
				new ConfigDescription("Determines the tier level of the ability after infusion. The higher the value, the higher the tier of trees and ores that will be damaged. Only applicable once the ability has been infused.", new AcceptableValueRange<short>(0, 10), Configs.SetOrder(-2, true, true)));
		}		
	}
}
