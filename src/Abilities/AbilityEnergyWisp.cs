using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    /** 
     * Spawn a magical wisp which automatically attacks enemies and heal allies or mine ores.
     */
    public class AbilityEnergyWisp : DemigodAbility
    {

        /************* CONFIG VALUES *************/

        // General
        private static ConfigEntry<bool> MineOresBelowSurface;
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> ActionRange;
        // Attack
        private static ConfigEntry<int> AttackDuration;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> BaseDamagePerLevel;
        // Heal
        private static ConfigEntry<int> HealAmountPerSecAtBaseLevel;
        private static ConfigEntry<int> HealAmountPerSecAtMaxLevel;
        private static ConfigEntry<int> HealDuration;
        private static ConfigEntry<int> HealThresholdEnd;
        private static ConfigEntry<int> HealThresholdStart;
        private static ConfigEntry<int> InfusedHealThreshold;
        // Light
        private static ConfigEntry<Color> LightColor;
        private static ConfigEntry<float> LightIntensity;
        private static ConfigEntry<float> LightRadius;
        // Mine
        private static ConfigEntry<int> MineAoeRange;
        private static ConfigEntry<int> MineDamageModifier;
        private static ConfigEntry<int> MineTimeToForget;
        // Rest
        private static ConfigEntry<int> RestDurationMax;
        private static ConfigEntry<int> RestDurationMin;
        // Tools
        private static ConfigEntry<short> ToolTier;
        private static ConfigEntry<short> InfusedToolTier;

        /*****************************************/

        /************** Constants ****************/

        public const float SCAN_TARGETS_PERIOD = 0.5f;

        public const float ATTACK_DISTANCE = 12f;

        public const float HEAL_DISTANCE = 5f;

        public const float MINE_DISTANCE = 8f;

        public const float MINE_DISTANCE_INTERIOR = 8f;

        public const float DISTANCE_TO_STOP_ACTION = 55f;

        public const float MIN_REMAINING_ACTION_TIME_TO_RESCAN = 1f;

        public const float MIN_SPRINT_DURATION_TO_PREVENT_ACTION = 5f;

        public const float MIN_WAIT_TIME_AFTER_SPRINT_BEFORE_ACTION = 1f;

        public const float SPRINT_CHECK_INTERVAL = 0.5f;

        /*****************************************/

        /// <summary>
        /// Defines the processing states of the ability
        /// </summary>
        public enum State
        {
            // Processing state is idle. Looking for enemies.
            IDLE,

            // Processing state when chasing enemies.
            MOVING_TO_ATTACK,

            // Processing state when chasing allies to heal.
            MOVING_TO_HEAL,

            // Processing state when chasing ore to mine.
            MOVING_TO_ORE,

            // Processing state when hitting enemies.
            ATTACKING,

            // Processing state when healing allies.
            HEALING,

            // Processing state when mining ores.
            MINING
        }

        private bool shouldPreventActionDueToSprinting
        {
            get
            {
                return this.sprintTimer >= MIN_SPRINT_DURATION_TO_PREVENT_ACTION;
            }
        }

        /// <summary>
        /// Setup configs
        /// </summary>
        /// <param name="config">Mod config object</param>
        /// <param name="category">Config category</param>
        private static void SetupConfigs(ConfigFile config, String category)
        {
            MineOresBelowSurface = config.Bind(category, Configs.GenerateConfigKey("MineOresBelowSurface"),
                true, new ConfigDescription("Determines whether the wisp will mine ores that are below the surface/terrain (dungeons are not counted as below the surface).",
                null, Configs.SetOrder(1)));

            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"),
                15, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            ActionRange = config.Bind(category, Configs.GenerateConfigKey("ActionRange"),
                20, new ConfigDescription("Determines the radius around the player at which targets will be targeted by the wisp.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));

            AttackDuration = config.Bind(category, Configs.GenerateConfigKey("AttackDuration", "seconds"),
                5, new ConfigDescription("Determines the duration, in seconds, for which the wisp will continue attacking the same target before resting.", new AcceptableValueRange<int>(0, 300), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage", "/s"),
                1f, new ConfigDescription("Damage at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f), Configs.IsAdminOnlyAndAdvanced));

            BaseDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("BaseDamagePerLevel", "/s"),
                0.39f, new ConfigDescription("Damage per demigod skill level.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            HealAmountPerSecAtBaseLevel = config.Bind(category, Configs.GenerateConfigKey("HealAmountPerSecAtBaseLevel", "/s"),
                5, new ConfigDescription("Determines the healing amount per second at demigod skill level zero.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            HealAmountPerSecAtMaxLevel = config.Bind(category, Configs.GenerateConfigKey("HealAmountPerSecAtMaxLevel", "/s"),
                10, new ConfigDescription("Determines the healing amount per second at the maximum demigod skill level.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            HealDuration = config.Bind(category, Configs.GenerateConfigKey("HealDuration", "seconds"),
                5, new ConfigDescription("Determines the duration, in seconds, for which the wisp will continue healing the same target before resting.", new AcceptableValueRange<int>(0, 300), Configs.IsAdminOnlyAndAdvanced));

            HealThresholdEnd = config.Bind(category, Configs.GenerateConfigKey("HealThresholdEnd", "%"),
                50, new ConfigDescription("Determines the health percentage threshold at which allies will stop being healed.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            HealThresholdStart = config.Bind(category, Configs.GenerateConfigKey("HealThresholdStart", "%"),
                35, new ConfigDescription("Determines the health percentage threshold at which allies will be healed.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            InfusedHealThreshold = config.Bind(category, Configs.GenerateConfigKey("InfusedHealThreshold", "%"),
                90, new ConfigDescription("Determines the health percentage threshold at which allies will be healed. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));

            LightColor = config.Bind(category, Configs.GenerateConfigKey("LightColor"),
                new Color(0.5f, 0.8f, 1f), new ConfigDescription("Determines the color of the light emitted by the wisp.", null, Configs.IsAdminOnlyAndAdvanced));

            LightIntensity = config.Bind(category, Configs.GenerateConfigKey("LightIntensity"),
                1.5f, new ConfigDescription("Determines the intensity of the light emitted by the wisp.", new AcceptableValueRange<float>(0f, 5f), Configs.IsAdminOnlyAndAdvanced));

            LightRadius = config.Bind(category, Configs.GenerateConfigKey("LightRadius"),
                20f, new ConfigDescription("Determines the radius, in meters, of the light emitted by the wisp.", new AcceptableValueRange<float>(0f, 50f), Configs.IsAdminOnlyAndAdvanced));

            MineAoeRange = config.Bind(category, Configs.GenerateConfigKey("MineAoeRange"),
                2, new ConfigDescription("Determines the radius, in meters, of the area of effect damage caused to ores.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            MineDamageModifier = config.Bind(category, Configs.GenerateConfigKey("MineDamageModifier", "%"),
                200, new ConfigDescription("Amount, as a percentage, of the damage caused to ores.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            MineTimeToForget = config.Bind(category, Configs.GenerateConfigKey("MineTimeToForget", "seconds"),
                300, new ConfigDescription("Determines the time, in seconds, after which the wisp will forget a previously hit mine rock (by the player) " +
                "and will stop prioritizing it as a target. A value of '0' means the wisp will never forget.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            RestDurationMax = config.Bind(category, Configs.GenerateConfigKey("RestDurationMax", "seconds"),
                15, new ConfigDescription("Determines the maximum duration, in seconds, of the time interval between attacks.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            RestDurationMin = config.Bind(category, Configs.GenerateConfigKey("RestDurationMin", "seconds"),
                5, new ConfigDescription("Determines the minimum duration, in seconds, of the time interval between attacks.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            ToolTier = config.Bind(category, Configs.GenerateConfigKey("ToolTier"),
                (short)1, new ConfigDescription("Determines the tier level of the ability. The higher the value, the higher the tier of ores that will be damaged.",
                new AcceptableValueRange<short>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            InfusedToolTier = config.Bind(category, Configs.GenerateConfigKey("InfusedToolTier"),
                (short)2, new ConfigDescription("Determines the tier level of the ability after infusion. The higher the value, the higher the tier of ores " +
                "that will be damaged. Only applicable once the ability has been infused.", new AcceptableValueRange<short>(0, 10), Configs.SetOrder(-1, true)));

            // Add useful event handlers
            AbilityEnergyWisp.LightColor.SettingChanged += new EventHandler(Light_SettingChanged);
            AbilityEnergyWisp.LightRadius.SettingChanged += new EventHandler(Light_SettingChanged);
            AbilityEnergyWisp.LightIntensity.SettingChanged += new EventHandler(Light_SettingChanged);
        }

        private static void Light_SettingChanged(object sender, EventArgs e)
        {
            if (AbilityEnergyWisp.light != null)
            {
                AbilityEnergyWisp.light.color = AbilityEnergyWisp.LightColor.Value;
                AbilityEnergyWisp.light.range = AbilityEnergyWisp.LightRadius.Value;
                AbilityEnergyWisp.light.intensity = AbilityEnergyWisp.LightIntensity.Value;
            }
        }

        /// <summary>
        /// Current processing state
        /// </summary>
        private State currentState;

        /// <summary>
        /// Logic controller for wisp movement
        /// </summary>
        private Wisp wispController;

        /// <summary>
        /// Current attacking or healing target
        /// </summary>
        private Character target;

        /// <summary>
        /// Current mining target ore vein
        /// </summary>
        private MineRock5.HitArea targetMineRockHitArea;

        /// <summary>
        /// The last mine rock hit by the player
        /// </summary>
        private MineRock5 lastHitMineRock;

        /// <summary>
        /// The latest game time where the player hit a vein
        /// </summary>
        private float lastHitMineRockTime;

        /// <summary>
        /// The wisp particle effect game object
        /// </summary>
        private GameObject fxWisp;

        /// <summary>
        /// The healing particle effect game object
        /// </summary>
        private GameObject fxHeal;

        /// <summary>
        /// The ray particle effect game object, between wisp and mining ore or attack target
        /// </summary>
        private GameObject fxRay;

        /// <summary>
        /// The point in space from where the ray reaches its target
        /// </summary>
        private GameObject fxRayTarget;

        /// <summary>
        /// The ray particle sound effect played in a loop when the wisp is mining or attacking
        /// </summary>
        private AudioPlayer sfxEnergyBeam;

        /// <summary>
        /// The healing particle sound effect played in a loop when the wisp is healing
        /// </summary>
        private AudioPlayer sfxEnergyChanneling;

        /// <summary>
        /// Timer to control when the wisp will heal allies
        /// </summary>
        private float healTimer;

        /// <summary>
        /// Timer to control when the wisp will damage mining ores or attack targets
        /// </summary>
        private float damageTimer;

        /// <summary>
        /// Timer that controls the time between healing, attacking or mining tasks
        /// </summary>
        private float restTimer;

        /// <summary>
        /// Timer that controls the amount of time spent healing an ally (at each visit)
        /// </summary>
        private float actionHealTimer;

        /// <summary>
        /// Timer that controls the amount of time spent attacking or mining (at each visit)
        /// </summary>
        private float actionAttackTimer;

        /// <summary>
        /// Timer that controls how often the ability scans for nearby targets/ores
        /// </summary>
        private float scanTargetsTimer;

        /// <summary>
        /// Timer that controls how often the player's movement state is checked
        /// </summary>
        private float sprintCheckTimer;

        /// <summary>
        /// Timer that keeps track of how many seconds that the player has been sprinting for
        /// </summary>
        private float sprintTimer;

        /// <summary>
        /// Timer that keeps track of how many seconds that the player has been moving but not sprinting, for
        /// </summary>
        private float nonSprintTimer;

        /// <summary>
        /// Light emitted by the wisp particle effect
        /// </summary>
        private static Light light;

        /// <summary>
        /// Create demigod ability from data store info
        /// </summary>
        /// <param name="abilityInfo">Ability info from data store</param>
        public AbilityEnergyWisp(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
            if (AbilityEnergyWisp.RestDurationMin.Value > AbilityEnergyWisp.RestDurationMax.Value)
            {
                AbilityEnergyWisp.RestDurationMin.Value = AbilityEnergyWisp.RestDurationMax.Value;
            }
        }

        /// <summary>
        /// Create a new instance of the ability
        /// </summary>
        /// <param name="player">Player object</param>
        /// <param name="demigod">Demigod object</param>
        /// <param name="abilityInfo">Ability metadata</param>
        public AbilityEnergyWisp(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            // Icon
            this.Icon = Resources.IconAbilityEnergyWisp;

            // Cooldown
            this.Cooldown = AbilityEnergyWisp.AbilityCooldown.Value;

            this.IsBuff = true;

            this.CanBeStopped = true;
        }

        /// <summary>
        /// Replace the variables in the ability locale description
        /// </summary>
        /// <returns>Ability tooltip</returns>
        public override string GetTooltip()
        {
            // Ability description
            return Helper.SafeFormat(
                base.GetTooltip(),
                AttackDuration.Value,
                BaseDamage.Value * Helper.GetDamageModifier(Owner),
                BaseDamagePerLevel.Value * Helper.GetDamageModifier(Owner),
                HealThresholdStart.Value,
                HealThresholdEnd.Value,
                HealDuration.Value,
                HealAmountPerSecAtBaseLevel.Value * Helper.GetHealingModifier(Owner),
                HealAmountPerSecAtMaxLevel.Value * Helper.GetHealingModifier(Owner),
                (RestDurationMin.Value + RestDurationMax.Value) / 2);
        }

        /// <summary>
        /// Replace the variables in the ability locale infused description
        /// </summary>
        /// <returns>Ability infused tooltip</returns>
        public override string GetInfusedTooltip()
        {
            // Ability description
            return Helper.SafeFormat(
                base.GetInfusedTooltip(),
                InfusedHealThreshold.Value);
        }

        /// <summary>
        /// Replace the variables in the ability locale status description
        /// </summary>
        /// <returns>Ability status tooltip</returns>
        public override string GetStatusTooltip()
        {
            // Ability description
            return Helper.SafeFormat(
                base.GetStatusTooltip(),
                this.GetDamage().ToString("0"),
                this.GetHealingAmount().ToString("0"));
        }

        /// <summary>
        /// Check if this ability is currently able to be executed
        /// </summary>
        /// <param name="showMessage">True if a message should be displayed when it can not be executed.</param>
        /// <returns></returns>
        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(this.Owner, true, true, true))
            {
                return false;
            }

            return base.CanExecute(showMessage);
        }

        /// <summary>
        /// Execute the ability from within demigod
        /// </summary>
        public override void Execute()
        {
            // Spawn the wisp
            this.SpawnWisp();

            // Change to idle state
            this.SetStateIdle();

            // Grab light for tweaks
            AbilityEnergyWisp.light = this.fxWisp.GetComponentInChildren<Light>();

            // If player is inside an enclosed area, display an orienting message because it might take longer to spawn
            if (this.Owner.InInterior() && !this.StoppedAfterTeleporting)
            {
                this.Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_energywisp_summon_interior"));
            }

            // Base method
            base.Execute();
        }

        /// <summary>
        /// Update the position of the demigod particle effect around the player
        /// </summary>
        /// <param name="dt">Time passed since last call</param>
        public override void Update(float dt)
        {
            // Update cooldown, if any
            base.Update(dt);

            // If the wisp has not been spawned yet, there is nothing to do
            if (this.fxWisp == null || this.wispController == null)
            {
                // Check if player teleported, and execute again
                if (this.StoppedAfterTeleporting && !this.Owner.IsTeleporting())
                {
                    this.Execute();
                }

                return;
            }

            // Check if player is too far away, stop action and return to player
            if (Vector3.Distance(this.Owner.transform.position, this.fxWisp.transform.position) >= AbilityEnergyWisp.DISTANCE_TO_STOP_ACTION)
            {
                this.SetStateIdle();
            }

            // Check player's movement/sprint state
            this.sprintCheckTimer -= dt;
            if (this.sprintCheckTimer <= 0)
            {
                this.sprintCheckTimer += AbilityEnergyWisp.SPRINT_CHECK_INTERVAL;

                // Check if player is running
                if (this.Owner.IsRunning())
                {
                    this.sprintTimer += AbilityEnergyWisp.SPRINT_CHECK_INTERVAL;
                    this.nonSprintTimer = 0f;
                }
                else
                {
                    this.nonSprintTimer += AbilityEnergyWisp.SPRINT_CHECK_INTERVAL;
                }

                // If we haven't sprinted for enough time, reset the sprint timer
                if (this.nonSprintTimer >= AbilityEnergyWisp.MIN_WAIT_TIME_AFTER_SPRINT_BEFORE_ACTION)
                {
                    this.sprintTimer = 0;
                }
            }

            // Update state machine
            var isStateAttacking = false;
            var isStateHealing = false;
            var isStateMining = false;

            switch (this.currentState)
            {
                case State.IDLE:
                    this.ProcessIdle(dt);
                    break;
                case State.MOVING_TO_ATTACK:
                    this.ProcessMovingToAttack(dt);
                    break;
                case State.MOVING_TO_HEAL:
                    this.ProcessMovingToHeal(dt);
                    break;
                case State.MOVING_TO_ORE:
                    this.ProcessMovingToOre(dt);
                    break;
                case State.ATTACKING:
                    this.ProcessAttacking(dt);
                    isStateAttacking = true;
                    break;
                case State.HEALING:
                    this.ProcessHealing(dt);
                    isStateHealing = true;
                    break;
                case State.MINING:
                    this.ProcessMining(dt);
                    isStateMining = true;
                    break;
            }

            if (!isStateAttacking && !isStateMining)
            {
                this.DestroyAttackingEffects();
            }

            if (!isStateHealing)
            {
                this.DestroyHealingEffects();
            }
        }

        /// <summary>
        /// Stop the demigod's ability.
        /// </summary>
        /// <param name="keyUp">Indicates whether the method is being called from a key up event.</param>
        public override void Stop(bool keyUp = false)
        {
            this.lastHitMineRock = null;

            this.DestroyEffects();

            // Base method
            base.Stop(keyUp);
        }

        /// <summary>
        /// Set the last mine rock that the player hit with a pickaxe
        /// </summary>
        /// <param name="mineRock">Last mine rock hit</param>
        public void SetLastVeinDamaged(MineRock5 mineRock)
        {
            this.lastHitMineRock = mineRock;
            this.lastHitMineRockTime = Time.time;
        }

        /// <summary>
        /// Hand a damaged ore vein to the attacker's active energy wisp
        /// </summary>
        /// <param name="mineRock">Mine rock being damaged</param>
        /// <param name="hit">Hit data of the damage</param>
        public static void OnVeinDamaged(MineRock5 mineRock, HitData hit)
        {
            if (hit.GetAttacker() is Player player && Helper.TryGetDemigodAbility(player, out AbilityEnergyWisp energyWisp) && energyWisp.IsActive)
            {
                energyWisp.SetLastVeinDamaged(mineRock);
            }
        }

        /// <summary>
        /// Find the best of the four possible ore veins that make up a mine rock game object
        /// </summary>
        /// <param name="rock5">Mine rock object</param>
        /// <param name="furthest">False if should look for closest to the player, true if looking for ore rock objects closer to the wisp</param>
        /// <returns>Mine rock hit area</returns>
        private MineRock5.HitArea FindBestRockHitArea(MineRock5 rock5, bool furthest = false)
        {
            if (rock5 == null || rock5.m_hitAreas == null) return null;

            MineRock5.HitArea resultRockHitArea = null;

            var distance = furthest ? float.MinValue : float.MaxValue;

            // Iterate the four possible ore vein hit areas of an ore rock
            foreach (var rockHitArea in rock5.m_hitAreas)
            {
                // Exclude solid rocks and already removed veins
                if (rockHitArea.m_health > 0 && rockHitArea.m_collider != null)
                {
                    // Iterate over mesh vertices
                    var veinMeshVertices = ((MeshCollider)rockHitArea.m_collider).sharedMesh.vertices;
                    for (var i = 0; i < veinMeshVertices.Length; i++)
                    {
                        // Grab world coordinates of the vein point
                        var vertex = rockHitArea.m_collider.transform.TransformPoint(veinMeshVertices[i]);
                        // Check if within action range
                        var distanceToWisp = Vector3.Distance(this.fxWisp.transform.position, vertex);
                        if (distanceToWisp <= AbilityEnergyWisp.ActionRange.Value)
                        {
                            // Check for ores below surface
                            var miningPoint = vertex;

                            var terrainHeight = float.MinValue;

                            if (!MineOresBelowSurface.Value)
                            {
                                Heightmap.GetHeight(miningPoint, out terrainHeight);
                            }

                            // Vein is above surface
                            if (miningPoint.y > terrainHeight)
                            {
                                // Keep best vein to mine. Closest from player or further from wisp
                                var distanceCandidate = Vector3.Distance(this.fxWisp.transform.position, miningPoint);
                                if ((!furthest && distanceCandidate < distance) || (furthest && distanceCandidate > distance))
                                {
                                    distance = distanceCandidate;
                                    resultRockHitArea = rockHitArea;
                                }

                                // Already checked the rock hit box. No point in checking other vertices.
                                // Because we know that at least one segment of the rock hit box is above surface.
                                break;
                            }
                        }
                    }
                }
            }

            // Return the best mine rock to damage
            if (resultRockHitArea != null)
            {
                return resultRockHitArea;
            }

            return null;
        }

        /// <summary>
        /// Process idle state
        /// </summary>
        /// <param name="dt">Time since the last call to the method</param>
        private void ProcessIdle(float dt)
        {
            // Rest time is over, time to act
            this.restTimer -= dt;

            // Check if it's time to search for targets
            if (this.restTimer <= 0)
            {
                this.scanTargetsTimer -= dt;
                if (this.scanTargetsTimer <= 0)
                {
                    this.scanTargetsTimer += AbilityEnergyWisp.SCAN_TARGETS_PERIOD;

                    // Don't do anything if player is sprinting or has just stopped sprinting
                    if (!this.shouldPreventActionDueToSprinting)
                    {
                        // When inside an interior, only look for ores to mine
                        var shouldMine = this.Owner.InInterior();

                        this.ScanAndEngageTargets(!shouldMine, !shouldMine);
                    }
                }
            }
        }

        /// <summary>
        /// Process moving to attack state
        /// </summary>
        /// <param name="dt">Time since the last call to the method</param>
        private void ProcessMovingToAttack(float dt)
        {
            // Choose another target or return to idle
            if (this.target == null || this.target.IsDead())
            {
                this.SetStateIdle();
                return;
            }

            // If wisp has reached its attacking position, change to attacking state
            if (this.wispController.CurrentState == Wisp.WispState.SNAPPED)
            {
                this.SetStateAttacking(this.target);
                return;
            }

            // Otherwise, keep heading towards the target
            var attackPos = GetAttackingPosition(this.target);
            this.wispController.UpdateDestination(attackPos);
        }

        /// <summary>
        /// Process moving to heal state
        /// </summary>
        /// <param name="dt">Time since the last call to the method</param>
        private void ProcessMovingToHeal(float dt)
        {
            // Choose another target or return to idle
            if (this.target == null || this.target.IsDead() || this.ShouldStopHealing(this.target))
            {
                this.SetStateIdle();
                return;
            }

            // If wisp has reached its healing position, change to healing state
            if (this.wispController.CurrentState == Wisp.WispState.SNAPPED)
            {
                this.SetStateHealing(this.target);
                return;
            }

            // Otherwise, keep heading towards the target
            var healPos = this.target.transform.position + Vector3.up * HEAL_DISTANCE;
            this.wispController.UpdateDestination(healPos);
        }

        /// <summary>
        /// Process moving to ore state
        /// </summary>
        /// <param name="dt">Time since the last call to the method</param>
        private void ProcessMovingToOre(float dt)
        {
            // Choose another target or return to idle
            if (this.targetMineRockHitArea == null || this.targetMineRockHitArea.m_health <= 0)
            {
                this.SetStateIdle();
                return;
            }

            // If wisp has reached its mining position, change to mining state
            if (this.wispController.CurrentState == Wisp.WispState.SNAPPED)
            {
                this.SetStateMining(this.targetMineRockHitArea);
                return;
            }

            // Otherwise, keep heading towards the target
            var orePos = GetMiningPosition(this.targetMineRockHitArea);
            this.wispController.UpdateDestination(orePos);
        }

        /// <summary>
        /// Process attacking state
        /// </summary>
        /// <param name="dt">Time since the last call to the method</param>
        private void ProcessAttacking(float dt)
        {
            // Target died or player already killed something else nearby
            if (this.target == null || this.target.IsDead())
            {
                // Scan for another target
                bool scanSuccessful = false;
                if (this.actionAttackTimer >= MIN_REMAINING_ACTION_TIME_TO_RESCAN)
                {
                    scanSuccessful = this.ScanAndEngageTargets(true, false, false, false);
                }

                // If scan unsuccessful, go back to idle
                if (!scanSuccessful)
                {
                    this.SetStateIdle();
                }

                return;
            }

            // Make sure wisp is staying at the target. Might be a new one, from scan
            var attackPos = GetAttackingPosition(this.target);
            this.wispController.UpdateDestination(attackPos);

            // Create ray effect
            if (this.fxRay == null)
            {
                // Start sound
                this.sfxEnergyBeam = Helper.PlaySoundEffect(Resources.SfxEnergyBeam, this.wispController.MyGameObject.transform);

                this.fxRay = Helper.SpawnGameObject(Resources.FxEnergyBeam, this.wispController.MyGameObject.transform);
                this.fxRayTarget = this.fxRay.transform.Find("target").gameObject;
            }
            var enemyCenterPoint = this.target.GetCenterPoint();
            this.fxRayTarget.transform.position = enemyCenterPoint;

            // Apply damage
            this.damageTimer -= dt;
            if (this.damageTimer <= 0)
            {
                // Create hit
                HitData hit = new HitData();
                hit.m_damage.m_lightning = this.GetDamage();
                hit.m_hitType = HitData.HitType.Undefined;
                hit.m_point = enemyCenterPoint;
                hit.m_dir = (enemyCenterPoint - this.fxWisp.transform.position).normalized;
                hit.SetAttacker(this.Owner);

                // Do damage
                this.target.Damage(hit);

                this.damageTimer++;

                // Increase noise level
                this.Owner.AddNoise(20f);
            }

            // Check if attack duration has elapsed
            this.actionAttackTimer -= dt;
            if (this.actionAttackTimer <= 0)
            {
                this.SetStateIdle();
            }
        }

        /// <summary>
        /// Process healing state
        /// </summary>
        /// <param name="dt">Time since the last call to the method</param>
        private void ProcessHealing(float dt)
        {
            // Target died, player already killed something else nearby or no need to heal it again
            if (this.target == null || this.target.IsDead() || this.ShouldStopHealing(this.target))
            {
                this.SetStateIdle();
                return;
            }

            // Make sure wisp is staying at the target. Might be a new one, from scan
            var healPos = this.target.transform.position + Vector3.up * HEAL_DISTANCE;
            this.wispController.UpdateDestination(healPos);

            // Create healing effect
            if (this.fxHeal == null)
            {
                // Start sound
                this.sfxEnergyChanneling = Helper.PlaySoundEffect(Resources.SfxEnergyChanneling, this.wispController.MyGameObject.transform);

                this.fxHeal = Helper.SpawnGameObject(Resources.FxWindHeal, this.target.transform);
            }

            // Apply healing
            this.healTimer -= dt;
            if (this.healTimer <= 0)
            {
                // Do heal
                this.target.Heal(this.GetHealingAmount(), true);

                // Increase noise level
                this.Owner.AddNoise(10f);

                this.healTimer++;
            }

            // Check if heal duration has elapsed
            this.actionHealTimer -= dt;
            if (this.actionHealTimer <= 0)
            {
                this.SetStateIdle();
            }
        }

        /// <summary>
        /// Process mining state
        /// </summary>
        /// <param name="dt">Time since the last call to the method</param>
        private void ProcessMining(float dt)
        {
            // Mining already over or player already damaged ore veins nearby
            if (this.targetMineRockHitArea == null || this.targetMineRockHitArea.m_health <= 0)
            {
                // Scan for another target
                bool scanSuccessful = false;
                if (this.actionAttackTimer >= MIN_REMAINING_ACTION_TIME_TO_RESCAN)
                {
                    scanSuccessful = this.ScanAndEngageTargets(false, false, true, false);
                }

                // If scan unsuccessful, go back to idle
                if (!scanSuccessful)
                {
                    this.SetStateIdle();
                }

                return;
            }

            // Sanity check, but never should have happened
            if (this.targetMineRockHitArea == null || this.targetMineRockHitArea.m_health <= 0)
            {
                this.SetStateIdle();
                return;
            }

            // Make sure wisp is staying at the target. Might be a new one, from scan
            var miningPoint = GetBestMiningPoint(this.targetMineRockHitArea, false);
            var minePos = GetMiningPosition(miningPoint);
            this.wispController.UpdateDestination(minePos);

            // Create ray effect
            if (this.fxRay == null)
            {
                // Start sound
                this.sfxEnergyBeam = Helper.PlaySoundEffect(Resources.SfxEnergyBeam, this.wispController.MyGameObject.transform);

                this.fxRay = Helper.SpawnGameObject(Resources.FxEnergyBeam, this.wispController.MyGameObject.transform);
                this.fxRayTarget = this.fxRay.transform.Find("target").gameObject;
            }
            this.fxRayTarget.transform.position = miningPoint;

            // Apply damage
            this.damageTimer -= dt;
            if (this.damageTimer <= 0)
            {
                // Create hit
                HitData hit = new HitData();
                hit.m_hitType = HitData.HitType.Undefined;
                hit.m_damage.m_pickaxe = this.GetDamageToOres();
                hit.m_toolTier = this.GetToolTier();
                hit.m_point = miningPoint;
                hit.SetAttacker(this.Owner);

                // Do damage
                Helper.DoRockDamage(hit, MineAoeRange.Value);

                // Increase noise level
                this.Owner.AddNoise(20f);

                this.damageTimer++;
            }

            // Check if mining duration has elapsed
            this.actionAttackTimer -= dt;
            if (this.actionAttackTimer <= 0)
            {
                this.SetStateIdle();
            }
        }

        /// <summary>
        /// Set ability state to idle
        /// </summary>
        private void SetStateIdle()
        {
            this.currentState = State.IDLE;
            this.wispController.SetStateFollowingTarget(this.Owner);

            // Wait before going hunting again
            this.restTimer = UnityEngine.Random.Range(RestDurationMin.Value, RestDurationMax.Value);

            this.scanTargetsTimer = 0;
        }

        /// <summary>
        /// Set ability state to moving to attack
        /// </summary>
        /// <param name="target">Target of attack</param>
        /// <param name="resetActionTimer">true to reset the action timer</param>
        private void SetStateMovingToAttack(Character target, Boolean resetActionTimer = true)
        {
            this.currentState = State.MOVING_TO_ATTACK;

            // Set the target
            this.target = target;

            // Set wisp's new state
            var attackPos = GetAttackingPosition(target);
            this.wispController.SetStateMovingToPoint(attackPos, 0f);

            // Reset time wasted attacking or healing
            if (resetActionTimer)
            {
                this.actionAttackTimer = AttackDuration.Value > 0 ? AttackDuration.Value : float.PositiveInfinity;
            }

            // Wake up sound
            Helper.PlaySoundEffect(Resources.SfxWispAlert, this.fxWisp.transform.position);
        }

        /// <summary>
        /// Set ability state to moving to heal
        /// </summary>
        /// <param name="target">Target of healing</param>
        /// <param name="resetActionTimer">true to reset the action timer</param>
        private void SetStateMovingToHeal(Character target, Boolean resetActionTimer = true)
        {
            this.currentState = State.MOVING_TO_HEAL;

            // Set the target
            this.target = target;

            // Set wisp's new state
            var healPos = target.transform.position + Vector3.up * HEAL_DISTANCE;
            this.wispController.SetStateMovingToPoint(healPos, 0f);

            // Reset time wasted attacking or healing
            if (resetActionTimer)
            {
                this.actionHealTimer = HealDuration.Value > 0 ? HealDuration.Value : float.PositiveInfinity;
            }

            // Wake up sound
            Helper.PlaySoundEffect(Resources.SfxWispAlert, this.fxWisp.transform.position);
        }

        /// <summary>
        /// Set ability state to moving to mine
        /// </summary>
        /// <param name="targetMineRockHitArea">Target ore vein</param>
        /// <param name="resetActionTimer">true to reset the action timer</param>
        private void SetStateMovingToOre(MineRock5.HitArea targetMineRockHitArea, Boolean resetActionTimer = true)
        {
            this.currentState = State.MOVING_TO_ORE;

            // Set the target
            this.targetMineRockHitArea = targetMineRockHitArea;

            // Set wisp's new state
            var orePos = GetMiningPosition(targetMineRockHitArea);
            this.wispController.SetStateMovingToPoint(orePos, 0f);

            // Reset time wasted attacking or healing
            if (resetActionTimer)
            {
                this.actionAttackTimer = AttackDuration.Value > 0 ? AttackDuration.Value : float.PositiveInfinity;
            }

            // Wake up sound
            Helper.PlaySoundEffect(Resources.SfxWispAlert, this.fxWisp.transform.position);
        }

        /// <summary>
        /// Set ability state to attack
        /// </summary>
        /// <param name="target">Target of attack</param>
        private void SetStateAttacking(Character target)
        {
            this.currentState = State.ATTACKING;

            // Set the target
            this.target = target;

            // Set wisp's new state
            var attackPos = GetAttackingPosition(target);
            this.wispController.SetStateSnapped(attackPos);

            // Use timer to check if player has killed the target before ability (to conserve mana)
            this.damageTimer = 1.0f;
        }

        /// <summary>
        /// Set ability state to healing
        /// </summary>
        /// <param name="target">Target of healing</param>
        private void SetStateHealing(Character target)
        {
            this.currentState = State.HEALING;

            // Set the target
            this.target = target;

            // Set wisp's new state
            var healPos = target.transform.position + Vector3.up * HEAL_DISTANCE;
            this.wispController.SetStateSnapped(healPos);

            // Use timer to check if another player has healed the target before ability (to conserve mana)
            this.healTimer = 1.0f;
        }

        /// <summary>
        /// Set ability state to mine
        /// </summary>
        /// <param name="targetMineRockHitArea">Target mine rock ore vein</param>
        private void SetStateMining(MineRock5.HitArea targetMineRockHitArea)
        {
            this.currentState = State.MINING;

            // Set the target
            this.targetMineRockHitArea = targetMineRockHitArea;

            // Set wisp's new state
            var orePos = GetMiningPosition(targetMineRockHitArea);
            this.wispController.SetStateSnapped(orePos);

            // Use timer to check if player has mined all ores before ability (to conserve mana)
            this.damageTimer = 1.0f;
        }

        /// <summary>
        /// Look for nearby targets and engage the best one
        /// </summary>
        /// <param name="enableAttacking">true to enable search for enemies to attack</param>
        /// <param name="enableHealing">true to enable search for allies to heal</param>
        /// <param name="enableMining">true to enable search for mine rocks to mine</param>
        /// <param name="resetActionTimer">true to reset the action timer</param>
        /// <returns>True if a new target has been found and switched to</returns>
        private Boolean ScanAndEngageTargets(Boolean enableAttacking = true, Boolean enableHealing = true, Boolean enableMining = true, Boolean resetActionTimer = true)
        {
            // List of allies that need healing and enemies
            var alliesToHeal = new List<Character>();
            var enemies = new List<Character>();

            // Operations that require looking for and evaluating enemies and characters
            if (enableHealing || enableAttacking)
            {
                // Get characters in range
                var characters = new List<Character>();
                Character.GetCharactersInRange(this.Owner.transform.position, AbilityEnergyWisp.ActionRange.Value, characters);

                // Search for nearest enemies and allies that need healing
                foreach (Character character in characters)
                {
                    // Exlude dead characters
                    if (character.IsDead())
                        continue;

                    // Character is an ally
                    if (!Helper.AreCharactersEnemies(this.Owner, character))
                    {
                        if (character is Player && this.ShouldStartHealing(character))
                        {
                            if (enableHealing)
                            {
                                alliesToHeal.Add(character);
                            }
                        }
                    }
                    // Character is an enemy
                    else if (enableAttacking)
                    {
                        enemies.Add(character);
                    }
                }
            }

            // Check if a new ally needs healing
            if (alliesToHeal.Count > 0)
            {
                // Sort by priority: Player, allies with lowest health, closest to wisp
                alliesToHeal.Sort(delegate (Character a, Character b)
                {
                    if (a == this.Owner && b != this.Owner) return -1;

                    if (b == this.Owner && a != this.Owner) return 1;

                    float healthA = a.GetHealthPercentage();
                    float healthB = b.GetHealthPercentage();

                    if (healthA != healthB)
                    {
                        return healthA.CompareTo(healthB);
                    }

                    float distA = Vector3.Distance(this.Owner.transform.position, a.transform.position);
                    float distB = Vector3.Distance(this.Owner.transform.position, b.transform.position);

                    return distA.CompareTo(distB);
                });

                this.SetStateMovingToHeal(alliesToHeal[0], resetActionTimer);
                return true;
            }

            // Check if a new enemy is in attack range
            if (enemies.Count > 0)
            {
                // Sort by distance to owner so closest enemy is prioritized
                enemies.Sort(delegate (Character a, Character b)
                {
                    float distA = Vector3.Distance(this.Owner.transform.position, a.transform.position);
                    float distB = Vector3.Distance(this.Owner.transform.position, b.transform.position);

                    return distA.CompareTo(distB);
                });

                this.SetStateMovingToAttack(enemies[0], resetActionTimer);
                return true;
            }

            // Check if player has mined an ore vein nearby (allows automatic finishing)
            if (enableMining && (this.lastHitMineRock != null))
            {
                if (MineTimeToForget.Value == 0 ||
                   Time.time - this.lastHitMineRockTime <= MineTimeToForget.Value)
                {
                    // Make sure player is using current best pickaxe
                    if (lastHitMineRock.m_minToolTier <= this.GetToolTier())
                    {
                        MineRock5.HitArea veinToMine = this.FindBestRockHitArea(this.lastHitMineRock, false);
                        if (veinToMine != null)
                        {
                            this.SetStateMovingToOre(veinToMine, resetActionTimer);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Calculate the position from where the wisp can attack a target,
        /// given its location.
        /// </summary>
        /// <param name="target">Target character being attacked</param>
        /// <returns>Position vector in world coordinates that wisp should fly to, to start attacking</returns>
        private Vector3 GetAttackingPosition(Character target)
        {
            var wispPosition = this.fxWisp.transform.position;

            var closestPoint = target.GetCollider().ClosestPoint(wispPosition);
            var attackVector = (wispPosition - closestPoint).normalized; // vector pointing towards the wisp
            var attackPosition = closestPoint + attackVector * ATTACK_DISTANCE;
            return attackPosition;
        }

        /// <summary>
        /// Calculate the position from where the wisp can mine a mining point.
        /// </summary>
        /// <param name="miningPoint">Point to mine</param>
        /// <returns>Position vector in world coordinates that wisp should fly to, to start mining</returns>
        private Vector3 GetMiningPosition(Vector3 miningPoint)
        {
            var terrainHeight = float.MinValue;

            if (Heightmap.GetHeight(miningPoint, out terrainHeight))
            {
                if (miningPoint.y < terrainHeight)
                {
                    miningPoint.y = terrainHeight;
                }
            }

            var wispPosition = this.fxWisp.transform.position;

            Vector3 attackPosition;

            // If owner is inside a dungeon and distance is already smaller than configured miningDistance,
            // use current wisp position as mining position.
            if (this.Owner.InInterior() && Vector3.Distance(wispPosition, miningPoint) <= MINE_DISTANCE_INTERIOR)
            {
                attackPosition = wispPosition;
            }
            else
            {
                var attackVector = (wispPosition - miningPoint).normalized; // vector pointing towards the wisp
                attackPosition = miningPoint + attackVector * MINE_DISTANCE;
            }

            return attackPosition;
        }

        /// <summary>
        /// Calculate the position from where the wisp can mine a mine rock ore vein.
        /// </summary>
        /// <param name="mineRockHitArea">Mine rock ore vein to mine</param>
        /// <returns>Position vector in world coordinates that wisp should fly to, to start mining</returns>
        private Vector3 GetMiningPosition(MineRock5.HitArea mineRockHitArea)
        {
            return GetMiningPosition(GetBestMiningPoint(mineRockHitArea, false));
        }

        /// <summary>
        /// Find the best point for the wisp to mine in a mine rock ore vein
        /// </summary>
        /// <param name="mineRockHitArea">Mine rock which wisp will mine</param>
        /// <param name="furthest">True if wisp should choose the furthest point away; false, to choose the closest point</param>
        /// <returns>Position vector in world coordinates that wisp should fly to, to start mining</returns>
        private Vector3 GetBestMiningPoint(MineRock5.HitArea mineRockHitArea, bool furthest = false)
        {
            // We want to find the best point to mine
            var distance = furthest ? float.MinValue : float.MaxValue;
            var resultPoint = Vector3.zero;

            // Iterate over mesh vertices
            var veinMeshVertices = ((MeshCollider)mineRockHitArea.m_collider).sharedMesh.vertices;
            for (var i = 0; i < veinMeshVertices.Length; i++)
            {
                // Grab world coordinates of the vein point
                var vertex = mineRockHitArea.m_collider.transform.TransformPoint(veinMeshVertices[i]);

                // Check if within action range
                var distanceToWisp = Vector3.Distance(this.fxWisp.transform.position, vertex);
                if (distanceToWisp <= ActionRange.Value)
                {
                    // Check for ores below surface
                    var miningPoint = vertex;

                    var terrainHeight = float.MinValue;

                    if (!MineOresBelowSurface.Value)
                    {
                        Heightmap.GetHeight(miningPoint, out terrainHeight);
                    }

                    // Vein is above surface
                    if (miningPoint.y > terrainHeight)
                    {
                        // Keep best vein to mine. Closest from wisp or further away
                        var distanceCandidate = Vector3.Distance(this.fxWisp.transform.position, miningPoint);
                        if ((!furthest && distanceCandidate < distance) || (furthest && distanceCandidate > distance))
                        {
                            distance = distanceCandidate;
                            resultPoint = miningPoint;
                        }
                    }
                }
            }

            return resultPoint;
        }

        /// <summary>
        /// Spawns a wisp particle effect around the player
        /// </summary>
        private void SpawnWisp()
        {
            // Particle effect offset from player center
            var wispOffset = this.Owner.transform.up * 4f;

            // Load particle effect
            this.fxWisp = Helper.SpawnGameObject(Resources.FxEnergyWisp, this.Owner.transform.position + wispOffset, this.Owner.transform.rotation);

            // Play spawn particle effect
            var fxSpawn = Helper.SpawnGameObject(Resources.FxEnergyWispSpawn, this.fxWisp.transform.position, Quaternion.identity);
            Helper.DestroyFx(fxSpawn, false, false);

            // Play sound
            Helper.PlaySoundEffect(Resources.SfxWindBreeze, this.fxWisp.transform.position);
            Helper.PlaySoundEffect(Resources.SfxWispSpawn, this.fxWisp.transform.position);

            // Add wisp controller
            wispController = fxWisp.AddComponent<Wisp>();
            wispController.MyGameObject = this.fxWisp;

            // Make wisp follow players
            this.wispController.SetStateFollowingTarget(this.Owner);

            // Customize wisp
            Light light = this.fxWisp.GetComponentInChildren<Light>();
            if (light != null)
            {
                light.color = AbilityEnergyWisp.LightColor.Value;
                light.range = AbilityEnergyWisp.LightRadius.Value;
                light.intensity = AbilityEnergyWisp.LightIntensity.Value;
            }
        }

        /// <summary>
        /// Destroy wisp, ray, healing and sound game objects
        /// </summary>
        private void DestroyEffects()
        {
            this.DestroyAttackingEffects();

            this.DestroyHealingEffects();

            // Destroy wisp
            Helper.DestroyFx(this.fxWisp, true, false);
            this.wispController = null;
            this.fxWisp = null;
        }

        /// <summary>
        /// Destroy ray and attacking/mining sound game objects
        /// </summary>
        private void DestroyAttackingEffects()
        {
            // Destroy ray
            if (this.fxRay != null)
            {
                var fxSpawn = Helper.SpawnGameObject(Resources.FxEnergyWispSpawn, this.fxRay.transform.position, Quaternion.identity);
                Helper.DestroyFx(fxSpawn, false, false);

                Helper.DestroyGameObject(this.fxRay);
                this.fxRay = null;
                this.fxRayTarget = null;
            }

            // Destroy ray sound
            if (this.sfxEnergyBeam != null)
            {
                this.sfxEnergyBeam.Stop();
                this.sfxEnergyBeam = null;
            }
        }

        /// <summary>
        /// Destroy healing effects and sound game objects
        /// </summary>
        private void DestroyHealingEffects()
        {
            // Destroy healing
            if (this.fxHeal != null)
            {
                Helper.DestroyFx(this.fxHeal, true, false);
                this.fxHeal = null;
            }

            // Destroy healing sound
            if (this.sfxEnergyChanneling != null)
            {
                this.sfxEnergyChanneling.Stop();
                this.sfxEnergyChanneling = null;
            }
        }

        /// <summary>
        /// Check if a character has dropped bellow the health threshold for the wisp to start healing ir
        /// </summary>
        /// <param name="character">Character to check</param>
        /// <returns>True if should start healing; false otherwise</returns>
        public bool ShouldStartHealing(Character character)
        {
            if (Helper.AreAbilitiesInfused(this.Owner))
            {
                return character.GetHealthPercentage() < (AbilityEnergyWisp.InfusedHealThreshold.Value / 100f);
            }

            return character.GetHealthPercentage() < (AbilityEnergyWisp.HealThresholdStart.Value / 100f);
        }

        /// <summary>
        /// Check if a character has recovered enough health for the wisp to stop healing it
        /// </summary>
        /// <param name="character">Character to check</param>
        /// <returns>True if should stop healing; false otherwise</returns>
        public bool ShouldStopHealing(Character character)
        {
            if (Helper.AreAbilitiesInfused(this.Owner))
            {
                return character.GetHealthPercentage() >= 1.0f;
            }

            return character.GetHealthPercentage() >= (AbilityEnergyWisp.HealThresholdEnd.Value / 100f);
        }

        /// <summary>
        /// Calculate the player's tool tier when using the energy wisp ability
        /// </summary>
        /// <returns>Tool tier integer value</returns>
        public short GetToolTier()
        {
            var tier = Helper.AreAbilitiesInfused(this.Owner) ? AbilityEnergyWisp.InfusedToolTier.Value : AbilityEnergyWisp.ToolTier.Value;

            // Check for additional tier bonus from infused earthbreaker
            AttributeInfusedEarthbreaker infusedAttribute;
            if (Helper.TryGetDemigodAttribute(this.Owner, out infusedAttribute))
            {
                tier += infusedAttribute.GetBonusToolTier();
            }

            return tier;
        }

        /// <summary>
        /// Calculate environment healing amount depending at a given demigod skill level
        /// </summary>
        /// <param name="skillLevel">Desired demigod skill level</param>
        /// <returns>Healing amount</returns>
        public float GetHealingAmount(float skillLevel)
        {
            return (AbilityEnergyWisp.HealAmountPerSecAtBaseLevel.Value + (AbilityEnergyWisp.HealAmountPerSecAtMaxLevel.Value - AbilityEnergyWisp.HealAmountPerSecAtBaseLevel.Value) *
                (skillLevel / 100f)) * Helper.GetHealingModifier(this.Owner);
        }

        /// <summary>
        /// Calculate environment healing amount depending on the current player's demigod skill level
        /// </summary>
        /// <returns>Healing amount</returns>
        public float GetHealingAmount()
        {
            return this.GetHealingAmount(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Calculate environment damage amount depending at a given demigod skill level
        /// </summary>
        /// <param name="skillLevel">Desired demigod skill level</param>
        /// <returns>Environment damage amount</returns>
        private float GetBaseDamage(float skillLevel)
        {
            return AbilityEnergyWisp.BaseDamage.Value + AbilityEnergyWisp.BaseDamagePerLevel.Value * skillLevel;
        }

        /// <summary>
        /// Calculate environment damage amount depending at a given demigod skill level with damage modifier applied
        /// </summary>
        /// <param name="skillLevel">Desired demigod skill level</param>
        /// <returns>Environment damage amount</returns>
        public float GetDamage(float skillLevel)
        {
            return this.GetBaseDamage(skillLevel) * Helper.GetDamageModifier(this.Owner);
        }

        /// <summary>
        /// Calculate environment damage amount depending on the current player's demigod skill level
        /// </summary>
        /// <returns>Environment damage amount</returns>
        public float GetDamage()
        {
            return this.GetDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Calculate environment damage to mining ores depending at a given demigod skill level
        /// </summary>
        /// <param name="skillLevel">Desired demigod skill level</param>
        /// <returns>Environment damage amount to mining ores</returns>
        public float GetDamageToOres(float skillLevel)
        {
            return (AbilityEnergyWisp.MineDamageModifier.Value / 100f) * Configs.GetSpecialDamageToResourcesModifier() * this.GetBaseDamage(skillLevel);
        }

        /// <summary>
        /// Calculate environment damage to mining ores depending on the current player's demigod skill level
        /// </summary>
        /// <returns>Environment damage amount to mining ores</returns>
        public float GetDamageToOres()
        {
            return this.GetDamageToOres(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
