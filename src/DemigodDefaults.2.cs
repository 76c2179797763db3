/*
 * Describes one demigod kind's starting setup: its name, runtime Type, starting abilities and
 * attributes, and a hidden flag. The constructor stores the two lists by reference, so later edits
 * to them remain visible here.
 */
using System;
using System.Collections.Generic;

namespace NorseDemigods {
    public class DemigodDefaults {
        public string Name { get; set; }
        public Type Type { get; set; }
        public List<DemigodAbility> DefaultAbilities { get; set; }
        public List<DemigodAttribute> DefaultAttributes { get; set; }
        public bool Hidden { get; set; }

        public DemigodDefaults(string name, Type type, List<DemigodAbility> defaultAbilities, List<DemigodAttribute> defaultAttributes, bool hidden = false) {
            Name = name;
            Type = type;
            DefaultAbilities = defaultAbilities;
            DefaultAttributes = defaultAttributes;
            Hidden = hidden;
        }
    }

}
