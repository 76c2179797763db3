/*
 * Keeps a demigod's saved state in two maps keyed by runtime Type. Setup replaces either map with
 * an empty one if it is null, and otherwise links each stored attribute to the given demigod and
 * its owner.
 */
using System;
using System.Collections.Generic;

namespace NorseDemigods {
    [Serializable]
    public class DemigodDataProperty {
        // Base class for dynamic data properties
    }

    [Serializable]
    public class DemigodSaveData
    {
        public const ushort DataVersion = 1;

        public Dictionary<System.Type, DemigodDataProperty> Properties { get; set; }

        public Dictionary<System.Type, DemigodAttribute> DynamicAttributes { get; set; }

        public void Setup(Demigod demigod)
        {
            if (Properties == null) Properties = new Dictionary<System.Type, DemigodDataProperty>();

            // A new map is empty, so only an existing map has attributes to link.
            if (DynamicAttributes == null) {
                DynamicAttributes = new Dictionary<Type, DemigodAttribute>();
            }
            else {
                foreach (DemigodAttribute attr in DynamicAttributes.Values) {
                    // Iterate over attributes and setup default values
                    attr.Owner = demigod.Owner;
                    attr.Demigod = demigod;
                    // Owner and Demigod are assigned first, so the helper receives an already
                    // linked attribute.
                    Helper.SetupDemigodEntity(attr);
                }
            }
        }
    }
}
