/*
 * Defines a demigod ability that summons one friendly Surtling, or two when the owner's abilities
 * are infused, and binds the BepInEx settings that tune it. Execute spawns each creature near the
 * player and scales its health and damage from the floored demigod skill level. It then makes the
 * creature tame and follows the owner, and attaches an SE_Minion status effect that carries the
 * duration, regeneration and damage values. Spawned characters are kept in SurtlingCharacters so
 * that Stop, or a recast with ReplaceSummons on, can destroy them. SetupConfigs must run before
 * the player-bound constructor, which reads the cooldown and energy-cost entries.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using global::NorseDemigods.StatusEffects;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilitySurtling : DemigodAbility
    {
        /// <summary>
        /// Distance passed to Helper.GetSpawnPoint, measured from the owner's center point along
        /// the spawn direction.
        /// </summary>
        private const float SpawnDistance = 5.0f;
        /// <summary>
        /// These static entries are shared by every instance and stay null until SetupConfigs binds
        /// them.
        /// </summary>
        private static ConfigEntry<bool> ReplaceSummons;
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

        public AbilitySurtling(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        /// <summary>
        /// AbilityCooldown and AbilityEnergyCost are read here, so SetupConfigs must already have
        /// bound them or this constructor throws a NullReferenceException.
        /// </summary>
        public AbilitySurtling(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            this.Icon = Resources.IconAbilitySurtling;
            this.Cooldown = AbilityCooldown.Value;
            this.EnergyCost = AbilityEnergyCost.Value;
        }

        /// <summary>
        /// Holds every Surtling spawned by this instance until DestroySurtlings clears it; entries
        /// can become null once Unity destroys the creature.
        /// </summary>
        public readonly List<Character> SurtlingCharacters = new List<Character>();

        /// <summary>
        /// Converts the configured percentage into health per second for the given character, e.g.
        /// 190 max health at 5% gives 190 * 5 / 100 = 9.5.
        /// </summary>
        public float GetHealthRegenerationPerSecond(Character character) => character.GetMaxHealth() * HealthRegenerationPerSecond.Value / 100.0f;

        /// <summary>
        /// Turns the integer percentage into a 0..1 fraction, e.g. 50 becomes 0.5.
        /// </summary>
        public float GetRegenerationChance() => EnergyRegenerationChance.Value / 100.0f;

        public override string GetTooltip()
        {
            // The tooltip text is formatted with the raw integer percentage, not the fraction from
            // GetRegenerationChance.
            return Helper.SafeFormat(base.GetTooltip(), EnergyRegenerationChance.Value);
        }

        /// <summary>
        /// Checks run in order: busy owner, then the base checks, then the interior rule. Only the
        /// interior rule shows its own message, and only when showMessage is true.
        /// </summary>
        public override bool CanExecute(bool showMessage = true)
        {
            // Player must not be in the middle of some other ability or performing some action.
            if (Helper.IsPlayerBusy(Owner, true, true, false))
            {
                return false;
            }
            if (!base.CanExecute(showMessage))
            {
                return false;
            }
            if (Owner.InInterior())
            {
                if (showMessage)
                {
                    Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_surtling_summon_interior"));
                }
                return false;
            }
            return true;
        }

        public override void Execute()
        {
            if (ReplaceSummons.Value)
            {
                DestroySurtlings();
            }
            // Infused abilities double the summon; the count then picks the directions below.
            var numSurtlings = Helper.AreAbilitiesInfused(Owner) ? 2 : 1;
            for (var i = 0; i < numSurtlings; ++i)
            {
                // A single Surtling spawns in front of the owner; with two, index 0 goes to the
                // owner's right and index 1 to the left.
                var direction = numSurtlings == 1 ? Owner.transform.forward : i == 0 ? Owner.transform.right : -Owner.transform.right;
                // When no spawn point is found, that Surtling is skipped silently and the loop
                // goes on.
                if (Helper.GetSpawnPoint(Owner.GetCenterPoint(), direction, SpawnDistance, 0.5f, float.MaxValue, out var spawnPoint))
                {
                    var surtling = Helper.SpawnGameObject("Surtling_Friendly", spawnPoint, Owner.transform.rotation);
                    if (surtling != null)
                    {
                        // The skill level is floored first, so fractional progress toward the next
                        // level has no effect on the scaling.
                        var skillLevel = Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
                        // Damage is interpolated along (level/100)^coefficient between the base
                        // and max values, then floored. Defaults at level 50: 0.5^1.5 ≈ 0.354,
                        // times (150 - 10) ≈ 49.5, plus 10 gives 59.5, floored to 59.
                        var damage = Mathf.Floor(Mathf.Pow(skillLevel / 100.0f, DamageCoefficient.Value) * (DamageAtMaxLevel.Value - DamageAtBaseLevel.Value) + DamageAtBaseLevel.Value);
                        // Health uses the same curve but is rounded down to a multiple of 5.
                        // Defaults at level 50: 0.354 * (500 - 25) + 25 ≈ 192.9, divided by 5 ≈
                        // 38.6, floored to 38, times 5 gives 190.
                        var newHp = Mathf.Floor((Mathf.Pow(skillLevel / 100.0f, HealthCoefficient.Value) * (HealthAtMaxLevel.Value - HealthAtBaseLevel.Value) + HealthAtBaseLevel.Value) / 5)*5;
                        var character = surtling.GetComponent<Character>();
                        character.SetMaxHealth(newHp);
                        // Health is filled only after the new maximum is set, so the Surtling
                        // starts at full scaled health.
                        character.SetHealth(character.GetMaxHealth());
                        // A Tameable component is added at runtime; its fields set a 5-second
                        // delay for unsummoning after the owner logs out and a 65-unit unsummon
                        // distance.
                        var tameable = character.gameObject.AddComponent<Tameable>();
                        tameable.m_unsummonOnOwnerLogoutSeconds = 5.0f;
                        tameable.m_unsummonDistance = 65.0f;
                        character.SetTamed(true);
                        // SE_Minion receives the lifetime, regeneration and damage settings. Its
                        // Ability field links the creature back to this instance.
                        var statusEffect = (SE_Minion)character.GetSEMan().AddStatusEffect((StatusEffect)ScriptableObject.CreateInstance(typeof(SE_Minion)), false);
                        statusEffect.Ability = this;
                        // Fractions, not percentages, are stored on the status effect, e.g. 50
                        // becomes 0.5 and 5 becomes 0.05.
                        statusEffect.EnergyRegenerationChance = EnergyRegenerationChance.Value / 100.0f;
                        statusEffect.HealthRegenerationFractionPerSecond = HealthRegenerationPerSecond.Value / 100.0f;
                        statusEffect.Duration = AbilityDuration.Value;
                        statusEffect.MaxHealth = newHp;
                        // The scaled damage is split 75% fire and 25% blunt, e.g. 59 becomes 44.25
                        // fire and 14.75 blunt.
                        statusEffect.Damages = new List<SE_Minion.Damage>
                        {
                            new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.FIRE, damage * 0.75f),
                            new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.BLUNT, damage * 0.25f)
                        };
                        // The cast assumes the spawned prefab's AI is a MonsterAI; it is set to
                        // follow the owner and put on alert straight away.
                        var monsterAi = (MonsterAI)character.GetBaseAI();
                        monsterAi.SetFollowTarget(Owner.gameObject);
                        monsterAi.Alert();
                        // Clearing Persistent on the creature's ZDO keeps the summon from being
                        // saved as part of the world.
                        character.m_nview.GetZDO().Persistent = false;
                        this.SurtlingCharacters.Add(character);
                        this.SpawnSpecialEffects(character);
                    }
                }

            }
            // base.Execute runs even when no Surtling could be spawned.
            base.Execute();
        }

        /// <summary>
        /// Summons are removed before the base stop logic runs.
        /// </summary>
        public override void Stop(bool keyUp = false)
        {
            DestroySurtlings();
            base.Stop(keyUp);
        }

        /// <summary>
        /// Plays a fire hit effect and a sound at the creature's center; the owner cheers only when
        /// withEmote is true, and Execute never passes it.
        /// </summary>
        public void SpawnSpecialEffects(Character character, bool withEmote = false)
        {
            Helper.SpawnGameObject("fx_DvergerMage_Fire_hit", character.GetCenterPoint(), Quaternion.identity);
            Helper.SpawnGameObject("sfx_dverger_fireball_rain_start", character.GetCenterPoint(), Quaternion.identity);
            if (withEmote)
            {
                Owner.StartEmote("cheer", true);
            }
        }

        /// <summary>
        /// Null entries, such as creatures Unity has already destroyed, are skipped; the list is
        /// then cleared so later calls start empty.
        /// </summary>
        private void DestroySurtlings()
        {
            foreach (var surtling in this.SurtlingCharacters)
            {
                if (surtling != null)
                {
                    SE_Minion.DestroyCreature(surtling, false, false);
                }
            }
            this.SurtlingCharacters.Clear();
        }

        /// <summary>
        /// Binds every setting under the given category. Each value is range-checked by its
        /// AcceptableValueRange; ReplaceSummons is the only entry without one.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            ReplaceSummons = config.Bind(category, Configs.GenerateConfigKey("ReplaceSummons"), true,
                new ConfigDescription("Destroys existing summons from this ability before spawning new ones when the ability is used again.", null, Configs.SetOrder(2, true, true)));

            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 60,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityDuration = config.Bind(category, Configs.GenerateConfigKey("AbilityDuration", "seconds"), 30,
                new ConfigDescription("Determines the time, in seconds, that the summoned creature will stay alive before turning into ashes.",
                    new AcceptableValueRange<int>(1, 3600), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 2,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            DamageAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtBaseLevel"), 10,
                new ConfigDescription("Summoned creature's damage at demigod skill level zero.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamageAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtMaxLevel"), 150,
                new ConfigDescription("Summoned creature's damage at the maximum demigod skill level.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            // The exponent shapes the level curve used in Execute; the 0.01 lower bound keeps the
            // exponent above zero.
            DamageCoefficient = config.Bind(category, Configs.GenerateConfigKey("DamageCoefficient"), 1.5f,
                new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level. " +
                                        "The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, " +
                                        "e.g. a coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient " +
                                        "of 1.25 will have a value of 42% of the maximum value at level 50; a coefficient of 1.5 will have a " +
                                        "value of 35% of the maximum value at level 50; a coefficient of 2.0 will have a value of 25% of the " +
                                        "maximum value at level 50.",
                new AcceptableValueRange<float>(0.01f, 5f), Configs.IsAdminOnlyAndAdvanced));

            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 50,
                new ConfigDescription("Determines the chance, as a percentage, that the summoned creature will regenerate energy for its master when hitting an enemy.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            HealthAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtBaseLevel"), 25,
                new ConfigDescription("Summoned creature's health at demigod skill level zero.",
                new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));

            // The health bounds are equal, which allows HealthAtMaxLevel to be set lower than
            // HealthAtBaseLevel; in that case health falls as the skill level rises.
            HealthAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtMaxLevel"), 500,
                new ConfigDescription("Summoned creature's health at the maximum demigod skill level.",
                new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));

            HealthCoefficient = config.Bind(category, Configs.GenerateConfigKey("HealthCoefficient"), 1.5f,
                new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level. " +
                                        "The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, " +
                                        "e.g. a coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient " +
                                        "of 1.25 will have a value of 42% of the maximum value at level 50; a coefficient of 1.5 will have a " +
                                        "value of 35% of the maximum value at level 50; a coefficient of 2.0 will have a value of 25% of the " +
                                        "maximum value at level 50.",
                new AcceptableValueRange<float>(0.01f, 5f), Configs.IsAdminOnlyAndAdvanced));

            HealthRegenerationPerSecond = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationPerSecond", "%"), 5,
                new ConfigDescription("Determines the approximate percentage of the maximum health regenerated per second for the summoned creature. " +
                                      "A value of 5% would mean it would take 20+ seconds for full regeneration from 0 health points.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

        }
    }
}
