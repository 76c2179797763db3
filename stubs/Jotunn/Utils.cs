// Stand-in for Jotunn.Utils: the network compatibility attribute and the reflection helper.
using System;

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        NotEnforced,
        VersionCheckOnly,
        EveryoneMustHaveMod,
        ClientMustHaveMod,
        ServerMustHaveMod,
        NoNeedForSync,
        OnlySyncWhenInstalled
    }

    public enum VersionStrictness
    {
        None,
        Major,
        Minor,
        Patch
    }

    /// <summary>Declares which peers must run the plug-in and how closely their versions must match.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public partial class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }

        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }
    }

    public static partial class ReflectionHelper
    {
        /// <summary>True when the type is the base type or derives from it.</summary>
        public static bool IsSameOrSubclass(Type type, Type @base)
        {
            return type == @base || (type != null && @base != null && type.IsSubclassOf(@base));
        }
    }
}
