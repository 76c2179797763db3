/*
 * Defines a demigod trait with no settings or behaviour of its own, relying entirely on the base
 * class.
 */
using System;
using BepInEx.Configuration;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    [Serializable]
    public class AttributeInfusedAbilities : DemigodAttribute
    {
        /// <summary>
        /// Binds no configuration entries.
        /// </summary>
        private static void SetupConfigs(ConfigFile config, string category)
        {
        }
        
        public AttributeInfusedAbilities() : base()
        {
        }

        public AttributeInfusedAbilities(object properties) : base(properties)
        {
        }

        public AttributeInfusedAbilities(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties)
        {
        }
    }
}
