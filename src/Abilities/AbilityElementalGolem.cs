/*
 * Summons a friendly stone golem in front of the owner, with health and damage that scale with the
 * demigod skill along configurable curves. Every instance reads the same static config entries,
 * which SetupConfigs binds. The constructor copies the cooldown and energy cost from them, and
 * CanExecute may later switch the cooldown to the infused value. Execute can first remove earlier
 * summons, then spawns and sets up the golem and attaches an SE_Minion status effect that holds
 * its scaled stats and lifetime. It records the golem in a list so that Stop or the next cast can
 * destroy it through DestroyStoneGolem.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using UnityEngine;
using NorseDemigods.StatusEffects;

namespace NorseDemigods.Abilities
{
    public class AbilityElementalGolem : DemigodAbility
    {
        /// <summary>
        /// Static, so all instances share the same configured values; they stay null until
        /// SetupConfigs has bound them, and every member reading .Value relies on that having run
        /// first.
        /// </summary>
        private static ConfigEntry<bool> ReplaceSummons;
        private static ConfigEntry<bool> ApplyGhostEffect;
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityDuration;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> DamageAtBaseLevel;
        private static ConfigEntry<int> DamageAtMaxLevel;
        private static ConfigEntry<float> DamageCoefficient;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<int> HealthAtBaseLevel;
        private static ConfigEntry<int> HealthAtMaxLevel;
        private static ConfigEntry<float> HealthCoefficient;
        private static ConfigEntry<int> HealthRegenerationPerSecond;
        private static ConfigEntry<int> InfusedAbilityCooldown;


        #region Config Setup

        /// <summary>
        /// Each entry is bound under the given category; values already stored in the config file
        /// take precedence over the defaults passed here.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            ReplaceSummons = config.Bind(category, Configs.GenerateConfigKey("ReplaceSummons"), true, new ConfigDescription("Destroys existing summons from this ability before spawning new ones when the ability is used again.", null, Configs.SetOrder(2, true, true)));
            ApplyGhostEffect = config.Bind(category, Configs.GenerateConfigKey("ApplyGhostEffect"), true, new ConfigDescription("Applies a ghost effect to wolves (does not apply to Ulv).", null, Configs.SetOrder(1, false, false)));


            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 120, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityDuration = config.Bind(category, Configs.GenerateConfigKey("AbilityDuration", "seconds"), 60, new ConfigDescription("Determines the time, in seconds, that the summoned creature will stay alive before turning into ashes.", new AcceptableValueRange<int>(1, 3600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 3, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            DamageAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtBaseLevel"), 10, new ConfigDescription("Summoned creature's damage at demigod skill level zero.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            DamageAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtMaxLevel"), 200, new ConfigDescription("Summoned creature's damage at the maximum demigod skill level.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            // For a skill level L from 0 to 100, the scaled value lies (L/100)^coefficient of the
            // way from the base value to the max value; at L = 50 and 1.5 that is 0.5^1.5 ≈ 0.354,
            // the 35% the description quotes.
            DamageCoefficient = config.Bind(category, Configs.GenerateConfigKey("DamageCoefficient"), 1.5f, new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level. The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, e.g. a coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient of 1.25 will have a value of 42% of the maximum value at level 50; a coefficient of 1.5 will have a value of 35% of the maximum value at level 50; a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.", new AcceptableValueRange<float>(0.01f, 5), Configs.IsAdminOnlyAndAdvanced));
            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 50, new ConfigDescription("Determines the chance, as a percentage, that the summoned creature will regenerate energy for its master when hitting an enemy.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            HealthAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtBaseLevel"), 50, new ConfigDescription("Summoned creature's health at demigod skill level zero.", new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));
            HealthAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtMaxLevel"), 2000, new ConfigDescription("Summoned creature's health at the maximum demigod skill level.", new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));
            HealthCoefficient = config.Bind(category, Configs.GenerateConfigKey("HealthCoefficient"), 1.5f, new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level. The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, e.g. a coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient of 1.25 will have a value of 42% of the maximum value at level 50; a coefficient of 1.5 will have a value of 35% of the maximum value at level 50; a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.", new AcceptableValueRange<float>(0.01f, 5), Configs.IsAdminOnlyAndAdvanced));
            HealthRegenerationPerSecond = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationPerSecond", "%"), 1, new ConfigDescription("Determines the approximate percentage of the maximum health regenerated per second for the summoned creature. A value of 5% would mean it would take 20+ seconds for full regeneration from 0 health points.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            InfusedAbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityCooldown", "seconds"), 90, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again. Overrides the default ability cooldown. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion Config Setup

        /// <summary>
        /// Distance ahead of the owner's center point, along the owner's facing, at which a spawn
        /// point is looked for.
        /// </summary>
        private const float SpawnDistance = 5f;

        /// <summary>
        /// Golems spawned by this instance since the last cleanup; entries may already be
        /// destroyed, which DestroyStoneGolem tolerates.
        /// </summary>
        readonly List<Character> stoneGolems = new List<Character>();
        /// <summary>
        /// The most recently spawned golem, or null after DestroyStoneGolem.
        /// </summary>
        public Character StoneGolemCharacter;

        public AbilityElementalGolem(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }
        /// <summary>
        /// Cooldown and energy cost are copied from config here, so a later config change only
        /// reaches instances created afterwards, apart from the infused cooldown that CanExecute
        /// applies.
        /// </summary>
        public AbilityElementalGolem(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityStoneGolem;

            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        /// <summary>
        /// Passes the energy regeneration chance percentage as the only format argument for the
        /// localized template.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), EnergyRegenerationChance.Value);
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityCooldown.Value);
        }

        /// <summary>
        /// The checks run in order: owner busy, base checks, indoors. The cooldown swap happens
        /// only after all of them pass, so a rejected cast leaves Cooldown untouched.
        /// </summary>
        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, true, false))
                return false;

            if (!base.CanExecute(showMessage))
                return false;

            if (Owner.InInterior())
            {
                if (showMessage)
					Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_elementalgolem_summon_interior"));
                return false;
            }

            // Once the owner's abilities are infused, this switches Cooldown to the infused value;
            // nothing in this method sets it back to AbilityCooldown.
            if (Cooldown != InfusedAbilityCooldown.Value && Helper.AreAbilitiesInfused(Owner))
                Cooldown = InfusedAbilityCooldown.Value;

            return true;
        }

        public override void Execute()
        {
            // Even though only 1 stone golem is supported by this ability, list usage supports other summoning abilities.
            if (ReplaceSummons.Value)
                DestroyStoneGolem();

            // The search starts from the owner's center point. When no point is found nothing is
            // spawned, yet base.Execute below still runs.
            if (Helper.GetSpawnPoint(Owner.GetCenterPoint(), Owner.transform.forward, SpawnDistance, 0.5f, float.MaxValue, out Vector3 spawnPoint, false))
            {
                GameObject stoneGolem = Helper.SpawnGameObject("StoneGolem_Friendly", spawnPoint, Owner.transform.rotation);
                if (stoneGolem != null)
                {
                    // 5 point steps.
                    float skillLevel = Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
                    // The skill level above is floored first. With the defaults (10 to 200,
                    // coefficient 1.5) at skill 50 this gives floor(0.354 × 190 + 10) =
                    // floor(77.2) = 77; skill 0 yields the base value and skill 100 the max value.
                    float damage = Mathf.Floor(Mathf.Pow(skillLevel / 100f, DamageCoefficient.Value) * (DamageAtMaxLevel.Value - DamageAtBaseLevel.Value) + DamageAtBaseLevel.Value);
                    // The result is rounded down to a multiple of 5. With the defaults at skill
                    // 50: 0.354 × 1950 + 50 = 739.4, divided by 5 is 147.9, floored to 147, times
                    // 5 gives 735.
                    float health = Mathf.Floor((Mathf.Pow(skillLevel / 100f, HealthCoefficient.Value) * (HealthAtMaxLevel.Value - HealthAtBaseLevel.Value) + HealthAtBaseLevel.Value) / 5) * 5;
                    StoneGolemCharacter = stoneGolem.GetComponent<Character>();
                    StoneGolemCharacter.SetMaxHealth(health);
                    // Health is set after the new maximum so that the golem starts at full health.
                    StoneGolemCharacter.SetHealth(StoneGolemCharacter.GetMaxHealth());
                    // Shrinks the golem to 70% of its prefab size.
                    StoneGolemCharacter.transform.localScale *= 0.7f;
                    StoneGolemCharacter.m_tolerateFire = true;
                    StoneGolemCharacter.m_damageModifiers = new HitData.DamageModifiers
                    {
                        m_blunt = HitData.DamageModifier.Resistant,
                        m_slash = HitData.DamageModifier.Resistant,
                        m_pierce = HitData.DamageModifier.Resistant,
                        m_fire = HitData.DamageModifier.VeryResistant,
                        m_frost = HitData.DamageModifier.Weak,
                        m_lightning = HitData.DamageModifier.Weak,
                        m_poison = HitData.DamageModifier.Immune,
                        m_chop = HitData.DamageModifier.Ignore,
                        m_pickaxe = HitData.DamageModifier.Ignore
                    };

                    // The added Tameable gets unsummon settings of 5 seconds after the owner logs
                    // out and a distance of 65 units.
                    Tameable tameable = StoneGolemCharacter.gameObject.AddComponent<Tameable>();
                    tameable.m_unsummonOnOwnerLogoutSeconds = 5;
                    tameable.m_unsummonDistance = 65f;
                    StoneGolemCharacter.SetTamed(true);

                    // SE_Minion carries the golem's scaled stats and lifetime. Config percentages
                    // become fractions: the default 50% energy chance becomes 0.5, and 1% health
                    // regeneration becomes 0.01. Ability points back to this instance.
                    SE_Minion minion = (SE_Minion) StoneGolemCharacter.GetSEMan().AddStatusEffect((StatusEffect) ScriptableObject.CreateInstance(typeof(SE_Minion)), false);
                    minion.Ability = this;
                    minion.EnergyRegenerationChance = EnergyRegenerationChance.Value / 100f;
                    minion.HealthRegenerationFractionPerSecond = HealthRegenerationPerSecond.Value / 100f;
                    minion.Duration = AbilityDuration.Value;
                    minion.MaxHealth = health;
                    // The scaled damage is split 75% blunt and 25% pierce, so 77 damage gives
                    // 57.75 blunt and 19.25 pierce.
                    minion.Damages = new List<SE_Minion.Damage>
                    {
                        new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.BLUNT, damage * 0.75f),
                        new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.PIERCE, damage * 0.25f)
                    };
                    // Casts the golem's AI to MonsterAI, makes it follow the owner and alerts it
                    // at once.
                    MonsterAI monsterAI = (MonsterAI) StoneGolemCharacter.GetBaseAI();
                    monsterAI.SetFollowTarget(Owner.gameObject);
                    monsterAI.Alert();

                    // A non-persistent ZDO is not saved with the world; the golem is also tracked
                    // in the list that DestroyStoneGolem clears.
                    StoneGolemCharacter.m_nview.GetZDO().Persistent = false;
                    stoneGolems.Add(StoneGolemCharacter);

                    SpawnSpecialEffects(StoneGolemCharacter, true);
                }
            }

            // Runs whether or not a golem was spawned.
            base.Execute();
        }

        /// <summary>
        /// Removes the golem before the base stop logic runs.
        /// </summary>
        public override void Stop(bool keyUp = false)
        {
            DestroyStoneGolem();

            base.Stop(keyUp);
        }

		/// <summary>
		/// Plays a fire burst and an explosion sound at the character. With withEmote, the owner
		/// also gets an impact sound, a cheer emote and 100 noise.
		/// </summary>
		public void SpawnSpecialEffects(Character character, bool withEmote = false)
		{
			Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFireExplosion2, character.transform.position + Vector3.up * 0.75f, Quaternion.identity));
			Helper.PlaySoundEffect(Resources.SfxExplosion, character.transform.position);

			if (withEmote)
			{
                Helper.PlaySoundEffect(Resources.SfxDramaticImpact, Owner.transform.position);
                Owner.StartEmote("cheer", true);
				Owner.AddNoise(100f);
			}
		}

		/// <summary>
		/// Entries that Unity has already destroyed compare equal to null and are skipped; the list
		/// is cleared either way, so stale references do not pile up.
		/// </summary>
		private void DestroyStoneGolem()
		{
			foreach (Character character in stoneGolems)
				if (character != null)
                    SE_Minion.DestroyCreature(character);
			stoneGolems.Clear();
			StoneGolemCharacter = null;
		}

		/// <summary>
		/// Static accessor, so other code can read the ghost-effect setting without an ability
		/// instance.
		/// </summary>
		public static bool ShouldApplyGhostEffect() => ApplyGhostEffect.Value;
	}
}
