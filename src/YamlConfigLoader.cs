/*
 * Deserializes a YAML file from disk and passes the result to a caller-supplied validator, falling
 * back to an embedded resource when reading, parsing or validation fails.
 */
using System;
using System.IO;
using System.Reflection;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace NorseDemigods
{
	internal static class YamlConfigLoader
	{
		public static TResult Load<TDefinition, TResult>(string path, Assembly assembly, string resourceName, Func<TDefinition, TResult> validateAndCreate, Action<string> logWarning)
		{
			// A repeated key is an error instead of silently overwriting an earlier value.
			var deserializer = new DeserializerBuilder().WithNamingConvention(CamelCaseNamingConvention.Instance).WithDuplicateKeyChecking().Build();
			// Any exception here, including a missing file, is only logged, but errors from the
			// embedded fallback below are not caught.
			try { return validateAndCreate(deserializer.Deserialize<TDefinition>(File.ReadAllText(path))); }
			catch (Exception error) { logWarning(string.Format("Could not load '{0}': {1} Using shipped defaults; the file has not been changed.", path, error.Message)); }
			using (var stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null) throw new InvalidOperationException("Missing embedded YAML defaults: " + resourceName);
				using (var reader = new StreamReader(stream)) return validateAndCreate(deserializer.Deserialize<TDefinition>(reader));
			}
		}
	}
}
