/*
 * Times out a saved teleport location. Once 30 seconds or less remain, the ability's owner gets a
 * single centered warning with a sound. Stopping the effect removes the ability's saved location.
 * Every use of Ability is null-checked, so the effect still runs and stops without one.
 */
using NorseDemigods.Abilities;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_TeleportLocationExpiration : StatusEffect
    {
        public static int? StatusEffectHash = null;

        public AbilityTeleport Ability = null;

        /// <summary>
        /// Latched on the first check at or under 30 seconds, even without an ability, so the
        /// warning never repeats; Stop also sets it.
        /// </summary>
        private bool warningGiven = false;

        public SE_TeleportLocationExpiration()
        {
            name = "SE_TeleportLocationExpiration";
            m_name = Localization.TryTranslate("$ability_teleport_location_expiration_se");
            m_icon = Sprite.Create(Resources.IconAbilityTeleport, new Rect(0.0f, 0.0f, Resources.IconAbilityTeleport.width, Resources.IconAbilityTeleport.height), Vector2.zero);

            if (!StatusEffectHash.HasValue)
            {
                StatusEffectHash = NameHash();
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            if (!warningGiven && GetRemaningTime() <= 30f)
            {
                if (Ability != null)
                {
                    Ability.Owner.Message(MessageHud.MessageType.Center, Localization.TryTranslate("$ability_teleport_location_expiration_warning"), 0, null);
                    Helper.PlaySoundEffect(Resources.SfxNotification, Ability.Owner.transform);
                }

                warningGiven = true;
            }

            base.UpdateStatusEffect(dt);
        }

        public override void Stop()
        {
            if (Ability != null)
            {
                Ability.RemoveSavedLocation(false);
            }

            // Sets ttl below the elapsed time, so the effect counts as past its lifetime after
            // stopping.
            m_ttl = 1f;
            m_time = 2f;
            warningGiven = true;
            base.Stop();
        }
    }
}
