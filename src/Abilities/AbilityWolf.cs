/*
 * Summons a tamed wolf that follows its owner, with stats that scale with the owner's demigod
 * skill. Execute spawns the prefab in front of the player and attaches SE_Wolf to the creature and
 * SE_Ability_Wolf to the player, both pointing back to this instance. It then sets up Tameable and
 * MonsterAI and restores the name, feeding time, stars and health from a DataPropertyWolf kept on
 * the Demigod. Stop writes those values back and destroys the creature, or drops the stored data
 * if the wolf is gone or dead. The static config entries drive the stat formulas in
 * UpdateProperties, UpdateLevel and the tooltip and regeneration getters, so SetupConfigs must
 * bind them before the player constructor reads AbilityCooldown.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.DataProperties;
using NorseDemigods.StatusEffects;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityWolf : DemigodAbility
    {
        /// <summary>
        /// Cast from the ability parameters in both constructors. The theme picks the reflected
        /// damage type and the summon effects, and the prefab name turns on the Ulv- and
        /// Wolf-specific tweaks in Execute and UpdateProperties.
        /// </summary>
        public AbilityProperty AbilityProperties;
        /// <summary>
        /// Lives on the Demigod through GetOrAddProperty, so name, health, last feeding time and
        /// hit count carry over between summons of separate wolf objects.
        /// </summary>
        public DataPropertyWolf DataProperties;
        public SE_Ability_Wolf WolfAbilityStatusEffect;
        public SE_Wolf WolfCreatureStatusEffect;
        public Character WolfCharacter;
        public Tameable WolfTameable;
        public MonsterAI WolfMonsterAI;

        /// <summary>
        /// Captured on the first UpdateProperties call only. Later calls scale from these original
        /// speeds instead of compounding on values already multiplied.
        /// </summary>
        private WolfBaseStats wolfBaseStats;

        /// <summary>
        /// Distance ahead of the owner's center point at which Execute asks for a spawn position.
        /// </summary>
        public const float SpawnDistance = 5.0f;
        public const float ResummonDistance = 30.0f;
        public const float DistanceToCatchUp = 35.0f;
        public const float DistanceToResummon = 50.0f;
        public const float DistanceToUnsummon = 55.0f;

        // region Valheim configs

        private static ConfigEntry<bool> ApplyGhostEffect;
        
        // endregion

        // region Unique configs
        
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> BonusDamageWhenFed;
        private static ConfigEntry<int> BonusHealthPerStar;
        private static ConfigEntry<int> DamageAtBaseLevel;
        private static ConfigEntry<int> DamageAtMaxLevel;
        private static ConfigEntry<float> DamageCoefficient;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<int> HealthAtBaseLevel;
        private static ConfigEntry<int> HealthAtMaxLevel;
        private static ConfigEntry<float> HealthCoefficient;
        private static ConfigEntry<int> HealthRegEveryFiveSeconds;
        private static ConfigEntry<int> HealthRegFractionInCombat;
        private static ConfigEntry<string> HitsRequiredPerStar;
        private static ConfigEntry<int> ScaleAtBaseLevel;
        private static ConfigEntry<int> ScaleAtMaxLevel;
        
        // endregion

        // region Infusion configs

        private static ConfigEntry<int> InfusedDamageReflected;
        
        // endregion

        // region Config members

        private static List<uint> HitsRequiredPerStarValues;
        
        // endregion
        
        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Read through ShouldApplyGhostEffect.
            ApplyGhostEffect = config.Bind(category, Configs.GenerateConfigKey("ApplyGhostEffect"), true,
                new ConfigDescription("Applies a ghost effect to wolves (does not apply to Ulv).", null,
                    Configs.SetOrder(1)));
            
            // Copied into Cooldown once in the player constructor, so a changed value only affects
            // abilities constructed afterwards.
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 50,
                new ConfigDescription(
                    "Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            // Turned into a multiplier by GetDamageFactor: 25 gives 1.25 while the wolf is not
            // hungry.
            BonusDamageWhenFed = config.Bind(category, Configs.GenerateConfigKey("BonusDamageWhenFed", "%"), 25,
                new ConfigDescription(
                    "Determines the additional damage, as a percentage, that the summoned wolf will do when happy (fed).",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            // Multiplies max health by (percent / 100 × stars + 1): 25% with two stars gives 1.5.
            BonusHealthPerStar = config.Bind(category, Configs.GenerateConfigKey("BonusHealthPerStar", "%"), 25,
                new ConfigDescription(
                    "Determines the additional maximum health, as a percentage, per star (the default maximum number of stars is 2).",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            DamageAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtBaseLevel"), 5,
                new ConfigDescription("Summoned wolf's base damage at demigod skill level zero.",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            DamageAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtMaxLevel"), 80,
                new ConfigDescription("Summoned wolf's base damage at the maximum demigod skill level.",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            // UpdateProperties raises (skill / 100) to this power. At skill 50 with 1.5, 0.5^1.5 ≈
            // 0.354 of the span between base and max damage, which matches the 35% in the
            // description.
            DamageCoefficient = config.Bind(category, Configs.GenerateConfigKey("DamageCoefficient"), 1.5f,
                new ConfigDescription(
                    "The coefficient in the exponential equation, so that the value does not increase linearly per level. " +
                    "The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, e.g. " +
                    "a coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient of 1.25 will have a value " +
                    "of 42% of the maximum value at level 50; a coefficient of 1.5 will have a value of 35% of the maximum value at level 50; " +
                    "a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.",
                    new AcceptableValueRange<float>(0.01f, 5.0f), Configs.IsAdminOnlyAndAdvanced));
            // GetRegenerationChance divides this by 100, so 50 becomes 0.5.
            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"), 50,
                new ConfigDescription("Determines the chance, as a percentage, that the summoned wolf will " +
                                      "regenerate one energy point for its master when hitting an enemy.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            HealthAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtBaseLevel"), 100,
                new ConfigDescription("Summoned wolf's base health at demigod skill level zero.",
                    new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));
            HealthAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtMaxLevel"), 3000,
                new ConfigDescription("Summoned wolf's base health at the maximum demigod skill level.",
                    new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));
            HealthCoefficient = config.Bind(category, Configs.GenerateConfigKey("HealthCoefficient"), 1.5f,
                new ConfigDescription(
                    "The coefficient in the exponential equation, so that the value does not increase linearly per level. " +
                    "The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, e.g. " +
                    "a coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient of 1.25 will have a value " +
                    "of 42% of the maximum value at level 50; a coefficient of 1.5 will have a value of 35% of the maximum value at level 50; " +
                    "a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.",
                    new AcceptableValueRange<float>(0.01f, 5.0f), Configs.IsAdminOnlyAndAdvanced));
            // GetHealthRegenerationEveryFiveSeconds floors maxHealth × percent / 100 before the
            // healing modifier. For example, 1125 max health at 5% gives 56.
            HealthRegEveryFiveSeconds = config.Bind(category, Configs.GenerateConfigKey("HealthRegEveryFiveSeconds", "%"), 5,
                new ConfigDescription("Determines the approximate percentage of the maximum health regenerated every " +
                                      "five seconds for the summoned wolf when not in combat. A value of 5% would mean " +
                                      "it would take 100+ seconds for full regeneration from 0 health points.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            // Applied on top of the out-of-combat amount: 56 × 40% floors to 22.
            HealthRegFractionInCombat = config.Bind(category, Configs.GenerateConfigKey("HealthRegFractionInCombat", "%"),
                40,
                new ConfigDescription(
                    "Determines the fraction of the health regeneration kept by the summoned wolf while in combat.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            // Parsed into HitsRequiredPerStarValues. A hit count reaching entry i makes the wolf
            // level i + 2, which is i + 1 stars.
            HitsRequiredPerStar = config.Bind(category, Configs.GenerateConfigKey("HitsRequiredPerStar"), "40, 100",
                new ConfigDescription(
                    "Determines how many times the summoned wolf needs to hit an enemy in order to gain a star, increasing its maximum health. " +
                    "Format: 'hits_required_for_1_star, hits_required_for_2_stars, (...)'. A value of '40, 100' would mean 40 hits required " +
                    "for one star, and 100 for two stars.", null, Configs.IsAdminOnlyAndAdvanced));
            // Scale runs linearly from base to max percent with skill. At skill 50 with 60 and 100
            // it is 0.6 + 0.4 × 0.5 = 0.8 before prefab tweaks. The minimum of 10 also keeps the
            // speed ratio in UpdateProperties from dividing by zero.
            ScaleAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("ScaleAtBaseLevel"), 60,
                new ConfigDescription("Determines the scale, as a percentage, for the summoned wolf at demigod skill level zero.",
                    new AcceptableValueRange<int>(10, 200), Configs.IsAdminOnlyAndAdvanced));
            ScaleAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("ScaleAtMaxLevel"), 100,
                new ConfigDescription("Determines the scale, as a percentage, for the summoned wolf at the maximum demigod skill level.",
                    new AcceptableValueRange<int>(10, 200), Configs.IsAdminOnlyAndAdvanced));
            // Used by OnWolfHarmed as a fraction of the blockable damage the wolf takes, and shown
            // in the infused tooltip.
            InfusedDamageReflected = config.Bind(category, Configs.GenerateConfigKey("InfusedDamageReflected", "%"), 5,
                new ConfigDescription("Determines the fraction, as a percentage, of the damage taken by the wolf reflected back at the attacker. " +
                                      "Does not work against bosses. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 500), Configs.SetOrder(-1, isAdminOnly: true)));
            
            // Reparses the star thresholds whenever the setting changes. The direct call right
            // after fills the list at startup as well.
            HitsRequiredPerStar.SettingChanged += HitsRequiredPerStarSettingChanged;
            HitsRequiredPerStarSettingChanged(null, null);
        }
        
        private static void HitsRequiredPerStarSettingChanged(object sender, System.EventArgs e)
        {
            // The list is passed by ref so the helper can fill or replace it. Its return value
            // only decides which log line is written.
            if (Helper.StringToUIntegersInSequence(HitsRequiredPerStar.Value, ref HitsRequiredPerStarValues))
                Jotunn.Logger.LogInfo(
                    $"Config entry '{nameof(HitsRequiredPerStar)}' for entity '{nameof(AbilityWolf)}' parsed successfully.");
            else
                Jotunn.Logger.LogError(
                    $"Could not parse config entry '{nameof(HitsRequiredPerStar)}' for entity '{nameof(AbilityWolf)}'.");
        }

        /// <summary>
        /// Holds the creature's speeds from before any skill-based scaling, as captured by
        /// UpdateProperties.
        /// </summary>
        public class WolfBaseStats
        {
            public float RunSpeed;
            public float WalkSpeed;
            public float SwimSpeed;
            public float TurnSpeed;
        }
        
        /// <summary>
        /// Only reads the properties; icon, cooldown and the buff and stop flags are set by the
        /// player constructor alone.
        /// </summary>
        public AbilityWolf(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
            AbilityProperties = (AbilityProperty)abilityInfo.Properties;
        }

        /// <summary>
        /// Decides whether reflected damage is frost or poison and which particle and sound effects
        /// play on summon and dismissal.
        /// </summary>
        public enum AbilityTheme
        {
            FROST,
            NATURE
        }

        public class AbilityProperty
        {
            public AbilityTheme AbilityTheme;
            public string WolfPrefab;
        }

        public AbilityWolf(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod,
            abilityInfo)
        {
            AbilityProperties = (AbilityProperty)abilityInfo.Properties;
            Icon = Resources.IconAbilityWolf;
            // Read once here, so later config changes don't reach this instance.
            Cooldown = AbilityCooldown.Value;
            IsBuff = true;
            CanBeStopped = true;
        }

        public override string GetInfusedTooltip()
        {
            // Fills the base infused text with the reflected percentage scaled by the global
            // damage modifier.
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedDamageReflected.Value * Helper.GetDamageModifier());
        }

        public string GetExtendedTooltip()
        {
            // Arguments in placeholder order: base tooltip, health per star, fed damage bonus,
            // scaled regeneration out of combat, in-combat regeneration rounded to a whole number
            // (5 × 40 / 100 = 2 with a modifier of 1), energy chance and the infused text.
            return Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$ability_wolf_extended_tooltip"), GetTooltip(),
                BonusHealthPerStar.Value,
                BonusDamageWhenFed.Value,
                HealthRegEveryFiveSeconds.Value * Helper.GetHealingModifier(),
                (HealthRegEveryFiveSeconds.Value * HealthRegFractionInCombat.Value * Helper.GetHealingModifier() / 100f).ToString("0"),
                EnergyRegenerationChance.Value,
                GetInfusedTooltip());
        }

        /// <summary>
        /// Checks run in order: a busy player fails silently, then the base checks, then interiors,
        /// which show a message only when showMessage is set.
        /// </summary>
        public override bool CanExecute(bool showMessage = true)
        {
            // If the player is busy, return false.
            if (Helper.IsPlayerBusy(Owner, true, true, true))
            {
                return false;
            }

            // If the ability cannot be executed, return false.
            if (base.CanExecute(showMessage) == false)
            {
                return false;
            }

            // If the player is on an interior, return false.
            if (Owner.InInterior())
            {
                if(showMessage)
                    Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_wolf_summon_interior"));
                return false;
            }

            return true;
        }

        public override void Execute()
        {
            // Get the spawn point.
            if (Helper.GetSpawnPoint(Owner.GetCenterPoint(), Owner.transform.forward, SpawnDistance, 0.5f,
                float.MaxValue, out Vector3 position) == false)
            {
                return;
            }

            // Spawn the wolf.
            GameObject wolfGameObject = Helper.SpawnGameObject(AbilityProperties.WolfPrefab, position, Owner.transform.rotation);
            if (wolfGameObject == null)
            {
                return;
            }

            // Retrieve or create the data property.
            DataProperties = Demigod.GetOrAddProperty<DataPropertyWolf>();

            if (DataProperties.Name == null)
            {
                DataProperties.Name = Resources.GetRandomWolfName();
            }

            // Setup the character.
            WolfCharacter = wolfGameObject.GetComponent<Character>();

            // Apply the status effect to the NPC.
            WolfCreatureStatusEffect = (SE_Wolf)WolfCharacter.GetSEMan().AddStatusEffect(
                (SE_Wolf)ScriptableObject.CreateInstance(typeof(SE_Wolf)));
            WolfCreatureStatusEffect.Ability = this;

            // Apply the status effect to the player.
            WolfAbilityStatusEffect = (SE_Ability_Wolf)Owner.GetSEMan().AddStatusEffect(
                (SE_Ability_Wolf)ScriptableObject.CreateInstance(typeof(SE_Ability_Wolf)));
            WolfAbilityStatusEffect.Ability = this;

            // Get the component or clone a new one.
            WolfTameable = WolfCharacter.GetComponent<Tameable>();
            // Some prefabs have no Tameable, so one is copied from the Wolf_Friendly prefab onto
            // the spawned object.
            if (WolfTameable == null)
            {
                WolfTameable = Helper.CopyComponent(
                    ZNetScene.instance.GetPrefab("Wolf_Friendly").GetComponent<Tameable>(),
                    wolfGameObject, new[] { typeof(EffectList) });
            }

            // Setup tameable.
            WolfCharacter.SetTamed(true);
            WolfTameable.SetText(DataProperties.Name);
            WolfTameable.m_commandable = true;
            // An hour of fed time per feeding, a five-second unsummon after the owner logs out,
            // and unsummoning beyond 65 units.
            WolfTameable.m_fedDuration = 3600.0f;
            WolfTameable.m_unsummonOnOwnerLogoutSeconds = 5.0f;
            WolfTameable.m_unsummonDistance = 65.0f;

            // Setup MonsterAI.
            WolfMonsterAI = (MonsterAI)WolfCharacter.GetBaseAI();
            WolfMonsterAI.SetFollowTarget(Owner.gameObject);
            WolfMonsterAI.m_fleeIfLowHealth = 0.3f;
            WolfMonsterAI.m_consumeSearchRange = 10.0f;
            WolfMonsterAI.m_consumeSearchInterval = 2.0f;
            // A prefab with no food list gets the Wolf_Friendly list so it can eat and become fed.
            // The AI is linked to the Tameable only in this branch.
            if (WolfMonsterAI.m_consumeItems.Count == 0)
            {
                foreach (var consumeItem in ZNetScene.instance.GetPrefab("Wolf_Friendly").gameObject
                    .GetComponent<MonsterAI>().m_consumeItems)
                {
                    WolfMonsterAI.m_consumeItems.Add(consumeItem);
                }

                WolfMonsterAI.m_tamable = WolfTameable;
            }

            // Adjust the settings if the Ulv prefab is being used.
            if (AbilityProperties.WolfPrefab == "Ulv_Friendly")
            {
                WolfCharacter.m_canSwim = false;
                WolfMonsterAI.Wakeup();
            }

            // The wolf is kept out of the saved world; its state carries over through
            // DataProperties instead.
            WolfCharacter.m_nview.GetZDO().Persistent = false;

            // Retrieve the data properties.
            if (DataProperties.LastFeeding != 0L)
            {
                WolfTameable.GetComponent<ZNetView>().GetZDO().Set("TameLastFeeding", DataProperties.LastFeeding);
            }

            // Stars must be restored before UpdateProperties, because the max health and Ulv scale
            // formulas read the current level.
            if (DataProperties.HitCount > 0)
            {
                UpdateLevel();
            }

            UpdateProperties();
            SpawnSpecialEffects(withEmote: true);

            // Restored after UpdateProperties recomputes max health. A zero stored health leaves
            // the freshly spawned health.
            if (DataProperties.Health > 0.0f)
            {
                WolfCharacter.SetHealth(DataProperties.Health);
            }

            // Execute the base method.
            base.Execute();
        }

        /// <summary>
        /// A living wolf has its name, health and feeding time stored before it is destroyed. A
        /// missing or dead wolf causes the whole stored property to be removed, so the next summon
        /// starts with a new name and no hits. base.Stop runs in every case.
        /// </summary>
        public override void Stop(bool keyUp = false)
        {
            // If the ability is active...
            if (IsActive)
            {
                // Store data and remove the creature.
                if (WolfCharacter != null && WolfTameable.m_nview != null && WolfTameable.m_nview.GetZDO() != null &&
                    WolfCharacter.GetHealth() > 0.0f)
                {
                    DataProperties.Name = WolfTameable.GetHoverName();
                    DataProperties.Health = WolfCharacter.GetHealth();
                    DataProperties.LastFeeding = WolfTameable.m_nview.GetZDO().GetLong("TameLastFeeding");
                    SE_Minion.DestroyCreature(WolfCharacter);
                    SpawnSpecialEffects();
                }
                else
                {
                    DataProperties = (DataPropertyWolf)Demigod.RemoveProperty(DataProperties);
                }
            }

            base.Stop(keyUp);
        }

        public void OnWolfHarmed(Character attacker, HitData hit)
        {
            // Reflection needs a non-boss attacker hostile to the owner and the infused-abilities
            // attribute on the demigod.
            if (attacker != null &&
                attacker.IsBoss() == false &&
                Demigod.HasAttribute<AttributeInfusedAbilities>() &&
                Helper.AreCharactersEnemies(attacker, Owner))
            {
                var counterHit = new HitData();
                // Only blockable damage is reflected. For example, 200 blockable damage at 5% with
                // a modifier of 1 sends back 10 frost or poison damage.
                var counterCoefficient = (InfusedDamageReflected.Value / 100.0f) * Helper.GetDamageModifier();

                switch (AbilityProperties.AbilityTheme)
                {
                    case AbilityTheme.FROST:
                        counterHit.m_damage.m_frost = hit.m_damage.GetTotalBlockableDamage() * counterCoefficient;
                        break;
                    case AbilityTheme.NATURE:
                        counterHit.m_damage.m_poison = hit.m_damage.GetTotalBlockableDamage() * counterCoefficient;
                        break;
                }

                counterHit.m_point = attacker.GetCenterPoint();
                // The counter hit is credited to the wolf, not to the owner.
                counterHit.SetAttacker(WolfCharacter);

                attacker.Damage(counterHit);
            }
        }

        /// <summary>
        /// Plays theme effects at the wolf when it exists. The owner's cheer emote plays only when
        /// asked, which Execute does and Stop does not.
        /// </summary>
        public void SpawnSpecialEffects(bool withEmote = false)
        {
            if (WolfCharacter != null)
            {
                switch (AbilityProperties.AbilityTheme)
                {
                    case AbilityTheme.FROST:
                        Helper.SpawnGameObject("fx_DvergerMage_Ice_hit", WolfCharacter.GetCenterPoint(), Quaternion.identity);
                        break;
                    case AbilityTheme.NATURE:
                        var go = Helper.SpawnGameObject("vfx_blob_death", WolfCharacter.transform.position, Quaternion.identity);
                        // The blob death effect is enlarged threefold to fit a wolf-sized
                        // creature.
                        go.transform.localScale *= 3.0f;
                        Helper.SpawnGameObject("sfx_blob_hit", WolfCharacter.GetCenterPoint(), Quaternion.identity);
                        break;
                }
                Helper.SpawnGameObject("sfx_wolf_attack", WolfCharacter.GetCenterPoint(), Quaternion.identity);
            }

            if (withEmote)
            {
                Owner.StartEmote("cheer", true);
            }
        }

        /// <summary>
        /// Scans thresholds from highest to lowest and stops at the first one met whose level is
        /// above the current one, so the level only ever rises. With "40, 100" and a level-1 wolf,
        /// 120 hits gives level 3 and 50 hits gives level 2. With a level-3 wolf and 50 hits,
        /// nothing changes. Returns true only when the level was raised.
        /// </summary>
        public bool UpdateLevel()
        {
            var returnValue = false;

            if (HitsRequiredPerStarValues != null && HitsRequiredPerStarValues.Count > 0)
            {
                for (var i = HitsRequiredPerStarValues.Count - 1; i >= 0; i--)
                {
                    if (DataProperties.HitCount >= HitsRequiredPerStarValues[i] && WolfCharacter.GetLevel() < i + 2)
                    {
                        WolfCharacter.SetLevel(i + 2);
                        returnValue = true;
                        break;
                    }
                }
            }

            return returnValue;
        }

        public void UpdateProperties()
        {
            // Update the properties of the wolf.
            var skillLevel = Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
            // Level 1 means no stars.
            var numberOfStars = WolfCharacter.GetLevel() - 1;

            // Update the health and health regeneration.
            WolfCharacter.SetMaxHealth(
                Helper.GetSummonHealthModifier(Owner) *
                Mathf.Floor(
                    ((Mathf.Pow((skillLevel / 100.0f), HealthCoefficient.Value) * (HealthAtMaxLevel.Value - HealthAtBaseLevel.Value)) + HealthAtBaseLevel.Value) * // Exponential (grows faster with higher level).
                    ((BonusHealthPerStar.Value / 100.0f) * numberOfStars + 1) / 5.0f) * 5);

            // Update the scale.
            WolfCharacter.transform.localScale = Vector3.one * ((ScaleAtBaseLevel.Value / 100.0f) + (ScaleAtMaxLevel.Value - ScaleAtBaseLevel.Value) / 100.0f * (skillLevel / 100.0f));

            // Fix scaling issues with the Ulv prefab.
            if (AbilityProperties.WolfPrefab == "Ulv_Friendly")
            {
                // Ulv gets +0.2 on every axis, then shrinks to 70% once it has a star. At skill 50
                // that is 0.8 + 0.2 = 1.0, then 0.7.
                WolfCharacter.transform.localScale += new Vector3(0.2f, 0.2f, 0.2f);
                if (WolfCharacter.GetLevel() > 1)
                {
                    WolfCharacter.transform.localScale *= 0.7f;
                }
            }
            else if (AbilityProperties.WolfPrefab == "Wolf_Friendly")
            {
                // At skill 50 with defaults, 0.8 + 0.2 gives full size 1.0.
                WolfCharacter.transform.localScale += Vector3.one * 0.2f;
            }

            // Update the damage.
            WolfCreatureStatusEffect.Damage =
                Mathf.Floor(Mathf.Pow((skillLevel / 100.0f), DamageCoefficient.Value) * (DamageAtMaxLevel.Value - DamageAtBaseLevel.Value) + DamageAtBaseLevel.Value); // Exponential (grows faster with higher level).

            // Store base stats.
            wolfBaseStats ??= new WolfBaseStats
            {
                RunSpeed = WolfCharacter.m_runSpeed,
                WalkSpeed = WolfCharacter.m_walkSpeed,
                SwimSpeed = WolfCharacter.m_swimSpeed,
                TurnSpeed = WolfCharacter.m_turnSpeed
            };

            // Update speed based on scale.
            var scaleModifier = ((float)ScaleAtMaxLevel.Value / ScaleAtBaseLevel.Value - 1) * (skillLevel / 100f) + 1;

            WolfCharacter.m_runSpeed = (wolfBaseStats.RunSpeed * scaleModifier);
            WolfCharacter.m_swimSpeed = (wolfBaseStats.SwimSpeed * scaleModifier);
            WolfCharacter.m_walkSpeed = (wolfBaseStats.WalkSpeed * WolfCharacter.transform.localScale.x);
            WolfCharacter.m_turnSpeed = (wolfBaseStats.TurnSpeed * 2);
        }

        /// <summary>
        /// A hungry wolf deals plain damage. A fed one gets 1 + bonus / 100.
        /// </summary>
        public float GetDamageFactor(bool isHungry)
        {
            if (isHungry == true)
            {
                return 1.0f;
            }
            else
            {
                return (BonusDamageWhenFed.Value / 100f) + 1f;
            }
        }

        public float GetDamageFactor()
        {
            // Uses the Tameable's hunger state, so it needs a wolf set up by Execute.
            return GetDamageFactor(WolfTameable.IsHungry());
        }

        public float GetRegenerationChance()
        {
            return (EnergyRegenerationChance.Value / 100.0f);
        }

        public float GetHealthRegenerationEveryFiveSeconds(float maxHealth)
        {
            return (Mathf.Floor(maxHealth * (HealthRegEveryFiveSeconds.Value / 100.0f)) * Helper.GetHealingModifier());
        }

        public float GetHealthRegenerationEveryFiveSeconds(Character character)
        {
            return GetHealthRegenerationEveryFiveSeconds(character.GetMaxHealth());
        }

        public float GetHealthRegenerationInCombatEveryFiveSeconds(float maxHealth)
        {
            // The out-of-combat amount, modifier included, is scaled by the in-combat fraction and
            // floored again.
            return Mathf.Floor(GetHealthRegenerationEveryFiveSeconds(maxHealth) *
                               (HealthRegFractionInCombat.Value / 100.0f));
        }

        public float GetHealthRegenerationInCombatEveryFiveSeconds(Character character)
        {
            return GetHealthRegenerationInCombatEveryFiveSeconds(character.GetMaxHealth());
        }
        
        /// <summary>
        /// Static, so it can be read without a summoned wolf.
        /// </summary>
        public static bool ShouldApplyGhostEffect()
        {
            return ApplyGhostEffect.Value;
        }
    }
}
