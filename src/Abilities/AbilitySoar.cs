/*
 * Implements a held, charge-up dash. Execute arms a short delay and an 8 second charge timer.
 * Update counts both down: when the delay ends it starts the charging sound, the wind visuals and
 * repeating lightning, and it cancels the charge if the owner lands or swims. Releasing the key
 * (Stop with keyUp) or reaching full charge calls Soar, which sets forward and upward velocity
 * from how long the charge ran. For one second afterward Soar blocks recasts and damps excess
 * horizontal speed while there is no movement input. A dash counter, reset on the ground while
 * inactive, limits how many dashes chain in the air.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using System;
using UnityEngine;

namespace NorseDemigods.Abilities
{
    public class AbilitySoar : DemigodAbility
    {
        /// <summary>
        /// Animation trigger that ModifyWeaponSharedData puts on the secondary attack.
        /// </summary>
        private const string JumpAnimTrigger = "jump";
        private const float ChargeDelay = 0.35f;  // seconds before charging starts
        /// <summary>
        /// Full charge length. chargeTimer starts at this value, and Soar turns the fraction still
        /// remaining into launch strength.
        /// </summary>
        private const float MaxChargeTime = 8f;   // seconds
        /// <summary>
        /// Interval in seconds between lightning bursts while charging.
        /// </summary>
        private const float FxLightningBoostPeriod = 0.75f;

        // CONFIG: ability
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<float> ForceForwardMax;
        private static ConfigEntry<float> ForceForwardMin;
        private static ConfigEntry<float> ForceUpwardsMax;
        private static ConfigEntry<float> ForceUpwardsMin;
        private static ConfigEntry<int> MaxDahesBeforeLanding;
        private static ConfigEntry<int> InfusedMaxDahesBeforeLanding;


        /// <summary>
        /// Update counts a timer down only while it is above zero, so -1 and any value at or below
        /// zero mean the timer is idle.
        /// </summary>
        private float fxDashTimer = -1f;
        /// <summary>
        /// Seconds of charge remaining. It counts only after the delay has passed and is reset by
        /// Execute on each cast, and Soar reads whatever value it held when the charge ended.
        /// </summary>
        private float chargeTimer = -1f;
        private float chargeDelayTimer = -1f;
        private float fxLightningTimer = -1f;
        private float forceForwardTimer = -1f;
        private LightningEffect fxLightning;
        private GameObject vfxDash;
        private GameObject vfxCharging;
        private GameObject vfxWindBeam;
        private AudioPlayer sfxCharging1;
        private AudioPlayer sfxCharging2;
        /// <summary>
        /// Soars made since the owner was last on the ground with the ability inactive; CanExecute
        /// compares it against the dash limit.
        /// </summary>
        private int dashCount = 0;
        /// <summary>
        /// Soar sets this to 1 s. While it is positive, CanExecute refuses, so a dash cannot be
        /// recast at once.
        /// </summary>
        private float internalCooldownTimer = -1f;

        // CONFIG: setup
        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Cooldown and energy cost are copied into an instance when it is constructed. The
            // force, dash-limit and other values are read on each use.
            AbilityCooldown = config.Bind(category,
                Configs.GenerateConfigKey("AbilityCooldown", "seconds"),
                3,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                new AcceptableValueRange<int>(0, 600),
                Configs.IsAdminOnlyAndAdvanced));

            AbilityEnergyCost = config.Bind(category,
                Configs.GenerateConfigKey("AbilityEnergyCost"),
                0,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                new AcceptableValueRange<int>(0, 20),
                Configs.IsAdminOnlyAndAdvanced));

            // Forward and upward forces are bound as min/max pairs, and Soar interpolates between
            // each pair by charge progress.
            ForceForwardMax = config.Bind(category,
                Configs.GenerateConfigKey("ForceForwardMax"),
                280f,
                new ConfigDescription("Determines the maximum force applied forward.",
                new AcceptableValueRange<float>(0, 300),
                Configs.IsAdminOnlyAndAdvanced));

            ForceForwardMin = config.Bind(category,
                Configs.GenerateConfigKey("ForceForwardMin"),
                70f,
                new ConfigDescription("Determines the minimum force applied forward.",
                new AcceptableValueRange<float>(0, 100),
                Configs.IsAdminOnlyAndAdvanced));

            ForceUpwardsMax = config.Bind(category,
                Configs.GenerateConfigKey("ForceUpwardsMax"),
                45f,
                new ConfigDescription("Determines the maximum force applied upwards.",
                new AcceptableValueRange<float>(0, 100),
                Configs.IsAdminOnlyAndAdvanced));

            ForceUpwardsMin = config.Bind(category,
                Configs.GenerateConfigKey("ForceUpwardsMin"),
                5f,
                new ConfigDescription("Determines the minimum force applied upwards.",
                new AcceptableValueRange<float>(0, 50),
                Configs.IsAdminOnlyAndAdvanced));

            MaxDahesBeforeLanding = config.Bind(category,
                Configs.GenerateConfigKey("MaxDahesBeforeLanding"),
                3,
                new ConfigDescription("Determines the maximum number of times this ability can be cast before landing.",
                new AcceptableValueRange<int>(0, 20),
                Configs.IsAdminOnlyAndAdvanced));

            // Ordering and flags here come from Configs.SetOrder instead of the admin-only preset
            // used by the other entries.
            InfusedMaxDahesBeforeLanding = config.Bind(category,
                Configs.GenerateConfigKey("InfusedMaxDahesBeforeLanding"),
                5,
                new ConfigDescription("Determines the maximum number of times this ability can be cast before landing. Only applicable once the ability has been infused.",
                new AcceptableValueRange<int>(0, 20),
                Configs.SetOrder(-1, true, true)));
        }

        // CONSTRUCTOR
        public AbilitySoar(AbilityParametersStruct abilityInfo) : base(abilityInfo) { }
        public AbilitySoar(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
        {
            this.Icon = Resources.IconAbilitySoar;
            this.Cooldown = AbilityCooldown.Value;
            this.EnergyCost = AbilityEnergyCost.Value;
            // Channeled, so the ability stays active across the charge. A Stop call with keyUp set
            // is what turns the charge into a dash.
            this.IsChanneled = true;
        }

        // TOOLTIP: base tooltip + max dashes and charge time formatted into it
        public override string GetTooltip()
        {
            return Helper.SafeFormat(base.GetTooltip(), MaxDahesBeforeLanding.Value, MaxChargeTime);
        }
        public override string GetInfusedTooltip()
        {
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedMaxDahesBeforeLanding.Value);
        }
        // UPDATE: particles
        public override void Update(float dt)
        {
            if (internalCooldownTimer > 0f) { internalCooldownTimer -= dt; }


            // For one second after a soar, horizontal speed is pulled back toward run speed
            // whenever the owner gives no movement input.
            if (forceForwardTimer > 0f)
            {
                forceForwardTimer -= dt;
                this.ApplyAirborneVelocityCorrection(this.Owner);
            }

            // Removes the dash trail 0.6 s after Soar spawned it.
            if (fxDashTimer > 0)
            {
                fxDashTimer -= dt;
                if (fxDashTimer <= 0f)
                {
                    Helper.DestroyFx(vfxDash, false, false);
                }
            }

            if (vfxCharging != null)
            {
                // The charging visual is parented to the owner, so its rotation is reset each
                // frame to keep it world-aligned.
                vfxCharging.transform.rotation = Quaternion.identity;
            }

            if (this.IsActive)
            {
                // Lightning repeats every FxLightningBoostPeriod. Adding the period instead of
                // resetting the timer keeps the rhythm steady when a frame overshoots. The
                // LightningEffect component is added to the owner once and reused for later
                // bursts.
                if (fxLightningTimer > 0)
                {
                    fxLightningTimer -= dt;
                    if (fxLightningTimer <= 0)
                    {
                        if (fxLightning == null)
                        {
                            fxLightning = Owner.gameObject.AddComponent<LightningEffect>();
                        }
                        fxLightning.CreateLightningEffects(Cache.FxLightningWithoutSoundOnline, 1, 0f);
                        fxLightningTimer += FxLightningBoostPeriod;
                    }
                }

                // Delay before we start accumulating charge time.
                if (chargeDelayTimer > 0)
                {
                    chargeDelayTimer -= dt;
                    if (chargeDelayTimer <= 0)
                    {
                        // Charging effects begin only after the delay. A key released during the
                        // delay still soars, but at minimum force, because chargeTimer is still at
                        // its full 8 s.
                        this.StartCharging();
                    }
                }
                else if (chargeTimer > 0)
                {
                    // This branch is an else, so the charge clock runs only once the delay has
                    // elapsed.
                    chargeTimer -= dt;
                    // After the first second of charging, the second charging sound starts and is
                    // restarted whenever it finishes, looping it until Stop.
                    if (chargeTimer <= 7f)
                    {
                        if (sfxCharging2 == null || !sfxCharging2.IsPlaying)
                        {
                            if (sfxCharging2 != null && sfxCharging2.gameObject != null) sfxCharging2.Stop();
                            sfxCharging2 = Helper.PlaySoundEffect(Resources.SfxCharging2, Owner.gameObject.transform);
                        }
                    }

                    // At full charge the channel ends and Soar fires at maximum force. Stop is
                    // called without keyUp so it does not trigger a second soar.
                    if (chargeTimer <= 0f)
                    {
                        Stop();
                        this.Soar();
                    }
                    else if (Owner.IsOnGround() || Owner.IsSwimming())
                    {
                        // Touching ground or water mid-charge cancels without a dash.
                        Stop();
                    }
                }
            }
            // check if we've landed and reset the dash count.
            else if (Owner.IsOnGround()) { dashCount = 0; }

            base.Update(dt);
        }

        // ABILITY: overrides
        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, false, true, false) || Owner.IsSitting())
            {
                return false;
            }

            if (internalCooldownTimer > 0f) { return false; }

            // The limit is the infused or normal dash count. A limit of 0 blocks every cast, since
            // dashCount starts at 0. With the default of 3, a fourth cast before landing is
            // refused with a message.
            if (dashCount >= (Helper.AreAbilitiesInfused(Owner) ? InfusedMaxDahesBeforeLanding.Value : MaxDahesBeforeLanding.Value))
            {
                if (showMessage) { Owner.Message(MessageHud.MessageType.TopLeft, NorseDemigods.Localization.TryTranslate("$ability_soar_toomanydashes_message")); }
                return false;
            }
            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            // Each cast restarts the delay and a full charge; the charge timer does not run until
            // the delay is over.
            chargeDelayTimer = ChargeDelay;
            chargeTimer = MaxChargeTime;
            base.Execute();
        }

        public override void Stop(bool keyUp = false)
        {
            // All charging sound and visual effects end here, whether the charge was released or
            // cancelled.
            if (sfxCharging1 != null && sfxCharging1.gameObject != null) sfxCharging1.Stop();
            if (sfxCharging2 != null && sfxCharging2.gameObject != null) sfxCharging2.Stop();
            fxLightning?.Stop();

            if (vfxCharging != null)
            {
                // Detached from the owner before it is handed to the destroy helper.
                vfxCharging.transform.SetParent(null);
                Helper.DestroyFx(vfxCharging, true, false);
            }
            if (vfxWindBeam != null)
            {
                vfxWindBeam.transform.SetParent(null);
                Helper.DestroyGameObject(vfxWindBeam);
            }
            // A key release turns the current charge into a dash. Cancellations from Update pass
            // no keyUp, so they do not.
            if (keyUp) { this.Soar(); }

            base.Stop(keyUp);
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // The secondary attack plays the jump trigger and costs no stamina.
            modifiedData.m_secondaryAttack.m_attackAnimation = JumpAnimTrigger;
            modifiedData.m_secondaryAttack.m_attackStamina = 0f;
        }

        /// <summary>
        /// Called once when the charge delay ends. It restarts the first charging sound, spawns
        /// both charging visuals, then arms the lightning timer so bursts begin one period later.
        /// </summary>
        private void StartCharging()
        {
            // Stop charging sfx if playing
            if (sfxCharging1 != null && sfxCharging1.gameObject != null) sfxCharging1.Stop();

            // Start SFX
            sfxCharging1 = Helper.PlaySoundEffect(Resources.SfxWooshCharging, Owner.gameObject.transform);

            // Start FX
            vfxCharging = Helper.SpawnGameObject(Resources.FxWindCharging, Owner.GetCenterPoint(), Quaternion.identity);
            vfxCharging.transform.SetParent(Owner.transform);

            // The wind beam takes the owner's rotation, unlike the charging visual, which Update
            // keeps world-aligned.
            vfxWindBeam = Helper.SpawnGameObject(Resources.FxWindBeam, Owner.transform.position, Owner.transform.rotation);
            vfxWindBeam.transform.SetParent(Owner.transform);

            // For convenience of timing start the lightning after we start charging.
            fxLightningTimer = FxLightningBoostPeriod;
        }

        /// <summary>
        /// Reached on key release or at full charge, in both cases after Stop has cleared the
        /// charging effects.
        /// </summary>
        private void Soar()
        {
            // DASH: animation & fx
            vfxDash = Helper.SpawnGameObject(Resources.FxDashTrailBlueSmallOffline, Owner.transform);
            // Update destroys the trail when this reaches zero.
            fxDashTimer = 0.6f;

            // SFX: play wind sfx
            Helper.PlaySoundEffect(Resources.SfxWoosh5, Owner.transform);
            // Eagle calls play only on a full charge, one of two picked with even odds.
            if (chargeTimer <= 0f)
            {
                if (UnityEngine.Random.value < 0.5f)
                {
                    Helper.PlaySoundEffect(Resources.SfxEagle1, Owner.transform);
                }
                else
                {
                    Helper.PlaySoundEffect(Resources.SfxEagle2, Owner.transform);
                }
            }
            // SPEED PROGRESSION (based on charging time):
            float forceForward = Mathf.Lerp(ForceForwardMin.Value, ForceForwardMax.Value, (1 - chargeTimer / MaxChargeTime));
            // Progress is 1 minus the fraction of charge remaining. Mathf.Lerp clamps it, so a
            // timer slightly below zero still gives the maximum. With defaults, releasing 4 s into
            // charging leaves chargeTimer at 4 and progress at 0.5, giving forward 175 and upward
            // 25. Releasing during the delay gives 70 and 5.
            float forceUpwards = Mathf.Lerp(ForceUpwardsMin.Value, ForceUpwardsMax.Value, (1 - chargeTimer / MaxChargeTime));

            // VELOCITY APPLICATION
            Owner.m_body.linearVelocity += Owner.transform.forward * forceForward + Vector3.up * forceUpwards + Vector3.up * -Owner.m_body.linearVelocity.y;

            // STAY IN AIR LOGIC:
            Owner.m_maxAirAltitude = Owner.transform.position.y;

            // Blocks recasts for one second, and for the same second Update applies the airborne
            // correction.
            internalCooldownTimer = 1f;
            forceForwardTimer = 1f;
            dashCount += 1;
        }

        // AIR CORRECTION LOGIC
        private void ApplyAirborneVelocityCorrection(Player player)
        {
            // The correction runs only in the air, out of water and with no movement input, so
            // active steering keeps the dash momentum.
            if (player != null && !player.IsOnGround() && !player.IsSwimming() && player.m_moveDir == Vector3.zero)
            {
                float definedRunSpeed = player.m_runSpeed * player.GetRunSpeedFactor();
                Vector3 currentVelocityXZ = new Vector3(player.m_body.linearVelocity.x, 0f, player.m_body.linearVelocity.z);
                // Nothing changes while horizontal speed is at or below run speed.
                if (currentVelocityXZ.magnitude > definedRunSpeed)
                {
                    // Steers horizontal velocity toward run speed along the owner's facing, scaled
                    // by air control. For example, at 30 forward with run speed 7 and an air
                    // control of 0.1, the change is 2.3 backwards per call.
                    Vector3 force = player.transform.forward * definedRunSpeed - currentVelocityXZ;
                    force *= player.m_airControl;

                    // Caps the change applied per call at a magnitude of 20.
                    if (force.magnitude > 20f)
                    {
                        force = force.normalized * 20f;
                    }

                    // Only apply a force that is not negligible.
                    if (force.magnitude > 0.01f)
                    {
                        player.m_body.AddForce(force, ForceMode.VelocityChange);
                    }

                    // The result is passed through the status effect manager's walk velocity
                    // modifier and written back to the body.
                    Vector3 newVelocity = player.m_body.linearVelocity;
                    player.GetSEMan().ModifyWalkVelocity(ref newVelocity);
                    player.m_body.linearVelocity = newVelocity;
                }
            }
        }
    }
}
