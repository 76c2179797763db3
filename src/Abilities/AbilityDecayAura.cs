/*
 * A toggled buff that drains energy over time and damages enemies near the caster. While it is
 * active, Update removes targets that died or moved past the exit radius and advances each
 * target's trail effect. Every half second it adds new enemies inside the enter radius, up to the
 * cap, and hits each tracked target for half the per-second damage. After that hit it heals the
 * owner, and when infused it also grants eitr and stamina. Execute resets the target list and
 * timer and starts the visual and sound effects. Stop clears the list and ends those effects.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static NorseDemigods.Configs;

namespace NorseDemigods.Abilities
{
    public class AbilityDecayAura : DemigodAbility
    {
        static ConfigEntry<float> AoeDamageBase;
        static ConfigEntry<float> AoeDamagePerLevel;
        static ConfigEntry<int> AoeEnterRadius;
        static ConfigEntry<int> AoeExitRadius;
        static ConfigEntry<int> EnergyDrainTimePeriod;
        static ConfigEntry<int> HealingCap;
        static ConfigEntry<int> HealingToDamageRatio;
        static ConfigEntry<int> InfusedEitrToDamageRatio;
        static ConfigEntry<int> InfusedStaminaToDamageRatio;
        static ConfigEntry<int> TargetsCap;
        private GameObject vfxBuff;
        private AudioPlayer sfxBuff1;
        private AudioPlayer sfxBuff2;
        /// <summary>
        /// Counts down to the next half-second tick. It is advanced with += rather than reset, so
        /// time that overshoots in one frame carries into the next tick.
        /// </summary>
        private float auraDecayTimer;
        
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AoeDamageBase = config.Bind(category, GenerateConfigKey(nameof(AoeDamageBase), " /s"), 1f,
                new ConfigDescription("True base damage per second caused to nearby enemies.",
                    new AcceptableValueRange<float>(0, 500f), IsAdminOnlyAndAdvanced));
            AoeDamagePerLevel = config.Bind(category, GenerateConfigKey(nameof(AoeDamagePerLevel), " /s"), 0.14f,
                new ConfigDescription("True damage per demigod skill level per second caused to nearby enemies.",
                    new AcceptableValueRange<float>(0, 10f), IsAdminOnlyAndAdvanced));
            AoeEnterRadius = config.Bind(category, GenerateConfigKey(nameof(AoeEnterRadius)), 10,
                new ConfigDescription("Determines the maximum distance at which an enemy can enter the area of effect.",
                    new AcceptableValueRange<int>(1, 15), IsAdminOnlyAndAdvanced));
            AoeExitRadius = config.Bind(category, GenerateConfigKey(nameof(AoeExitRadius)), 15,
                new ConfigDescription("Determines the minimum distance at which an enemy leaves the area of effect.",
                    new AcceptableValueRange<int>(1, 30), IsAdminOnlyAndAdvanced));
            EnergyDrainTimePeriod = config.Bind(category, GenerateConfigKey(nameof(EnergyDrainTimePeriod), "seconds"), 3,
                new ConfigDescription("Determines the required time, in seconds, to drain one energy point.",
                    new AcceptableValueRange<int>(1, 60), IsAdminOnlyAndAdvanced));
            HealingCap = config.Bind(category, GenerateConfigKey(nameof(HealingCap)), 5,
                new ConfigDescription("Determines the maximum amount of healing the player can receive per second.",
                    new AcceptableValueRange<int>(1, 500), IsAdminOnlyAndAdvanced));
            HealingToDamageRatio = config.Bind(category, GenerateConfigKey(nameof(HealingToDamageRatio)), 40,
                new ConfigDescription("Amount, as a percentage, of the total damage converted into health for the player.",
                    new AcceptableValueRange<int>(0, 500), IsAdminOnlyAndAdvanced));
            InfusedEitrToDamageRatio = config.Bind(category, GenerateConfigKey(nameof(InfusedEitrToDamageRatio)), 20,
                new ConfigDescription("Amount, as a percentage, of the total damage converted into eitr for the player. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 500), IsAdminOnlyAndAdvanced));
            InfusedStaminaToDamageRatio = config.Bind(category, GenerateConfigKey(nameof(InfusedStaminaToDamageRatio)), 30,
                new ConfigDescription("Amount, as a percentage, of the total damage converted into stamina for the player. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 500), IsAdminOnlyAndAdvanced));
            TargetsCap = config.Bind(category, GenerateConfigKey(nameof(TargetsCap)), 5,
                new ConfigDescription("Maximum number of enemies that can be damaged at the same time. Enter '0' to disable the cap.",
                    new AcceptableValueRange<int>(0, 15), IsAdminOnlyAndAdvanced));
        }

        /// <summary>
        /// Holds targets in the order they joined. TargetsCap is counted against this list, so
        /// targets that stay in range keep their place over new arrivals.
        /// </summary>
        private readonly List<AffectedCharacter> affectedCharacters = new List<AffectedCharacter>();

        public AbilityDecayAura(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityDecayAura(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            // The drain period is read from config only here, so a config change affects only
            // instances created afterwards.
            EnergyDrainPeriod = EnergyDrainTimePeriod.Value;
            EnergyRequired = 1;
            IsBuff = true;
            CanBeStopped = true;
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(),
                                     AoeDamageBase.Value * Helper.GetDamageModifier(Owner),
                                     AoeDamagePerLevel.Value * Helper.GetDamageModifier(Owner),
                                     HealingToDamageRatio.Value * Helper.GetHealingModifier(),
                                     HealingCap.Value * Helper.GetHealingModifier());
        }

        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), GetAuraDamagePerSecond().ToString("0.0"));
        }

        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedStaminaToDamageRatio.Value, InfusedEitrToDamageRatio.Value);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (IsActive)
            {
                // The loop runs backwards so that RemoveAt does not shift unvisited entries and
                // skip one.
                for (int i = this.affectedCharacters.Count - 1; i >= 0; i--)
                {
                    // Removal uses the exit radius, while joining uses the smaller enter radius.
                    // With the defaults, an enemy that joined at 10 units stays tracked until it
                    // is 15 or more units away.
                    if (affectedCharacters[i].Victim == null || affectedCharacters[i].Victim.IsDead() ||
                        affectedCharacters[i].Victim.GetHealth() <= 0 ||
                        Vector3.Distance(affectedCharacters[i].Victim.transform.position, Owner.transform.position) >= AoeExitRadius.Value)
                    {
                        affectedCharacters.RemoveAt(i);
                    }
                }

                // Each remaining target counts down its own timer and respawns its trail effect.
                foreach (AffectedCharacter c in affectedCharacters)
                {
                    c.Update(dt);
                }

                this.auraDecayTimer -= dt;

                if (this.auraDecayTimer <= 0)
                {
                    List<Character> charactersInRange = new List<Character>();
                    Character.GetCharactersInRange(Owner.transform.position, AoeEnterRadius.Value, charactersInRange);

                    foreach (Character c in charactersInRange)
                    {
                        // The cap is checked before each candidate, and 0 turns it off. Break is
                        // enough here because this loop only ever adds to the list.
                        if (TargetsCap.Value > 0 && this.affectedCharacters.Count >= TargetsCap.Value) break;
                        // Duplicates are rejected by comparing Victim, so a target already tracked
                        // is never added a second time.
                        if (Helper.AreCharactersEnemies(Owner, c) && this.affectedCharacters.FirstOrDefault(x => x.Victim == c) == null)
                        {
                            this.affectedCharacters.Add(new AffectedCharacter(c, Owner));
                        }
                    }

                    if (this.affectedCharacters.Count > 0)
                    {
                        HitData hit = new HitData();
                        // There are two ticks per second, so each deals half the per-second value.
                        // Example: base 1, 0.14 per level and skill 50 give 8 per second, so 4 per
                        // tick.
                        hit.m_damage.m_damage = GetAuraDamagePerSecond() / 2;
                        hit.SetAttacker(Owner);

                        foreach (AffectedCharacter c in affectedCharacters)
                        {
                            // A single HitData is reused for every victim, and only its hit point
                            // is moved to each victim's center.
                            hit.m_point = c.Victim.GetCenterPoint();
                            c.Victim.Damage(hit);
                        }

                        // Healing is the total tick damage times the ratio, limited to half the
                        // per-second cap. The healing modifier is applied after the limit.
                        // Example: 4 damage × 3 targets × 0.4 = 4.8, limited to 5 / 2 = 2.5.
                        Owner.Heal(Mathf.Min(hit.m_damage.m_damage * affectedCharacters.Count * (HealingToDamageRatio.Value / 100f), HealingCap.Value / 2f) * Helper.GetHealingModifier(), true);

                        if (Helper.AreAbilitiesInfused(Owner))
                        {
                            // The infused gains have no cap. With 4 damage and 3 targets, eitr
                            // gets 4 × 3 × 0.2 = 2.4 and stamina gets 4 × 3 × 0.3 = 3.6.
                            Owner.AddEitr(hit.m_damage.m_damage * affectedCharacters.Count * (InfusedEitrToDamageRatio.Value / 100f));
                            Owner.AddStamina(hit.m_damage.m_damage * affectedCharacters.Count * (InfusedStaminaToDamageRatio.Value / 100f));
                        }

                    }

                    // If one frame's dt is larger than 0.5, the timer can stay at or below zero,
                    // and the next frame runs another tick.
                    this.auraDecayTimer += 0.5f;
                }
            }
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Refuses to cast while the player is busy, before the base class checks.
            if (Helper.IsPlayerBusy(Owner, true, true, true)) return false;
            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // The list is emptied and the timer set to 0.5, so the first damage tick comes half a
            // second after casting.
            affectedCharacters.Clear();
            this.auraDecayTimer = 0.5f;
            vfxBuff = Helper.SpawnGameObject(Resources.FxDecayAura, Owner.transform);

            // Any sound still held from an earlier cast is stopped before its field is replaced,
            // so the old player is not left running with no reference.
            if (sfxBuff1 != null && sfxBuff1.gameObject != null)
                sfxBuff1.Stop();

            sfxBuff1 = Helper.PlaySoundEffect(Resources.SfxDecay1, Owner.gameObject.transform);

            if (sfxBuff2 != null && sfxBuff2.gameObject != null)
                sfxBuff2.Stop();

            sfxBuff2 = Helper.PlaySoundEffect(Resources.SfxDecay2, Owner.gameObject.transform);
            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // Effect cleanup runs only while active, but base.Stop is called either way.
            if (this.IsActive)
            {
                affectedCharacters.Clear();
                Helper.DestroyFx(this.vfxBuff, true, false);

                if (this.sfxBuff1 != null && this.sfxBuff1.gameObject != null)
                    this.sfxBuff1.Stop();

                if (this.sfxBuff2 != null && this.sfxBuff2.gameObject != null)
                    this.sfxBuff2.Stop();
            }

            base.Stop(keyUp);
        }

        public float GetAuraDamagePerSecond(float skillLevel)
        {
            // Same linear formula as the tooltip: base plus per-level times skill, scaled by the
            // owner's damage modifier.
            return (AoeDamageBase.Value + AoeDamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetAuraDamagePerSecond()
        {
            return GetAuraDamagePerSecond(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Pairs one tracked enemy with the caster and keeps a trail effect on the enemy, spawning
        /// a new one shortly before the previous one ends.
        /// </summary>
        public class AffectedCharacter
        {
            public Character Owner { get; set; }
            public Character Victim { get; set; }
            private float spawnTimer;
            private const float FxLifeTimeMin = 1.75f;
            private const float FxLifeTimeMax = 2.25f;

            public AffectedCharacter(Character origin, Character target)
            {
                // The first argument becomes Victim and the second becomes Owner, which matches
                // the call new AffectedCharacter(c, Owner) in Update.
                Victim = origin;
                Owner = target;
                SpawnEffect();
            }
            public void SpawnEffect()
            {
                // The effect lives 1.75 to 2.25 seconds. Taking 0.75 off the timer schedules the
                // next spawn 1.0 to 1.5 seconds later, so consecutive trails overlap.
                spawnTimer = UnityEngine.Random.Range(FxLifeTimeMin, FxLifeTimeMax);
                this.Victim.gameObject.AddComponent<FxAbilityTrail>().CreateEffect(Resources.FxDecayTrail, Owner, this.Victim.GetCenterPoint(), spawnTimer);
                spawnTimer -= 0.75f;
            }

            public void Update(float dt)
            {
                spawnTimer -= dt;
                if (spawnTimer <= 0)
                {
                    SpawnEffect();
                }
            }
        }
    }
}
