/*
 * Launches an airborne player upward and forward, then resolves the landing. Execute applies the
 * impulse and theme effects, strips slow-fall style status effects and sets Activated. While
 * Activated, Update tracks the lowest vertical velocity. On touching ground it notifies the
 * AttributeTitanLegs attribute after a hard enough fall and, when infused, deals fire or lightning
 * area damage that scales with skill level. Landing in water ends the activation without damage.
 * CanExecute requires the player to be at least one unit above ground and swaps in the infused
 * cooldown, and ModifyWeaponSharedData reshapes the weapon's secondary attack.
 */
using BepInEx.Configuration;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using UnityEngine;
using static ItemDrop.ItemData;

namespace NorseDemigods.Abilities
{
    public class AbilityCrush : DemigodAbility
    {
        /// <summary>
        /// Selects the icon, the visual effects and the damage type dealt on landing; the switches
        /// handle no other values.
        /// </summary>
        public enum AbilityTheme
        {
            FIRE,
            LIGHTNING
        }

        /// <summary>
        /// Both constructors cast AbilityParametersStruct.Properties to this type, so the
        /// parameters must carry an AbilityProperty or the cast throws.
        /// </summary>
        public class AbilityProperty
        {
            public AbilityTheme AbilityTheme;
        }

        /// <summary>
        /// Animation trigger that ModifyWeaponSharedData assigns to every secondary attack.
        /// </summary>
        private const string SecondaryAttackAnimTrigger = "knife_secondary";

        /// <summary>
        /// A fall that reached -10 vertical velocity or lower counts as a crush for
        /// AttributeTitanLegs even outside an attack; a fall that peaked at -8 does not.
        /// </summary>
        private const float LandingDamageTriggerMinVelocityY = -10f;
        /// <summary>
        /// CanExecute refuses the cast when ground lies within this distance below the feet.
        /// </summary>
        private const float MinHeightAboveGroundToTriggerAbility = 1f;

        public AbilityProperty AbilityProperties;

        /// <summary>
        /// True from Execute until the owner lands or enters water. Stop does not clear it, so a
        /// landing after key up still resolves.
        /// </summary>
        public bool Activated { get; private set; } = false;

        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<float> ForceForward;
        private static ConfigEntry<float> ForceUpwards;
        private static ConfigEntry<int> InfusedAbilityCooldown;
        private static ConfigEntry<float> InfusedDamagePerLevel;
        private static ConfigEntry<int> InfusedDamageRadius;

        /// <summary>
        /// The single flame effect of the fire theme. It is stopped on landing, in water, in Stop,
        /// and before a new one replaces it.
        /// </summary>
        private FlameEffect fxFlame = null;

