/*
 * Spawns a themed mist at the player's position. After a delay the mist deals area pierce damage
 * every half second until its lifetime ends, plus pickaxe damage to ores and rocks unless
 * resources at that spot are protected. Execute spawns the visuals, plays the effects, calls
 * base.Execute and then arms two timers. Update counts the timers down each frame, runs the damage
 * ticks and stops the wind sound once the lifetime has expired. The theme supplied through the
 * ability's properties selects the icon, the mist prefab and the aura or lightning effect.
 */
using System;
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NorseDemigods.Abilities
{
    public class AbilitySharpMist : DemigodAbility
    {
        #region Configs

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<float> BaseDamage;
        private static ConfigEntry<float> DamagePerLevel;
        private static ConfigEntry<float> DamageToOresBase;
        private static ConfigEntry<float> DamageToOresPerLevel;
        private static ConfigEntry<short> InfusedToolTier;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 15, new ConfigDescription(
                "Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 2, new ConfigDescription(
                "Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 8, new ConfigDescription(
                "Determines the radius within which nearby enemies and destructibles will be struck with the area of effect damage.",
                new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));

            // The key suffix is built from TickInterval and reads " /0.5s", because these damage
            // values apply per tick.
            BaseDamage = config.Bind(category, Configs.GenerateConfigKey("BaseDamage", $" /{TickInterval:0.0}s"), 1f, new ConfigDescription(
                "Pierce damage at demigod skill level zero.",
                new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("DamagePerLevel", $" /{TickInterval:0.0}s"), 0.24f, new ConfigDescription(
                "Pierce damage per demigod skill level.",
                new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            DamageToOresBase = config.Bind(category, Configs.GenerateConfigKey("DamageToOresBase", $" /{TickInterval:0.0}s"), 25f, new ConfigDescription(
                "Determines the damage, at demigod skill level zero, the player will cause to ores.",
                new AcceptableValueRange<float>(0, 500), Configs.IsAdminOnlyAndAdvanced));

            DamageToOresPerLevel = config.Bind(category, Configs.GenerateConfigKey("DamageToOresPerLevel", $" /{TickInterval:0.0}s"), 0.5f, new ConfigDescription(
                "Determines the additional damage, per demigod skill level, the player will cause to ores.",
                new AcceptableValueRange<float>(0, 10), Configs.IsAdminOnlyAndAdvanced));

            InfusedToolTier = config.Bind(category, Configs.GenerateConfigKey("InfusedToolTier"), (short)3, new ConfigDescription(
                "Determines the tier level of the ability after infusion. The higher the value, the higher the tier of ores that will be damaged. Only applicable once the ability has been infused.",
                new AcceptableValueRange<short>(0, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        #endregion

        #region Constants

        /// <summary>
        /// The first tick lands 1.5 s after the cast and then every 0.5 s while the 5 s lifetime
        /// lasts, which is about eight ticks at 1.5, 2.0 … 5.0 s, depending on frame timing.
        /// </summary>
        private const float DamageStartTime = 1.5f;
        private const float DamageEndTime = 5f;
        private const float TickInterval = 0.5f;

        #endregion

        /// <summary>
        /// Visual theme of a mist instance; each value selects its own icon, mist prefab and cast
        /// effect.
        /// </summary>
        public enum AbilityTheme
        {
            ARCANE,
            LIGHTNING,
            NATURE
        }

        /// <summary>
        /// Passed in through AbilityParametersStruct.Properties and cast back in both constructors,
        /// so Properties must hold an instance of this type.
        /// </summary>
        public class AbilityProperty
        {
            public AbilityTheme AbilityTheme;
        }

        /// <summary>
        /// -1 marks an inactive mist; Update only does anything while lifeTimer is zero or above.
        /// </summary>
        private float lifeTimer = -1f;              // Used to track the amount of time remaining in effect.
        private float damageTimer = -1f;            // Used to track the time until the next damage tick.
        private GameObject mistVfx;                 // Mist effect spawned in Execute().
        private AudioPlayer mistSfx;                // Wind sound effect while the mist is active.

        public AbilityProperty AbilityProperties;   // Ability theme properties for element-themed abilities

        public AbilitySharpMist(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
            AbilityProperties = (AbilityProperty)abilityInfo.Properties;
        }

        public AbilitySharpMist(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            AbilityProperties = (AbilityProperty)abilityInfo.Properties;

            switch (AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.ARCANE: Icon = Resources.IconAbilitySharpMistPurple; break;
                case AbilityTheme.LIGHTNING: Icon = Resources.IconAbilitySharpMistBlue; break;
                case AbilityTheme.NATURE: Icon = Resources.IconAbilitySharpMistGreen; break;
            }

            // The cooldown and energy cost are read from the settings once, when the instance is
            // built.
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(),
                BaseDamage.Value * Helper.GetDamageModifier(Owner),
                DamagePerLevel.Value * Helper.GetDamageModifier(Owner),
                TickInterval);
        }

        public override string GetStatusTooltip()
        {
            // Converts per-tick damage to damage per second by dividing by 0.5, so 1 per tick at
            // skill 0 shows as 2.
            return Helper.SafeFormat(base.GetStatusTooltip(), (GetDamagePerTick() / TickInterval).ToString("0"));
        }

        public override void Update(float dt)
        {
            if (lifeTimer >= 0f)
            {
                // Deal damage 'n stuff
                lifeTimer -= dt;
                damageTimer -= dt;

                if (damageTimer <= 0)
                {
                    var data = new HitData
                    {
                        m_backstabBonus = 4f,
                        m_point = mistVfx.transform.position,
                        m_damage = new HitData.DamageTypes
                        {
                            m_pierce = GetDamagePerTick()
                        }
                    };
                    // Tool tier is 1 normally and the configured tier (3 by default) when infused,
                    // plus any bonus from AttributeInfusedEarthbreaker.
                    data.m_toolTier = Helper.AreAbilitiesInfused(Owner) ? InfusedToolTier.Value : (short)1;
                    if (Helper.TryGetDemigodAttribute<Attributes.AttributeInfusedEarthbreaker>(Owner, out var attr))
                    {
                        data.m_toolTier += attr.GetBonusToolTier();
                    }
                    data.SetAttacker(Owner);

                    // When the mist's position counts as protected, no pickaxe damage is added and
                    // the rock pass below is skipped.
                    var isRockImmune = Helper.PreventSpecialDamageToResources(Owner, mistVfx.transform.position);
                    if (!isRockImmune)
                    {
                        data.m_damage.m_pickaxe = GetDamageToOres();
                    }

                    // One area hit within AoeDamageRadius, using the pierce damage plus any
                    // pickaxe damage added above.
                    Helper.DoAreaDamage(data, AoeDamageRadius.Value, true, !isRockImmune && GetDamageToOres() > 0, true);

                    // The rock pass reuses the hit data, keeping its tool tier and attacker, but
                    // replaces the damage with pickaxe damage alone so no pierce damage reaches
                    // rocks.
                    if (!isRockImmune && GetDamageToOres() > 0)
                    {
                        data.m_point = mistVfx.transform.position;
                        data.m_damage = new HitData.DamageTypes { m_pickaxe = GetDamageToOres() };
                        Helper.DoRockDamage(data, AoeDamageRadius.Value);
                    }

                    // Raised by the interval rather than reset, so overshoot carries over: a timer
                    // at -0.03 becomes 0.47, and the 0.5 s cadence holds with at most one tick per
                    // frame.
                    damageTimer += TickInterval;
                }
            }
            else if (mistSfx != null && mistSfx.gameObject != null)
            {
                // Runs once after the lifetime ends, because the reference is cleared; the
                // gameObject check skips a sound object that Unity has already destroyed.
                mistSfx.Stop();
                mistSfx = null;
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, true, true, false)) { return false; }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Mist
            switch (AbilityProperties.AbilityTheme)
            {
                // The mist is spawned 0.2 above the player's feet and stays at that spot; each
                // damage tick is centred on its position.
                case AbilityTheme.ARCANE: mistVfx = Helper.SpawnGameObject(Resources.FxArcaneMist, Owner.transform.position + Vector3.up * 0.2f, Quaternion.identity); break;
                case AbilityTheme.LIGHTNING: mistVfx = Helper.SpawnGameObject(Resources.FxLightningMist, Owner.transform.position + Vector3.up * 0.2f, Quaternion.identity); break;
                case AbilityTheme.NATURE: mistVfx = Helper.SpawnGameObject(Resources.FxNatureMist, Owner.transform.position + Vector3.up * 0.2f, Quaternion.identity); break;
            }

            // The wind sound is attached to the mist transform and kept in mistSfx until Update
            // stops it.
            mistSfx = Helper.PlaySoundEffect(Resources.SfxWindMystic, mistVfx.transform);
            Helper.DestroyFx(mistVfx);

            // Player noise and emote
            Owner.AddNoise(60f);
            Owner.StartEmote("cheer", true);

            // Aura/VFX/SFX
            switch (AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.ARCANE: 
                    for (var i = 0; i < 2; i++) { Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxShadowAura, Random.Range(0.5f, 0.75f)); }
                    break;
                case AbilityTheme.LIGHTNING:
                    for (var i = 0; i < 2; i++) { Owner.gameObject.AddComponent<LightningEffect>().CreateLightningEffects(Cache.FxLightningWithoutSoundOnline, 5, 0.5f); }
                    break;
                case AbilityTheme.NATURE: 
                    for (var i = 0; i < 2; i++) { Owner.gameObject.AddComponent<AuraEffect>().CreateAuraEffect(Resources.FxPoisonAura, Random.Range(0.5f, 0.75f)); }
                    break;
            }

            // Duration starts
            base.Execute();
            // The timers are armed after base.Execute, starting the 5 s lifetime with the first
            // tick 1.5 s away.
            lifeTimer = DamageEndTime;
            damageTimer = DamageStartTime;
        }

        public float GetDamagePerTick(float skillLevel)
        {
            // (base + per-level × skill) × owner damage modifier; the defaults at skill 50 with a
            // modifier of 1 give 1 + 12 = 13 per tick, or 26 per second.
            return (BaseDamage.Value + DamagePerLevel.Value * skillLevel) * Helper.GetDamageModifier(Owner);
        }

        public float GetDamagePerTick()
        {
            return GetDamagePerTick(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        public float GetDamageToOres(float skillLevel)
        {
            // Ore damage uses the global special-resource modifier instead of the owner's damage
            // modifier; the defaults at skill 50 give 25 + 25 = 50 times that modifier.
            return (skillLevel * DamageToOresPerLevel.Value + DamageToOresBase.Value) * Configs.GetSpecialDamageToResourcesModifier();
        }

        public float GetDamageToOres()
        {
            return GetDamageToOres(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
