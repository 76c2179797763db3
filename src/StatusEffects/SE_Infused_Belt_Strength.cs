/*
 * Stat status effect for the infused strength belt. It raises the carry limit by a configured
 * amount and trims the player's demigod energy when it ends. The name, tooltip, icon and centered
 * equip message are set once in the constructor, so the tooltip shows the config values read at
 * that moment. Stop and OnDestroy both call CapEnergy on the player's demigod status effect when
 * one is found.
 */
using Jotunn.Managers;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_Infused_Belt_Strength : SE_Stats
    {
        public SE_Infused_Belt_Strength()
        {
            name = "SE_Infused_Belt_Strength";
            m_name = LocalizationManager.Instance.TryTranslate("$item_infusedbeltstrength");
            m_tooltip = Helper.SafeFormat(LocalizationManager.Instance.TryTranslate("$item_infusedbeltstrength_tooltip"), Configs.InfusedMegingjordIncreasedMaxWeight.Value, Configs.InfusedMegingjordIncreasedEnergy.Value);
            m_icon = Sprite.Create(Resources.IconInfusedMegingjord, new Rect(0, 0, Resources.IconInfusedMegingjord.width, Resources.IconInfusedMegingjord.height), Vector2.zero);
            m_startMessageType = MessageHud.MessageType.Center;
            m_startMessage = LocalizationManager.Instance.TryTranslate("$item_infusedbeltstrength_equip_message");
        }

        public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
        {
            // The bonus is added before the base call, so any base-class changes apply to the
            // already raised limit.
            limit += Configs.InfusedMegingjordIncreasedMaxWeight.Value;

            base.ModifyMaxCarryWeight(baseLimit, ref limit);
        }

        public override void Stop()
        {
            CapPlayerEnergy();

            base.Stop();
        }

        public override void OnDestroy()
        {
            CapPlayerEnergy();

            base.OnDestroy();
        }

        private void CapPlayerEnergy()
        {
            // For a character that is not a Player, m_character as Player gives null.
            if (Helper.TryGetDemigodStatusEffect(m_character as Player, out SE_Demigod demigodStatusEffect))
            {
                demigodStatusEffect.CapEnergy();
            }
        }
    }
}
