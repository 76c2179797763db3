/*
 * Casts a tornado that spawns ahead of the player and drifts forward. It follows the terrain at a
 * fixed height and deals lightning area damage on a fixed tick. Execute places the effect and sets
 * two timers. Each Update then counts them down, moves the tornado and applies damage whenever the
 * tick timer runs out. A lifeTimer below zero means no tornado is active. CanExecute blocks
 * casting while the player is busy or indoors. Cooldown and energy cost are copied from config
 * when the ability is constructed.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using System;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityTornado : DemigodAbility
    {
        // Calculated
        private GameObject tornadoFx = null;
        /// <summary>
        /// Captured from the owner's facing at cast time and fixed for the tornado's whole life.
        /// </summary>
        private Vector3 direction;
        private float speed;
        /// <summary>
        /// The first hit comes 1 second after the cast, and hits stop once about 8 seconds have
        /// passed. At 0.5 s ticks, this gives roughly 15 hits.
        /// </summary>
        private const float DamageStartTime = 1f;
        private const float DamageEndTime = 8f;
        private const float TickInterval = 0.5f;
        /// <summary>
        /// A value of -1 marks the ability as idle, so Update skips all tornado logic until Execute
        /// sets it to DamageEndTime.
        /// </summary>
        private float lifeTimer = -1f;
        private float tickTimer = -1f;

        // Constants
        private const float SpawnDistance = 1.5f;
        private const float TornadoHeight = 9f;
        private const float TornadoMinSpeed = 0.7f;
        private const float TornadoMaxSpeed = 1.0f;

        // Admin
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        private static ConfigEntry<int> InfusedStaggerChance;

        public AbilityTornado(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }

        /// <summary>
        /// Cooldown and EnergyCost are copied here, so config edits made later do not change an
        /// instance that already exists.
        /// </summary>
        public AbilityTornado(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityTornado;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        /// <summary>
        /// The tick interval goes into the key names and description, so a key reads as per 0.5 s.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, String category)
        {
            AbilityCooldown = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 25,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<Int32>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(
                category,
                Configs.GenerateConfigKey("AbilityEnergyCost"), 2,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<Int32>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            AoeDamageRadius = config.Bind(
                category,
                Configs.GenerateConfigKey("AoeDamageRadius"), 4,
                new ConfigDescription("Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.",
                new AcceptableValueRange<Int32>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            BaseDamage = config.Bind(
                category,
                Configs.GenerateConfigKey("BaseDamage", $" /{TickInterval.ToString("0.0")}s"), 1f,
                new ConfigDescription("Lightning damage at demigod skill level zero.",
                    new AcceptableValueRange<Single>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey("DamagePerLevel", $" /{TickInterval.ToString("0.0")}s"), 0.39f,
                new ConfigDescription("Lightning damage per demigod skill level.",
                new AcceptableValueRange<Single>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            InfusedStaggerChance = config.Bind(
                category,
                Configs.GenerateConfigKey("InfusedStaggerChance", $"%/{TickInterval.ToString("0.0")}s"), 10,
                new ConfigDescription($"Determines the chance, as a percentage, to stagger enemies every {TickInterval.ToString("0.0")} seconds. Only applicable once the ability has been infused.",
                new AcceptableValueRange<Int32>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        public override String GetTooltip() => Helper.SafeFormat(base.GetTooltip(),
            BaseDamage.Value * Helper.GetDamageModifier(Owner),
            DamagePerLevel.Value * Helper.GetDamageModifier(Owner),
            TickInterval
        );

        public override String GetInfusedTooltip() => Helper.SafeFormat(base.GetInfusedTooltip(),
            InfusedStaggerChance.Value,
            TickInterval.ToString("0.0")
        );

        /// <summary>
        /// Converts per-tick damage to per-second damage. At skill 50 with a modifier of 1, this is
        /// (1 + 0.39 * 50) / 0.5 = 41.
        /// </summary>
        public override String GetStatusTooltip() => Helper.SafeFormat(base.GetStatusTooltip(),
            (GetDamagePerTick() / TickInterval).ToString("0")
        );

        public override void Update(Single dt)
        {
            // Only runs while a tornado is live; base.Update still runs every frame.
            if (lifeTimer >= 0)
            {
                lifeTimer -= dt;
                tickTimer -= dt;

                // Move
                tornadoFx.transform.position += direction * speed * dt;

                // Adjust height
                if (Physics.Raycast(tornadoFx.transform.position, Vector3.down, out RaycastHit hitInfo, TornadoHeight + 0.5f, Cache.LayerMaskTerrainWithWater))
                {
                    // Keeps the effect TornadoHeight above any terrain or water found within 9.5
                    // units below it. If nothing is hit, the current height is kept.
                    tornadoFx.transform.position = hitInfo.point + Vector3.up * TornadoHeight;
                }

                // Hit
                if (tickTimer <= 0f)
                {
                    // Do damage
                    var hitData = new HitData
                    {
                        m_point = tornadoFx.transform.position + Vector3.down * TornadoHeight,
                        m_backstabBonus = 4f
                    };
                    // Damage is centred on the ground beneath the tornado, not on the effect
                    // itself, and applied once per tick to everything within AoeDamageRadius.
                    hitData.m_damage.m_lightning = GetDamagePerTick();
                    hitData.SetAttacker(Owner);

                    // The stagger roll is made once per tick and applies to the whole area. It
                    // needs infusion and a chance above zero, because the roll itself can be 0.
                    Helper.DoAreaDamage(hitData, AoeDamageRadius.Value, true, true, true,
                        Helper.AreAbilitiesInfused(Owner) && InfusedStaggerChance.Value > 0 && UnityEngine.Random.Range(0f, 1f) <= InfusedStaggerChance.Value / 100f);

                    // Reset timer
                    tickTimer += TickInterval;
                }
            }

            // Runs whether or not a tornado is active.
            base.Update(dt);
        }

        public override Boolean CanExecute(Boolean showMessage = true)
        {
            // Fails without a message while the player is busy. Being indoors fails with a message
            // only when showMessage is true.
            if (Helper.IsPlayerBusy(Owner))
            {
                return false;
            }

            if (Owner.InInterior())
            {
                if (showMessage)
                {
                    Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_tornado_interior"));
                }
                return false;
            }

            return base.CanExecute(showMessage);
        }

        /// <summary>
        /// Turns the player toward the look direction first, so that transform.forward, used for
        /// both the spawn point and the travel direction, matches where the player is aiming.
        /// </summary>
        public override void Execute()
        {
            // Rotate
            Owner.FaceLookDirection();

            // Calculate tornado position
            if (Helper.GetSpawnPoint(Owner.GetCenterPoint(), Owner.transform.forward, SpawnDistance, 0f, 2f, out Vector3 spawnPoint, true))
            {
                // Raise to tornado height
                spawnPoint += Vector3.up * TornadoHeight;

                // Instantiate tornado
                tornadoFx = Helper.SpawnGameObject(Resources.FxTornado, spawnPoint, Quaternion.identity);

                // Make sounds
                Helper.PlaySoundEffect(Resources.SfxTornado, tornadoFx.transform);
                // Both sounds are attached to the tornado's transform.
                Helper.PlaySoundEffect(Resources.SfxElectricity, tornadoFx.transform);

                // Destroy tornado in time
                Helper.DestroyFx(tornadoFx);

                // Add aura to player
                Owner.AddNoise(60);
                Owner.StartEmote("cheer");

                for (var i = 0; i < 2; i++)
                {
                    Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxWaterAura, UnityEngine.Random.Range(0.5f, 0.75f));
                }

                // Decide velocity
                direction = Owner.transform.forward;

                // Picks a random speed between 0.7 and 1.0 units per second, kept for the
                // tornado's lifetime.
                speed = UnityEngine.Random.Range(TornadoMinSpeed, TornadoMaxSpeed);

                // Set timers
                lifeTimer = DamageEndTime;
                // Arming lifeTimer here is what starts the movement and damage in Update.
                tickTimer = DamageStartTime;

                // Reached only when a spawn point was found. If it was not, nothing is spawned and
                // the base execution is skipped.
                base.Execute();
            }
        }

        public Single GetDamagePerTick(Single skillLevel) => (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);

        public Single GetDamagePerTick() => GetDamagePerTick(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
    }
}
