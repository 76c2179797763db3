/*
 * Holds a demigod's saved properties and dynamic attributes, both keyed by class type, and Setup
 * must run after loading to reattach the restored attributes.
 */
using System;
using System.Collections.Generic;

namespace NorseDemigods
{
	[Serializable]
	public class DemigodDataProperty
	{		
	}
	
	[Serializable]
	public class DemigodSaveData
	{
		public const ushort DataVersion = 1;

		public Dictionary<Type, DemigodDataProperty> Properties { get; set; }
		
		public Dictionary<Type, DemigodAttribute> DynamicAttributes { get; set; }
		
		public void Setup(Demigod demigod)
		{
			if (Properties == null)
			{
				Properties = new Dictionary<Type, DemigodDataProperty>();
			}
			
			if (DynamicAttributes == null)
			{
				DynamicAttributes = new Dictionary<Type, DemigodAttribute>();
				// A newly created dictionary has nothing to reattach.
				return;
			}

			foreach (var attribute in DynamicAttributes.Values)
			{
				// Owner and Demigod are set before SetupDemigodEntity is called on each attribute.
				attribute.Owner = demigod.Owner;
				attribute.Demigod = demigod;
				
				Helper.SetupDemigodEntity(attribute);
			}
		}
	}
}
