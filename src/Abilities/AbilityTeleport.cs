/*
 * A two-stage recall teleport. Execute starts a charge that spawns an effect above the player,
 * locks movement, plays an emote and arms chargeTimer. When that runs out, Update spawns a second
 * effect and arms teleportTimer, and when that runs out it teleports. With no saved location, the
 * current position is saved, the player goes to the profile's custom spawn point, and a status
 * effect with the configured lifetime is attached to expire the saved location. With a saved
 * location, the player returns there and the location is cleared, so uses alternate between going
 * out and coming back.
 */
using BepInEx.Configuration;
using NorseDemigods.StatusEffects;
using UnityEngine;

namespace NorseDemigods.Abilities
{
   public class AbilityTeleport : DemigodAbility
   {
      /// <summary>
      /// Both timers use -1 for idle; positive values count down in Update.
      /// </summary>
      private float chargeTimer = -1.0f;
      private float teleportTimer = -1.0f;
      private GameObject fxTeleport1;
      private GameObject fxTeleport2;
      private const float ChargeDelay = 2.9f; //the arc ends just at the moment of teleportation
      private const float TeleportDelay = 0.1f; //teleportation effect begins just before the teleportation occurs

      private static ConfigEntry<int> AbilityCooldown;
      private static ConfigEntry<int> SavedLocationExpiration;

      /// <summary>
      /// Position and rotation are set and cleared together; only SavedPosition.HasValue is checked
      /// before SavedRotation.Value is read.
      /// </summary>
      public Vector3? SavedPosition;
      public Quaternion? SavedRotation;

      public AbilityTeleport(DemigodAbility.AbilityParametersStruct abilityInfo) : base(abilityInfo)
      {
      }

