/*
 * Grants a water-themed attribute. Config entries bound in SetupConfigs feed a tooltip, a changed
 * swim speed on spawn, a per-frame update, and getters that turn stored percentages into factors.
 * Update runs two independent timers while the owner is alive: one now and then replaces a water
 * aura on the player, the other adds stamina while the player floats still. OnVictimDamage turns
 * axe, sword and polearm hits into a surrounding frost blast. Update, OnPlayerDeath and OnDestroy
 * share the aura held in fxAura, and SetupConfigs must run before any instance is built because a
 * field initializer reads a config entry.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using Jotunn.Utils;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeAquaticBody : DemigodAttribute
    {
        /// <summary>
        /// Static, so every instance reads the same bound values; each entry stays null until
        /// SetupConfigs assigns it.
        /// </summary>
        private static ConfigEntry<float> AlteredSwimSpeed;
        private static ConfigEntry<int> AoeDamageFactor;
        private static ConfigEntry<int> AoeDamageRadius;
        private static ConfigEntry<int> BaseEitr;
        private static ConfigEntry<int> BonusDamageArrows;
        private static ConfigEntry<int> BonusDamageMeleeWeapons;
        private static ConfigEntry<int> BonusDamageSpecializedWeapons;
        private static ConfigEntry<int> SkillSwimXpModifier;
        private static ConfigEntry<float> StaminaRegIntervalWhenFloating;
        private static ConfigEntry<int> StaminaRegenerationWhenWet;
        private static ConfigEntry<int> SwimStaminaUsageModifier;
        /// <summary>
        /// The one aura currently shown. It is stopped before a replacement is added, and again on
        /// death and on destroy.
        /// </summary>
        private AuraEffect fxAura;
        /// <summary>
        /// Seeded from config when the instance is constructed, so the config entry must already be
        /// bound at that point.
        /// </summary>
        private float floatingUpdateTimer = StaminaRegIntervalWhenFloating.Value;
        /// <summary>
        /// The random first delay keeps separate instances from spawning their auras in the same
        /// frame.
        /// </summary>
        private float fxUpdateTimer = UnityEngine.Random.Range(1.5f, 3f);

        public AttributeAquaticBody()
        {
        }

        public AttributeAquaticBody(object properties) : base(properties)
        {
        }

        public AttributeAquaticBody(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }

        public override string GetTooltip()
        {
            // Fills the base tooltip's placeholders in this order: arrow, specialized-weapon,
            // melee and area percentages, each times the global damage modifier, then the raw base
            // eitr and wet stamina-regeneration percentages.
            return Helper.SafeFormat(base.GetTooltip(), BonusDamageArrows.Value *  Helper.GetDamageModifier(), BonusDamageSpecializedWeapons.Value * Helper.GetDamageModifier(), BonusDamageMeleeWeapons.Value * Helper.GetDamageModifier(), AoeDamageFactor.Value * Helper.GetDamageModifier(), BaseEitr.Value, StaminaRegenerationWhenWet.Value);
        }

        public override void OnPlayerSpawned()
        {
            // A value of 2.0 is taken as the game's own swim speed and leaves m_swimSpeed
            // untouched. Any other value, such as the default 3.25, overwrites it each time the
            // player spawns.
            if (AlteredSwimSpeed.Value != 2.0f)
            {
                this.Owner.m_swimSpeed = AlteredSwimSpeed.Value;
            }
            base.OnPlayerSpawned();
        }

        public override void Update(float dt)
        {
            // A dead owner gets neither aura nor stamina ticks, but base.Update still runs.
            if (!this.Owner.IsDead())
            {
                if (Configs.EnablePassiveSpecialEffects.Value)
                {
                    // The countdown keeps running even on ticks that spawn no aura, so auras
                    // appear at random gaps.
                    this.fxUpdateTimer -= dt;
                    if (this.fxUpdateTimer <= 0)
                    {
                        // Skipped while sitting or crouching; otherwise a 70% roll decides whether
                        // this tick shows an aura.
                        if (!Owner.IsSitting() && !Owner.IsCrouching() && UnityEngine.Random.Range(0.0f, 1.0f) <= 0.7f)
                        {
                            // Only one aura is kept: the previous one is stopped before a new
                            // component is added and stored.
                            this.fxAura?.Stop();
                            this.fxAura = Owner.gameObject.AddComponent<AuraEffect>();
                            this.fxAura.CreateAuraEffect(Resources.FxWaterAura, UnityEngine.Random.Range(0.25f, 0.75f));
                        }
                        // Adding to the timer instead of resetting it carries any overshoot into
                        // the next 2.5 to 5 second wait.
                        this.fxUpdateTimer += UnityEngine.Random.Range(2.5f, 5f);
                    }
                }

                // Floating means swimming, off the ground and with no movement input; in any other
                // state the timer pauses at its current value.
                if (this.Owner.IsSwimming() && !this.Owner.IsOnGround() && this.Owner.m_moveDir == UnityEngine.Vector3.zero)
                {
                    this.floatingUpdateTimer -= dt;
                    if (this.floatingUpdateTimer <= 0)
                    {
                        // Adds one stamina point per elapsed interval, but at most one per frame
                        // because this is an if and not a loop. With the 0.25 second default that
                        // is about four points a second.
                        this.Owner.AddStamina(1.0f);
                        this.floatingUpdateTimer += StaminaRegIntervalWhenFloating.Value;
                    }
                }
            }
            base.Update(dt);
        }

        public override void OnVictimDamage(Character victim, HitData hit)
        {
            // Hits made while holding this named atgeir return early, which skips both the frost
            // blast and base.OnVictimDamage.
            if (this.Owner.GetCurrentWeapon() != null && this.Owner.GetCurrentWeapon().m_shared.m_name == "$item_atgeir_himminafl")
                return;
            // Needs a held weapon and a hit whose blockable damage total is above zero; anything
            // else goes straight to the base call.
            if (this.Owner.GetCurrentWeapon() != null && hit.GetTotalBlockableDamage() > 0)
            {
                // The held weapon's skill and the hit's skill must match and be axes, swords or
                // polearms. A sword in hand does not trigger on a hit recorded under another
                // skill.
                if ((this.Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Axes && hit.m_skill == Skills.SkillType.Axes) || (this.Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Swords && hit.m_skill == Skills.SkillType.Swords) || (this.Owner.GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Polearms && hit.m_skill == Skills.SkillType.Polearms))
                {
                    // Works on a clone, so replacing its damage and skill leaves the original hit
                    // as it was.
                    HitData aoeHit = hit.Clone();
                    // Pure frost damage equal to the configured share of the blockable total. For
                    // example, 40 damage at 35% gives 14 frost, then times the global damage
                    // modifier.
                    aoeHit.m_damage = new HitData.DamageTypes()
                    {
                        m_frost = hit.GetTotalBlockableDamage() * AoeDamageFactor.Value / 100 * Helper.GetDamageModifier()
                    };
                    aoeHit.m_skill = Skills.SkillType.None;
                    // The radius comes straight from config in the 1 to 10 range, and the struck
                    // victim is passed along with the area hit.
                    Helper.DoAreaDamage(aoeHit, AoeDamageRadius.Value, true, false, false, false, victim);
                    // Shows a frost hit effect at the original impact point and hands it to
                    // DestroyFx.
                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFrostHit, hit.m_point, Quaternion.identity));
                }
            }
            base.OnVictimDamage(victim, hit);
        }

        public override void OnPlayerDeath()
        {
            // Stops the aura on death; the reference stays in fxAura and is stopped again before
            // the next replacement.
            this.fxAura?.Stop();
            base.OnPlayerDeath();
        }

        public override void OnDestroy()
        {
            // The same aura cleanup when the attribute itself is destroyed.
            this.fxAura?.Stop();
            base.OnDestroy();
        }

        /// <summary>
        /// Flat eitr from config, not a percentage and not scaled by any modifier.
        /// </summary>
        public float GetBonusMaxEitr()
        {
            return BaseEitr.Value;
        }

        public float GetBonusDamageFactorArrows()
        {
            // Converts the percentage to a fraction and multiplies by the global damage modifier:
            // 10 gives 0.1 at a modifier of 1.
            return (BonusDamageArrows.Value / 100.0f) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorMeleeWeapons()
        {
            return (BonusDamageMeleeWeapons.Value / 100.0f) * Helper.GetDamageModifier();
        }

        public float GetBonusDamageFactorSpecializedWeapons()
        {
            return (BonusDamageSpecializedWeapons.Value / 100.0f) * Helper.GetDamageModifier();
        }

        public float GetSwimStaminaUsageModifier()
        {
            // 50% becomes 0.5. The config range caps it at 100%, so the result stays between 0 and
            // 1.
            return SwimStaminaUsageModifier.Value / 100.0f;
        }

        public float GetStaminaRegenerationModifier()
        {
            // Returns the neutral 1.0 unless the owner has the wet status effect; when wet, the
            // default 150 gives 1.5.
            if (!Owner.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet))
                return 1.0f;
            return StaminaRegenerationWhenWet.Value / 100.0f;
        }

        public float GetSkillSwimExperienceModifier()
        {
            // 300 becomes 3.0, the multiplier for swim skill experience.
            return SkillSwimXpModifier.Value / 100.0f;
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Every entry is admin-only and advanced, and its range bounds the values the getters
            // and tooltip can produce.
            AlteredSwimSpeed = config.Bind(category, Configs.GenerateConfigKey("AlteredSwimSpeed"), 3.25f, new ConfigDescription("Changes the player's swim speed to this value. A value of '2.0' will apply no changes to this attribute, which is the game's default value.", new AcceptableValueRange<float>(0.1f, 10f), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            AoeDamageFactor = config.Bind(category, Configs.GenerateConfigKey("AoeDamageFactor", "%"), 35, new ConfigDescription("Determines the fraction of the total damage caused with a specialized weapon applied as area of effect (converted to pure frost damage).", new AcceptableValueRange<int>(0, 500), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            AoeDamageRadius = config.Bind(category, Configs.GenerateConfigKey("AoeDamageRadius"), 2, new ConfigDescription("Determines the radius of the area of effect damage caused with a specialized weapon.", new AcceptableValueRange<int>(1, 10), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BaseEitr = config.Bind(category, Configs.GenerateConfigKey("BaseEitr"), 25, new ConfigDescription("Determines the amount of base eitr granted to the player, regardless of any consumed food or other factors. Stacks with other effects such as food.", new AcceptableValueRange<int>(0, 500), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusDamageArrows", "%"), 10, new ConfigDescription("Additional damage, as a percentage, a bow will cause as frost damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '10%' on a bow and arrow with a total of 10 damage would result in a final damage of 11.", new AcceptableValueRange<int>(0, 500), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BonusDamageMeleeWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageMeleeWeapons", "%"), 5, new ConfigDescription("Additional damage, as a percentage, melee weapons (except for knives and claws) will cause as frost damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            BonusDamageSpecializedWeapons = config.Bind(category, Configs.GenerateConfigKey("BonusDamageSpecializedWeapons", "%"), 10, new ConfigDescription("Additional damage, as a percentage, axes, swords and polearms will cause as frost damage. Does not stack with other modifiers in this section.", new AcceptableValueRange<int>(0, 500), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            SkillSwimXpModifier = config.Bind(category, Configs.GenerateConfigKey("SkillSwimXpModifier", "%"), 300, new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.", new AcceptableValueRange<int>(0, 1000), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            // The lower bound of 0.05 seconds keeps the floating interval above zero.
            StaminaRegIntervalWhenFloating = config.Bind(category, Configs.GenerateConfigKey("StaminaRegIntervalWhenFloating", "seconds"), 0.25f, new ConfigDescription("Interval, in seconds, in which the player will regenerate one stamina point when not moving in water.", new AcceptableValueRange<float>(0.05f, 10f), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            StaminaRegenerationWhenWet = config.Bind(category, Configs.GenerateConfigKey("StaminaRegenerationWhenWet", "%"), 150, new ConfigDescription("Determines the stamina regeneration rate, as a percentage, when wet. Game default value = 100%.", new AcceptableValueRange<int>(0, 1000), new object[] { Configs.IsAdminOnlyAndAdvanced }));
            SwimStaminaUsageModifier = config.Bind(category, Configs.GenerateConfigKey("SwimStaminaUsageModifier", "%"), 50, new ConfigDescription("Determines the stamina consumption modifier, as a percentage, when swimming. Game default value = 100%.", new AcceptableValueRange<int>(0, 100), new object[] { Configs.IsAdminOnlyAndAdvanced }));
        }
    }
}
