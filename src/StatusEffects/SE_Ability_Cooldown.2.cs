/*
 * Creates a cooldown status effect for one ability. The effect is named after the ability's class
 * and registered on the owner's status effect manager. Only when that registration returns an
 * instance does it get the ability's icon, a localized tooltip name and a ttl equal to the
 * ability's cooldown.
 */
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_Ability_Cooldown : SE_Stats
    {
        public void SetName(DemigodAbility ability)
        {
            name = m_name = ability.ClassName + "Cooldown";
        }

        public static SE_Ability_Cooldown CreateAbilityCooldownStatusEffect(DemigodAbility ability)
        {
            var cooldown = (SE_Ability_Cooldown)ScriptableObject.CreateInstance(typeof(SE_Ability_Cooldown));

            cooldown.SetName(ability);
            cooldown = (SE_Ability_Cooldown)ability.Owner.GetSEMan().AddStatusEffect(cooldown, false);

            if (cooldown != null)
            {
                cooldown.m_icon = Sprite.Create(ability.Icon, new Rect(0.0f, 0.0f, ability.Icon.width, ability.Icon.height), Vector2.zero);
                cooldown.m_name = Helper.SafeFormat(Localization.TryTranslate("$ability_cooldown_tooltip"), ability.DisplayName);
                cooldown.m_ttl = ability.Cooldown;
            }

            return cooldown;
        }
    }
}
