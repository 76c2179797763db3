/*
 * Implements a mid-air slam ability. Execute removes slow-fall and glide effects, cancels vertical
 * speed, adds a forward and upward push, and sets Activated. While Activated, Update tracks the
 * fastest fall and, on touching ground, lets a titan-legs attribute react to a hard or swinging
 * landing. When abilities are infused, it also deals fire or lightning area damage with matching
 * effects; landing or swimming ends the state. The theme in AbilityProperty picks the icon, cast
 * effects, damage type and landing effects, and the static config entries must be bound by
 * SetupConfigs before the player constructor reads them.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using NorseDemigods.Attributes;
using NorseDemigods.Controllers;
using NorseDemigods.Managers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityCrush : DemigodAbility
    {
        /// <summary>
        /// The element chosen here decides the icon, the cast effects in Execute, the infused
        /// damage type and the landing effects.
        /// </summary>
        public enum AbilityTheme
        {
            FIRE,
            LIGHTNING
        }

        /// <summary>
        /// Both constructors cast AbilityParametersStruct.Properties to this type, so any other
        /// object there throws InvalidCastException.
        /// </summary>
        public class AbilityProperty
        {

            public AbilityTheme AbilityTheme;
        }

        /// <summary>
        /// The static entries are shared by every instance and read through .Value at each use, so
        /// a changed setting applies to later reads without rebuilding the ability.
        /// </summary>
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<float> ForceForward;
        private static ConfigEntry<float> ForceUpwards;
        private static ConfigEntry<int> InfusedAbilityCooldown;
        private static ConfigEntry<float> InfusedDamagePerLevel;
        private static ConfigEntry<int> InfusedDamageRadius;
        private const string SecondaryAttackAnimTrigger = "knife_secondary";
        /// <summary>
        /// A landing counts as hard when the lowest vertical velocity reached is at or below this
        /// value; for example, a fall peaking at -12 qualifies, while -8 qualifies only if the
        /// owner is attacking.
        /// </summary>
        private const float LandingDamageTriggerMinVelocityY = -10f;
        /// <summary>
        /// CanExecute compares this with the owner's m_maxAirAltitude, so the slam can only start
        /// once the owner is at least 2 units up.
        /// </summary>
        private const float MinAirAltitudeToTriggerAbility = 2f;
        /// <summary>
        /// This is only created for the FIRE theme and is stopped on landing, on swimming, in Stop
        /// and before a recast replaces it.
        /// </summary>
        private FlameEffect fxFlame;
        /// <summary>
        /// This holds the most negative vertical velocity since the last Execute, which resets it
        /// to 0 so an earlier fall is not counted.
        /// </summary>
        private float minVelocityY = 0f;
        public AbilityProperty AbilityProperties;
        /// <summary>
        /// Set by Execute and cleared on landing or swimming, so Update runs the landing logic once
        /// per cast.
        /// </summary>
        public bool Activated { get; private set; } = false;

        /// <summary>
        /// This constructor keeps only the properties; the icon, cooldown and energy cost stay
        /// unset.
        /// </summary>
        public AbilityCrush(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
            AbilityProperties = (AbilityProperty)abilityInfo.Properties;
        }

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

            // The cooldown starts at the normal value, and CanExecute replaces it with the infused
            // value once abilities are infused.
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        public override string GetInfusedTooltip()
        {
            // Fills the base infused text with the infused cooldown and the per-level damage times
            // the owner's damage modifier; for example, 1 per level with a 1.2 modifier shows 1.2.
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityCooldown.Value, InfusedDamagePerLevel.Value * Helper.GetDamageModifier(Owner));
        }

        public override string GetStatusTooltip()
        {
            // Shows the current infused damage rounded to a whole number, or "0" while abilities
            // are not infused.
            return Helper.SafeFormat(base.GetStatusTooltip(), Helper.AreAbilitiesInfused(Owner) ? GetInfusedDamage().ToString("0") : "0");
        }

        public override void Update(float dt)
        {
            if (Activated)
            {
                // Keeping the most negative value means the landing check sees the peak fall speed
                // rather than the speed on the frame of contact.
                if (Owner.GetVelocity().y < minVelocityY)
                    minVelocityY = Owner.GetVelocity().y;

                if (Owner.IsOnGround())
                {
                    // If hit hard or swinging when landing (impacting) and wearing the titan legs attribute,
                    // trigger area damage, effects and "disruption" of enemies around by applying knockback
                    if (Helper.TryGetDemigodAttribute(Owner, out AttributeTitanLegs titanLegsAttribute))
                    {
                        // For example, landing at a peak of -10 or faster, or during an attack,
                        // calls OnLanded; a gentle landing without attacking does not.
                        if (Owner.InAttack() || minVelocityY <= LandingDamageTriggerMinVelocityY)
                            titanLegsAttribute.OnLanded();
                    }

                    // If the ability is infused, then it will cause elemental damage upon impact (on landing)
                    if (Helper.AreAbilitiesInfused(Owner))
                    {
                        // The hit is centred on the owner's position at landing, and the owner is
                        // recorded as the attacker.
                        HitData hit = new HitData();
                        hit.SetAttacker(Owner);
                        hit.m_point = Owner.transform.position;

                        switch (AbilityProperties.AbilityTheme)
                        {
                            case AbilityTheme.FIRE:
                                hit.m_damage.m_fire = GetInfusedDamage();
                                break;
                            case AbilityTheme.LIGHTNING:
                                hit.m_damage.m_lightning = GetInfusedDamage();
                                break;
                        }

                        // The radius comes from config, which is clamped to 1-10.
                        Helper.DoAreaDamage(hit, InfusedDamageRadius.Value, true);

                        // Landing VFX/SFX
                        switch (AbilityProperties.AbilityTheme)
                        {
                            case AbilityTheme.FIRE:
                                // Three copies are stacked 0.1, 0.2 and 0.3 units above the
                                // landing point.
                                for (int i = 1; i <= 3; ++i)
                                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxFireExpansion, Owner.transform.position + Vector3.up * i * 0.1f, Quaternion.identity));
                                // Strange sounding, but the fireball launch sound (stripped of tail) is perfect as a fire wave landing sound
                                Helper.SpawnGameObject("sfx_imp_fireball_launch", Owner.transform.position, Quaternion.identity);
                                break;
                            case AbilityTheme.LIGHTNING:
                                // Thunder (base) VFX
                                for (int i = 1; i <= 3; ++i)
                                    Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxLightningExpansion, Owner.transform.position + Vector3.up * i * 0.1f, Quaternion.identity));

                                // Thunder (layered) SFX
                                Helper.PlaySoundEffect(Resources.SfxThunder, Owner.transform.position);
                                break;
                            default:
                                break;
                        }
                    }

                    // Both end paths stop the flame and clear Activated, so the damage and effects
                    // fire only once per cast.
                    fxFlame?.Stop();
                    Activated = false;
                }
                else if (Owner.IsSwimming())
                {
                    // Entering water ends the slam without landing damage or a titan-legs
                    // reaction.
                    fxFlame?.Stop();
                    Activated = false;
                }
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            // Busy or seated owners cannot cast.
            if (Helper.IsPlayerBusy(Owner, false, true) || Owner.IsSitting())
                return false;

            if (Owner.m_maxAirAltitude < MinAirAltitudeToTriggerAbility)
                return false;

            // Apply infused cooldown
            if (Cooldown != InfusedAbilityCooldown.Value && Helper.AreAbilitiesInfused(Owner))
                Cooldown = InfusedAbilityCooldown.Value;
                
            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            switch (AbilityProperties.AbilityTheme)
            {
                case AbilityTheme.FIRE:
                    fxFlame?.Stop();
                    fxFlame = Owner.gameObject.AddComponent<FlameEffect>();
                    fxFlame.CreateFlameEffect(Cache.FxFlameWithSoundOnline);
                    break;
                case AbilityTheme.LIGHTNING:
                    // Two aura components are added, each with its own random value between 0.25
                    // and 0.75, so the pair do not match.
                    for (int i = 0; i < 2; ++i)
                    {
                        AuraEffect auraEffect = Owner.gameObject.AddComponent<AuraEffect>();
                        auraEffect.CreateAuraEffect(Resources.FxWaterAura, Random.Range(0.25f, 0.75f));
                    }
                    break;
            }

            Helper.PlaySoundEffect(Resources.SfxTexturedImpact, Owner.transform);

            // Disable things that can make use unaffected by crush
            if (Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectSlowFall)) // ODM gear
                Owner.GetSEMan().RemoveStatusEffect(Cache.s_statusEffectSlowFall);
            if (Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectJCGliding)) // Jotun's Companion glider
                Owner.GetSEMan().RemoveStatusEffect(Cache.s_statusEffectJCGliding);
            if (Owner.GetSEMan().HaveStatusEffect(Cache.s_statusEffectDarkWings)) // Helheim Guard's Shield glider
                Owner.GetSEMan().RemoveStatusEffect(Cache.s_statusEffectDarkWings);

            // Adding the negated vertical velocity cancels any current rise or fall, so the new
            // vertical speed is ForceUpwards; for example, vy -6 becomes 7 with the default 7,
            // plus 5 along the owner's facing.
            Owner.m_body.linearVelocity += Owner.transform.forward * ForceForward.Value + Vector3.up * ForceUpwards.Value + Vector3.up * -Owner.m_body.linearVelocity.y;
            // Resets the fall tracker so only this cast's descent decides the hard-landing check.
            minVelocityY = 0f;
            Activated = true;

            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // Only the flame is stopped here; Activated stays set until Update sees a landing or
            // swimming.
            fxFlame?.Stop();

            base.Stop(keyUp);
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // While this ability is in use, the weapon's secondary attack uses the knife animation
            // and costs no stamina.
            modifiedData.m_secondaryAttack.m_attackAnimation = SecondaryAttackAnimTrigger;
            modifiedData.m_secondaryAttack.m_attackStamina = 0f;
        }

        /// <summary>
        /// The damage is the per-level value times the skill level times the owner's damage
        /// modifier; for example, 1 × 40 × 1.0 gives 40.
        /// </summary>
        public float GetInfusedDamage(float skillLevel)
        {
            return InfusedDamagePerLevel.Value * skillLevel * Helper.GetDamageModifier(Owner);
        }

        public float GetInfusedDamage()
        {
            // Uses the owner's current demigod skill level, so the damage grows as the skill
            // rises.
            return GetInfusedDamage(Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
        }

        /// <summary>
        /// Binds every static entry used above, so it must run before any player-bound instance is
        /// built. The AcceptableValueRange limits clamp out-of-range values.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Config
            AbilityCooldown = config.Bind<int>(category, "AbilityCooldown".GenerateConfigKey("seconds"), 10, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind<int>(category, "AbilityEnergyCost".GenerateConfigKey(), 1, new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            ForceForward = config.Bind<float>(category, "ForceForward".GenerateConfigKey(), 5f, new ConfigDescription("Determines the force applied forward.", new AcceptableValueRange<float>(0, 25), Configs.IsAdminOnlyAndAdvanced));
            ForceUpwards = config.Bind<float>(category, "ForceUpwards".GenerateConfigKey(), 7f, new ConfigDescription("Determines the force applied upwards.", new AcceptableValueRange<float>(0, 25), Configs.IsAdminOnlyAndAdvanced));
            InfusedAbilityCooldown = config.Bind<int>(category, "InfusedAbilityCooldown".GenerateConfigKey("seconds"), 5, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again. Overrides the default ability cooldown. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            InfusedDamagePerLevel = config.Bind<float>(category, "InfusedDamagePerLevel".GenerateConfigKey(), 1f, new ConfigDescription("Elemental damage per demigod skill level caused on impact when landing. Stacks with effects from other abilities and attributes. Only applicable once the ability has been infused.", new AcceptableValueRange<float>(0f, 10f), Configs.IsAdminOnlyAndAdvanced));
            InfusedDamageRadius = config.Bind<int>(category, "InfusedDamageRadius".GenerateConfigKey(), 5, new ConfigDescription("Determines the area of effect in which nearby enemies will be damaged. Stacks with effects from other abilities and attributes. Only applicable once the ability has been infused.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
        }
    }
}
