/*
 * Holds the settings and math for a demigod trait that boosts movement and jumping and turns hard
 * landings into an area attack. Static config entries bound by SetupConfigs supply every value, so
 * they must be bound before any getter, tooltip or landing runs. OnLanded takes a landing force
 * and damages and pushes enemy characters and unbuilt destructible objects inside the impact
 * radius. Each hit is scaled by how hard the player landed and how close the target stands, using
 * the two shared factor helpers. The small getters turn percentage settings into fractions and
 * multipliers for callers elsewhere.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeTitanLegs : DemigodAttribute
    {
        /// <summary>
        /// Per-instance settings passed in through the constructors; only the visual theme of the
        /// landing impact lives here.
        /// </summary>
        public class AttributeProperty
        {
            public AttributeTheme AttributeTheme;
        }

        /// <summary>
        /// Selects which hit effect and sound pair OnLanded spawns at the landing point.
        /// </summary>
        public enum AttributeTheme
        {
            BLUE,
            BROWN
        }

        public AttributeProperty AbilityProperties;

        /// <summary>
        /// Shared by every instance of the trait and null until SetupConfigs has bound them.
        /// </summary>
        private static ConfigEntry<int> BonusJumpForce;
        private static ConfigEntry<int> BonusMovementSpeed;
        private static ConfigEntry<float> LandingDamageTriggerMinForce;
        private static ConfigEntry<float> LandingImpactDamageBase;
        private static ConfigEntry<float> LandingImpactDamagePerLevel;
        private static ConfigEntry<int> LandingImpactModifierAtMaxForce;
        private static ConfigEntry<int> LandingImpactModifierAtMinForce;
        private static ConfigEntry<int> LandingImpactPushForce;
        private static ConfigEntry<int> LandingImpactRadius;
        private static ConfigEntry<int> StaminaDrainModifierFromJumping;
        private static ConfigEntry<int> StaminaDrainModifierFromSprinting;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusJumpForce = config.Bind(category, Configs.GenerateConfigKey("BonusJumpForce", "%"), 15, new ConfigDescription("Increase to the jump force as a percentage. The 'Jump' skill should increase the jump force by 40% at level 100 (roughly 100% increase to the maximum height). A value of '20%' would mean an increase of 68% to the jump force at level 100.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusMovementSpeed", "%"), 10, new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player (applies to all movement, including swimming; not while encumbered).", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            LandingDamageTriggerMinForce = config.Bind(category, Configs.GenerateConfigKey("LandingDamageTriggerMinForce"), 0.25f, new ConfigDescription("Determines the minimum landing force required in order to trigger the area of effect damage. The higher the number, the higher the altitude required to trigger the base effect. A value of '0' means at least 4m altitude; a value of '1' means at least 20m altitude.", new AcceptableValueRange<float>(0, 0.5f), Configs.IsAdminOnlyAndAdvanced));
            LandingImpactDamageBase = config.Bind(category, Configs.GenerateConfigKey("LandingImpactDamageBase"), 10.0f, new ConfigDescription("Determines the base damage at demigod skill level zero caused to nearby enemies when landing.", new AcceptableValueRange<float>(0.0f, 500.0f), Configs.IsAdminOnlyAndAdvanced));
            LandingImpactDamagePerLevel = config.Bind(category, Configs.GenerateConfigKey("LandingImpactDamagePerLevel"), 1.4f, new ConfigDescription("Determines the base damage per demigod skill level caused to nearby enemies when landing.", new AcceptableValueRange<float>(0.0f, 10.0f), Configs.IsAdminOnlyAndAdvanced));
            // This setting and the one below are the two ends of the linear ranges in
            // GetLandingForceFactor and GetLandingDistanceFactor: the MinForce value applies at
            // the weakest triggering force or at the edge of the radius, the MaxForce value at
            // force 1 or at the centre.
            LandingImpactModifierAtMaxForce = config.Bind(category, Configs.GenerateConfigKey("LandingImpactModifierAtMaxForce", "%"), 125, new ConfigDescription("Modifier to the base damage and push force when landing with the maximum possible force, to the closest enemies within the area of effect.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            LandingImpactModifierAtMinForce = config.Bind(category, Configs.GenerateConfigKey("LandingImpactModifierAtMinForce", "%"), 75, new ConfigDescription("Modifier to the base damage and push force when landing with the minimum possible force, to the furthest enemies within the area of effect.", new AcceptableValueRange<int>(0, 500), Configs.IsAdminOnlyAndAdvanced));
            LandingImpactPushForce = config.Bind(category, Configs.GenerateConfigKey("LandingImpactPushForce"), 200, new ConfigDescription("Determines the push force on enemies within the area of effect.", new AcceptableValueRange<int>(0, 300), Configs.IsAdminOnlyAndAdvanced));
            LandingImpactRadius = config.Bind(category, Configs.GenerateConfigKey("LandingImpactRadius"), 4, new ConfigDescription("Determines the area of effect in which nearby enemies will be damaged.", new AcceptableValueRange<int>(1, 10), Configs.IsAdminOnlyAndAdvanced));
            StaminaDrainModifierFromJumping = config.Bind(category, Configs.GenerateConfigKey("StaminaDrainModifierFromJumping", "%"), 60, new ConfigDescription("Multiplies the stamina drain rate from jumping by this percentage, meaning the player will consume less stamina when jumping. Default game value = 100%.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            StaminaDrainModifierFromSprinting = config.Bind(category, Configs.GenerateConfigKey("StaminaDrainModifierFromSprinting", "%"), 60, new ConfigDescription("Multiplies the stamina drain rate from sprinting by this percentage, meaning the player will consume less stamina when sprinting for a value lower than 100. Default game value = 100%.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
        }

        /// <summary>
        /// Leaves AbilityProperties unset.
        /// </summary>
        public AttributeTitanLegs() : base()
        {
        }

        public AttributeTitanLegs(object properties) : base(properties)
        {
            // The cast throws InvalidCastException if properties is some other type; a null
            // argument leaves AbilityProperties null.
            this.AbilityProperties = (AttributeProperty)properties;
        }

        public AttributeTitanLegs(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
            this.AbilityProperties = (AttributeProperty)properties;
        }

        public override string GetTooltip()
        {
            // The damage shown is a middle case: force halfway between the trigger minimum and 1,
            // a target at half the radius, skill level 100. With defaults that is force 0.625 and
            // distance 2, both factors come to 1.0, so the result is (10 + 1.4 × 100) × 1.0 = 150
            // times the damage modifier.
            return Helper.SafeFormat(base.GetTooltip(), BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(),
                                                        BonusJumpForce.Value * Helper.GetJumpForceModifier(),
                                                        100 - StaminaDrainModifierFromSprinting.Value,
                                                        100 - StaminaDrainModifierFromJumping.Value,
                                                        GetLandingAreaOfEffectDamage((1 - LandingDamageTriggerMinForce.Value)/2 + LandingDamageTriggerMinForce.Value, LandingImpactRadius.Value / 2f, 100).ToString("0.0"));
        }

        public override string GetStatusTooltip()
        {
            // Shows the best case for the owner's current skill: force 1 and distance 0 make both
            // factors 1.25 with defaults, so level 0 gives 10 × 1.25 = 12.5 before the damage
            // modifier.
            return Helper.SafeFormat(base.GetStatusTooltip(), GetLandingAreaOfEffectDamage(1, 0, Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod)).ToString("0"));
        }

        /// <summary>
        /// force is the landing force; LandingDamageTriggerMinForce is the lowest that triggers
        /// anything, and 1 is where the force factor reaches its maximum modifier.
        /// </summary>
        public void OnLanded(float force)
        {
            if (force >= LandingDamageTriggerMinForce.Value)
            {
                // One HitData serves every target; attacker, skill and point stay fixed while
                // direction, push force and blunt damage are overwritten before each Damage call.
                HitData hitData = new HitData
                {
                    m_skill = NorseDemigods.Instance.SkillDemigod,
                    m_point = Owner.transform.position
                };
                hitData.SetAttacker(Owner);

                List<Character> charactersInRange = new List<Character>();
                Character.GetCharactersInRange(hitData.m_point, LandingImpactRadius.Value, charactersInRange);

                foreach (Character character in charactersInRange)
                {
                    // Only characters the helper reports as hostile to the owner are hit.
                    if (Helper.AreCharactersEnemies(Owner, character))
                    {
                        // Distance is measured from the owner's position at landing, which both
                        // factor helpers compare against LandingImpactRadius.
                        float distanceFromImpact = Vector3.Distance(hitData.m_point, character.transform.position);

                        float damageToInflict = GetLandingAreaOfEffectDamage(force, distanceFromImpact, Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
                        // Points from the impact towards the character, so the push drives foes
                        // outward.
                        hitData.m_dir = (character.transform.position - hitData.m_point).normalized;
                        hitData.m_pushForce = GetLandingPushForce(force, distanceFromImpact);
                        hitData.m_damage.m_blunt = damageToInflict;
                        character.Damage(hitData);
                    }
                }

                // Effects spawn whenever the force threshold is met, even when nothing is in
                // range.
                switch (AbilityProperties.AttributeTheme)
                {
                    case AttributeTheme.BLUE:
                        Helper.SpawnGameObject("vfx_sledge_iron_hit", Owner.transform.position, Quaternion.identity);
                        Helper.SpawnGameObject("sfx_sledge_iron_hit", Owner.transform.position, Quaternion.identity);
                        break;
                    case AttributeTheme.BROWN:
                        Helper.SpawnGameObject("vfx_sledge_hit", Owner.transform.position, Quaternion.identity);
                        Helper.SpawnGameObject("sfx_sledge_hit", Owner.transform.position, Quaternion.identity);
                        break;
                }

                // Several colliders can resolve to the same object; the set lets each object take
                // at most one hit.
                HashSet<GameObject> alreadyProcessedObjects = new HashSet<GameObject>();

                Collider[] colliders = Physics.OverlapSphere(hitData.m_point, LandingImpactRadius.Value,
                    Cache.LayerMaskDestructibles);

                foreach (Collider collider in colliders)
                {
                    GameObject hitObject = Projectile.FindHitObject(collider);
                    if (hitObject != null && !alreadyProcessedObjects.Contains(hitObject))
                    {
                        IDestructible iDestructible = hitObject.GetComponent<IDestructible>();
                        // Pickables and ships are left alone even though they can take damage.
                        if (iDestructible != null
                            && !hitObject.TryGetComponent(out Pickable _)
                            && !hitObject.TryGetComponent(out Ship _))
                        {
                            Piece piece = hitObject.GetComponent<Piece>();
                            // A nonzero m_creator marks a piece built by a player, which is
                            // recorded and skipped.
                            if (piece != null && piece.m_creator != 0)
                            {
                                alreadyProcessedObjects.Add(hitObject);
                                continue; // it's a player-built piece!
                            }

                            float distanceFromImpact = Vector3.Distance(hitData.m_point, hitObject.transform.position);

                            float damageToInflict = GetLandingAreaOfEffectDamage(force, distanceFromImpact,
                                Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
                            hitData.m_dir = (hitObject.transform.position - hitData.m_point).normalized;
                            hitData.m_pushForce = GetLandingPushForce(force, distanceFromImpact);
                            hitData.m_damage.m_blunt = damageToInflict;
                            iDestructible.Damage(hitData);

                            alreadyProcessedObjects.Add(hitObject);
                        }
                    }
                }

                // Noise is raised once per triggered landing, after all hits.
                Owner.AddNoise(60f);
            }
        }

        public float GetMovementSpeedBonus()
        {
            // Turns the percentage setting into a fraction: 10 gives 0.1.
            return (float)BonusMovementSpeed.Value / 100;
        }

        public float GetLandingAreaOfEffectDamage(float force, float distance, float skillLevel)
        {
            // Base damage grows linearly with skill, then is multiplied by the average of the
            // force and distance factors and by the owner's damage modifier. Example with
            // defaults: level 50, force 1, distance 0 gives (10 + 70) × 1.25 = 100.
            return (LandingImpactDamageBase.Value + LandingImpactDamagePerLevel.Value * skillLevel) * ((GetLandingForceFactor(force) + GetLandingDistanceFactor(distance))/2) * Helper.GetDamageModifier(Owner);
        }

        public float GetLandingPushForce(float force, float distance)
        {
            // Uses the same averaged factors as the damage, so push and damage always scale
            // together.
            return LandingImpactPushForce.Value * ((GetLandingForceFactor(force) + GetLandingDistanceFactor(distance))/2);
        }

        public float GetLandingDistanceFactor(float distance)
        {
            // 1 at the impact point, 0 at the edge of the radius: distance 1 with radius 4 gives
            // 0.75.
            var closerToMaxDistance = 1 - (distance / LandingImpactRadius.Value);

            // Linear from the MinForce modifier at the edge to the MaxForce modifier at the
            // centre; with defaults, 0.75 + 0.75 × 0.5 = 1.125 for the example above.
            var modifier = (float)LandingImpactModifierAtMinForce.Value/100 + closerToMaxDistance*((float)LandingImpactModifierAtMaxForce.Value/100-(float)LandingImpactModifierAtMinForce.Value/100);

            return modifier;
        }

        public float GetLandingForceFactor(float force)
        {
            // 0 at the trigger minimum and 1 at force 1; the divisor is at least 0.5 because the
            // setting's range tops out at 0.5.
            var closerToMaxForce = (force - LandingDamageTriggerMinForce.Value) / (1 - LandingDamageTriggerMinForce.Value);

            // With defaults, force 0.25 gives 0.75 and force 1 gives 1.25; the line is not
            // clamped, so forces above 1 go past 1.25.
            var modifier = (float)LandingImpactModifierAtMinForce.Value/100 + closerToMaxForce*((float)LandingImpactModifierAtMaxForce.Value/100-(float)LandingImpactModifierAtMinForce.Value/100);
            
            return modifier;
        }

        public float GetJumpForceFactor()
        {
            // A multiplier on jump force: 15 gives 1.15.
            return (float)BonusJumpForce.Value/100 + 1;
        }

        public float GetStaminaDrainReductionFromJumping()
        {
            // Returns the share removed, not the share kept: a setting of 60 means 40% is saved,
            // giving 0.4.
            return 1 - ((float)StaminaDrainModifierFromJumping.Value / 100);
        }

        public float GetStaminaDrainReductionFromSprinting()
        {
            return 1 - ((float)StaminaDrainModifierFromSprinting.Value / 100);
        }
    }
}