      public AbilityTeleport(Player player, Demigod demigod, DemigodAbility.AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
      {
         Icon = Resources.IconAbilityTeleport;
         Cooldown = AbilityCooldown.Value;
      }

      private static void SetupConfigs(ConfigFile config, string category)
      {
         AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 15, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
         SavedLocationExpiration = config.Bind(category, Configs.GenerateConfigKey("SavedLocationExpiration", "seconds"), 300, new ConfigDescription("Determines the time, in seconds, before the saved (previous) location expires.", new AcceptableValueRange<int>(1, 3600), Configs.IsAdminOnlyAndAdvanced));
      }

      public override void Update(float dt)
      {
         if (chargeTimer > 0.0f)
         {
            chargeTimer -= dt;
            if (chargeTimer <= 0.0f)
            {
               fxTeleport2 = Helper.SpawnGameObject(Resources.FxTeleport2, Owner.GetCenterPoint(), Quaternion.identity);
               // Parented so the second effect follows the player during the short TeleportDelay.
               fxTeleport2.transform.SetParent(Owner.transform);
               Helper.DestroyFx(fxTeleport2);
               Helper.PlaySoundEffect(Resources.SfxTeleport, Owner.GetCenterPoint());
               teleportTimer = TeleportDelay;
            }
         }
         if (teleportTimer > 0.0f)
         {
            teleportTimer -= dt;
            if (teleportTimer <= 0.0f)
            {
               // Checked again at the moment of teleporting, because the check in CanExecute was
               // made about 3 seconds earlier.
               if (Configs.IgnoreNonTeleportableItems.Value || Owner.IsTeleportable())
               {
                  // Unparented while keeping world position, so both effects stay at the departure
                  // point instead of travelling with the player.
                  fxTeleport1.transform.SetParent(null, true);
                  fxTeleport2.transform.SetParent(null, true);

                  if(SavedPosition.HasValue)
                  {
                     // The saved location and its status effect are cleared only when TeleportTo
                     // reports success; otherwise they are kept.
                     if(Owner.TeleportTo(SavedPosition.Value, SavedRotation.Value, true))
                        RemoveSavedLocation(true);
                  }
                  else
                  {
                     // Saved before teleporting so the next use can return here.
                     SavedPosition = Owner.transform.position;
                     SavedRotation = Owner.transform.rotation;
                     Owner.TeleportTo(Game.instance.GetPlayerProfile().GetCustomSpawnPoint(), Owner.transform.rotation, true);

                     // A new expiration effect is created only when none is present, so an
                     // existing one keeps its current remaining time.
                     if (!TryGetTeleportLocationExpirationStatusEffect(out SE_TeleportLocationExpiration teleportLocationExpirationStatusEffect))
                     {
                        teleportLocationExpirationStatusEffect = (SE_TeleportLocationExpiration)Owner.GetSEMan().AddStatusEffect((SE_TeleportLocationExpiration)ScriptableObject.CreateInstance(typeof(SE_TeleportLocationExpiration)));
                        teleportLocationExpirationStatusEffect.m_ttl = SavedLocationExpiration.Value;
                        teleportLocationExpirationStatusEffect.Ability = this;
                     }
                  }
               }
               else
               {
                  Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$msg_noteleport"));
                  // On refusal, the movement lock set in Execute is released here.
                  Demigod.LockedMovement = false;
               }
            }
         }
         base.Update(dt);
      }

      public override bool CanExecute(bool showMessage = true)
      {
         // Refuses during the charge or while the player is busy.
         if (chargeTimer > 0.0f || Helper.IsPlayerBusy(Owner))
            return false;

         // A custom spawn point equal to Vector3.zero is treated as unset. It matters only for the
         // outbound trip, since the return trip uses the saved position.
         if (!SavedPosition.HasValue && Game.instance.GetPlayerProfile().GetCustomSpawnPoint() == Vector3.zero)
         {
            if (showMessage)
               Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_teleport_no_bed"));
            return false;
         }

         if (!Configs.IgnoreNonTeleportableItems.Value && !Owner.IsTeleportable())
         {
            if (showMessage)
               Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$msg_noteleport"));
            return false;
         }

         return base.CanExecute(showMessage);
      }

      public override void Execute()
      {
         fxTeleport1 = Helper.SpawnGameObject(Resources.FxTeleport1, Owner.transform);
         // Places the charge effect at 1.25 times the player's height above the player's origin.
         fxTeleport1.transform.localPosition = Vector3.up * Owner.GetHeight() * 1.25f;
         Helper.DestroyFx(fxTeleport1);
         Helper.PlaySoundEffect(Resources.SfxCharging1, Owner.transform);
         Demigod.LockedMovement = true;
         Owner.StartEmote("cheer", true);
         chargeTimer = ChargeDelay;
         base.Execute();
      }

      public override void Stop(bool keyUp = false)
      {
         Demigod.LockedMovement = false;
         base.Stop(keyUp);
      }

      public override void OnDestroy()
      {
         // Stops the expiration effect so it does not outlast the ability.
         if(TryGetTeleportLocationExpirationStatusEffect(out SE_TeleportLocationExpiration teleportLocationExpirationStatusEffect))
            teleportLocationExpirationStatusEffect.Stop();

         base.OnDestroy();
      }

      /// <summary>
      /// Passing false clears only the stored position and rotation and leaves any expiration
      /// status effect running.
      /// </summary>
      public void RemoveSavedLocation(bool removeStatusEffect)
      {
         SavedPosition = null;
         SavedRotation = null;

         if(removeStatusEffect && TryGetTeleportLocationExpirationStatusEffect(out SE_TeleportLocationExpiration teleportLocationExpirationStatusEffect))
               teleportLocationExpirationStatusEffect.Stop();
      }

      public bool TryGetTeleportLocationExpirationStatusEffect(out SE_TeleportLocationExpiration teleportLocationExpirationStatusEffect)
      {
         // With no StatusEffectHash set, this returns false without querying the status effect
         // manager.
         if (SE_TeleportLocationExpiration.StatusEffectHash.HasValue && Owner.GetSEMan().HaveStatusEffect(SE_TeleportLocationExpiration.StatusEffectHash.Value))
         {
            teleportLocationExpirationStatusEffect = (SE_TeleportLocationExpiration)Owner.GetSEMan().GetStatusEffect(SE_TeleportLocationExpiration.StatusEffectHash.Value);
            return true;
         }
         teleportLocationExpirationStatusEffect = null;
         return false;
      }
   }
}
