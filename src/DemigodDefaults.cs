/*
 * Holds one demigod definition: its name, the component type to add, the template abilities and
 * attributes that are rebuilt for each demigod, and a flag marking it hidden.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace NorseDemigods
{
    public class DemigodDefaults
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        /// <summary>
        /// Null means none; the Give methods check for null before they read these lists.
        /// </summary>
        public List<DemigodAbility> DefaultAbilities { get; set; } = null;
        public List<DemigodAttribute> DefaultAttributes { get; set; } = null;
        public bool Hidden { get; set; }

        public DemigodDefaults(string name, Type type, List<DemigodAbility> defaultAbilities, List<DemigodAttribute> defaultAttributes, bool hidden = false)
        {
            Name = name;
            Type = type;
            DefaultAbilities = defaultAbilities;
            DefaultAttributes = defaultAttributes;
            Hidden = hidden;
        }
    }
}
