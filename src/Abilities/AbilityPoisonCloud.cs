/*
 * Implements a poison-cloud ability: each use deals poison area damage around the owner, plays
 * poison effects and summons shrunken friendly deathsquitos that are tamed and given a timed
 * minion status effect. Spawned creatures are kept in a per-instance list, so a later cast (when
 * ReplaceSummons is on) or Stop can destroy them. Damage for both the cloud and the summons scales
 * with the owner's demigod skill level. All tuning comes from static config entries that
 * SetupConfigs binds, and these must be bound before the player constructor reads them.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using NorseDemigods.StatusEffects;
using UnityEngine;

namespace NorseDemigods.Abilities
{
	public class AbilityPoisonCloud : DemigodAbility
	{
		/// <summary>
		/// Multiplier applied to each spawned deathsquito's existing localScale, so they appear at
		/// 60% of the prefab's size.
		/// </summary>
		public const float DeathsquitoScale = 0.6f;
		public const float DeathsquitoSpawnDistance = 3f;

		/// <summary>
		/// Static config entries shared by every instance of this ability; each stays null until
		/// SetupConfigs binds it.
		/// </summary>
		private static ConfigEntry<bool> ReplaceSummons;
		private static ConfigEntry<int> AbilityCooldown;
		private static ConfigEntry<int> AbilityEnergyCost;
		private static ConfigEntry<int> AoeDamageRadius;
		private static ConfigEntry<float> BaseDamage;
		private static ConfigEntry<float> DamagePerLevel;
		private static ConfigEntry<float> DeathsquitoBaseDamage;
		private static ConfigEntry<float> DeathsquitoDamagePerLevel;
		private static ConfigEntry<int> DeathsquitoDuration;
		private static ConfigEntry<int> DeathsquitoSpawnCount;
		private static ConfigEntry<int> InfusedDeathsquitoSpawnCount;

		/// <summary>
		/// Characters summoned by this instance. DestroyDeathsquitos empties it, and entries can
		/// become null once Unity destroys the creature elsewhere.
		/// </summary>
		private readonly List<Character> deathsquitos = new List<Character>();

		public AbilityPoisonCloud(AbilityParametersStruct abilityInfo)
			: base(abilityInfo)
		{
		}

		/// <summary>
		/// Reads cooldown and energy cost from config once, at construction, so later config
		/// changes only apply to abilities built afterwards.
		/// </summary>
		public AbilityPoisonCloud(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) :
			base(player, demigod, abilityInfo)
		{
			Icon = Resources.IconAbilityPoisonCloud;
			Cooldown = AbilityCooldown.Value;
			EnergyCost = AbilityEnergyCost.Value;
		}

		/// <summary>
		/// Fills the base tooltip with three format arguments in order: the base damage and the
		/// per-level damage, both scaled by the owner's damage modifier, then the normal spawn
		/// count.
		/// </summary>
		public override string GetTooltip()
		{
			return Helper.SafeFormat(base.GetTooltip(),
				BaseDamage.Value * Helper.GetDamageModifier(Owner),
				DamagePerLevel.Value * Helper.GetDamageModifier(Owner),
				DeathsquitoSpawnCount.Value);
		}

		public override string GetInfusedTooltip()
		{
			return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedDeathsquitoSpawnCount.Value);
		}

		/// <summary>
		/// Shows the current cloud damage for the owner's skill level, rounded to a whole number by
		/// the "0" format.
		/// </summary>
		public override string GetStatusTooltip()
		{
			return Helper.SafeFormat(base.GetStatusTooltip(), GetDamage().ToString("0"));
		}

		/// <summary>
		/// Refuses while the owner is busy before running the base checks, so the base showMessage
		/// path is never reached in that case.
		/// </summary>
		public override bool CanExecute(bool showMessage = true)
		{
			if (Helper.IsPlayerBusy(Owner))
			{
				return false;
			}

			return base.CanExecute(showMessage);
		}

		public override void Execute()
		{
			// Clearing old summons first keeps the new ones, which are added to the same list
			// below, from being destroyed right after they spawn.
			if (ReplaceSummons.Value)
			{
				DestroyDeathsquitos();
			}

			// The damage is centred on the owner's position, and the owner is set as attacker so
			// the hit is credited to them.
			var hitData = new HitData { m_point = Owner.transform.position };
			hitData.m_damage.m_poison = GetDamage();
			hitData.SetAttacker(Owner);
			Helper.DoAreaDamage(hitData, AoeDamageRadius.Value);

			// Make a puff of poison VFX at feet
			for (int i = 0; i < 2; i++)
			{
				Helper.SpawnGameObject("vfx_blob_attack", Owner.transform.position, Quaternion.identity);
			}

			Helper.SpawnGameObject("sfx_Poison_Start", Owner.transform.position, Quaternion.identity);
			Helper.SpawnGameObject("sfx_greydwarf_shaman_heal", Owner.transform.position, Quaternion.identity);

			bool areAbilitiesInfused = Helper.AreAbilitiesInfused(Owner);
			// The count is re-read on each pass. Infused abilities use
			// InfusedDeathsquitoSpawnCount (default 5), otherwise DeathsquitoSpawnCount (default
			// 3).
			for (int i = 0; i < (areAbilitiesInfused ? InfusedDeathsquitoSpawnCount.Value : DeathsquitoSpawnCount.Value); i++)
			{
				// Spreads spawns around the owner. Index 0 goes up-right, 1 up-left, 3 up-forward
				// and 4 up-back, while index 2 and any index from 5 on keep straight up. With the
				// default count of 3 that gives up-right, up-left and up.
				Vector3 direction = Owner.transform.up;
				switch (i)
				{
					case 0:
						direction = (Owner.transform.up + Owner.transform.right).normalized;
						break;

					case 1:
						direction = (Owner.transform.up - Owner.transform.right).normalized;
						break;

					case 3:
						direction = (Owner.transform.up + Owner.transform.forward).normalized;
						break;

					case 4:
						direction = (Owner.transform.up - Owner.transform.forward).normalized;
						break;
				}

				// Each deathsquito is only spawned if GetSpawnPoint finds a point 3 units from the
				// owner's centre along that direction; otherwise that index is skipped and adds
				// nothing to the list.
				if (Helper.GetSpawnPoint(Owner.GetCenterPoint(), direction, AbilityPoisonCloud.DeathsquitoSpawnDistance,
						0.15f, 0, out Vector3 spawnPoint, false))
				{
					var deathsquito = Helper.SpawnGameObject("Deathsquito_Friendly", spawnPoint, Owner.transform.rotation);
					if (deathsquito != null)
					{
						// The skill level is floored before scaling and the total is floored
						// again. For example, at skill 20.7 with the defaults this is floor(10 +
						// 1.9 × 20) = 48.
						var damage = Mathf.Floor(DeathsquitoBaseDamage.Value + DeathsquitoDamagePerLevel.Value *
							Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod)));
						deathsquito.transform.localScale *= AbilityPoisonCloud.DeathsquitoScale;

						var character = deathsquito.GetComponent<Character>();

						// Adds a Tameable at runtime and marks the creature tamed, which makes it
						// friendly to the owner. It is unsummoned 5 seconds after the owner logs
						// out or beyond 65 units.
						var tameable = character.gameObject.AddComponent<Tameable>();
						tameable.m_unsummonOnOwnerLogoutSeconds = 5;
						tameable.m_unsummonDistance = 65;
						character.SetTamed(true);

						// The minion effect links the creature back to this ability and limits its
						// lifetime to DeathsquitoDuration seconds.
						var statusEffect = (SE_Minion)character.GetSEMan().AddStatusEffect(ScriptableObject.CreateInstance<SE_Minion>());
						statusEffect.Ability = this;
						statusEffect.UnsummonIfTooFar = true;
						statusEffect.IncreaseSpeedWhenFar = false;
						statusEffect.Duration = DeathsquitoDuration.Value;
						// Splits the summon's damage 75% pierce and 25% poison, so 48 becomes 36
						// pierce and 12 poison.
						statusEffect.Damages = new System.Collections.Generic.List<SE_Minion.Damage>
						{
							new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.PIERCE, damage * 0.75f),
							new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.POISON, damage * 0.25f)
						};

						character.GetBaseAI().Alert();

						// Prevent save file bloat; Deathsquitoes don't need to last more than the single play session.
						character.m_nview.GetZDO().Persistent = false;

						Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxPoisonExplosion,
							spawnPoint, Quaternion.identity), false, false);

						// Only creatures that actually spawned are tracked, so Stop and
						// replacement only touch this cast's summons.
						deathsquitos.Add(character);
					}
				}
			}

			base.Execute();
		}

		/// <summary>
		/// Stopping always removes every tracked summon, whatever ReplaceSummons is set to.
		/// </summary>
		public override void Stop(bool keyUp = false)
		{
			DestroyDeathsquitos();

			base.Stop(keyUp);
		}

		/// <summary>
		/// Linear in skill level and then scaled. With the defaults at skill 10 this gives (10 +
		/// 1.9 × 10) = 29 times the owner's damage modifier. Unlike the summon damage, the skill
		/// level is not floored here.
		/// </summary>
		public float GetDamage(float skillLevel)
		{
			return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
		}

		public float GetDamage()
		{
			return GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
		}

		/// <summary>
		/// The null check skips creatures already destroyed by Unity, and the list is cleared
		/// afterwards so stale entries never build up.
		/// </summary>
		private void DestroyDeathsquitos()
		{
			foreach (var character in deathsquitos)
			{
				if (character != null)
				{
					SE_Minion.DestroyCreature(character);
				}
			}
			deathsquitos.Clear();
		}

		/// <summary>
		/// Binds every config entry for this ability under the given category. ReplaceSummons uses
		/// its own ordering, and the other entries are admin-only and advanced, each clamped to its
		/// acceptable range.
		/// </summary>
		private static void SetupConfigs(ConfigFile config, string category)
		{
			ReplaceSummons = config.Bind(category, Configs.GenerateConfigKey("ReplaceSummons"), true, new ConfigDescription(
					"Destroys existing summons from this ability before spawning new ones when the ability is used again.",
					null,
					Configs.SetOrder(2, true, true)));
			AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 45, new ConfigDescription(
					"Determines the time, in seconds, that the player must wait before using the ability again.",
					new AcceptableValueRange<int>(0, 600),
					Configs.IsAdminOnlyAndAdvanced));
			AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 2, new ConfigDescription(
					"Determines the amount of energy required and consumed in order to cast the ability.",
					new AcceptableValueRange<int>(0, 20),
					Configs.IsAdminOnlyAndAdvanced));
			AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 5, new ConfigDescription(
					"Determines the radius within which nearby enemies will be struck with the area of effect damage.",
					new AcceptableValueRange<int>(1, 10),
					Configs.IsAdminOnlyAndAdvanced));
			BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage"), 10f, new ConfigDescription(
					"Poison damage at demigod skill level zero.",
					new AcceptableValueRange<float>(0f, 500f),
					Configs.IsAdminOnlyAndAdvanced));
			DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel"), 1.9f, new ConfigDescription(
					"Additional poison damage per demigod skill level.",
					new AcceptableValueRange<float>(0f, 10f),
					Configs.IsAdminOnlyAndAdvanced));
			DeathsquitoBaseDamage = config.Bind(category, Configs.GenerateConfigKey("DeathsquitoBaseDamage"), 10f, new ConfigDescription(
					"Summoned creature's damage at demigod skill level zero.",
					new AcceptableValueRange<float>(0f, 500f),
					Configs.IsAdminOnlyAndAdvanced));
			DeathsquitoDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DeathsquitoDamagePerLevel"), 1.9f, new ConfigDescription(
					"Summoned creature's additional damage per demigod skill level.",
					new AcceptableValueRange<float>(0f, 10f),
					Configs.IsAdminOnlyAndAdvanced));
			DeathsquitoDuration = config.Bind(category, Configs.GenerateConfigKey("DeathsquitoDuration", "seconds"), 30, new ConfigDescription(
					"Determines the time, in seconds, that the summoned creature will stay alive before returning to the ground.",
					new AcceptableValueRange<int>(1, 3600),
					Configs.IsAdminOnlyAndAdvanced));
			DeathsquitoSpawnCount = config.Bind(category, Configs.GenerateConfigKey("DeathsquitoSpawnCount"), 3, new ConfigDescription(
					"Determines how many deathsquitos will be spawned.",
					new AcceptableValueRange<int>(1, 10),
					Configs.IsAdminOnlyAndAdvanced));
			InfusedDeathsquitoSpawnCount = config.Bind(category, Configs.GenerateConfigKey("InfusedDeathsquitoSpawnCount"), 5, new ConfigDescription(
					"Determines how many deathsquitos will be spawned after infusion. Only applicable once the ability has been infused.",
					new AcceptableValueRange<int>(1, 10),
					Configs.IsAdminOnlyAndAdvanced));
		}
	}
}
