/*
 * Timer for a saved teleport location. It warns the ability's owner once, with a centre message
 * and a sound, when 30 seconds or less remain. When it stops it removes the saved location. Stop
 * also leaves the effect in an expired state with the warning marked as given.
 */
using BepInEx.Logging;
using NorseDemigods.Abilities;
using UnityEngine;

namespace NorseDemigods.StatusEffects {
    public class SE_TeleportLocationExpiration : StatusEffect {
        public static int? StatusEffectHash;
        
        public AbilityTeleport Ability;
        
        private bool warningGiven = false;
        
        public SE_TeleportLocationExpiration() {
            name = "SE_TeleportLocationExpiration";
            this.m_name = NorseDemigods.Localization.TryTranslate("$ability_teleport_location_expiration_se");
            this.m_icon = Sprite.Create(Resources.IconAbilityTeleport, new Rect(0, 0, Resources.IconAbilityTeleport.width, Resources.IconAbilityTeleport.height), Vector2.zero);
            if (!StatusEffectHash.HasValue) StatusEffectHash = NameHash();
        }

        public override void UpdateStatusEffect(float dt) {
            // The flag limits the warning to one per effect.
            if (!warningGiven && GetRemaningTime() <= 30) {
                if (Ability != null) {
                    Ability.Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_teleport_location_expiration_warning"));
                    Helper.PlaySoundEffect(Resources.SfxNotification, Ability.Owner.transform);
                }
                // Set even when there is no ability, so no warning follows later.
                warningGiven = true;
            }

            base.UpdateStatusEffect(dt);
        }
        
        public override void Stop() {
            if (Ability != null) Ability.RemoveSavedLocation(false);
            // Puts the elapsed time past the duration, so the remaining time works out to 1 minus
            // 2, which is -1.
            m_ttl = 1;
            m_time = 2;
            warningGiven = true;
            base.Stop();
        }
    }
}
