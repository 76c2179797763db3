/*
 * Summons friendly skeletons beside the player, and once the owner's abilities are infused and the
 * skeleton cap is reached, one friendly ghost. Execute finds a spawn point ahead, locks movement,
 * hides hand items, plays the summon effects and starts a 1.5 second timer. Update counts that
 * timer down, spawns the creature, redraws the weapons and prunes dead minions every frame.
 * CanExecute reads the same skeleton list and ghost reference to enforce the cap, and Stop and
 * DestroyMinions remove every summon. Each summon's health and damage follow a power curve over
 * the floored demigod skill level, read from static config entries that all instances share.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.StatusEffects;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ItemDrop.ItemData;

namespace NorseDemigods.Abilities
{
    public class AbilityMinions : DemigodAbility
    {
        /// <summary>
        /// Distance ahead of the owner's center point that Execute passes to Helper.GetSpawnPoint
        /// when it looks for a place to spawn.
        /// </summary>
        public const float SpawnDistance = 5.0f;
        /// <summary>
        /// Multiplier applied to the ghost's spawned local scale; at 1.0 the ghost keeps its prefab
        /// size.
        /// </summary>
        public const float GhostScale = 1.0f;
        /// <summary>
        /// The single ghost summon, or null when none is active. CanExecute treats a non-null value
        /// as the infused slot being taken, and Update clears it once the ghost is dead or at zero
        /// health.
        /// </summary>
        public Character ghostCharacter;

        /// <summary>
        /// These entries are static, so every instance reads the same values. The player
        /// constructor copies cooldown and energy cost once, while health, damage, chances and the
        /// cap are read live at each check or spawn.
        /// </summary>
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> DamageAtBaseLevel;
        private static ConfigEntry<int> DamageAtMaxLevel;
        private static ConfigEntry<float> DamageCoefficient;
        private static ConfigEntry<int> EnergyRegenerationChance;
        private static ConfigEntry<int> GhostDamageModifier;
        private static ConfigEntry<int> HealthAtBaseLevel;
        private static ConfigEntry<int> HealthAtMaxLevel;
        private static ConfigEntry<float> HealthCoefficient;
        private static ConfigEntry<int> HealthRegenerationPerSecond;
        private static ConfigEntry<int> MaxActiveSummons;

        /// <summary>
        /// Written by Execute through GetSpawnPoint and read when the timer expires, so the
        /// creature appears at the point chosen at cast time.
        /// </summary>
        private Vector3 spawnPosition;
        /// <summary>
        /// Hand items hidden by Execute, held until the spawn so Helper.RedrawSheathedWeapons can
        /// restore them; both stay null when nothing was hidden.
        /// </summary>
        private ItemDrop.ItemData sheathedLeftItem;
        private ItemDrop.ItemData sheathedRightItem;

        /// <summary>
        /// Binds every tuning value under the given category. BepInEx clamps each value to its
        /// AcceptableValueRange, so MaxActiveSummons stays between 1 and 10 and both coefficients
        /// stay positive.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"),
                 2, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"),
                 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            DamageAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtBaseLevel"),
                 5, new ConfigDescription("Summoned creature's damage at demigod skill level zero.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamageAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("DamageAtMaxLevel"),
                 100, new ConfigDescription("Summoned creature's damage at the maximum demigod skill level.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamageCoefficient = config.Bind(category, Configs.GenerateConfigKey("DamageCoefficient"),
                 1.25f, new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level."
                    + " The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels,"
                    + " e.g. a coefficient of 1.0 will have a value of 50% of the maximum value at level 50;"
                    + " a coefficient of 1.25 will have a value of 42% of the maximum value at level 50;"
                    + " a coefficient of 1.5 will have a value of 35% of the maximum value at level 50;"
                    + " a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.",
                new AcceptableValueRange<float>(0.01f, 5f), Configs.IsAdminOnlyAndAdvanced));

            EnergyRegenerationChance = config.Bind(category, Configs.GenerateConfigKey("EnergyRegenerationChance", "%"),
                 10, new ConfigDescription("Determines the chance, as a percentage, that the summoned creature will regenerate energy for its master when hitting an enemy.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            GhostDamageModifier = config.Bind(category, Configs.GenerateConfigKey("GhostDamageModifier", "%"),
                 200, new ConfigDescription("Determines the damage modifier, as a percentage, a ghost will inflict compared to a skeleton.",
                new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            HealthAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtBaseLevel"),
                 25, new ConfigDescription("Summoned creature's health at demigod skill level zero.",
                new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));

            HealthAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("HealthAtMaxLevel"),
                 1250, new ConfigDescription("Summoned creature's health at the maximum demigod skill level.",
                new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));

            HealthCoefficient = config.Bind(category, Configs.GenerateConfigKey("HealthCoefficient"),
                 1.5f, new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level."
                    + " The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels,"
                    + " e.g. a coefficient of 1.0 will have a value of 50% of the maximum value at level 50;"
                    + " a coefficient of 1.25 will have a value of 42% of the maximum value at level 50;"
                    + " a coefficient of 1.5 will have a value of 35% of the maximum value at level 50;"
                    + " a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.",
                new AcceptableValueRange<float>(0.01f, 5f), Configs.IsAdminOnlyAndAdvanced));

            HealthRegenerationPerSecond = config.Bind(category, Configs.GenerateConfigKey("HealthRegenerationPerSecond", "%"),
                2, new ConfigDescription("Determines the approximate percentage of the maximum health regenerated per second for the summoned creature."
                    + " A value of 2% would mean it would take 50+ seconds for full regeneration from 0 health points.",
                new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            MaxActiveSummons = config.Bind(category, Configs.GenerateConfigKey("MaxActiveSummons"),
                 3, new ConfigDescription("Maximum number of summoned creatures that can be active at the same time.",
                new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        /// <summary>
        /// Live skeleton summons in spawn order. Update removes entries that are null, dead or at
        /// zero health, and DestroyMinions empties the list.
        /// </summary>
        public readonly List<Character> SkeletonCharacters = new List<Character>();

        /// <summary>
        /// Seconds until the pending summon spawns. It is positive only between Execute and the
        /// spawn, which lets CanExecute refuse a second cast while one is pending.
        /// </summary>
        private float spawnTimer = -1.0f;

        /// <summary>
        /// Builds the ability without reading any config or setting icon, cooldown or energy cost.
        /// </summary>
        public AbilityMinions(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        /// <summary>
        /// Copies cooldown and energy cost from config at construction, so later changes to those
        /// two entries reach only abilities created afterwards.
        /// </summary>
        public AbilityMinions(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityMinions;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        /// <summary>
        /// Fills the base tooltip with health and damage at skill zero and at maximum, each
        /// multiplied by Helper's summon modifiers for the owner.
        /// </summary>
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(),
                                        HealthAtBaseLevel.Value * Helper.GetSummonHealthModifier(Owner),
                                        HealthAtMaxLevel.Value * Helper.GetSummonHealthModifier(Owner),
                                        DamageAtBaseLevel.Value * Helper.GetSummonDamageModifier(Owner),
                                        DamageAtMaxLevel.Value * Helper.GetSummonDamageModifier(Owner));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), MaxActiveSummons.Value);
        }

        /// <summary>
        /// Allows a cast only when no spawn is pending, the owner is not busy and a slot is free. A
        /// slot is free when there are fewer skeletons than MaxActiveSummons, or when the cap is
        /// reached but abilities are infused and no ghost exists. With a cap of 3 and three
        /// skeletons, an infused owner may cast once more for the ghost; the next attempt shows the
        /// limit message.
        /// </summary>
        public override bool CanExecute(bool showMessage = true)
        {
            if (spawnTimer > 0 ||
                Helper.IsPlayerBusy(Owner, ignoreSwimming: true))
            {
                return false;
            }

            if (SkeletonCharacters.Count >= MaxActiveSummons.Value)
            {
                if (!Helper.AreAbilitiesInfused(Owner) ||
                    ghostCharacter != null)
                {
                    if (showMessage)
                    {
                        Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_minions_limit_reached"));
                    }
                    return false;
                }
            }

            return base.CanExecute(showMessage);
        }

        /// <summary>
        /// Counts down the pending spawn. The summon happens on the frame spawnTimer reaches or drops below
        /// zero and only once, because the outer check fails on later frames; with dt of 0.016 a
        /// timer of 1.5 lasts about 94 frames.
        /// </summary>
        public override void Update(float dt)
        {
            if (spawnTimer > 0)
            {
                spawnTimer -= dt;

                if (spawnTimer <= 0)
                {
                    this.Demigod.LockedMovement = false;

                    // The choice between skeleton and ghost is made here at spawn time, not at
                    // cast time. A skeleton that died during the delay frees a slot, so a skeleton
                    // spawns instead of the ghost.
                    if (SkeletonCharacters.Count < MaxActiveSummons.Value)
                    {
                        SpawnSkeleton();
                    }
                    else
                    {
                        SpawnGhost();
                    }

                    // Restores the items hidden in Execute, then drops both references once they
                    // have been used.
                    Helper.RedrawSheathedWeapons(Owner, sheathedLeftItem, sheathedRightItem);
                    sheathedLeftItem = null;
                    sheathedRightItem = null;
                }
            }

            // Ensure the list is cleared of skeletons that were destroyed
            for (int i = SkeletonCharacters.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet. The null test also catches skeletons whose objects were destroyed, because
                // Unity's equality reports destroyed components as null.
                if ((SkeletonCharacters[i] == null) ||
                    SkeletonCharacters[i].IsDead() ||
                    SkeletonCharacters[i].GetHealth() <= 0)
                {
                    SkeletonCharacters.RemoveAt(i);
                }
            }

            // Ensure the ghost has been destroyed
            if (ghostCharacter != null)
            {
                // Only death and zero health are tested here. A destroyed ghost already fails the
                // outer null check through Unity's equality, so CanExecute treats it as gone as
                // well.
                if (ghostCharacter.IsDead() ||
                    ghostCharacter.GetHealth() <= 0)
                {
                    ghostCharacter = null;
                }
            }

            base.Update(dt);
        }

        /// <summary>
        /// Casts the summon. It looks for a point SpawnDistance ahead of the owner's center and
        /// starts the spawn delay only when one is found; base.Execute runs either way.
        /// </summary>
        public override void Execute()
        {
            var spawnPointResult = Helper.GetSpawnPoint(
                Owner.GetCenterPoint(),
                Owner.transform.forward,
                SpawnDistance,
                0.5f,
                float.MaxValue,
                out spawnPosition);

            if (spawnPointResult)
            {
                // Lock movement
                this.Demigod.LockedMovement = true;

                // Attempt to put away items so that they are invisible when conducting the animation
                sheathedLeftItem = null;
                sheathedRightItem = null;

                // HideHandItems returns true when it hid items. Their instances are kept so the
                // redraw after the spawn can bring them back; otherwise both references stay null.
                if (Owner.HideHandItems(false, true))
                {
                    // Keep temporary references to the item instances to age durability
                    sheathedLeftItem = Owner.m_hiddenLeftItem;
                    sheathedRightItem = Owner.m_hiddenRightItem;
                }

                // Perform the animation
                Helper.TriggerAnim(Owner, "staff_summon", 1f);

                // Start animations
                Helper.SpawnGameObject("fx_summon_skeleton", Owner.transform.position, Owner.transform.rotation);

                // The skeleton spawn effect shows only when a skeleton is expected; SpawnGhost
                // plays its own effect when the ghost appears.
                if (GetActiveSkeletons() < GetMaxSkeletons())
                {
                    Helper.SpawnGameObject("fx_summon_skeleton_spawn", spawnPosition, Quaternion.identity);
                }

                // Update consumes this timer. While it is positive, CanExecute refuses further
                // casts and movement stays locked.
                spawnTimer = 1.5f;
            }

            base.Execute();
        }

        /// <summary>
        /// Ends the ability by unlocking movement and removing every summon, so the skeletons and
        /// the ghost go with it.
        /// </summary>
        public override void Stop(bool keyUp = false)
        {
            // Unlock movement in case the ghost AI gets stuck
            this.Demigod.LockedMovement = false;

            DestroyMinions();

            base.Stop(keyUp);
        }

        /// <summary>
        /// Spawns one friendly skeleton at spawnPosition with health and damage taken from the
        /// skill curves. With defaults at skill 50, damage is floor(0.5^1.25 × 95 + 5) =
        /// floor(44.94) = 44, and health is 5 × floor((0.5^1.5 × 1225 + 25) / 5) = 5 × floor(91.62)
        /// = 455. Skill 0 yields the base values and skill 100 the maximum values.
        /// </summary>
        private void SpawnSkeleton()
        {
            var skeletonObj = Helper.SpawnGameObject("Skeleton_Friendly", spawnPosition, Owner.transform.rotation);

            if (skeletonObj != null)
            {
                float demigodSkillLevel = Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));

                float skeletonDamage = Mathf.Floor(Mathf.Pow(demigodSkillLevel / 100f, DamageCoefficient.Value) * (DamageAtMaxLevel.Value - DamageAtBaseLevel.Value) + DamageAtBaseLevel.Value);
                // Health is rounded down to a multiple of 5, while damage is only rounded down to
                // a whole number.
                float skeletonHealth = 5 * Mathf.Floor((Mathf.Pow(demigodSkillLevel / 100f, HealthCoefficient.Value) * (HealthAtMaxLevel.Value - HealthAtBaseLevel.Value) + HealthAtBaseLevel.Value) / 5);

                var skeletonCharacter = skeletonObj.GetComponent<Character>();

                skeletonCharacter.SetMaxHealth(skeletonHealth);
                // Health is set after max health so the summon starts at full health.
                skeletonCharacter.SetHealth(skeletonCharacter.GetMaxHealth());

                // Status effect
                var seSkeletonData = skeletonCharacter.GetSEMan().AddStatusEffect(ScriptableObject.CreateInstance<SE_Minion>(), false) as SE_Minion;
                seSkeletonData.Ability = this;
                seSkeletonData.ResummonIfTooFar = true;
                seSkeletonData.UnsummonIfTooFar = true;
                seSkeletonData.EnergyRegenerationChance = EnergyRegenerationChance.Value / 100f;
                seSkeletonData.HealthRegenerationFractionPerSecond = HealthRegenerationPerSecond.Value / 100f;
                seSkeletonData.MaxHealth = skeletonHealth;
                seSkeletonData.Damages = new List<SE_Minion.Damage>
                {
                    new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.SLASH, skeletonDamage)
                };

                // Ensure animation plays (in case a skeleton is spawning from a spawner)
                var refSkeletonAnim = skeletonObj.GetComponent<ZSyncAnimation>();
                refSkeletonAnim?.SetBool("wakeup", true);

                // Set follow target
                var monsterAI = skeletonCharacter.GetBaseAI() as MonsterAI;
                monsterAI.SetFollowTarget(Owner.gameObject);
                monsterAI.Alert();

                // Mark this instance so it is not saved by the ZDO in case
                // there is some crash or interruption removing the status
                // effect.
                skeletonCharacter.m_nview.GetZDO().Persistent = false;

                // Only skeletons that actually spawned are tracked, so a failed spawn leaves the
                // count unchanged and the next cast tries again.
                SkeletonCharacters.Add(skeletonCharacter);
            }
        }

        /// <summary>
        /// Spawns the ghost the same way as a skeleton, except that its damage is the floored
        /// skeleton damage times GhostDamageModifier. With defaults at skill 50 that gives 44 × 2.0
        /// = 88. At 150%, a floored 45 gives 67.5, because the product is not floored again.
        /// </summary>
        private void SpawnGhost()
        {
            var ghostObj = Helper.SpawnGameObject("Ghost_Friendly", spawnPosition, Owner.transform.rotation);

            if (ghostObj != null)
            {
                float demigodSkillLevel = Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));

                float ghostDamage = Mathf.Floor(Mathf.Pow(demigodSkillLevel / 100f, DamageCoefficient.Value) * (DamageAtMaxLevel.Value - DamageAtBaseLevel.Value) + DamageAtBaseLevel.Value)
                                        * (GhostDamageModifier.Value / 100f);
                float ghostHealth = 5 * Mathf.Floor((Mathf.Pow(demigodSkillLevel / 100f, HealthCoefficient.Value) * (HealthAtMaxLevel.Value - HealthAtBaseLevel.Value) + HealthAtBaseLevel.Value) / 5);

                ghostObj.transform.localScale *= GhostScale;

                ghostCharacter = ghostObj.GetComponent<Character>();

                ghostCharacter.SetMaxHealth(ghostHealth);
                ghostCharacter.SetHealth(ghostCharacter.GetMaxHealth());

                // Make the ghost a tamed creature
                var tameable = ghostCharacter.gameObject.AddComponent<Tameable>();
                tameable.m_unsummonOnOwnerLogoutSeconds = 5f;
                tameable.m_unsummonDistance = 65f;
                ghostCharacter.SetTamed(true);

                // Status effect
                var seGhostData = ghostCharacter.GetSEMan().AddStatusEffect(ScriptableObject.CreateInstance<SE_Minion>(), false) as SE_Minion;
                seGhostData.Ability = this;
                seGhostData.ResummonIfTooFar = true;
                seGhostData.UnsummonIfTooFar = true;
                seGhostData.EnergyRegenerationChance = EnergyRegenerationChance.Value / 100f;
                seGhostData.HealthRegenerationFractionPerSecond = HealthRegenerationPerSecond.Value / 100f;
                seGhostData.MaxHealth = ghostHealth;
                seGhostData.Damages = new List<SE_Minion.Damage>
                {
                    new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.SLASH, ghostDamage)
                };

                // Set follow target
                var monsterAI = ghostCharacter.GetBaseAI() as MonsterAI;
                monsterAI.SetFollowTarget(Owner.gameObject);
                monsterAI.Alert();

                // Mark this instance so it is not saved by the ZDO in case
                // there is some crash or interruption removing the status
                // effect.
                ghostCharacter.m_nview.GetZDO().Persistent = false;

                // Add special VFX to the ghost when spawning
                Helper.SpawnGameObject("vfx_ghost_death", ghostCharacter.GetCenterPoint(), Quaternion.identity);
                Helper.SpawnGameObject("sfx_ghost_death", ghostCharacter.GetCenterPoint(), Quaternion.identity);
            }
        }

        /// <summary>
        /// Plays the death effects and destroys every tracked skeleton and the ghost, skipping null
        /// entries, then empties the list. ghostCharacter itself is not reset here.
        /// </summary>
        public void DestroyMinions()
        {
            foreach (var skeletonCharacter in SkeletonCharacters)
            {
                if (skeletonCharacter != null)
                {
                    // Add special VFX when removing skeletons
                    Helper.SpawnGameObject("vfx_skeleton_death", skeletonCharacter.transform.position, Quaternion.identity);
                    Helper.SpawnGameObject("sfx_skeleton_death", skeletonCharacter.transform.position, Quaternion.identity);

                    SE_Minion.DestroyCreature(skeletonCharacter, destroyGameObject: false, ignoreDeathEffects: true);
                }
            }

            if (ghostCharacter != null)
            {
                // Add special VFX when removing ghost
                Helper.SpawnGameObject("vfx_ghost_death", ghostCharacter.GetCenterPoint(), Quaternion.identity);
                Helper.SpawnGameObject("sfx_ghost_death", ghostCharacter.GetCenterPoint(), Quaternion.identity);

                SE_Minion.DestroyCreature(ghostCharacter, destroyGameObject: false, ignoreDeathEffects: true);
            }

            SkeletonCharacters.Clear();
        }

        /// <summary>
        /// Execute uses this count to decide whether to show the skeleton spawn effect. It can
        /// still include dead entries that Update has not yet pruned.
        /// </summary>
        public int GetActiveSkeletons()
        {
            return SkeletonCharacters.Count;
        }

        public int GetMaxSkeletons()
        {
            return MaxActiveSummons.Value;
        }
    }
}
