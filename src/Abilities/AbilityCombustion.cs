/*
 * Implements a dash ability that launches the owner. A moving player is pushed along their facing
 * direction with a fixed upward lift, and a standing player is launched straight up. Cooldown and
 * force values come from static config entries bound in SetupConfigs and shared by every instance.
 * The player-bound constructor copies cooldown and energy cost from those entries, so they must be
 * bound before any such instance is built. A one-second internal timer, ticked in Update, blocks
 * CanExecute right after each cast whatever the configured cooldown is, and infusion swaps in a
 * shorter cooldown and a stronger forward push.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

// ReSharper disable HeapView.BoxingAllocation
// ReSharper disable HeapView.ObjectAllocation.Evident

namespace NorseDemigods.Abilities
{
    public class AbilityCombustion : DemigodAbility
    {
        // config
        private static ConfigEntry<int> AbilityCooldown;
        private static ConfigEntry<int> AbilityEnergyCost;
        private static ConfigEntry<float> ForceJumpingUpwards;
        private static ConfigEntry<float> ForceMovingForward;
        private static ConfigEntry<float> ForceMovingUpwards;
        private static ConfigEntry<int> InfusedAbilityCooldown;
        private static ConfigEntry<int> InfusedForceModifier;

        // private vars
        private float internalCooldownTimer = -1f;

        // constants
        private const string JumpAnimTrigger = "jump";

        #region init

        public AbilityCombustion(AbilityParametersStruct abilityInfo) : base(abilityInfo)
        {
        }

        public AbilityCombustion(Player player, Demigod demigod, AbilityParametersStruct abilityInfo) : base(player,
            demigod, abilityInfo)
        {
            Icon = Resources.IconAbilityDashRed;
            Cooldown = AbilityCooldown.Value;
            EnergyCost = AbilityEnergyCost.Value;
        }

        #endregion

        #region methods

        #region tooltip

        public override string GetInfusedTooltip()
        {
            // The second argument is the bonus percentage above normal force, so the default
            // modifier of 150 is shown as 50.
            return Helper.SafeFormat(base.GetInfusedTooltip(), InfusedAbilityCooldown.Value,
                InfusedForceModifier.Value - 100);
        }

        #endregion

        public override void Update(float dt)
        {
            if (internalCooldownTimer > 0f)
            {
                internalCooldownTimer -= dt;
            }

            base.Update(dt);
        }

        public override bool CanExecute(bool showMessage = true)
        {
            if (Helper.IsPlayerBusy(Owner, false, true, false) || Owner.IsSitting())
            {
                return false;
            }

            // Execute sets this to one second, so even with AbilityCooldown configured to 0 the
            // ability cannot fire twice within a second.
            if (internalCooldownTimer > 0f)
            {
                return false;
            }

            // Once infusion is detected, the shared Cooldown is overwritten with the infused value
            // (default 3 instead of 5) before the base check. The inequality test avoids rewriting
            // it on every call.
            if (Cooldown != InfusedAbilityCooldown.Value && Helper.AreAbilitiesInfused(Owner))
            {
                Cooldown = InfusedAbilityCooldown.Value;
            }

            return base.CanExecute(showMessage);
        }

        public override void Execute()
        {
            Owner.gameObject.AddComponent<FlameEffect>().CreateFlameEffect(Cache.FxFlameOnline, 0.4f);
            Helper.PlaySoundEffect(Resources.SfxExplosion, Owner.transform);

            // A non-zero m_moveDir selects the forward dash, and a player with no movement input
            // gets the vertical launch instead.
            if (Owner.m_moveDir != Vector3.zero)
            {
                // The last term cancels the current vertical velocity, so afterwards the vertical
                // speed equals ForceMovingUpwards exactly, while the forward push is added on top
                // of the existing horizontal speed. Example with defaults, infused and falling at
                // -8: forward speed gains 50 * 150 / 100 = 75, and y becomes -8 + 10 + 8 = 10.
                Owner.m_body.linearVelocity +=
                    Owner.transform.forward * ForceMovingForward.Value *
                    (Helper.AreAbilitiesInfused(Owner) ? InfusedForceModifier.Value / 100f : 1f) +
                    Vector3.up * ForceMovingUpwards.Value +
                    Vector3.up * -Owner.m_body.linearVelocity.y;

                GameObject fx = Helper.SpawnGameObject(Resources.FxCombustion, Owner.transform.position,
                    Quaternion.Euler(-Owner.m_lookDir));

                // Parenting keeps the burst effect attached to the player while they travel, and
                // the effect is then handed to DestroyFx.
                fx.transform.SetParent(Owner.transform);
                Helper.DestroyFx(fx);
            }
            else
            {
                // Vertical velocity is cancelled the same way, so a player falling at any speed
                // ends up rising at exactly ForceJumpingUpwards, 20 by default.
                Owner.m_body.linearVelocity +=
                    Vector3.up * ForceJumpingUpwards.Value +
                    Vector3.up * -Owner.m_body.linearVelocity.y;

                GameObject fx = Helper.SpawnGameObject(Resources.FxCombustion, Owner.transform.position,
                    Quaternion.Euler(Vector3.down));

                fx.transform.SetParent(Owner.transform);
                Helper.DestroyFx(fx);
            }

            // Resets the player's recorded peak air altitude to the current height, so the tracked
            // peak for this airtime starts at the launch point rather than at any higher point
            // reached earlier.
            Owner.m_maxAirAltitude = Owner.transform.position.y;
            Owner.AddNoise(100f);
            // Starts the one-second lockout that CanExecute checks.
            internalCooldownTimer = 1f;

            base.Execute();
        }

        private static void SetupConfigs(ConfigFile config, string category)
        {
            // Ranges are enforced through AcceptableValueRange, and cooldowns may be set to 0, in
            // which case only the internal one-second timer limits repeat casts.
            AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 5,
                new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.",
                    new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            AbilityEnergyCost = config.Bind(category, Configs.GenerateConfigKey("AbilityEnergyCost"), 0,
                new ConfigDescription("Determines the amount of energy required and consumed in order to cast the ability.",
                    new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            ForceJumpingUpwards = config.Bind(category, Configs.GenerateConfigKey("ForceJumpingUpwards"), 20f,
                new ConfigDescription("Determines the force applied upwards when jumping without moving forward.",
                    new AcceptableValueRange<float>(0f, 50f), Configs.IsAdminOnlyAndAdvanced));
            ForceMovingForward = config.Bind(category, Configs.GenerateConfigKey("ForceMovingForward"), 50f,
                new ConfigDescription("Determines the force applied forward when moving forward.",
                    new AcceptableValueRange<float>(0f, 100f), Configs.IsAdminOnlyAndAdvanced));
            ForceMovingUpwards = config.Bind(category, Configs.GenerateConfigKey("ForceMovingUpwards"), 10f,
                new ConfigDescription("Determines the force applied upwards when moving forward.",
                    new AcceptableValueRange<float>(0f, 25f), Configs.IsAdminOnlyAndAdvanced));

            InfusedAbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("InfusedAbilityCooldown", "seconds"),
                3,
                new ConfigDescription(
                    "Determines the time, in seconds, that the player must wait before using the ability again. Overrides the default ability cooldown. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
            // This percentage scales ForceMovingForward only; neither upward force is multiplied
            // by it.
            InfusedForceModifier = config.Bind(category, Configs.GenerateConfigKey("InfusedForceModifier", "%"), 150,
                new ConfigDescription(
                    "Determines the modifier, as a percentage, to the force applied forward. Only applicable once the ability has been infused.",
                    new AcceptableValueRange<int>(0, 200), Configs.IsAdminOnlyAndAdvanced));
        }

        public override void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
        {
            // While this ability drives the weapon, its secondary attack plays the jump animation
            // and costs no stamina.
            modifiedData.m_secondaryAttack.m_attackAnimation = JumpAnimTrigger;
            modifiedData.m_secondaryAttack.m_attackStamina = 0f;
        }

        #endregion
    }
}
