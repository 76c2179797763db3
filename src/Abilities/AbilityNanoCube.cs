/*
 * Implements an area ability that places a cube-shaped field at the player's position for five
 * seconds. Every half second the field damages enemies inside it with lightning and heals friendly
 * players. Execute spawns and scales the effect object and arms lifeTimer and tickTimer. Update
 * counts both down and, on each tick, runs a box overlap around GetCubeCenter sized by
 * GetCubeRadius, both of which read the spawned effect and the current infusion state. Per-tick
 * damage and healing scale with demigod skill level, and infusion enlarges the cube, enables
 * staggering and makes healing also remove poison.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

// ReSharper disable HeapView.DelegateAllocation
// ReSharper disable HeapView.PossibleBoxingAllocation

namespace NorseDemigods.Abilities
{
    public class AbilityNanoCube : DemigodAbility
    {
        // config
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        private static ConfigEntry<int> HealAmountAtBaseLevel;
        private static ConfigEntry<int> HealAmountAtMaxLevel;
        private static ConfigEntry<int> StaggerChance;
        private static ConfigEntry<int> InfusedSizeModifier;

        // private vars
        private float lifeTimer = -1f;
        /// <summary>
        /// The spawned effect object, whose transform supplies the cube's position and rotation on
        /// every tick.
        /// </summary>
        private GameObject cubeFx;
        /// <summary>
        /// Time until the next tick. It is advanced by TickInterval rather than reset, so overshoot
        /// from a long frame carries into the next interval.
        /// </summary>
        private float tickTimer = -1f;

        // constants
        private const float EffectsStartTime = 0.5f;
        private const float EffectsEndTime = 5f;
        private const float TickInterval = 0.5f;
        private const float CubeDiameter = 8f;

        public AbilityNanoCube(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityNanoCube(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player,
            demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityNanoCube;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(),
                BaseDamage.Value * Helper.GetDamageModifier(Owner),
                DamagePerLevel.Value * Helper.GetDamageModifier(Owner),
                HealAmountAtBaseLevel.Value * Helper.GetHealingModifier(Owner),
                HealAmountAtMaxLevel.Value * Helper.GetHealingModifier(Owner),
                TickInterval.ToString("0.0"),
                StaggerChance.Value);
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(),
                InfusedSizeModifier.Value - 100);
        }

        public override string GetStatusTooltip()
        {
            // Converts per-tick amounts to per-second rates by dividing by the 0.5 second
            // interval, so 15 damage per tick shows as 30.
            return Helper.SafeFormat(base.GetStatusTooltip(),
                (GetDamagePerTick() / TickInterval).ToString("0"),
                (GetHealingAmountPerTick() / TickInterval).ToString("0"));
        }

        public override void Update(float dt)
        {
            // With lifeTimer at 5 and a tick every 0.5 seconds, the field ticks about ten times
            // before lifeTimer drops below zero and processing stops.
            if (lifeTimer >= 0f)
            {
                lifeTimer -= dt;
                tickTimer -= dt;

                if (tickTimer <= 0f)
                {
                    bool infusedAbilities = Helper.AreAbilitiesInfused(Owner);
                    Vector3 cubeCenter = GetCubeCenter();
                    float cubeRadius = GetCubeRadius();
                    // One HitData is reused for every enemy in this tick, and only the point and
                    // direction are overwritten per target.
                    HitData hitData = new HitData
                    {
                        m_backstabBonus = 4f,
                        m_damage = {m_lightning = GetDamagePerTick()}
                    };

                    hitData.SetAttacker(Owner);

                    HashSet<GameObject> hitObjects = new HashSet<GameObject>();
                    // OverlapBox takes half extents, so passing the radius on each axis gives a
                    // box as wide as the full diameter: 8 units normally, 12 when infused at 150%.
                    // The box uses the effect's rotation.
                    foreach (Collider collider in Physics.OverlapBox(cubeCenter, new Vector3(
                        cubeRadius, cubeRadius, cubeRadius), cubeFx.transform.rotation,
                        Cache.LayerMaskCharacters, QueryTriggerInteraction.UseGlobal))
                    {
                        GameObject hitObject = Projectile.FindHitObject(collider);

                        // A character with several colliders resolves to the same hit object, and
                        // the set stops it being damaged or healed more than once per tick.
                        if (hitObject != null && !hitObjects.Contains(hitObject))
                        {
                            Character hitCharacter = hitObject.GetComponent<Character>();

                            if (hitCharacter != null)
                            {
                                if (Helper.AreCharactersEnemies(Owner, hitCharacter))
                                {
                                    hitData.m_point = hitCharacter.GetCenterPoint();
                                    hitData.m_dir = (hitData.m_point - cubeCenter).normalized;
                                    hitCharacter.Damage(hitData);

                                    // Staggering requires infusion. With the default of 10, a roll
                                    // in [0, 1] must be at most 0.1, rolled separately for each
                                    // enemy on each tick.
                                    if (infusedAbilities && StaggerChance.Value > 0 &&
                                        UnityEngine.Random.Range(0f, 1f) <= StaggerChance.Value / 100f)
                                    {
                                        hitCharacter.Stagger(hitData.m_dir);
                                    }
                                }
                                // ReSharper disable once MergeIntoPattern
                                else if (hitCharacter is Player player && player.GetHealth() < player.GetMaxHealth())
                                {
                                    player.Heal(GetHealingAmountPerTick(), true);

                                    // remove poison effects only if ability infused
                                    if (player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison) && infusedAbilities)
                                    {
                                        player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectPoison);
                                    }
                                }

                                hitObjects.Add(hitObject);
                            }
                        }
                    }

                    // do not forget to restart tick timer
                    tickTimer += TickInterval;
                }
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, false, false))
            {
                return false;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // spawn before modifying scale
            cubeFx = Helper.SpawnGameObject(Resources.FxNanoCube, Owner.transform.position,
                Quaternion.Euler(-90f, Owner.transform.rotation.eulerAngles.y, 0f));

            // Multiplies the prefab's scale by 2, and by a further 1.5 when infused with defaults,
            // giving 3 times the prefab scale.
            cubeFx.transform.localScale *= (Helper.AreAbilitiesInfused(Owner) ? InfusedSizeModifier.Value / 100f : 1f) * 2f;

            Helper.DestroyFx(cubeFx);
            Helper.PlaySoundEffect(Resources.SfxPlasmaWoosh, GetCubeCenter());
            Helper.PlaySoundEffect(Resources.SfxPlasmaCharge, GetCubeCenter());

            // Arming both timers starts the tick loop in Update, and the first tick lands one
            // interval after casting.
            lifeTimer = EffectsEndTime;
            tickTimer = TickInterval;

            base.Execute();
        }

        public Vector3 GetCubeCenter()
        {
            // Raises the center by one radius above the effect's position, so the cube rests on
            // the spawn height instead of being half below it.
            return cubeFx.transform.position + Vector3.up * GetCubeRadius();
        }

        public float GetCubeRadius()
        {
            // Half of the 8-unit diameter, enlarged by the infused size percentage: 4 normally and
            // 6 at the default 150%.
            return (Helper.AreAbilitiesInfused(Owner) ? CubeDiameter * (InfusedSizeModifier.Value / 100f) : CubeDiameter) / 2f;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 30,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 2,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            // The tick interval is built into these config key names, so changing TickInterval
            // changes the keys.
            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage", "%/" + TickInterval.ToString("0.0") + "s"), 1f,
                new ConfigDescription("Lightning damage at demigod skill level zero.", new AcceptableValueRange<float>(0f, 500f),
                    Configs.IsAdminOnlyAndAdvanced));
            DamagePerLevel = config.Bind(category,
                Configs.GenerateConfigKey("DamagePerLevel", "%/" + TickInterval.ToString("0.0") + "s"), 0.14f,
                new ConfigDescription("Additional lightning damage per demigod skill level.", new AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced));
            HealAmountAtBaseLevel = config.Bind(category,
                Configs.GenerateConfigKey("HealAmountAtBaseLevel", "%/" + TickInterval.ToString("0.0") + "s"), 3,
                new ConfigDescription("Determines the healing amount at demigod skill level zero.", new AcceptableValueRange<int>(0, 500),
                    Configs.IsAdminOnlyAndAdvanced));
            HealAmountAtMaxLevel = config.Bind(category,
                Configs.GenerateConfigKey("HealAmountAtMaxLevel", "%/" + TickInterval.ToString("0.0") + "s"), 8,
                new ConfigDescription("Determines the healing amount at the maximum demigod skill level.",
                    new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            StaggerChance = config.Bind(category,
                Configs.GenerateConfigKey("StaggerChance", "%/" + TickInterval.ToString("0.0") + "s"), 10,
                new ConfigDescription("Determines the chance, as a percentage, to stagger enemies every " +
                                      TickInterval.ToString("0.0") + " seconds.", new AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced));

            // The lower bound of 10 keeps the infused radius at least 8 * 0.1 / 2 = 0.4 units.
            InfusedSizeModifier = config.Bind(category, Configs.GenerateConfigKey("InfusedSizeModifier", "%"), 150,
                new ConfigDescription(
                    "Determines the size modifier of the nano cube. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(10, 300),
                    Configs.SetOrder(-1, true, true)));
        }

        public float GetDamagePerTick(float skillLevel)
        {
            // Defaults at skill 100 give 1 + 0.14 * 100 = 15 lightning damage per tick before the
            // damage modifier is applied.
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamagePerTick()
        {
            return GetDamagePerTick(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetHealingAmountPerTick(float skillLevel)
        {
            // Interpolates linearly between the base and maximum heal using skill level divided by
            // 100. At level 50 with defaults, that is 3 + (8 - 3) * 0.5 = 5.5 per tick before the
            // healing modifier, and levels above 100 would extrapolate past the maximum.
            return (HealAmountAtBaseLevel.Value + (HealAmountAtMaxLevel.Value - HealAmountAtBaseLevel.Value) *
                (skillLevel / 100f)) * Helper.GetHealingModifier(Owner);
        }

        public float GetHealingAmountPerTick()
        {
            return GetHealingAmountPerTick(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