        /// <summary>
        /// Lowest vertical velocity seen since the last Execute, which resets it to zero so each
        /// jump is judged on its own.
        /// </summary>
        private float minVelocityY;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"),
                 10, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"),
                 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));

            ForceForward = config.Bind(category, Configs.GenerateConfigKey("ForceForward"),
                 5f, new ConfigDescription("Determines the force applied forward.",
                new AcceptableValueRange<float>(0f, 25f), Configs.IsAdminOnlyAndAdvanced));

            ForceUpwards = config.Bind(category, Configs.GenerateConfigKey("ForceUpwards"),
                 7f, new ConfigDescription("Determines the force applied upwards.",
                new AcceptableValueRange<float>(0f, 25f), Configs.IsAdminOnlyAndAdvanced));

            InfusedAbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityCooldown", "seconds"),
                 5, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again."
                    + " Overrides the default ability cooldown. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));

            InfusedDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("InfusedDamagePerLevel"),
                 1f, new ConfigDescription("Elemental damage per demigod skill level caused on impact when landing."
                    + " Stacks with effects from other abilities and attributes."
                    + " Only applicable once the ability has been infused.",
                new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));

            InfusedDamageRadius = config.Bind(category, Configs.GenerateConfigKey("InfusedDamageRadius"),
                 5, new ConfigDescription("Determines the area of effect in which nearby enemies will be damaged."
                    + " Stacks with effects from other abilities and attributes."
                    + " Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }

        /// <summary>
        /// Builds the ability with its properties only; icon, cooldown and energy cost stay unset.
        /// </summary>
        public AbilityCrush(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
            AbilityProperties = (AbilityProperty)abilityInfo.Properties;
        }

        /// <summary>
        /// The icon follows the theme. Cooldown starts at the base value, and CanExecute switches
        /// it to the infused value later.
        /// </summary>
        public AbilityCrush(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            AbilityProperties = (AbilityProperty)abilityInfo.Properties;

            switch (AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.FIRE:
                    Icon = Resources.IconAbilityCrushRed;
                    break;
                case AbilityTheme.LIGHTNING:
                    Icon = Resources.IconAbilityCrushBlue;
                    break;
            }

            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        /// <summary>
        /// Shows the infused cooldown and the damage per level after Helper's damage modifier; for
        /// example, 1.0 per level with a modifier of 1.2 shows 1.2.
        /// </summary>
        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityCooldown.Value, InfusedDamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        /// <summary>
        /// Shows the current landing damage rounded to a whole number, or 0 while abilities are not
        /// infused, since no landing damage is dealt then.
        /// </summary>
        public override string GetStatusTooltip()
        {
            return Helper.SafeFormat(base.GetStatusTooltip(), Helper.AreAbilitiesInfused(Owner) ? GetInfusedDamage().ToString("0") : "0");
        }

        /// <summary>
        /// Runs the landing logic every frame while Activated. Ground is tested before water, so if
        /// both are true the landing counts as ground.
        /// </summary>
        public override void Update(float dt)
        {
            if (Activated)
            {
                // Track minimum velocity
                if (Owner.GetVelocity().y < minVelocityY)
                {
                    minVelocityY = Owner.GetVelocity().y;
                }

                // Perform final action when landing
                if (Owner.IsOnGround())
                {
                    // Attempt to hit enemies to gain energy back
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanLegs attribute))
                    {
                        // The attribute's landing needs either an attack in progress or a fast
                        // enough fall. The infused area damage below has no such threshold.
                        if (Owner.InAttack() ||
                            minVelocityY <= LandingDamageTriggerMinVelocityY)
                        {
                            attribute.OnLanded(1f);
                        }
                    }

                    // Determine if the crush imparts elemental damage upon landing
                    if (Helper.AreAbilitiesInfused(Owner))
                    {
                        // The hit is centered at the owner's feet and carries only the theme's
                        // damage type; Helper.DoAreaDamage applies it within InfusedDamageRadius.
                        var hitData = new HitData();

                        hitData.SetAttacker(Owner);

                        hitData.m_point = Owner.transform.position;

                        switch (AbilityProperties.AbilityTheme)
                        {
                            case AbilityTheme.FIRE:
                                hitData.m_damage.m_fire = GetInfusedDamage();
                                break;
                            case AbilityTheme.LIGHTNING:
                                hitData.m_damage.m_lightning = GetInfusedDamage();
                                break;
                        }

                        Helper.DoAreaDamage(hitData, InfusedDamageRadius.Value);

                        switch (AbilityProperties.AbilityTheme)
                        {
                            case AbilityTheme.FIRE:
                                // Three fire expansions are stacked at 0.1, 0.2 and 0.3 above the
                                // feet, as are the lightning ones.
                                for (int k = 1; k <= 3; k++)
                                {
                                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFireExpansion, Owner.transform.position + Vector3.up * k * 0.1f, Quaternion.identity));
                                }

                                Helper.SpawnGameObject("sfx_imp_fireball_launch", Owner.transform.position, Quaternion.identity);
                                break;
                            case AbilityTheme.LIGHTNING:
                                for (int k = 1; k <= 3; k++)
                                {
                                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxLightningExpansion, Owner.transform.position + Vector3.up * k * 0.1f, Quaternion.identity));
                                }

                                Helper.PlaySoundEffect(Resources.SfxThunder, Owner.transform.position);
                                break;
                        }
                    }

                    fxFlame?.Stop();

                    // Clearing Activated stops the tracking, so landing damage is dealt once per
                    // cast.
                    Activated = false;
                }
                // Otherwise determine if the player has gotten into the water instead
                else if (Owner.IsSwimming())
                {
                    // Water cancels the crush with no attribute call and no damage.
                    fxFlame?.Stop();

                    Activated = false;
                }
            }

            base.Update(dt);
        }

        /// <summary>
        /// Refuses the cast while the owner is busy, dead or sitting, and whenever ground is within
        /// reach. The ray starts 0.5 above the feet and runs 1.5 down, so any ground up to one unit
        /// below the feet blocks the cast. Standing on the ground or making a shallow jump
        /// therefore cannot trigger the ability.
        /// </summary>
        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, ignoreFlying: true, ignoreSwimming: true) ||
                Owner.IsSitting())
            {
                return false;
            }

            if (Physics.Raycast(Owner.transform.position + Vector3.up * 0.5f, Vector3.down,
                    MinHeightAboveGroundToTriggerAbility + 0.5f, Character.s_groundRayMask))
            {
                return false;
            }

            // Switches to the infused cooldown before the base check, so even the first infused
            // cast uses it.
            if (Cooldown != InfusedAbilityCooldown.Value && Helper.AreAbilitiesInfused(Owner))
            {
                Cooldown = InfusedAbilityCooldown.Value;
            }

            return base.CanExecute(showMessage);
        }

        /// <summary>
        /// Launches the crush. The velocity change keeps horizontal speed, adds ForceForward along
        /// the facing direction and replaces vertical speed with exactly ForceUpwards. Falling at
        /// -12 with defaults gives a vertical speed of 7, plus a forward push of 5.
        /// </summary>
        public override void Execute()
        {
            // Start animations
            switch (AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.FIRE:
                    // Stops any earlier flame before adding a new component, so only one flame is
                    // referenced.
                    fxFlame?.Stop();
                    fxFlame = Owner.gameObject.AddComponent<FlameEffect>();
                    fxFlame.CreateFlameEffect(Cache.FxFlameWithSoundOnline, 0);
                    break;
                case AbilityTheme.LIGHTNING:
                    // Adds two aura components, each created with its own random value between
                    // 0.25 and 0.75.
                    for (int k = 0; k < 2; k++)
                    {
                        var aura = Owner.gameObject.AddComponent<AuraEffect>();
                        aura.CreateAuraEffect(Resources.FxWaterAura, UnityEngine.Random.Range(0.25f, 0.75f));
                    }
                    break;
            }

            // Play crushing impact
            Helper.PlaySoundEffect(Resources.SfxTexturedImpact, Owner.transform);

            // Remove Slow Fall effect
            if (Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectSlowFall))
            {
                Owner.GetSEMan().RemoveStatusEffect(Cache.s_statusEffectSlowFall, false);
            }

            // Remove Glide effect
            if (Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectJCGliding))
            {
                Owner.GetSEMan().RemoveStatusEffect(Cache.s_statusEffectJCGliding, false);
            }
            // Remove Dark Wings effect
            if (Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectDarkWings))
            {
                Owner.GetSEMan().RemoveStatusEffect(Cache.s_statusEffectDarkWings, false);
            }

            // Apply velocity and set flag when ability is effect
            Owner.m_body.linearVelocity += Owner.transform.forward * ForceForward.Value + Vector3.up * ForceUpwards.Value +
                Vector3.up * -Owner.m_body.linearVelocity.y;

            // Reset so the fall is measured from this launch only.
            minVelocityY = 0;

            Activated = true;

            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // Stops only the visual flame; the landing is still handled by Update.
            fxFlame?.Stop();

            // Do not stop the status effect since executed on keyDown
            base.Stop(keyUp);
        }

        /// <summary>
        /// Rewrites the weapon's shared data in place. A secondary attack with a projectile is
        /// replaced by a clone of the primary attack that keeps its own damage multiplier. After
        /// that, every secondary attack uses the linked animation and costs no stamina.
        /// originalData is not read.
        /// </summary>
        public override void ModifyWeaponSharedData(SharedData modifiedData, in SharedData originalData)
        {
            // Copy primary attack data to secondary attack data
            if (modifiedData.m_secondaryAttack.m_attackProjectile != null)
            {
                var damageMultiplier = modifiedData.m_secondaryAttack.m_damageMultiplier;
                modifiedData.m_secondaryAttack = modifiedData.m_attack.Clone();
                modifiedData.m_secondaryAttack.m_damageMultiplier = damageMultiplier;
            }

            // Set secondary attack to use a different animation so it can be linked
            modifiedData.m_secondaryAttack.m_attackAnimation = SecondaryAttackAnimTrigger;
            modifiedData.m_secondaryAttack.m_attackStamina = 0;

            // Disable backstab attack with this weapon
            modifiedData.m_backstabBonus = 1f;
        }

        /// <summary>
        /// Damage grows linearly with skill: 1.0 per level at skill 50 with a modifier of 1 gives
        /// 50. The result is not rounded; only the status tooltip formats it.
        /// </summary>
        public float GetInfusedDamage(float skillLevel)
        {
            return InfusedDamagePerLevel.Value * skillLevel * Helper.GetDamageModifier(Owner);
        }

        /// <summary>
        /// Uses the owner's current demigod skill level without flooring it.
        /// </summary>
        public float GetInfusedDamage()
        {
            return GetInfusedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }
    }
}
