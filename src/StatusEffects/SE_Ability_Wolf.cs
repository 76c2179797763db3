/*
 * Player-side status effect that watches the summoned wolf of an AbilityWolf on each update. It
 * stops itself when the wolf is gone or dead and ends the ability when the wolf is too far away.
 * At resummon range it teleports the wolf near the player; otherwise it reports hunger changes and
 * mirrors the wolf's health in its name and time-to-live. The distance thresholds come from
 * SE_Minion, and the tooltip is rebuilt twice per second from the ability's wolf status effect and
 * data properties. Ability must be assigned before the first update.
 */
using NorseDemigods.Abilities;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_Ability_Wolf : StatusEffect
    {
        public static int? StatusEffectHash = null;

        public AbilityWolf Ability;

        private bool wolfWasPreviouslyFed = false;
        private float generalUpdateTimer = 0.5f;

        public SE_Ability_Wolf()
        {
            name = "SE_Ability_Wolf";
            m_name = "Wolf";
            m_icon = Sprite.Create(Resources.IconAbilityWolf, new Rect(0, 0, Resources.IconAbilityWolf.width, Resources.IconAbilityWolf.height), Vector2.zero);

            // The first instance computes the hash, and all later instances share it through the
            // static field.
            if (!StatusEffectHash.HasValue)
            {
                StatusEffectHash = NameHash();
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            if (Ability.WolfCharacter == null || Ability.WolfCharacter.GetHealth() <= 0f)
            {
                Stop();
                return;
            }

            float distanceToWolf = Vector3.Distance(m_character.transform.position, Ability.WolfCharacter.transform.position);

            // The farthest distance is checked first. At 55 units or more the ability stops; from
            // 50 units the wolf is teleported if a spawn point is found, and if none is found the
            // update carries on.
            if (distanceToWolf >= SE_Minion.DistanceToUnsummon)
            {
                Ability.Stop(false);
                return;
            }
            else if (distanceToWolf >= SE_Minion.DistanceToResummon && Helper.GetSpawnPoint(m_character.transform.position, -m_character.GetLookDir(), SE_Minion.ResummonDistance, 0.5f, float.MaxValue, out Vector3 teleportLocation) == true)
            {
                // The spawn point is searched 30 units behind the player's look direction, and the
                // teleport RPC goes to every peer. Returning here skips the rest of this update.
                m_character.m_nview.InvokeRPC(ZNetView.Everybody, "NorseDemigods-TeleportCharacter", Ability.WolfCharacter.GetZDOID(), teleportLocation);
                return;
            }

            // Only a change from fed to hungry shows the message; becoming fed is recorded
            // silently, so the warning appears once per hungry spell.
            if (wolfWasPreviouslyFed && Ability.WolfTameable.IsHungry())
            {
                m_character.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$ability_wolf_no_longer_fed"));
                wolfWasPreviouslyFed = false;
            }
            else if (!wolfWasPreviouslyFed && !Ability.WolfTameable.IsHungry())
            {
                wolfWasPreviouslyFed = true;
            }

            // At 73.4% health the name becomes "Wolf (74hp)" and the time-to-live is set to
            // ceil(7.34) = 8, a value that follows health in tenths.
            m_name = $"Wolf ({Mathf.CeilToInt(Ability.WolfCharacter.GetHealthPercentage() * 100f)}hp)";
            m_ttl = Mathf.Ceil(Ability.WolfCharacter.GetHealthPercentage() * 10f);

            // The tooltip is rebuilt every 0.5 seconds rather than every frame; adding the
            // interval back keeps that rate steady.
            generalUpdateTimer -= dt;

            if (generalUpdateTimer <= 0f)
            {
                UpdateTooltip();

                generalUpdateTimer += 0.5f;
            }
        }

        public override void Stop()
        {
            // Setting elapsed time (2) past the time-to-live (1) before the base call marks the
            // effect as finished.
            m_ttl = 1f;
            m_time = 2f;

            base.Stop();
        }

        /// <summary>
        /// The argument order must match the numbered placeholders in the translated format.
        /// Argument 1 is the level minus one, and argument 3 is only the extra damage: damage 20,
        /// modifier 1 and factor 1.5 give a base of 20.0 and a bonus of 10.0.
        /// </summary>
        private void UpdateTooltip()
        {
            m_tooltip = Helper.SafeFormat(
                NorseDemigods.Localization.TryTranslate("$ability_wolf_pet_status_tooltip"),                                    // Format
                Mathf.FloorToInt(m_character.GetSkillLevel(NorseDemigods.Instance.SkillDemigod)),                               // 0 demigod skill level
                Ability.WolfCreatureStatusEffect.m_character.GetLevel() - 1,                                                    // 1 pet level
                (Ability.WolfCreatureStatusEffect.Damage * Helper.GetSummonDamageModifier(Ability.Owner)).ToString("0.0"),     // 2 base damage
                (Ability.WolfCreatureStatusEffect.Damage * Helper.GetSummonDamageModifier(Ability.Owner) * (Ability.GetDamageFactor() - 1f)).ToString("0.0"),        // 3 bonus damage
                Ability.WolfCharacter.GetMaxHealth(),                                                                           // 4 health
                Ability.WolfTameable.IsHungry() ? NorseDemigods.Localization.TryTranslate("$menu_yes") : NorseDemigods.Localization.TryTranslate("$menu_no"), // 5 hungry?
                Ability.DataProperties.HitCount                                                                                 // 6 number of hits delivered
            );
        }
    }
}
