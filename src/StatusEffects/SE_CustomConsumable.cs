/*
 * Status effect for a custom consumable that grants or levels a demigod attribute named in its
 * data. Setup must be called first. It resolves the name to a DemigodAttribute subclass by
 * reflection, keeps an instance for its type and config name, and sets a centered start message
 * when a translation exists. On update the effect raises the level of the player's existing
 * attribute or adds the attribute at level 1, spawns the configured visual effect, and then forces
 * itself to expire.
 */
using NorseDemigods.Attributes;
using System;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_CustomConsumable : StatusEffect
    {
        public CustomConsumable.CustomData CustomData { get; private set; }
        public DemigodAttribute AttributeToGiveOrLevel { get; private set; }

        public SE_CustomConsumable()
        {
            name = "SE_CustomConsumable";
        }

        public void Setup(CustomConsumable.CustomData customData)
        {
            CustomData = customData;

            if (string.IsNullOrEmpty(customData.AttributeToGive) == false)
            {
                // The name is looked up only inside the NorseDemigods.Attributes namespace.
                // Without an assembly name, Type.GetType searches the calling assembly and
                // mscorlib, and it returns null when nothing matches.
                Type attributeToGive = Type.GetType($"NorseDemigods.Attributes.{customData.AttributeToGive}");

                // A type that is missing or not derived from DemigodAttribute leaves
                // AttributeToGiveOrLevel null, and the update then grants nothing.
                if (attributeToGive != null && attributeToGive.IsSubclassOf(typeof(DemigodAttribute)))
                {
                    AttributeToGiveOrLevel = (DemigodAttribute)Activator.CreateInstance(attributeToGive);

                    // The instance serves only as a template: its type drives the lookup and its
                    // ConfigName the message key, e.g. ConfigName foo gives
                    // "$attribute_foo_consumption_message".
                    string attributeConsumedMessage = NorseDemigods.Localization.TryTranslate($"$attribute_{AttributeToGiveOrLevel.ConfigName}_consumption_message");

                    if (string.IsNullOrEmpty(attributeConsumedMessage) == false)
                    {
                        m_startMessage = attributeConsumedMessage;
                        m_startMessageType = MessageHud.MessageType.Center;
                    }
                }
            }
        }

        public override void UpdateStatusEffect(float dt)
        {
            // Nothing is granted to non-players, to players without a demigod, or when Setup found
            // no attribute, but the effect still expires below.
            if (m_character is Player player && Helper.TryGetDemigod(player, out Demigod demigod) && AttributeToGiveOrLevel != null)
            {
                if (Helper.TryGetDemigodAttribute(player, AttributeToGiveOrLevel.GetType(), out DemigodAttribute dynamicAttribute))
                {
                    // Levelable is checked before upgradable; an existing attribute that is
                    // neither gets no level and no effects.
                    if (dynamicAttribute is ILevelableAttribute levelableAttribute)
                    {
                        levelableAttribute.AttributeLevel++;

                        SpawnEffects();
                    }
                    else if (dynamicAttribute is IUpgradableAttribute upgradableAttribute)
                    {
                        upgradableAttribute.AttributeLevel++;

                        SpawnEffects();
                    }
                }
                else
                {
                    // Effects spawn only when adding succeeds, and a newly added levelable or
                    // upgradable attribute starts at level 1.
                    if (demigod.AddDynamicAttribute(AttributeToGiveOrLevel.GetType(), out DemigodAttribute demigodPreviouslyAddedAttribute))
                    {
                        if (demigodPreviouslyAddedAttribute is ILevelableAttribute levelableAttribute)
                        {
                            levelableAttribute.AttributeLevel = 1;
                        }
                        else if (demigodPreviouslyAddedAttribute is IUpgradableAttribute upgradableAttribute)
                        {
                            upgradableAttribute.AttributeLevel = 1;
                        }

                        SpawnEffects();
                    }
                }
            }

            // Setting elapsed time (2) past the time-to-live (1) ends the effect after this
            // update, so the grant is not repeated every frame.
            m_ttl = 1f;
            m_time = 2f;

            base.UpdateStatusEffect(dt);
        }

        private void SpawnEffects()
        {
            // The prefab is looked up by name in ZNetScene; an empty name or an unknown prefab
            // spawns nothing.
            if (string.IsNullOrEmpty(CustomData.VisualEffectPrefab) == false)
            {
                GameObject visualEffectPrefab = ZNetScene.instance.GetPrefab(CustomData.VisualEffectPrefab);

                if (visualEffectPrefab)
                {
                    Helper.SpawnGameObject(visualEffectPrefab, m_character.transform.position, Quaternion.identity);
                }
            }
        }
    }
}
