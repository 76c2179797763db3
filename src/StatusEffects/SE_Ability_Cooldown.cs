/*
 * Shows an ability's cooldown as a timed status effect on its owner. One template per ability
 * class name is cached and handed to the owner's status effect manager, and the instance it
 * returns gets the icon, translated name and duration. Icon sprites are cached per texture, so
 * repeated cooldowns reuse them.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NorseDemigods.StatusEffects {
    public class SE_Ability_Cooldown : SE_Stats {
        private static readonly Dictionary<string, SE_Ability_Cooldown> Templates = new Dictionary<string, SE_Ability_Cooldown>();
        private static readonly Dictionary<Texture2D, Sprite> Icons = new Dictionary<Texture2D, Sprite>();

        public void SetName(DemigodAbility ability) {
            name = this.name = ability.ClassName + "Cooldown";
        }

        public static SE_Ability_Cooldown CreateAbilityCooldownStatusEffect(DemigodAbility ability) {
            // A cached template is rebuilt if it was never made or has been destroyed.
            if (!Templates.TryGetValue(ability.ClassName, out var template) || template == null) {
#pragma warning disable Publicizer001
                template = CreateInstance(typeof(SE_Ability_Cooldown)) as SE_Ability_Cooldown;
#pragma warning restore Publicizer001
                template.SetName(ability);
                Templates[ability.ClassName] = template;
            }

            // Only the instance returned by the manager is configured; when it returns null,
            // nothing is set and null is returned.
            var statusEffect = (SE_Ability_Cooldown) ability.Owner.GetSEMan().AddStatusEffect(template);
            if (statusEffect != null) {
                statusEffect.m_icon = GetIcon(ability.Icon);
                statusEffect.m_name = Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$ability_cooldown_tooltip"), ability.DisplayName);
                // The effect lasts the ability's cooldown in seconds.
                statusEffect.m_ttl = ability.Cooldown;
            }
            return statusEffect;
        }

        private static Sprite GetIcon(Texture2D texture) {
            // A destroyed cached sprite is recreated the same way.
            if (!Icons.TryGetValue(texture, out var icon) || icon == null) {
                icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                Icons[texture] = icon;
            }
            return icon;
        }
    }
}
