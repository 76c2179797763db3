/*
 * Turns the Demigods.yaml settings file into a list of DemigodDefaults. YamlConfigLoader does the
 * reading and fallback, and Create is passed to it as the validator. Create walks each definition
 * and maps every ID to a concrete class in this assembly by naming convention. It fills each
 * ability's or attribute's nested property class from string values and builds the object by
 * reflection. Any rule break throws, which makes the loader use the embedded defaults, and those
 * defaults pass through the same checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NorseDemigods
{
	internal static class DemigodDefinitions
	{
		/// <summary>
		/// When folder is null, the file is looked up beside this add-on's own assembly, and
		/// warnings go to the Jotunn logger.
		/// </summary>
		public static List<DemigodDefaults> Load(string folder)
		{
			return YamlConfigLoader.Load<Document, List<DemigodDefaults>>(Path.Combine(folder ?? Path.GetDirectoryName(typeof(DemigodDefinitions).Assembly.Location), "Demigods.yaml"), typeof(DemigodDefinitions).Assembly, "NorseDemigods.DefaultDemigods.yaml", Create, text => Jotunn.Logger.LogWarning(text));
		}

		private static List<DemigodDefaults> Create(Document document)
		{
			if (document == null || document.SchemaVersion != 1 || document.Demigods == null || document.Demigods.Count == 0)
				throw new FormatException("Expected schemaVersion: 1 and a nonempty demigods list.");
			var list = new List<DemigodDefaults>();
			// The comparison is ordinal, so IDs that differ only in case are both accepted as
			// unique.
			var ids = new HashSet<string>(StringComparer.Ordinal);
			foreach (var d in document.Demigods)
			{
				if (d == null || string.IsNullOrWhiteSpace(d.Id) || !ids.Add(d.Id)) throw new FormatException("Demigod IDs must be nonempty and unique.");
				string context = "Demigod " + d.Id;
				// The ID is resolved before the lists are checked, so an unknown demigod ID is
				// reported ahead of missing lists.
				var demigodType = ResolveType("Demigods", "Demigod", d.Id, typeof(Demigod));
				if (d.Abilities == null || d.Attributes == null) throw new FormatException(context + ": abilities and attributes lists are required (use [] for an empty list).");
				var abilities = new List<DemigodAbility>();
				// types rejects a second entry of the same ability class, while inputs tracks only
				// inputs from ONE to FOUR in enum order, so other inputs may repeat.
				var types = new HashSet<Type>();
				var inputs = new HashSet<DemigodAbility.AbilityType>();
				foreach (var a in d.Abilities)
				{
					if (a == null) throw new FormatException(context + ": null ability entry.");
					var type = ResolveType("Abilities", "Ability", a.Id, typeof(DemigodAbility));
					string abilityContext = context + ", ability " + a.Id;
					if (!types.Add(type)) throw new FormatException(abilityContext + ": duplicate ability type.");
					var input = (DemigodAbility.AbilityType)ParseEnum(typeof(DemigodAbility.AbilityType), a.Input, abilityContext + " input");
					if (input == DemigodAbility.AbilityType.NONE || input == DemigodAbility.AbilityType.TELEPORT) throw new FormatException(abilityContext + ": NONE and TELEPORT are reserved; teleport is configured separately.");
					if (input >= DemigodAbility.AbilityType.SLOT_1 && input <= DemigodAbility.AbilityType.SLOT_4 && !inputs.Add(input)) throw new FormatException(abilityContext + ": duplicate numbered input slot.");
					// A missing skills key stays null and is passed to the ability as is, while
					// each listed name must match a SkillType member exactly.
					Skills.SkillType[] skills = a.Skills == null ? null : a.Skills.Select(skill => (Skills.SkillType)ParseEnum(typeof(Skills.SkillType), skill, abilityContext + " skills")).ToArray();
					if (skills != null && skills.Length == 0) throw new FormatException(abilityContext + ": skills must not be empty; omit it to retain the default [None].");
					var props = CreateProperties(type, "AbilityProperty", a.Properties, abilityContext);
					// Each ability class needs a public constructor taking
					// AbilityParametersStruct, and if it has none the throw still triggers the
					// loader's fallback because the loader catches every exception.
					abilities.Add((DemigodAbility)Activator.CreateInstance(type, new DemigodAbility.AbilityParametersStruct(input, skills, props)));
				}
				var attributes = new List<DemigodAttribute>();
				var attributeTypes = new HashSet<Type>();
				foreach (var a in d.Attributes)
				{
					if (a == null) throw new FormatException(context + ": null attribute entry.");
					var type = ResolveType("Attributes", "Attribute", a.Id, typeof(DemigodAttribute));
					string attrContext = context + ", attribute " + a.Id;
					if (!attributeTypes.Add(type)) throw new FormatException(attrContext + ": duplicate attribute type.");
					var props = CreateProperties(type, "AttributeProperty", a.Properties, attrContext);
					// Attributes without a property class use their parameterless constructor, and
					// others get a constructor taking the filled property object.
					attributes.Add((DemigodAttribute)(props == null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, props)));
				}
				list.Add(new DemigodDefaults(d.Id, demigodType, abilities, attributes, d.Hidden));
			}
			return list;
		}

		/// <summary>
		/// For example, Abilities, Ability and id Smite look for
		/// NorseDemigods.Abilities.AbilitySmite, case-sensitively, and only concrete, non-nested
		/// subclasses of baseType are accepted.
		/// </summary>
		private static Type ResolveType(string category, string prefix, string id, Type baseType)
		{
			var type = typeof(DemigodDefinitions).Assembly.GetType("NorseDemigods." + category + "." + prefix + id, false, false);
			if (string.IsNullOrWhiteSpace(id) || type == null || type.IsAbstract || type.IsNested || !type.IsSubclassOf(baseType)) throw new FormatException("Unknown " + category + " ID: " + id);
			return type;
		}

		/// <summary>
		/// Returns null when no public nested type of that name exists, and in that case any
		/// supplied values are rejected.
		/// </summary>
		private static object CreateProperties(Type type, string nestedName, Dictionary<string, string> values, string context)
		{
			var props = type.GetNestedType(nestedName, BindingFlags.Public);
			if (props == null)
			{
				if (values != null && values.Count > 0) throw new FormatException(context + ": this type has no configurable properties.");
				return null;
			}
			object instance = Activator.CreateInstance(props);
			var fields = props.GetFields(BindingFlags.Public | BindingFlags.Instance);
			// The equal count plus the absence of unknown keys forces an exact match, so with
			// fields Element and Target, {Element, Target} passes while {Element} or {Element,
			// Target, Extra} fail.
			if (values == null || values.Count != fields.Length || values.Keys.Any(key => fields.All(field => field.Name != key))) throw new FormatException(context + ": properties must contain exactly: " + string.Join(", ", fields.Select(field => field.Name).ToArray()));
			foreach (var field in fields)
			{
				string value = values[field.Name];
				if (string.IsNullOrWhiteSpace(value)) throw new FormatException(context + ": empty property " + field.Name);
				// Only enum and string fields are supported, and an enum value naming no member
				// lists the allowed names.
				if (field.FieldType.IsEnum) field.SetValue(instance, ParseEnum(field.FieldType, value, context + " property " + field.Name));
				else if (field.FieldType == typeof(string)) field.SetValue(instance, value);
				else throw new FormatException(context + ": unsupported property type for " + field.Name);
			}
			return instance;
		}

		/// <summary>
		/// Names are checked ordinally first because Enum.Parse alone would also accept numeric
		/// strings or comma-separated names.
		/// </summary>
		private static object ParseEnum(Type type, string value, string context)
		{
			if (value == null || !Enum.GetNames(type).Contains(value, StringComparer.Ordinal)) throw new FormatException(context + ": expected one of " + string.Join(", ", Enum.GetNames(type)) + ".");
			return Enum.Parse(type, value, false);
		}

		/// <summary>
		/// These are the deserialization shapes, where camel-case naming maps a key such as
		/// schemaVersion to SchemaVersion.
		/// </summary>
		public sealed class Document { public int SchemaVersion { get; set; } public List<Definition> Demigods { get; set; } }
		public sealed class Definition { public string Id { get; set; } public bool Hidden { get; set; } public List<AbilityDefinition> Abilities { get; set; } public List<AttributeDefinition> Attributes { get; set; } }
		public class AttributeDefinition { public string Id { get; set; } public Dictionary<string, string> Properties { get; set; } }
		/// <summary>
		/// Ability entries reuse Id and Properties and add an input name and skill names.
		/// </summary>
		public sealed class AbilityDefinition : AttributeDefinition { public string Input { get; set; } public List<string> Skills { get; set; } }
	}
}
