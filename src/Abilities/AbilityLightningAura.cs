/*
 * A toggleable buff that drains one energy point per configured period while active, shows a
 * lightning aura (plus a shield when abilities are infused) with a looping sound, and regenerates
 * stamina at a fixed rate. Execute seeds a countdown timer, Update turns elapsed time into whole
 * stamina points, and Stop destroys the visuals and stops the sound. The attack and movement speed
 * bonuses are not applied here; other code reads them through GetMovementSpeedBonus and
 * GetAttackSpeedIncreaseFactor. SetupConfigs must bind the static entries before the player
 * constructor runs, because it reads EnergyDrainTimePeriod.Value.
 */
using BepInEx.Configuration;
using NorseDemigods.Controllers;
using UnityEngine;

namespace NorseDemigods.Abilities
{
   public class AbilityLightningAura : DemigodAbility
   {
      private static ConfigEntry<int> BonusAttackSpeedH1;
      private static ConfigEntry<int> BonusAttackSpeedH2;
      private static ConfigEntry<int> BonusMovementSpeed;
      private static ConfigEntry<int> EnergyDrainTimePeriod;
      private static ConfigEntry<int> StaminaRegeneration;

      /// <summary>
      /// Seconds left until the next stamina point is granted; it can go below zero inside Update
      /// before the loop refills it.
      /// </summary>
      private float staminaRegenerationTimer;

      private GameObject vfxShield;
      private GameObject vfxBuff;
      private AudioPlayer sfxBuff;

      /// <summary>
      /// Forwards the parameters only and sets none of the energy or buff flags set by the player
      /// constructor.
      /// </summary>
      public AbilityLightningAura(DemigodAbility.AbilityParametersStruct abilityInfo) : base(abilityInfo)
      {
      }

      public AbilityLightningAura(Player player, Demigod demigod, DemigodAbility.AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
      {
         // The config value is copied once here, so a later config change does not alter the drain
         // period of an existing instance.
         EnergyDrainPeriod = EnergyDrainTimePeriod.Value;
         EnergyRequired = 1;
         IsBuff = true;
         CanBeStopped = true;
      }

      private static void SetupConfigs(ConfigFile config, string category)
      {
         BonusAttackSpeedH1 = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedH1", "%"), 15, new ConfigDescription("Determines the additional attack speed with a one-handed melee weapon, as a percentage, given to the player.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
         BonusAttackSpeedH2 = config.Bind(category, Configs.GenerateConfigKey("BonusAttackSpeedH2", "%"), 35, new ConfigDescription("Determines the additional attack speed with a two-handed melee weapon, as a percentage, given to the player.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
         BonusMovementSpeed = config.Bind(category, Configs.GenerateConfigKey("BonusMovementSpeed", "%"), 20, new ConfigDescription("Determines the additional movement speed, as a percentage, given to the player when sprinting.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
         EnergyDrainTimePeriod = config.Bind(category, Configs.GenerateConfigKey("EnergyDrainTimePeriod", "seconds"), 4, new ConfigDescription("Determines the required time, in seconds, to drain one energy point.", new AcceptableValueRange<int>(1, 60), Configs.IsAdminOnlyAndAdvanced));
         StaminaRegeneration = config.Bind(category, Configs.GenerateConfigKey("StaminaRegeneration", " /s"), 10, new ConfigDescription("Determines the amount of stamina regenerated per second.", new AcceptableValueRange<int>(0, 100), Configs.IsAdminOnlyAndAdvanced));
      }

      public override string GetTooltip()
      {
         // Argument order matters: the base tooltip's placeholders receive the two-handed bonus
         // before the one-handed one, each scaled by the helper modifiers, and the stamina rate
         // last, unscaled.
         return Helper.SafeFormat(base.GetTooltip(), BonusAttackSpeedH2.Value * Helper.GetAttackSpeedModifier(), BonusAttackSpeedH1.Value * Helper.GetAttackSpeedModifier(), BonusMovementSpeed.Value * Helper.GetMovementSpeedModifier(), StaminaRegeneration.Value);
      }

      public override void Update(float dt)
      {
         base.Update(dt);

         if (IsActive)
         {
            // Regeneration pauses while running, swimming or encumbered, and is skipped entirely
            // at a rate of 0, which also keeps the division below from dividing by zero.
            if (StaminaRegeneration.Value > 0 && !Owner.IsRunning() && !Owner.IsSwimming() && !Owner.IsEncumbered())
            {
               staminaRegenerationTimer -= dt;
               float stamina = 0;

               // Each pass grants one point and adds one period. Example at 10/s (period 0.1): the
               // timer is 0.03 and dt is 0.25, so it becomes -0.22; it then goes to -0.12, -0.02
               // and 0.08, granting 3 stamina and keeping 0.08 for the next frame.
               while (staminaRegenerationTimer <= 0f)
               {
                  stamina++;
                  staminaRegenerationTimer += 1.0f / StaminaRegeneration.Value;
               }

               if (stamina > 0)
                  Owner.AddStamina(stamina);
            }
         }
      }

      public override void Execute()
      {
         // Resetting to one full period means the first stamina point comes one period after
         // activation, not from a value left over by an earlier activation.
         if (StaminaRegeneration.Value > 0)
            staminaRegenerationTimer = 1.0f / StaminaRegeneration.Value; //must be here because of the logic in the update method that adds up and consumes time periods

         vfxBuff = Helper.SpawnGameObject(Resources.FxLightningAura, Owner.transform);

         if (Helper.AreAbilitiesInfused(Owner))
         {
            // The shield is spawned slightly above the center point and then parented, so it
            // follows the player.
            vfxShield = Helper.SpawnGameObject(Resources.FxLightningShield, Owner.GetCenterPoint() + Vector3.up * 0.1f, Quaternion.identity);
            vfxShield.transform.SetParent(Owner.transform);
         }

         // Stops any sound kept from an earlier activation before the reference is replaced; the
         // gameObject check skips a player whose object is already gone.
         if (sfxBuff != null && sfxBuff.gameObject != null)
            sfxBuff.Stop();
         sfxBuff = Helper.PlaySoundEffect(Resources.SfxLightning, Owner.gameObject.transform);
         Helper.PlaySoundEffect(Resources.SfxLightningStart, Owner.gameObject.transform);

         base.Execute();
      }

      public override void Stop(bool keyUp = false)
      {
         // Cleanup runs only while active, so stopping an inactive aura only reaches base.Stop.
         if (IsActive)
         {
            Helper.DestroyGameObject(vfxShield);
            Helper.DestroyFx(vfxBuff, true);

            if (sfxBuff != null && sfxBuff.gameObject != null)
               sfxBuff.Stop();
         }

         base.Stop(keyUp);
      }

      public float GetMovementSpeedBonus()
      {
         // A percentage converted to a fraction: the default 20 gives 0.2.
         return BonusMovementSpeed.Value / 100.0f;
      }

      public float GetAttackSpeedIncreaseFactor()
      {
         // Every item type other than TwoHandedWeapon gets the one-handed bonus. With the defaults
         // this gives 0.15 for one-handed and 0.35 for two-handed.
         return Owner.GetCurrentWeapon().m_shared.m_itemType != ItemDrop.ItemData.ItemType.TwoHandedWeapon ? BonusAttackSpeedH1.Value / 100.0f : BonusAttackSpeedH2.Value / 100.0f;
      }
   }
}
