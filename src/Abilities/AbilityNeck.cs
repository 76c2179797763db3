/*
 * Summons one friendly neck creature, or two once the player's abilities are infused, and runs it
 * as a buff until it is stopped or every neck has died. Static config entries set the necks'
 * damage, health, regeneration and harvesting behaviour. Execute scales these values by the
 * demigod skill level, applies them to each spawned creature and records it in NeckCharacters.
 * Update prunes dead necks every frame and about once per second stops the ability when none
 * remain. Stop destroys every tracked neck through DestroyNecks before the base class stop runs.
 */
using BepInEx.Configuration;
using Jotunn;
using JetBrains.Annotations;

using System.Collections.Generic;

using UnityEngine;

namespace NorseDemigods.Abilities
{
    [UsedImplicitly]
    public class AbilityNeck : DemigodAbility
    {
        /// <summary>
        /// Distance from the player's center point at which Execute looks for a spawn point for
        /// each neck.
        /// </summary>
        public const float SpawnDistance = 3f;

        /// <summary>
        /// ApplyGhostEffect is only read through ShouldApplyGhostEffect; the other two entries are
        /// copied onto each neck's status effect or AI in Execute.
        /// </summary>
        private static ConfigEntry<bool> ApplyGhostEffect, ApplyShieldEffect, FleeFromEnemies;
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> DamageAtBaseLevel, DamageAtMaxLevel;
        private static ConfigEntry<float> DamageCoefficient;
        private static ConfigEntry<int> HealthAtBaseLevel, HealthAtMaxLevel;
        private static ConfigEntry<float> HealthCoefficient;
        /// <summary>
        /// Stored as a whole percentage; Execute divides it by 100 to get the fraction per second
        /// passed to the minion status effect.
        /// </summary>
        private static ConfigEntry<int> HealthRegenerationPerSecond;   // In %
        private static ConfigEntry<short> InfusedToolTier;
        private static ConfigEntry<int> LookForResourcesRadius;
        private static ConfigEntry<string> DestructiblesList;
        /// <summary>
        /// Parsed form of DestructiblesList, rebuilt by DestructiblesListSettingChanged and copied
        /// to an array for each neck's AI at spawn time.
        /// </summary>
        private static List<string> DestructiblesListPrefabs;

        /// <summary>
        /// Binds every config entry of this ability under the given category, then parses the
        /// destructibles list once.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {

            ApplyGhostEffect = config.Bind(category, Configs.GenerateConfigKey("ApplyGhostEffect"), true, new ConfigDescription("Applies a ghost effect to necks.", null, Configs.SetOrder(3)));

            ApplyShieldEffect = config.Bind(category, Configs.GenerateConfigKey("ApplyShieldEffect"), false,
                new ConfigDescription("Applies a water sphere shield effect to necks.", null, Configs.SetOrder(2)));

            FleeFromEnemies = config.Bind(category, Configs.GenerateConfigKey("FleeFromEnemies"), false,
                new ConfigDescription("Determines if the summoned neck should flee from enemies.", null, Configs.SetOrder(1, true, true)));

            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 30,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            DamageAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtBaseLevel"), 10,
                new ConfigDescription("Summoned creature's damage at demigod skill level zero.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamageAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtMaxLevel"), 30,
                new ConfigDescription("Summoned creature's damage at the maximum demigod skill level.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamageCoefficient = config.Bind(category, Configs.GenerateConfigKey("DamageCoefficient"), 1.0f,
                new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level. The higher " +
                                      "the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, e.g. a " +
                                      "coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient of 1.25 will have a " +
                                      "value of 42% of the maximum value at level 50; a coefficient of 1.5 will have a value of 35% of the maximum " +
                                      "value at level 50; a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.", new AcceptableValueRange<float>(0.01f, 5f), Configs.IsAdminOnlyAndAdvanced));

            HealthAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtBaseLevel"), 20,
                new ConfigDescription("Summoned creature's health at demigod skill level zero.", new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));

            HealthAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtMaxLevel"), 200,
                new ConfigDescription("Summoned creature's health at the maximum demigod skill level.", new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));

            HealthCoefficient = config.Bind(category, Configs.GenerateConfigKey("HealthCoefficient"), 1.5f,
                new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level. The higher " +
                                      "the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, e.g. a " +
                                      "coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient of 1.25 will have a " +
                                      "value of 42% of the maximum value at level 50; a coefficient of 1.5 will have a value of 35% of the maximum " +
                                      "value at level 50; a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.", new AcceptableValueRange<float>(0.01f, 5f), Configs.IsAdminOnlyAndAdvanced));

            HealthRegenerationPerSecond = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationPerSecond", "%"), 5,
                new ConfigDescription("Determines the approximate percentage of the maximum health regenerated per second for the " +
                                      "summoned creature. A value of 5% would mean it would take 20+ seconds for full regeneration from 0 health points.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            InfusedToolTier = config.Bind(category, Configs.GenerateConfigKey("InfusedToolTier"), (short)5,
                new ConfigDescription("Determines the tier level of the ability after infusion. The higher the value, the higher the tier of trees and ores that will be damaged. Only applicable once the ability has been infused.", new AcceptableValueRange<short>(0, 10),
                    Configs.IsAdminOnlyAndAdvanced));

            LookForResourcesRadius = config.Bind(category, Configs.GenerateConfigKey("LookForResourcesRadius"), 50,
                new ConfigDescription("Max distance from the player at which the summoned creature will harvest resources.", new AcceptableValueRange<int>(1, 80), Configs.IsAdminOnlyAndAdvanced));

            DestructiblesList = config.Bind(category, Configs.GenerateConfigKey("DestructiblesList"),
                "ashlandsbranch,ashlandsbush,beech,bush01,bush02,fir,shrub,stub,stump,yggashoot",
                new ConfigDescription("Names of the prefabs separated by commas.", null, new ConfigurationManagerAttributes
                {
                    IsAdminOnly = true, IsAdvanced = true, Order = -1, CustomDrawer = Configs.TextAreaDrawer
                }));

            // The handler is also called directly so DestructiblesListPrefabs is filled from the
            // current value at bind time, not only after a later change.
            DestructiblesList.SettingChanged += DestructiblesListSettingChanged;
            DestructiblesListSettingChanged(null, null);

        }

        /// <summary>
        /// Re-parses the comma-separated destructibles text into DestructiblesListPrefabs through
        /// Helper.StringToList and logs whether parsing succeeded. Necks that are already spawned
        /// keep the array they were given at spawn.
        /// </summary>
        private static void DestructiblesListSettingChanged(object sender, System.EventArgs e)
        {

            if (Helper.StringToList(DestructiblesList.Value, ref DestructiblesListPrefabs))
            {
                Jotunn.Logger.LogInfo($"Config entry '{nameof(DestructiblesList)}' for entity '{nameof(AbilityNeck)}' parsed successfully.");
            }
            else
            {
                Jotunn.Logger.LogError($"Could not parse config entry '{nameof(DestructiblesList)}' for entity '{nameof(AbilityNeck)}'.");
            }

        }

        // **********
        // Instance attributes and methods
        // **********

        public readonly List<Character> NeckCharacters = new List<Character>();

        /// <summary>
        /// Countdown to the next alive-neck check in Update; it starts at one second and is
        /// refilled by one second after each check.
        /// </summary>
        private float updateTimer = 1.0f;

        public AbilityNeck(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        /// <summary>
        /// The ability is a buff that the player can stop manually; its cooldown is read from
        /// config when the ability is constructed.
        /// </summary>
        public AbilityNeck(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {

            Icon = Resources.IconAbilityNeck;

            Cooldown = AbilityCooldown.Value;

            IsBuff = true;

            CanBeStopped = true;

        }

        public override void Update(float dt)
        {

            updateTimer -= dt;

            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet. Unity's overloaded null check also catches creatures whose game object was
            // destroyed.
            for (int i = NeckCharacters.Count - 1; i >= 0; i--)
            {
                if (NeckCharacters[i] == null || NeckCharacters[i].IsDead() || NeckCharacters[i].GetHealth() <= 0.0f )
                {
                    NeckCharacters.RemoveAt(i);
                }
            }

            // Adding 1.0 instead of resetting to 1.0 carries any overshoot into the next period,
            // so the check stays close to once per second even when frame times vary.
            if (updateTimer <= 0)
            {

                // Ends the buff once all summoned necks have died; Stop then clears the list and
                // runs the base stop.
                if (IsActive && !AnyAliveNecks())
                {
                    Stop();
                }

                updateTimer += 1.0f;

            }

            base.Update(dt);
        }

        /// <summary>
        /// Refuses to cast while the player is busy or indoors, and shows the interior message only
        /// when showMessage is set; otherwise the base class checks apply.
        /// </summary>
        public override bool CanExecute(bool showMessage = true)
        {

            if (Helper.IsPlayerBusy(Owner)) return false;

            if (Owner.InInterior())
            {

                if (showMessage)
                {
                    Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_neck_interior"));
                }

                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {

            // The neck count matches GetMaxNecks: one in front of the player, or, when infused,
            // one to the right (i == 0) and one to the left.
            int numberOfNecks = Helper.AreAbilitiesInfused(Owner) ? 2 : 1;

            for (int i = 0; i < numberOfNecks; i++)
            {

                Vector3 direction = numberOfNecks == 1 ? Owner.transform.forward : (i == 0 ? Owner.transform.right : -Owner.transform.right);

                // If no spawn point is found or spawning fails, that neck is skipped silently.
                // base.Execute still runs even when no neck was created.
                if (Helper.GetSpawnPoint(Owner.GetCenterPoint(), direction, SpawnDistance, 0.5f, float.MaxValue, out Vector3 spawnPoint))
                {

                    GameObject gameObject = Helper.SpawnGameObject("Neck_Friendly", spawnPoint, Owner.transform.rotation);

                    if (gameObject != null)
                    {

                        // The skill level is floored, so fractional progress does not change the
                        // stats.
                        float skillLevel = Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));

                        // Example: at skill 50 with coefficient 1.0, base 10 and max 30, (0.5^1 ×
                        // 20) + 10 = 20 damage. At skill 0 the value is the base, and at skill 100
                        // it is the max.
                        float damage = Mathf.Floor(Mathf.Pow(skillLevel / 100.0f, DamageCoefficient.Value) * (DamageAtMaxLevel.Value - DamageAtBaseLevel.Value) + DamageAtBaseLevel.Value);
                        // Health is rounded down to a multiple of 5. Example: at skill 50 with
                        // coefficient 1.5, base 20 and max 200, 0.5^1.5 × 180 + 20 ≈ 83.6, and
                        // floor(83.6 / 5) × 5 = 80.
                        float maxHealth = Mathf.Floor((Mathf.Pow(skillLevel / 100.0f, HealthCoefficient.Value) * (HealthAtMaxLevel.Value - HealthAtBaseLevel.Value) + HealthAtBaseLevel.Value) / 5) * 5;

                        Character characterComponent = gameObject.GetComponent<Character>();

                        characterComponent.m_swimSpeed = 3f;
                        characterComponent.m_swimTurnSpeed = 300f;

                        characterComponent.m_tolerateFire = true;

                        // The max health is set first so that SetHealth fills the creature to the
                        // new maximum and not to the prefab's own value.
                        characterComponent.SetMaxHealth(maxHealth);
                        characterComponent.SetHealth(characterComponent.GetMaxHealth());

                        // AddStatusEffect returns the base StatusEffect type, so the result is
                        // cast back to SE_Minion before its fields are configured.
                        global::NorseDemigods.StatusEffects.SE_Minion statusEffectMinion = (global::NorseDemigods.StatusEffects.SE_Minion)characterComponent.GetSEMan().AddStatusEffect(
                            (StatusEffect)ScriptableObject.CreateInstance(typeof(global::NorseDemigods.StatusEffects.SE_Minion)));

                        statusEffectMinion.Ability = this;
                        statusEffectMinion.MaxHealth = maxHealth;
                        statusEffectMinion.AvoidTreeDamage = true;
                        statusEffectMinion.IncreaseSpeedWhenFar = false;
                        statusEffectMinion.HealthRegenerationFractionPerSecond = (float)HealthRegenerationPerSecond.Value / 100.0f;

                        StatusEffects.SE_Neck statusEffectNeck = (StatusEffects.SE_Neck)characterComponent.GetSEMan().AddStatusEffect(
                            (StatusEffect)ScriptableObject.CreateInstance(typeof(StatusEffects.SE_Neck)));

                        statusEffectNeck.ApplyShieldEffect = ApplyShieldEffect.Value;

                        WorkerAI neckAI = (WorkerAI)characterComponent.GetBaseAI();

                        neckAI.FleeFromEnemies = FleeFromEnemies.Value;
                        neckAI.LookForResourcesRadius = LookForResourcesRadius.Value;
                        neckAI.DestructiblesPrefabs = DestructiblesListPrefabs.ToArray();
                        // Without infusion the tool tier is 0; infusion raises it to the
                        // configured InfusedToolTier.
                        neckAI.ToolTier = Helper.AreAbilitiesInfused(Owner) ? InfusedToolTier.Value : (short)0;
                        neckAI.Damage = damage;
                        neckAI.Master = Owner;

                        // Marks the creature's network object as non-persistent; the necks'
                        // lifetime is otherwise tracked through NeckCharacters and DestroyNecks.
                        characterComponent.m_nview.GetZDO().Persistent = false;

                        NeckCharacters.Add(characterComponent);

                        SpawnSpecialEffects(characterComponent);

                    }

                }

            }

            base.Execute();

        }

        public override void Stop(bool keyUp = false)
        {

            DestroyNecks();

            base.Stop(keyUp);

        }

        /// <summary>
        /// Plays a death burst enlarged 1.5 times, plus a hit sound, at the creature. The player
        /// cheers only when withEmote is true, and no call in this class passes true.
        /// </summary>
        public void SpawnSpecialEffects(Character character, bool withEmote = false)
        {

            Helper.SpawnGameObject("vfx_blob_death", character.transform.position, Quaternion.identity).transform.localScale *= 1.5f;

            Helper.SpawnGameObject("sfx_blob_hit", character.GetCenterPoint(), Quaternion.identity);

            if (withEmote)
            {
                Owner.StartEmote("cheer", true);
            }

        }

        /// <summary>
        /// Destroys every tracked neck through SE_Minion.DestroyCreature and empties the list. The
        /// spawn effects play only for necks that are still alive, so creatures that already died
        /// leave no extra burst.
        /// </summary>
        private void DestroyNecks()
        {

            foreach (Character neckCharacter in NeckCharacters)
            {

                if (neckCharacter != null)
                {

                    // Only if found, not destroyed nor dead.
                    if (neckCharacter.gameObject != null && neckCharacter.GetHealth() > 0f )
                    {
                        SpawnSpecialEffects(neckCharacter);
                    }

                    global::NorseDemigods.StatusEffects.SE_Minion.DestroyCreature(neckCharacter);

                }

            }

            NeckCharacters.Clear();
        }

        /// <summary>
        /// Returns the activity of the first neck, in list order, that is fleeing, fishing or
        /// gathering; for each neck, fleeing is checked before fishing and fishing before
        /// gathering. It returns "Idle" when the list is empty or no neck is doing any of these.
        /// </summary>
        public string GetCurrentActivityText()
        {
            foreach (Character neckCharacter in NeckCharacters)
            {
                WorkerAI neckAI = (WorkerAI)neckCharacter.GetBaseAI();

                if (neckAI.GetCurrentActivity() == WorkerAI.CurrentActivity.FLEEING)
                {
                    return "Fleeing";
                }

                if (neckAI.GetCurrentActivity() == WorkerAI.CurrentActivity.FISHING)
                {
                    return "Fishing";
                }

                if (neckAI.GetCurrentActivity() == WorkerAI.CurrentActivity.GATHERING)
                {
                    return "Gathering";
                }

            }

            return "Idle";

        }

        /// <summary>
        /// Because Update prunes dead or destroyed necks every frame, a non-empty list counts as
        /// having live necks.
        /// </summary>
        public bool AnyAliveNecks()
        {
            return NeckCharacters.Count > 0;
        }

        public int GetActiveNecks()
        {
            return NeckCharacters.Count;
        }

        /// <summary>
        /// Uses the same infusion rule as Execute, so it matches the number of necks a cast can
        /// create.
        /// </summary>
        public int GetMaxNecks()
        {
            return Helper.AreAbilitiesInfused(Owner) ? 2 : 1;
        }

        public static bool ShouldApplyGhostEffect()
        {
            return ApplyGhostEffect.Value;
        }

    }
}
