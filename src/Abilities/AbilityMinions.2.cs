/*
 * Summons allied creatures near the player. Execute finds a spawn point ahead, locks movement,
 * plays the summon animation and starts a 1.5-second timer, and Update spawns a skeleton when that
 * timer runs out while below the limit, otherwise a ghost. Each summon gets health and damage
 * scaled by demigod skill on a power curve, an SE_Minion status effect pointing back to this
 * ability, and an AI set to follow the owner. Update prunes dead summons every frame, Stop
 * destroys all of them, and CanExecute blocks casting while a summon is pending or the limit is
 * reached without an open ghost slot.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.Managers;
using NorseDemigods.StatusEffects;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityMinions : DemigodAbility
    {
        /// <summary>
        /// There is at most one ghost, spawned only when the skeleton count is at the limit; while
        /// it is alive, CanExecute refuses further casts at the limit.
        /// </summary>
        public Character ghostCharacter;
        /// <summary>
        /// Update removes null, dead or zero-health entries, so Count reflects live skeletons for
        /// the limit check and spawn choice.
        /// </summary>
        public readonly List<Character> SkeletonCharacters = new List<Character>();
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
        /// This is the distance along the owner's facing passed to the spawn-point search.
        /// </summary>
        public const float SpawnDistance = 5f;
        /// <summary>
        /// This holds the seconds left until the pending summon appears; a value of zero or below,
        /// including the initial -1, means nothing is pending.
        /// </summary>
        private float spawnTimer = -1;
        /// <summary>
        /// Execute fills this through GetSpawnPoint's out parameter, and both spawn methods read it
        /// when the timer expires.
        /// </summary>
        private Vector3 spawnPosition;
        public const float GhostScale = 1f;

        /// <summary>
        /// This constructor sets no icon, cooldown or energy cost.
        /// </summary>
        public AbilityMinions(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        /// <summary>
        /// This constructor reads the cooldown and cost from config, so SetupConfigs must already
        /// have run.
        /// </summary>
        public AbilityMinions(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityMinions;

            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            // Shows health and damage at the base and maximum levels, each times the owner's
            // summon modifiers; for example, 25 and 1250 health with a 1.1 modifier show 27.5 and
            // 1375.
            return Helper.SafeFormat(base.GetTooltip(), HealthAtBaseLevel.Value * Helper.GetSummonHealthModifier(Owner), HealthAtMaxLevel.Value * Helper.GetSummonHealthModifier(Owner), DamageAtBaseLevel.Value * Helper.GetSummonDamageModifier(Owner), DamageAtMaxLevel.Value * Helper.GetSummonDamageModifier(Owner));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), MaxActiveSummons.Value);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Blocks a new cast while the previous summon's delay is still running.
            if (spawnTimer > 0)
                return false;

            if (Helper.IsPlayerBusy(Owner, true))
                return false;

            // Only allow casting the ability if less than the limit or if it's a special situation
            if (SkeletonCharacters.Count >= MaxActiveSummons.Value && (Owner.InInterior() || !Helper.AreAbilitiesInfused(Owner) || ghostCharacter != null))
            {
                // This branch runs at the limit when the owner is indoors, abilities are not
                // infused, or a ghost already exists. For example, 3 of 3 skeletons outdoors,
                // infused and with no ghost skips it and allows a ghost.
                if (showMessage)
                    Owner.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$ability_minions_limit_reached"));
                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Update(float dt)
        {
            // Spell casting delay
            if (spawnTimer > 0)
            {
                // The timer counts down by frame time and only triggers once, on the frame it
                // crosses zero.
                spawnTimer -= dt;

                // Spawn delay expired
                if (spawnTimer <= 0)
                {
                    // Movement is unlocked first, then the count is checked at expiry rather than
                    // at cast time, so pruning since the cast can turn a ghost into a skeleton.
                    Demigod.LockedMovement = false;

                    // Spawn minion
                    if (SkeletonCharacters.Count < MaxActiveSummons.Value)
                        SpawnSkeleton();
                    // Spawn ghost
                    else
                        SpawnGhost();
                }
            }

            // Unsummon expired minions
            for (int i = SkeletonCharacters.Count - 1; i >= 0; --i)
            {
                // The loop runs backwards so RemoveAt does not shift unvisited entries, and
                // Unity's null comparison also catches destroyed objects.
                if (SkeletonCharacters[i] == null || SkeletonCharacters[i].IsDead() || SkeletonCharacters[i].GetHealth() <= 0)
                {
                    SkeletonCharacters.RemoveAt(i);
                }
            }

            // Unsummon ghost
            if (ghostCharacter != null)
            {
                // Clearing the ghost reopens the infused slot that CanExecute checks.
                if (ghostCharacter.IsDead() || ghostCharacter.GetHealth() <= 0)
                {
                    ghostCharacter = null;
                }
            }

            base.Update(dt);
        }

        public override void Execute()
        {
            // If no spawn point is found, no movement lock or timer is set, but base.Execute still
            // runs.
            if (Helper.GetSpawnPoint(Owner.GetCenterPoint(), Owner.transform.forward, SpawnDistance, 0.5f, float.MaxValue, out spawnPosition))
            {
                // Movement stays locked until the timer expires in Update or Stop runs.
                Demigod.LockedMovement = true;
                Owner.HideHandItems();
                Helper.TriggerAnim(Owner, "staff_summon", 1.0f);

                Helper.SpawnGameObject("fx_summon_skeleton", Owner.transform.position, Owner.transform.rotation);

                // Only show the spawn effect if not a ghost
                if (GetActiveSkeletons() < GetMaxSkeletons())
                    Helper.SpawnGameObject("fx_summon_skeleton_spawn", spawnPosition, Quaternion.identity);

                // Update spawns the summon once these 1.5 seconds have passed.
                spawnTimer = 1.5f;
            }

            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // Stop unlocks movement in case a cast was pending, then removes every summon.
            Demigod.LockedMovement = false;
            DestroyMinions();
            base.Stop(keyUp);
        }

        private void SpawnSkeleton()
        {
            // The skeleton spawns at the point chosen at cast time and faces the owner's current
            // rotation.
            GameObject skeletonFriendlyGameObject = Helper.SpawnGameObject("Skeleton_Friendly", spawnPosition, Owner.transform.rotation);
            if (skeletonFriendlyGameObject != null)
            {
                // The skill level is floored, then divided by 100 below to get a 0-1 fraction for
                // the curve.
                var skillLevel = Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
                // For example, at level 50 with coefficient 1.25, base 5 and max 100, 0.5^1.25 ≈
                // 0.420, times 95 gives ≈ 39.9, plus 5 is ≈ 44.9, and that floors to 44.
                var damageAmount = Mathf.Floor(Mathf.Pow(skillLevel / 100f, DamageCoefficient.Value) * (DamageAtMaxLevel.Value - DamageAtBaseLevel.Value) + DamageAtBaseLevel.Value);
                // The health is rounded down to a multiple of 5; for example, at level 50 with
                // coefficient 1.5, base 25 and max 1250, 0.354 × 1225 + 25 ≈ 458 becomes 455.
                var healthAmount = Mathf.Floor((Mathf.Pow(skillLevel / 100f, HealthCoefficient.Value) * (HealthAtMaxLevel.Value - HealthAtBaseLevel.Value) + HealthAtBaseLevel.Value) / 5) * 5;

                Character skeletonFriendlyCharacter = skeletonFriendlyGameObject.GetComponent<Character>();
                skeletonFriendlyCharacter.SetMaxHealth(healthAmount); // minimum value allowed is 5, configs enforce minimums
                // The summon starts at full health.
                skeletonFriendlyCharacter.SetHealth(skeletonFriendlyCharacter.GetMaxHealth());

                // Percent settings become fractions for the status effect; for example, 10% energy
                // chance gives 0.1 and 2% regeneration gives 0.02.
                SE_Minion skeletonMinionStatusEffect = (SE_Minion)skeletonFriendlyCharacter.GetSEMan().AddStatusEffect(ScriptableObject.CreateInstance(typeof(SE_Minion)) as StatusEffect);
                skeletonMinionStatusEffect.Ability = this;
                skeletonMinionStatusEffect.ResummonIfTooFar = true;
                skeletonMinionStatusEffect.UnsummonIfTooFar = true;
                skeletonMinionStatusEffect.EnergyRegenerationChance = EnergyRegenerationChance.Value / 100f;
                skeletonMinionStatusEffect.HealthRegenerationFractionPerSecond = HealthRegenerationPerSecond.Value / 100f;
                skeletonMinionStatusEffect.MaxHealth = healthAmount;
                skeletonMinionStatusEffect.Damages = new List<SE_Minion.Damage>() { new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.SLASH, damageAmount) };

                // The null-conditional skips the wakeup flag on prefabs without ZSyncAnimation.
                skeletonFriendlyGameObject.GetComponent<ZSyncAnimation>()?.SetBool("wakeup", true);

                // The cast requires the prefab's AI to be a MonsterAI; any other type throws
                // InvalidCastException.
                MonsterAI baseAIComponent = (MonsterAI)skeletonFriendlyCharacter.GetBaseAI();
                baseAIComponent.SetFollowTarget(Owner.gameObject);
                baseAIComponent.Alert();

                // Marks the networked object non-persistent so the summon is not saved with the
                // world.
                skeletonFriendlyCharacter.m_nview.GetZDO().Persistent = false;

                // The skeleton is added only after full setup; a failed spawn leaves the count
                // unchanged.
                SkeletonCharacters.Add(skeletonFriendlyCharacter);
            }
        }

        private void SpawnGhost()
        {
            GameObject ghostFriendlyGameObject = Helper.SpawnGameObject("Ghost_Friendly", spawnPosition, Owner.transform.rotation);
            if (ghostFriendlyGameObject != null)
            {
                var skillLevel = Mathf.Floor(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
                // The skeleton formula is floored first and then multiplied by the ghost
                // percentage; for example, 44 × 200 / 100 gives 88.
                var damageAmount = Mathf.Floor(Mathf.Pow(skillLevel / 100f, DamageCoefficient.Value) * (DamageAtMaxLevel.Value - DamageAtBaseLevel.Value) + DamageAtBaseLevel.Value) * (GhostDamageModifier.Value / 100f);
                var healthAmount = Mathf.Floor((Mathf.Pow(skillLevel / 100f, HealthCoefficient.Value) * (HealthAtMaxLevel.Value - HealthAtBaseLevel.Value) + HealthAtBaseLevel.Value) / 5) * 5;

                ghostFriendlyGameObject.transform.localScale *= GhostScale;

                ghostCharacter = ghostFriendlyGameObject.GetComponent<Character>();
                ghostCharacter.SetMaxHealth(healthAmount); // minimum value allowed is 5, configs enforce minimums
                ghostCharacter.SetHealth(ghostCharacter.GetMaxHealth());

                // A Tameable is added at runtime, set to unsummon 5 seconds after the owner logs
                // out or beyond 65 units.
                var tameComponent = ghostCharacter.gameObject.AddComponent<Tameable>();
                tameComponent.m_unsummonOnOwnerLogoutSeconds = 5f;
                tameComponent.m_unsummonDistance = 65f;

                ghostCharacter.SetTamed(true);

                SE_Minion ghostMinionStatusEffect = (SE_Minion)ghostCharacter.GetSEMan().AddStatusEffect(ScriptableObject.CreateInstance(typeof(SE_Minion)) as StatusEffect);
                ghostMinionStatusEffect.Ability = this;
                ghostMinionStatusEffect.ResummonIfTooFar = true;
                ghostMinionStatusEffect.UnsummonIfTooFar = true;
                ghostMinionStatusEffect.EnergyRegenerationChance = EnergyRegenerationChance.Value / 100f;
                ghostMinionStatusEffect.HealthRegenerationFractionPerSecond = HealthRegenerationPerSecond.Value / 100f;
                ghostMinionStatusEffect.MaxHealth = healthAmount;
                ghostMinionStatusEffect.Damages = new List<SE_Minion.Damage>() { new SE_Minion.Damage(SE_Minion.Damage.DamageTypeEnum.SLASH, damageAmount) };

                MonsterAI baseAIComponent = (MonsterAI)ghostCharacter.GetBaseAI();
                baseAIComponent.SetFollowTarget(Owner.gameObject);
                baseAIComponent.Alert();

                ghostCharacter.m_nview.GetZDO().Persistent = false;

                // The ghost death effects are reused as its appearance effect at its centre.
                Helper.SpawnGameObject("vfx_ghost_death", ghostCharacter.GetCenterPoint(), Quaternion.identity);
                Helper.SpawnGameObject("sfx_ghost_death", ghostCharacter.GetCenterPoint(), Quaternion.identity);
            }
        }

        public void DestroyMinions()
        {
            // Unsummon all skeletons
            foreach (Character skeleton in SkeletonCharacters)
            {
                // Null entries are skipped, and each remaining summon gets death effects at its
                // position before it is destroyed.
                if (skeleton != null)
                {
                    Helper.SpawnGameObject("vfx_skeleton_death", skeleton.transform.position, Quaternion.identity);
                    Helper.SpawnGameObject("sfx_skeleton_death", skeleton.transform.position, Quaternion.identity);

                    SE_Minion.DestroyCreature(skeleton);
                }
            }

            // Unsummon ghost
            if (ghostCharacter != null)
            {
                Helper.SpawnGameObject("vfx_ghost_death", ghostCharacter.GetCenterPoint(), Quaternion.identity);
                Helper.SpawnGameObject("sfx_ghost_death", ghostCharacter.GetCenterPoint(), Quaternion.identity);

                SE_Minion.DestroyCreature(ghostCharacter);
            }

            // The list is cleared after the loop, so none of its entries count toward the limit
            // afterwards.
            SkeletonCharacters.Clear();
        }

        /// <summary>
        /// Execute compares this with GetMaxSkeletons to show the spawn effect only when a
        /// skeleton, not a ghost, will appear.
        /// </summary>
        public int GetActiveSkeletons()
        {
            return SkeletonCharacters.Count;
        }

        public int GetMaxSkeletons()
        {
            return MaxActiveSummons.Value;
        }

        /// <summary>
        /// Binds every static entry used above, and the ranges clamp values; the health minimum of
        /// 5 keeps SetMaxHealth at 5 or more.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Config
            AbilityCooldown = config.Bind<int>(category, "AbilityCooldown".GenerateConfigKey("seconds"), 2, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind<int>(category, "AbilityEnergyCost".GenerateConfigKey(), 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            DamageAtBaseLevel = config.Bind<int>(category, "DamageAtBaseLevel".GenerateConfigKey(), 5, new ConfigDescription("Summoned creature's damage at demigod skill level zero.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            DamageAtMaxLevel = config.Bind<int>(category, "DamageAtMaxLevel".GenerateConfigKey(), 100, new ConfigDescription("Summoned creature's damage at the maximum demigod skill level.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            // For example, 0.5^1.25 ≈ 0.42, so at level 50 the damage is about 42% of the way from
            // base to max.
            DamageCoefficient = config.Bind<float>(category, "DamageCoefficient".GenerateConfigKey(), 1.25f, new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level. The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, e.g. a coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient of 1.25 will have a value of 42% of the maximum value at level 50; a coefficient of 1.5 will have a value of 35% of the maximum value at level 50; a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.", new AcceptableValueRange<float>(0.01f, 5f), Configs.IsAdminOnlyAndAdvanced));
            EnergyRegenerationChance = config.Bind<int>(category, "EnergyRegenerationChance".GenerateConfigKey("%"), 10, new ConfigDescription("Determines the chance, as a percentage, that the summoned creature will regenerate energy for its master when hitting an enemy.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            GhostDamageModifier = config.Bind<int>(category, "GhostDamageModifier".GenerateConfigKey("%"), 200, new ConfigDescription("Determines the damage modifier, as a percentage, a ghost will inflict compared to a skeleton.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            HealthAtBaseLevel = config.Bind<int>(category, "HealthAtBaseLevel".GenerateConfigKey(), 25, new ConfigDescription("Summoned creature's health at demigod skill level zero.", new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));
            HealthAtMaxLevel = config.Bind<int>(category, "HealthAtMaxLevel".GenerateConfigKey(), 1250, new ConfigDescription("Summoned creature's health at the maximum demigod skill level.", new AcceptableValueRange<int>(5, 10000), Configs.IsAdminOnlyAndAdvanced));
            HealthCoefficient = config.Bind<float>(category, "HealthCoefficient".GenerateConfigKey(), 1.5f, new ConfigDescription("The coefficient in the exponential equation, so that the value does not increase linearly per level. The higher the coefficient, the lower the value will be at low levels, sharply increasing at higher levels, e.g. a coefficient of 1.0 will have a value of 50% of the maximum value at level 50; a coefficient of 1.25 will have a value of 42% of the maximum value at level 50; a coefficient of 1.5 will have a value of 35% of the maximum value at level 50; a coefficient of 2.0 will have a value of 25% of the maximum value at level 50.", new AcceptableValueRange<float>(0.01f, 5f), Configs.IsAdminOnlyAndAdvanced));
            HealthRegenerationPerSecond = config.Bind<int>(category, "HealthRegenerationPerSecond".GenerateConfigKey("%"), 2, new ConfigDescription("Determines the approximate percentage of the maximum health regenerated per second for the summoned creature. A value of 2% would mean it would take 50+ seconds for full regeneration from 0 health points.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            MaxActiveSummons = config.Bind<int>(category, "MaxActiveSummons".GenerateConfigKey(), 3, new ConfigDescription("Maximum number of summoned creatures that can be active at the same time.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }
    }
}
