/*
 * Implements a telekinetic pull: the owner aims at an enemy character or a cart, the target is
 * checked against configured mass and diameter limits (higher once infused), and a Target object
 * then drives the target's rigidbody toward the owner. Grounded characters and all carts are
 * lifted, held still for a pause, then pulled forward. Airborne characters go straight to the
 * forward pull. While a cart waits in its pause, recasting redirects it to the aimed point. Each
 * Target turns off gravity (and sets the flying flag for characters) while pulled, restores those
 * values when freed, and may refund the energy cost on success. The ability's Update ticks every
 * Target and drops the ones that have been freed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilityTelekinesis : DemigodAbility
    {
        #region Constants

        /// <summary>
        /// Added to both radii in two places: Update stops the pull at this distance, and
        /// FindClosestPointToPuller places the forward destination at the same offset. Example:
        /// puller radius 0.5 and target radius 1 give a stop distance of 2.0.
        /// </summary>
        public const float CancelationProximityMargin = 0.5f;
        public const float PhasePauseDuration = 0.5f;
        /// <summary>
        /// The cart pause is longer than the character pause, which gives the caster time to recast
        /// and redirect the cart through SetDestination.
        /// </summary>
        public const float PhasePauseDurationCart = 3.0f;

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Configs

        private static ConfigEntry<int> AbilityCooldown;
        /// <summary>
        /// Energy cost and the two refund chances are linked: a successful pull can refund exactly
        /// AbilityEnergyCost.Value.
        /// </summary>
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<int> AbilityRange;
        private static ConfigEntry<int> ChanceRefundEnergyOnCarts;
        private static ConfigEntry<int> ChanceRefundEnergyOnEnemies;
        private static ConfigEntry<float> MaxCharacterDiameter;
        private static ConfigEntry<float> MaxCharacterMass;
        private static ConfigEntry<float> MaxVagonDiameter;
        private static ConfigEntry<float> MaxVagonMass;
        private static ConfigEntry<float> PullForwardDuration;
        private static ConfigEntry<float> PullUpwardsDuration;
        private static ConfigEntry<float> PullUpwardsHeight;
        private static ConfigEntry<float> PullUpwardsHeightCart;
        private static ConfigEntry<float> PullUpwardsHeightInInterior;

        /// <summary>
        /// Execute picks these infused limits over the plain ones whenever
        /// Helper.AreAbilitiesInfused(Owner) is true. Only range, mass and diameter have infused
        /// variants. Cooldown, cost, heights and durations are shared.
        /// </summary>
        private static ConfigEntry<int> InfusedAbilityRange;
        private static ConfigEntry<float> InfusedMaxCharacterDiameter;
        private static ConfigEntry<float> InfusedMaxCharacterMass;
        private static ConfigEntry<float> InfusedMaxVagonDiameter;
        private static ConfigEntry<float> InfusedMaxVagonMass;

        /// <summary>
        /// Binds every static entry with its allowed range. The entries stay null until this has
        /// run, and the constructors, Execute and Target all read their .Value.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
            AbilityCooldown = config.Bind(category,
                Configs.GenerateConfigKey(nameof(AbilityCooldown), "seconds"), 1,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability " +
                                      "again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category,
                Configs.GenerateConfigKey(nameof(AbilityEnergyCost)), 1,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            AbilityRange = config.Bind(category, Configs.GenerateConfigKey(nameof(AbilityRange)), 30,
                new ConfigDescription("Determines how far away the ability can be cast.",
                    new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
            ChanceRefundEnergyOnCarts = config.Bind(category,
                Configs.GenerateConfigKey(nameof(ChanceRefundEnergyOnCarts), "%"), 70,
                new ConfigDescription("Determines the chance to refund energy if the player successfully pulls a cart.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            ChanceRefundEnergyOnEnemies = config.Bind(category,
                Configs.GenerateConfigKey(nameof(ChanceRefundEnergyOnEnemies), "%"), 50,
                new ConfigDescription("Determines the chance to refund energy if the player successfully pulls an enemy.",
                    new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
            MaxCharacterDiameter = config.Bind(category,
                Configs.GenerateConfigKey(nameof(MaxCharacterDiameter)), 3.5f,
                new ConfigDescription("Determines the maximum diameter a character can have to be pulled.",
                    new AcceptableValueRange<float>(0.1f, 20f), Configs.IsAdminOnlyAndAdvanced));
            MaxCharacterMass = config.Bind(category,
                Configs.GenerateConfigKey(nameof(MaxCharacterMass)), 20f,
                new ConfigDescription("Determines the maximum mass a character can have to be pulled.",
                    new AcceptableValueRange<float>(0.1f, 100f), Configs.IsAdminOnlyAndAdvanced));
            MaxVagonDiameter = config.Bind(category,
                Configs.GenerateConfigKey(nameof(MaxVagonDiameter)), 3.5f,
                new ConfigDescription("Determines the maximum diameter a cart can have to be pulled.",
                    new AcceptableValueRange<float>(0.1f, 20f), Configs.IsAdminOnlyAndAdvanced));
            MaxVagonMass = config.Bind(category,
                Configs.GenerateConfigKey(nameof(MaxVagonMass)), 120f,
                new ConfigDescription("Determines the maximum mass a cart can have to be pulled.",
                    new AcceptableValueRange<float>(0.1f, 500f), Configs.IsAdminOnlyAndAdvanced));
            PullForwardDuration = config.Bind(category,
                Configs.GenerateConfigKey(nameof(PullForwardDuration), "seconds"), 1.5f,
                new ConfigDescription("Determines how quickly the target will be pulled forward.",
                    new AcceptableValueRange<float>(0.1f, 10f), Configs.IsAdminOnlyAndAdvanced));
            PullUpwardsDuration = config.Bind(category,
                Configs.GenerateConfigKey(nameof(PullUpwardsDuration), "seconds"), 1.0f,
                new ConfigDescription("Determines how quickly the target will be pulled upwards.",
                    new AcceptableValueRange<float>(0.1f, 10f), Configs.IsAdminOnlyAndAdvanced));
            PullUpwardsHeight = config.Bind(category,
                Configs.GenerateConfigKey(nameof(PullUpwardsHeight)), 5f,
                new ConfigDescription("Determines how high the target should be pulled upwards.",
                    new AcceptableValueRange<float>(0f, 20f), Configs.IsAdminOnlyAndAdvanced));
            PullUpwardsHeightCart = config.Bind(category,
                Configs.GenerateConfigKey(nameof(PullUpwardsHeightCart)), 8f,
                new ConfigDescription("Determines how high the cart should be pulled upwards.",
                    new AcceptableValueRange<float>(0f, 20f), Configs.IsAdminOnlyAndAdvanced));
            // FindPullHeightPoint reads this only for characters that are in an interior. Carts
            // always use PullUpwardsHeightCart.
            PullUpwardsHeightInInterior = config.Bind(category,
                Configs.GenerateConfigKey(nameof(PullUpwardsHeightInInterior)), 1f,
                new ConfigDescription("Determines how high the cart should be pulled indoors.",
                    new AcceptableValueRange<float>(0f, 5f), Configs.IsAdminOnlyAndAdvanced));
            InfusedAbilityRange = config.Bind(category,
                Configs.GenerateConfigKey(nameof(InfusedAbilityRange)), 45,
                new ConfigDescription("Determines how far away the ability can be cast. Only applicable once the ability " +
                                      "has been infused.", new AcceptableValueRange<int>(1, 50),
                Configs.SetOrder(-1, true, true)));
            InfusedMaxCharacterDiameter = config.Bind(category,
                Configs.GenerateConfigKey(nameof(InfusedMaxCharacterDiameter)), 6.25f,
                new ConfigDescription("Determines the maximum diameter a character can have to be pulled. Only applicable once " +
                                      "the ability has been infused.", new AcceptableValueRange<float>(0.1f, 20f),
                Configs.SetOrder(-2, true, true)));
            InfusedMaxCharacterMass = config.Bind(category,
                Configs.GenerateConfigKey(nameof(InfusedMaxCharacterMass)), 50f,
                new ConfigDescription("Determines the maximum mass a character can have to be pulled. Only applicable once the " +
                                      "ability has been infused.", new AcceptableValueRange<float>(0.1f, 100f),
                Configs.SetOrder(-3, true, true)));
            InfusedMaxVagonDiameter = config.Bind(category,
                Configs.GenerateConfigKey(nameof(InfusedMaxVagonDiameter)), 6.25f,
                new ConfigDescription("Determines the maximum diameter a cart can have to be pulled. Only applicable once the " +
                                      "ability has been infused.", new AcceptableValueRange<float>(0.1f, 20f),
                Configs.SetOrder(-4, true, true)));
            InfusedMaxVagonMass = config.Bind(category,
                Configs.GenerateConfigKey(nameof(InfusedMaxVagonMass)), 250f,
                new ConfigDescription("Determines the maximum mass a cart can have to be pulled. Only applicable once the " +
                                      "ability has been infused.", new AcceptableValueRange<float>(0.1f, 1000f),
                Configs.SetOrder(-5, true, true)));
        }

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Static member fields
        
        public static readonly HashSet<int> ImmobilizedCharacters = new HashSet<int>();

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Target

        public class Target
        {
            /// <summary>
            /// MyTargetType decides which of Victim or Cart is set, and selects the branch in
            /// GetCenter, GetRadius, GetDiameter and FindPullHeightPoint.
            /// </summary>
            public TargetType MyTargetType;
            /// <summary>
            /// The phase advances UPWARDS, then PAUSE, then FORWARD. Airborne characters start
            /// directly in FORWARD.
            /// </summary>
            public PullingPhase MyPullingPhase;

            /// <summary>
            /// These references are public and are nulled by FreeUpTarget. The ability's Update
            /// treats a null Puller, or a null Victim together with a null Cart, as a finished
            /// pull.
            /// </summary>
            public Player Puller;
            public Character Victim;
            public Vagon Cart;

            /// <summary>
            /// Origin and Dest are the endpoints of the current phase. Origin is reset to the
            /// current position when FORWARD starts, so the forward curve begins where the pause
            /// left the target.
            /// </summary>
            public Vector3 Origin;
            public Vector3 Dest;

            /// <summary>
            /// All movement is applied through this rigidbody's linearVelocity. It is resolved once
            /// from the target's parent chain.
            /// </summary>
            private readonly Rigidbody rigidBody;
            /// <summary>
            /// Used only for carts, and stays null for characters. GetCenter, GetRadius and
            /// GetDiameter fall back to fixed values when it is null.
            /// </summary>
            private readonly BoxCollider collider;
            private readonly ImpactEffect impactEffect;
            private readonly GameObject effect;

            /// <summary>
            /// Snapshots taken before the pull changes these settings, so FreeUpTarget can put them
            /// back. wasFlying is assigned only for characters and is applied only when Victim is
            /// set.
            /// </summary>
            private readonly bool wasFlying;
            private readonly bool wasGravitating;
            private readonly bool wasImpactSelfDamageEnabled;
            /// <summary>
            /// Never reset, so a victim is staggered at most once per Target.
            /// </summary>
            private bool wasStaggered;
            /// <summary>
            /// Seconds spent in the current phase. It is zeroed on every phase switch and increased
            /// only after the phase logic in Update, so the first frame of each phase sees 0.
            /// </summary>
            private float phasedElapsedTime;

            //----------------------------------------------------------------------------------------------------------
            #region Constructors

            public Target(Player puller, Character victim)
            {
                // MyTargetType, Puller and Victim must be set before FindPullHeightPoint,
                // FindClosestPointToPuller, GetCenter and GetDiameter run, because all of them
                // read these fields.
                MyTargetType = TargetType.CHARACTER;
                Puller = puller;
                Victim = victim;
                
                rigidBody = victim.GetComponentInParent<Rigidbody>();
                Origin = victim.transform.position;

                // A grounded victim is lifted first. An airborne one skips the lift and pause, and
                // its forward destination is computed right away from the current puller position.
                if (victim.IsOnGround())
                {
                    Dest = FindPullHeightPoint();
                    MyPullingPhase = PullingPhase.UPWARDS;
                    Helper.PlaySoundEffect(Resources.SfxPullUpwards, victim.transform);
                }
                else
                {
                    Dest = FindClosestPointToPuller();
                    MyPullingPhase = PullingPhase.FORWARD;
                    Helper.PlaySoundEffect(Resources.SfxPullForward, victim.transform);
                }

                // The wind sphere is scaled by half the diameter; for example, a diameter of 3
                // multiplies its scale by 1.5. It is parented while keeping its world position, so
                // it follows the victim.
                effect = Helper.SpawnGameObject(Resources.FxWindSphere, GetCenter(), Quaternion.identity);
                effect.transform.localScale *= GetDiameter() / 2f;
                effect.transform.SetParent(victim.transform, true);

                // Both values are captured before they are overwritten. With flying set and
                // gravity off, only the velocity set in Update moves the victim.
                wasFlying = victim.m_flying;
                wasGravitating = victim.m_body.useGravity;
                victim.m_flying = true;
                victim.m_body.useGravity = false;

                // Characters without AI (m_baseAI null) skip this step. Those with AI stop moving
                // and are alerted.
                var baseAI = victim.m_baseAI;
                if (baseAI != null)
                {
                    baseAI.StopMoving();
                    baseAI.Alert();
                }

                // remember victim for other abilities (like 'shields')
                ImmobilizedCharacters.Add(victim.GetInstanceID());
            }

            /// <summary>
            /// Carts always start with the lift. Self-damage from impacts is turned off while the
            /// cart is pulled and restored in FreeUpTarget. Only gravity is changed on carts; there
            /// is no flying flag.
            /// </summary>
            public Target(Player puller, Vagon cart)
            {
                MyTargetType = TargetType.CART;
                Puller = puller;
                Cart = cart;
                
                rigidBody = cart.GetComponentInParent<Rigidbody>();
                // The largest box collider on the cart, searched in both parents and children,
                // defines its center, radius and diameter here.
                collider = FindBiggestBoxCollider(cart.gameObject);
                impactEffect = cart.GetComponentInParent<ImpactEffect>();
                wasImpactSelfDamageEnabled = impactEffect.m_damageToSelf;
                impactEffect.m_damageToSelf = false;
                Origin = cart.transform.position;
                Dest = FindPullHeightPoint();

                MyPullingPhase = PullingPhase.UPWARDS;
                Helper.PlaySoundEffect(Resources.SfxPullUpwards, cart.transform);

                effect = Helper.SpawnGameObject(Resources.FxWindSphere, GetCenter(), Quaternion.identity);
                effect.transform.localScale *= GetDiameter() / 2f;
                effect.transform.SetParent(cart.transform, true);

                wasGravitating = rigidBody.useGravity;
                rigidBody.useGravity = false;
            }

            #endregion

            //----------------------------------------------------------------------------------------------------------
            #region Utility

            public void Update(float dt)
            {
                // Once FreeUpTarget has nulled the references, this method does nothing.
                if (Puller != null && (Victim != null || Cart != null))
                {
                    // The effect is parented to the target, so it would turn with it; resetting
                    // its world rotation each frame keeps it upright.
                    effect.transform.rotation = Quaternion.identity;

                    if (Victim != null)
                    {
                        // Clears the character's movement input every frame, so the character's
                        // own movement does not add to the pull.
                        Victim.m_moveDir = Vector3.zero;
                    }

                    // Checked in every phase: once the target comes within both radii plus the
                    // margin of the puller, the pull ends as a success.
                    if (Vector3.Distance(Puller.transform.position, rigidBody.transform.position) <=
                        Puller.GetRadius() + GetRadius() + CancelationProximityMargin)
                    {
                        FreeUpTarget(true);
                        return;
                    }

                    switch (MyPullingPhase)
                    {
                        case PullingPhase.UPWARDS:
                        {
                            // The velocity is recomputed every frame from the fixed Origin and
                            // Dest, using the elapsed time within the phase. The forward phase
                            // uses the same call with its own duration.
                            rigidBody.linearVelocity = Helper.GetEaseOutVelocity(Origin, Dest, phasedElapsedTime,
                                PullUpwardsDuration.Value, 6f);
                            if (phasedElapsedTime >= PullUpwardsDuration.Value)
                            {
                                SwitchPhaseFromUpwardsToPause();
                            }

                            break;
                        }
                        case PullingPhase.PAUSE:
                        {
                            // Holds the target still until the type-specific pause ends. If a cart
                            // is redirected first, SetDestination has already moved it to FORWARD.
                            rigidBody.linearVelocity = Vector3.zero;
                            if ((MyTargetType == TargetType.CHARACTER && phasedElapsedTime >= PhasePauseDuration) ||
                                (MyTargetType == TargetType.CART && phasedElapsedTime >= PhasePauseDurationCart))
                            {
                                // Passing true computes a fresh destination in front of the
                                // puller's position at this moment.
                                SwitchPhaseFromPauseToForward(true);
                            }

                            break;
                        }
                        case PullingPhase.FORWARD:
                        {
                            rigidBody.linearVelocity = Helper.GetEaseOutVelocity(Origin, Dest, phasedElapsedTime,
                                PullForwardDuration.Value, 6f);
                            // The stagger direction points from the destination toward the victim.
                            // It is applied on the first forward frame only.
                            if (MyTargetType == TargetType.CHARACTER && !wasStaggered)
                            {
                                var direction =
                                    (Victim.transform.position - Dest).normalized;
                                Victim.Stagger(direction);
                                wasStaggered = true;
                            }

                            // When the duration runs out, the pull counts as a success even if the
                            // proximity check above never fired.
                            if (phasedElapsedTime >= PullForwardDuration.Value)
                            {
                                // i.e. target has arrived at its destination successfully
                                FreeUpTarget(true);
                            }

                            break;
                        }
                    }

                    // Incremented after the phase logic, so a phase switch earlier in this frame
                    // still leaves this frame's dt counted toward the new phase.
                    phasedElapsedTime += dt;
                }
            }

            /// <summary>
            /// Restores every captured setting and nulls the references. With successful set, it
            /// first rolls the refund. A second call finds Victim and Cart null, so it skips both
            /// the refund and the victim restore.
            /// </summary>
            public void FreeUpTarget(bool successful = false)
            {
                // take care of the cost refund
                if (successful)
                {
                    switch (MyTargetType)
                    {
                        case TargetType.CHARACTER:
                        {
                            // Unity's float Random.Range includes both ends and can return 0, so
                            // the explicit > 0 check keeps a 0% chance from ever refunding.
                            // Example: a 50% chance refunds when the roll is at or below 0.5. A
                            // 100% chance always refunds.
                            if (Victim != null &&
                                ChanceRefundEnergyOnEnemies.Value > 0 &&
                                UnityEngine.Random.Range(0f, 1f) <= ChanceRefundEnergyOnEnemies.Value / 100f &&
                                Helper.TryGetDemigod(Puller, out Demigod demigod))
                            {
                                demigod.DemigodStatusEffect.AddEnergy(AbilityEnergyCost.Value);
                            }

                            break;
                        }
                        case TargetType.CART:
                        {
                            if (Cart != null &&
                                ChanceRefundEnergyOnCarts.Value > 0 &&
                                UnityEngine.Random.Range(0f, 1f) <= ChanceRefundEnergyOnCarts.Value / 100f &&
                                Helper.TryGetDemigod(Puller, out Demigod demigod))
                            {
                                demigod.DemigodStatusEffect.AddEnergy(AbilityEnergyCost.Value);
                            }

                            break;
                        }
                    }
                }

                // Removing the ID from ImmobilizedCharacters releases the victim for other code
                // that reads that set.
                if (Victim != null)
                {
                    ImmobilizedCharacters.Remove(Victim.GetInstanceID());
                    Victim.m_flying = wasFlying;
                }

                if (impactEffect != null)
                {
                    impactEffect.m_damageToSelf = wasImpactSelfDamageEnabled;
                }
                
                // Velocity is zeroed so the target does not keep its pull speed after release.
                // Gravity is then set back to the value captured in the constructor.
                if (rigidBody != null)
                {
                    rigidBody.linearVelocity = Vector3.zero;
                    rigidBody.useGravity = wasGravitating;
                }

                Helper.DestroyGameObject(effect);

                // Nulling these makes this Target's Update a no-op and lets the ability's Update
                // remove it from the list.
                Puller = null;
                Victim = null;
                Cart = null;
            }

            /// <summary>
            /// Takes effect only during PAUSE and is ignored in other phases. The given point is
            /// used as-is, without the surface snap that FindClosestPointToPuller applies, and
            /// FORWARD begins at once.
            /// </summary>
            public void SetDestination(Vector3 dest)
            {
                if (MyPullingPhase == PullingPhase.PAUSE)
                {
                    Dest = dest;
                    SwitchPhaseFromPauseToForward();
                }
            }

            #endregion

            //----------------------------------------------------------------------------------------------------------
            #region Private

            private void SwitchPhaseFromUpwardsToPause()
            {
                // Stopping here keeps the end of the lift from carrying into the pause.
                rigidBody.linearVelocity = Vector3.zero;
                phasedElapsedTime = 0f;
                MyPullingPhase = PullingPhase.PAUSE;
            }

            private void SwitchPhaseFromPauseToForward(bool assignDest = false)
            {
                // The current position becomes Origin, so any drift during the pause does not
                // cause a jump in the eased velocity.
                Origin = rigidBody.transform.position;
                if (assignDest)
                {
                    Dest = FindClosestPointToPuller();
                }

                phasedElapsedTime = 0f;
                MyPullingPhase = PullingPhase.FORWARD;
                Helper.PlaySoundEffect(Resources.SfxPullForward, rigidBody.transform);
            }

            /// <summary>
            /// Returns a point straight above the rigidbody. With the defaults, that is 5 units up
            /// for characters, 1 for characters in an interior and 8 for carts.
            /// </summary>
            private Vector3 FindPullHeightPoint()
            {
                var height = PullUpwardsHeight.Value;
                switch (MyTargetType)
                {
                    case TargetType.CHARACTER:
                    {
                        if (Victim.InInterior())
                        {
                            height = PullUpwardsHeightInInterior.Value;
                        }

                        break;
                    }
                    case TargetType.CART:
                    {
                        height = PullUpwardsHeightCart.Value;
                        break;
                    }
                }

                return rigidBody.transform.position + Vector3.up * height;
            }

            /// <summary>
            /// Computes a point on the line from the puller toward the target, set back by both
            /// radii plus the margin, then snapped with Helper.FindSurface. Example: puller at
            /// (0,0,0), target at (10,0,0), radii 0.5 and 1 gives (2,0,0) before the snap.
            /// </summary>
            private Vector3 FindClosestPointToPuller()
            {
                var direction =
                    (Puller.transform.position - rigidBody.transform.position).normalized;
                var dest = Puller.transform.position - direction *
                    (Puller.GetRadius() + GetRadius() + CancelationProximityMargin);
                Helper.FindSurface(dest, out dest, false, float.PositiveInfinity);

                return dest;
            }

            /// <summary>
            /// Gives the spawn position for the wind effect. For carts it adds the collider's local
            /// center offset directly to its transform position.
            /// </summary>
            private Vector3 GetCenter()
            {
                switch (MyTargetType)
                {
                    case TargetType.CHARACTER:
                    {
                        return Victim.GetCenterPoint();
                    }
                    case TargetType.CART:
                    {
                        if (collider == null) return Vector3.zero;
                        return collider.transform.position + collider.center;
                    }
                }

                return Vector3.zero;
            }

            /// <summary>
            /// For carts, the radius is half the largest box dimension, or 1 without a collider. It
            /// feeds both the proximity stop and the destination offset.
            /// </summary>
            private float GetRadius()
            {
                switch (MyTargetType)
                {
                    case TargetType.CHARACTER:
                    {
                        return Victim.GetRadius();
                    }
                    case TargetType.CART:
                    {
                        if (collider == null) return 1f;

                        var size = collider.size;
                        return Mathf.Max(size.x, size.y, size.z) / 2f;
                    }
                }

                return 0f;
            }

            /// <summary>
            /// The cart fallback of 2 matches the fallback radius of 1. Only the effect size uses
            /// this value.
            /// </summary>
            private float GetDiameter()
            {
                switch (MyTargetType)
                {
                    case TargetType.CHARACTER:
                    {
                        return GetCharacterDiameter(Victim);
                    }
                    case TargetType.CART:
                    {
                        if (collider == null) return 2f;

                        var size = collider.size;
                        return Mathf.Max(size.x, size.y, size.z);
                    }
                }

                return 0f;
            }

            #endregion

            //----------------------------------------------------------------------------------------------------------
            #region Enums

            public enum PullingPhase
            {
                UPWARDS,
                PAUSE,
                FORWARD
            }

            public enum TargetType
            {
                CHARACTER,
                CART
            }

            #endregion
        }

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Member fields

        private readonly List<Target> pulledTargets = new List<Target>();

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Inherited

        //--------------------------------------------------------------------------------------------------------------
        #region Constructors

        public AbilityTelekinesis(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        /// <summary>
        /// Cooldown and EnergyCost are copied from the config entries when this instance is
        /// constructed.
        /// </summary>
        public AbilityTelekinesis(Player player, Demigod demigod, AbilityParametersStruct abilityInfo)
            : base(player, demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityTelekinesis;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Utility

        public override string GetTooltip()
        {
            // Fills the localized tooltip's two placeholders in order: the enemy refund chance
            // first, then the cart refund chance.
            return Helper.SafeFormat(base.GetTooltip(), ChanceRefundEnergyOnEnemies.Value,
                ChanceRefundEnergyOnCarts.Value);
        }

        /// <summary>
        /// While exactly one cart is being pulled, this returns true without running the busy check
        /// or base.CanExecute, so a recast can always reach the redirect branch in Execute.
        /// </summary>
        public override bool CanExecute(bool showMessage = true)
        {
            // we allow to redirect a cart that has being pulled
            if (pulledTargets.Count == 1 &&
                pulledTargets[0].MyTargetType == Target.TargetType.CART)
            {
                return true;
            }

            if (Helper.IsPlayerBusy(Owner))
            {
                return false;
            }

            return base.CanExecute(showMessage);
        }

        /// <summary>
        /// The crosshair range depends on infusion. Hits with no collider or no resolvable hit
        /// object do nothing.
        /// </summary>
        public override void Execute()
        {
            if (!Helper.FindCrosshairTarget(Owner, Helper.AreAbilitiesInfused(Owner)
                    ? InfusedAbilityRange.Value
                    : AbilityRange.Value, out var hitInfo))
                return;
            var hitCollider = hitInfo.Collider;
            if (hitCollider == null) return;
            var hitObject = Projectile.FindHitObject(hitCollider);

            if (hitObject == null) return;

            // we allow to redirect a cart that has being pulled
            if (pulledTargets.Count == 1 &&
                pulledTargets[0].MyTargetType == Target.TargetType.CART)
            {
                // Every cast made while a cart is pulled ends here. It redirects only during
                // PAUSE, and base.Execute is not called on this path.
                if (pulledTargets[0].MyPullingPhase == Target.PullingPhase.PAUSE)
                {
                    pulledTargets[0].SetDestination(hitInfo.Target);
                }

                return;
            }

            // character?
            var targetCharacter = hitObject.GetComponent<Character>();
            // Checks run in order: players, swimmers and non-enemies are ignored silently, as are
            // characters already pulled. Bosses, then mass, then diameter failures show a message.
            // Several characters can be pulled at the same time.
            if (targetCharacter != null)
            {
                // no player could be pulled, and no swimming ones either
                if (targetCharacter is Player ||
                    targetCharacter.IsSwimming() ||
                    !Helper.AreCharactersEnemies(Owner, targetCharacter))
                    return;

                // not already pulled?
                if (pulledTargets.Any(x => x.Victim == targetCharacter))
                    return;

                // is it too big?
                if (targetCharacter.IsBoss())
                {
                    Owner.Message(MessageHud.MessageType.Center,
                        NorseDemigods.Localization.TryTranslate("$ability_telekinesis_toopowerful_message"));
                    return;
                }

                // Example: with defaults, a character heavier than 20 is refused, or heavier than
                // 50 once infused.
                if (targetCharacter.GetMass() > (Helper.AreAbilitiesInfused(Owner) ? InfusedMaxCharacterMass.Value : MaxCharacterMass.Value))
                {
                    Owner.Message(MessageHud.MessageType.Center,
                        NorseDemigods.Localization.TryTranslate("$ability_telekinesis_tooheavy_message"));
                    return;
                }

                if (GetCharacterDiameter(targetCharacter) > (Helper.AreAbilitiesInfused(Owner) ? InfusedMaxCharacterDiameter.Value : MaxCharacterDiameter.Value))
                {
                    Owner.Message(MessageHud.MessageType.Center,
                        NorseDemigods.Localization.TryTranslate("$ability_telekinesis_toobig_message"));
                    return;
                }

                // base.Execute runs only after a pull has actually started, so rejected targets go
                // through none of the base execution.
                PullTarget(targetCharacter);
                base.Execute();
                return;
            }

            // cart?
            if (pulledTargets.Count == 0)
            {
                var vagon = hitObject.GetComponent<Vagon>();
                if (vagon != null)
                {
                    // is it too big?
                    if (vagon.m_body.mass > (Helper.AreAbilitiesInfused(Owner) ? InfusedMaxVagonMass.Value : MaxVagonMass.Value))
                    {
                        Owner.Message(MessageHud.MessageType.Center,
                            NorseDemigods.Localization.TryTranslate("$ability_telekinesis_tooheavy_message"));
                        return;
                    }

                    if (GetVagonDiameter(vagon) > (Helper.AreAbilitiesInfused(Owner) ? InfusedMaxVagonDiameter.Value : MaxVagonDiameter.Value))
                    {
                        Owner.Message(MessageHud.MessageType.Center,
                            NorseDemigods.Localization.TryTranslate("$ability_telekinesis_toobig_message"));
                        return;
                    }

                    PullTarget(vagon);
                    base.Execute();
                }
            }
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not skip the next entry. A finished Target is freed
        /// again with successful tied to Owner. Its Victim and Cart are already null at that point,
        /// so that call pays no second refund.
        /// </summary>
        public override void Update(float dt)
        {
            for (var i = pulledTargets.Count - 1; i >= 0; i--)
            {
                var target = pulledTargets[i];

                if (target.Puller == null ||
                    (target.Victim == null && target.Cart == null))
                {
                    target.FreeUpTarget(Owner != null);
                    pulledTargets.RemoveAt(i);

                    continue;
                }

                target.Update(dt);
            }

            base.Update(dt);
        }

        /// <summary>
        /// Frees every active target without a refund, which restores gravity, flying and impact
        /// settings before the ability goes away.
        /// </summary>
        public override void OnDestroy()
        {
            foreach (var target in pulledTargets)
            {
                target.FreeUpTarget();
            }

            base.OnDestroy();
        }

        #endregion

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Private

        private void PullTarget(Character victim)
        {
            // The constructor already does all the setup. The initializer assigns the same Puller
            // and Victim again.
            var target = new Target(Owner, victim)
            {
                Puller = Owner,
                Victim = victim
            };
            pulledTargets.Add(target);
        }

        /// <summary>
        /// Same as the character overload: the constructor sets up the cart pull, and the Target is
        /// queued for Update.
        /// </summary>
        private void PullTarget(Vagon cart)
        {
            var target = new Target(Owner, cart)
            {
                Puller = Owner,
                Cart = cart
            };
            pulledTargets.Add(target);
        }

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        #region Static

        public static float GetCharacterDiameter(Character character)
        {
            var radius = character.GetRadius();
            var height = character.GetHeight();

            return Mathf.Max(radius * 2f, height);
        }

        /// <summary>
        /// Returns 0 when no box collider is found, which passes any diameter limit because the
        /// smallest allowed limit is 0.1.
        /// </summary>
        public static float GetVagonDiameter(Vagon wagon)
        {
            var boxCollider = FindBiggestBoxCollider(wagon.gameObject);
            if (boxCollider == null) return 0f;

            var size = boxCollider.size;
            return Mathf.Max(size.x, size.y, size.z);
        }

        /// <summary>
        /// Searches the object's parents and children (each search includes the object itself).
        /// Colliders are compared by the magnitude of their local size vector, and on a tie the
        /// first one found is kept. Returns null when none exist.
        /// </summary>
        public static BoxCollider FindBiggestBoxCollider(GameObject gameObject)
        {
            var colliders =
                gameObject.GetComponentsInParent<BoxCollider>().Concat(gameObject.GetComponentsInChildren<BoxCollider>())
                    .ToArray();

            BoxCollider maxCollider = null;
            foreach (var collider in colliders)
            {
                if (maxCollider == null || collider.size.magnitude > maxCollider.size.magnitude)
                {
                    maxCollider = collider;
                }
            }

            return maxCollider;
        }

        #endregion
    }
}
