// Stand-in for Jotunn.Utils: type skeleton; members are added per caller in src/.

namespace Jotunn.Utils
{
    public partial class NetworkCompatibilityAttribute : System.Attribute { }
    public enum CompatibilityLevel { None }
    public enum VersionStrictness { None }
    public static partial class ReflectionHelper { }
}
