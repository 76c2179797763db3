/*
 * Implements a leg-strength attribute that boosts movement speed and jump force, cuts stamina
 * drain while jumping and sprinting, and deals area damage on hard landings. SetupConfigs binds
 * static config entries that every instance shares, and every getter and tooltip reads them. When
 * OnLanded receives a force at or above the trigger threshold, it damages and pushes nearby enemy
 * characters and unowned destructibles, plays theme-specific effects and makes noise. Damage and
 * push both scale with the average of a landing-force factor and a distance factor. Each factor
 * interpolates between the min-force and max-force modifier percentages.
 */
using BepInEx.Configuration;
using NorseDemigods.Demigods;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeTitanLegs : DemigodAttribute
    {
        /// <summary>
        /// Holds the theme that picks the landing effects; the parameterless constructor leaves it
        /// null, and OnLanded needs it set.
        /// </summary>
        public AttributeProperty AbilityProperties;

        /// <summary>
        /// These entries are static, so all instances share one set of values, and SetupConfigs
        /// must have run before any member reads .Value.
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

        /// <summary>
        /// Binds every tunable value under the given category; each range limits the value accepted
        /// for its entry.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            BonusJumpForce = config.Bind(
                category,
                Configs.GenerateConfigKey("BonusJumpForce", "%"),
                15,
                new ConfigDescription(
                    "Increase to the jump force as a percentage. The 'Jump' skill should increase the jump force by 40% at level 100 (roughly 100% increase to the maximum height). A value of '20%' would mean an increase of 68% to the jump force at level 100.",
                    new AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced));

            BonusMovementSpeed = config.Bind(
                category,
                Configs.GenerateConfigKey("BonusMovementSpeed", "%"),
                10,
                new ConfigDescription(
                    "Determines the additional movement speed, as a percentage, given to the player when jogging and sprinting.",
                    new AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced));

            // The lower bound of the force scale: OnLanded triggers only at or above this value,
            // and GetLandingForceFactor maps it to the min-force modifier.
            LandingDamageTriggerMinForce = config.Bind(
                category,
                Configs.GenerateConfigKey("LandingDamageTriggerMinForce"),
                0.25f,
                new ConfigDescription(
                    "Determines the minimum landing force required in order to trigger the area of effect damage. The higher the number, the higher the altitude required to trigger the base effect. A value of '0' means at least 4m altitude; a value of '1' means at least 20m altitude.",
                    new AcceptableValueRange<float>(0f, 0.5f),
                    Configs.IsAdminOnlyAndAdvanced));

            LandingImpactDamageBase = config.Bind(
                category,
                Configs.GenerateConfigKey("LandingImpactDamageBase"),
                10f,
                new ConfigDescription(
                    "Determines the base damage at demigod skill level zero caused to nearby enemies when landing.",
                    new AcceptableValueRange<float>(0f, 500f),
                    Configs.IsAdminOnlyAndAdvanced));

            LandingImpactDamagePerLevel = config.Bind(
                category,
                Configs.GenerateConfigKey("LandingImpactDamagePerLevel"),
                1.4f,
                new ConfigDescription(
                    "Determines the base damage per demigod skill level caused to nearby enemies when landing.",
                    new AcceptableValueRange<float>(0f, 10f),
                    Configs.IsAdminOnlyAndAdvanced));

            // The two modifier percentages are the endpoints that both factor methods interpolate
            // between, from 0.75 to 1.25 with the defaults.
            LandingImpactModifierAtMaxForce = config.Bind(
                category,
                Configs.GenerateConfigKey("LandingImpactModifierAtMaxForce", "%"),
                125,
                new ConfigDescription(
                    "Modifier to the base damage and push force when landing with the maximum possible force, to the closest enemies within the area of effect.",
                    new AcceptableValueRange<int>(0, 500),
                    Configs.IsAdminOnlyAndAdvanced));

            LandingImpactModifierAtMinForce = config.Bind(
                category,
                Configs.GenerateConfigKey("LandingImpactModifierAtMinForce", "%"),
                75,
                new ConfigDescription(
                    "Modifier to the base damage and push force when landing with the minimum possible force, to the furthest enemies within the area of effect.",
                    new AcceptableValueRange<int>(0, 500),
                    Configs.IsAdminOnlyAndAdvanced));

            LandingImpactPushForce = config.Bind(
                category,
                Configs.GenerateConfigKey("LandingImpactPushForce"),
                200,
                new ConfigDescription(
                    "Determines the push force on enemies within the area of effect.",
                    new AcceptableValueRange<int>(0, 300),
                    Configs.IsAdminOnlyAndAdvanced));

            LandingImpactRadius = config.Bind(
                category,
                Configs.GenerateConfigKey("LandingImpactRadius"),
                4,
                new ConfigDescription(
                    "Determines the area of effect in which nearby enemies will be damaged.",
                    new AcceptableValueRange<int>(1, 10),
                    Configs.IsAdminOnlyAndAdvanced));

            StaminaDrainModifierFromJumping = config.Bind(
                category,
                Configs.GenerateConfigKey("StaminaDrainModifierFromJumping", "%"),
                60,
                new ConfigDescription(
                    "Multiplies the stamina drain rate from jumping by this percentage, meaning the player will consume less stamina when jumping. Default game value = 100%.",
                    new AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced));

            StaminaDrainModifierFromSprinting = config.Bind(
                category,
                Configs.GenerateConfigKey("StaminaDrainModifierFromSprinting", "%"),
                60,
                new ConfigDescription(
                    "Multiplies the stamina drain rate from sprinting by this percentage, meaning the player will consume less stamina when sprinting for a value lower than 100. Default game value = 100%.",
                    new AcceptableValueRange<int>(0, 100),
                    Configs.IsAdminOnlyAndAdvanced));
        }

        public AttributeTitanLegs()
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if properties is not an AttributeProperty.
        /// </summary>
        public AttributeTitanLegs(object properties)
            : base(properties)
        {
            AbilityProperties = (AttributeProperty)properties;
        }

        public AttributeTitanLegs(Player owner, Demigod demigod, object properties)
            : base(owner, demigod, properties)
        {
            AbilityProperties = (AttributeProperty)properties;
        }

        public override string GetTooltip()
        {
            // The tooltip shows a mid-range example: with defaults the force is (1 - 0.25) / 2 +
            // 0.25 = 0.625, the distance is 4 / 2 = 2 and the skill is 100, so both factors are
            // 1.0 and the damage is (10 + 1.4 * 100) * 1.0 = 150 times the owner's damage
            // modifier.
            return Helper.SafeFormat(
                base.GetTooltip(),
                BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(),
                BonusJumpForce.Value * Helper.GetJumpForceModifier(),
                100 - StaminaDrainModifierFromSprinting.Value,
                100 - StaminaDrainModifierFromJumping.Value,
                GetLandingAreaOfEffectDamage((1f - LandingDamageTriggerMinForce.Value) / 2f + LandingDamageTriggerMinForce.Value, LandingImpactRadius.Value / 2f, 100f).ToString("0.0"));
        }

        public override string GetStatusTooltip()
        {
            // Shows the best case at the owner's current skill: force 1 and distance 0 give both
            // factors 1.25 with defaults, so the damage is (10 + 1.4 * level) * 1.25 times the
            // damage modifier.
            return Helper.SafeFormat(
                base.GetStatusTooltip(),
                GetLandingAreaOfEffectDamage(1f, 0f, Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod)).ToString("0"));
        }

        /// <summary>
        /// Applies the landing impact for the given force; nothing happens below
        /// LandingDamageTriggerMinForce, not even effects or noise.
        /// </summary>
        public void OnLanded(float force)
        {
            if (force >= LandingDamageTriggerMinForce.Value)
            {
                // One HitData is reused for every target, so the direction, push force and blunt
                // damage are rewritten per target before each Damage call.
                HitData hitData = new HitData()
                {
                    m_skill = NorseDemigods.Instance.SkillDemigod,
                    m_point = Owner.transform.position
                };
                hitData.SetAttacker(Owner);

                List<Character> list = new List<Character>();
                // Gathers characters within the radius around the landing point; only those that
                // Helper reports as enemies of the owner are hit.
                Character.GetCharactersInRange(hitData.m_point, LandingImpactRadius.Value, list);

                foreach (Character character in list)
                {
                    if (Helper.AreCharactersEnemies(Owner, character))
                    {
                        float distance = Vector3.Distance(hitData.m_point, character.transform.position);
                        // Targets closer to the centre get a larger distance factor, so they take
                        // more damage and push than targets at the edge.
                        float damage = GetLandingAreaOfEffectDamage(force, distance, Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
                        hitData.m_dir = (character.transform.position - hitData.m_point).normalized;
                        hitData.m_pushForce = GetLandingPushForce(force, distance);
                        hitData.m_damage.m_blunt = damage;
                        character.Damage(hitData);
                    }
                }

                // Plays the iron sledge effects for BLUE and the plain sledge effects for BROWN;
                // any other value plays nothing.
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
                    default:
                        break;
                }

                // One object can own several colliders, so the set makes sure each object is
                // handled at most once per landing.
                HashSet<GameObject> hashset = new HashSet<GameObject>();
                foreach (Collider collider in Physics.OverlapSphere(hitData.m_point, LandingImpactRadius.Value, Cache.LayerMaskDestructibles))
                {
                    GameObject hitObject = Projectile.FindHitObject(collider);
                    if (hitObject && !hashset.Contains(hitObject))
                    {
                        IDestructible destructible = hitObject.GetComponent<IDestructible>();
                        // Only objects with an IDestructible component are handled; pickables and
                        // ships are left alone.
                        if (destructible != null && !hitObject.TryGetComponent(out Pickable _) && !hitObject.TryGetComponent(out Ship _))
                        {
                            Piece component = hitObject.GetComponent<Piece>();
                            // A Piece with a nonzero creator is marked as seen but never damaged,
                            // so only pieces without a creator, and non-piece destructibles, take
                            // the blunt hit.
                            if (component != null && component.m_creator != 0)
                            {
                                hashset.Add(hitObject);
                            }
                            else
                            {
                                // Distance is measured to the object's transform position, not to
                                // the collider that overlapped the sphere.
                                float distance = Vector3.Distance(hitData.m_point, hitObject.transform.position);
                                float damage = GetLandingAreaOfEffectDamage(force, distance, Owner.GetSkillLevel(NorseDemigods.Instance.SkillDemigod));
                                hitData.m_dir = (hitObject.transform.position - hitData.m_point).normalized;
                                hitData.m_pushForce = GetLandingPushForce(force, distance);
                                hitData.m_damage.m_blunt = damage;
                                destructible.Damage(hitData);
                                hashset.Add(hitObject);
                            }
                        }
                    }
                }

                // Noise is added only when the landing reached the trigger threshold.
                Owner.AddNoise(60);
            }
        }

        public float GetMovementSpeedBonus()
        {
            // Turns the percentage into a fraction, so the default 10 gives 0.1.
            return BonusMovementSpeed.Value / 100f;
        }

        /// <summary>
        /// The result is the skill-scaled base damage times the average of the force and distance
        /// factors, times the owner's damage modifier; for example, at skill 50 with both factors
        /// at 1.0 it is (10 + 70) * 1.0 = 80 before that modifier.
        /// </summary>
        public float GetLandingAreaOfEffectDamage(float force, float distance, float skillLevel)
        {
            return
                (LandingImpactDamageBase.Value + (LandingImpactDamagePerLevel.Value * skillLevel))
                * ((GetLandingForceFactor(force) + GetLandingDistanceFactor(distance)) / 2f)
                * Helper.GetDamageModifier(Owner)
                ;
        }

        public float GetLandingPushForce(float force, float distance)
        {
            // Uses the same averaged factor as the damage, so at the defaults' mid-range point
            // (factor 1.0) the push is 200.
            return LandingImpactPushForce.Value * ((GetLandingForceFactor(force) + GetLandingDistanceFactor(distance)) / 2f);
        }

        public float GetLandingDistanceFactor(float distance)
        {
            // Runs from 1 at the centre down to 0 at the radius; with radius 4, a distance of 2
            // gives 0.5 and a factor of 0.75 + 0.5 * 0.5 = 1.0 with defaults.
            float distanceFactor = 1 - (distance / LandingImpactRadius.Value);
            return
                (LandingImpactModifierAtMinForce.Value / 100f)
                + (distanceFactor * ((LandingImpactModifierAtMaxForce.Value / 100f) - (LandingImpactModifierAtMinForce.Value / 100f)))
                ;
        }

        public float GetLandingForceFactor(float force)
        {
            // Normalises the force so the trigger minimum maps to 0 and a force of 1 maps to 1;
            // with min 0.25, a force of 0.625 gives 0.5, which interpolates to 1.0 with the
            // default modifiers.
            float landingForceFactor = (force - LandingDamageTriggerMinForce.Value) / (1f - LandingDamageTriggerMinForce.Value);
            return
                (LandingImpactModifierAtMinForce.Value / 100f)
                + (landingForceFactor * ((LandingImpactModifierAtMaxForce.Value / 100f) - (LandingImpactModifierAtMinForce.Value / 100f)))
                ;
        }

        public float GetJumpForceFactor()
        {
            // Returns a multiplier rather than a fraction: the default 15 gives 1.15.
            return BonusJumpForce.Value / 100f + 1;
        }

        public float GetStaminaDrainReductionFromJumping()
        {
            // Converts the drain percentage to a reduction fraction: the default 60 means a 0.4
            // reduction.
            return 1f - StaminaDrainModifierFromJumping.Value / 100f;
        }

        public float GetStaminaDrainReductionFromSprinting()
        {
            // Same conversion for sprinting: a value of 100 gives zero reduction and 0 gives full
            // reduction.
            return 1f - StaminaDrainModifierFromSprinting.Value / 100f;
        }

        /// <summary>
        /// The object passed to the constructors as properties must be of this type.
        /// </summary>
        public class AttributeProperty
        {
            public AttributeTheme AttributeTheme;
        }
        public enum AttributeTheme
        {
            BLUE,
            BROWN
        }
    }
}
