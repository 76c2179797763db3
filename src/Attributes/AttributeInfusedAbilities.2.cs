/*
 * Declares an attribute type that adds nothing to its base: its config setup binds no entries, and
 * each constructor only forwards its arguments to the matching DemigodAttribute constructor.
 */
using BepInEx.Configuration;
using NorseDemigods.Demigods;
using NorseDemigods.Skills;
using System;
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

        public AttributeInfusedAbilities()
        {
        }

        public AttributeInfusedAbilities(object properties)
            : base(properties)
        {
        }

        public AttributeInfusedAbilities(Player owner, Demigod demigod, object properties)
            : base(owner, demigod, properties)
        {
        }
    }
}
