// Stand-in for Jotunn.Extensions: type skeleton; members are added per caller in src/.

namespace Jotunn.Extensions
{
    public static partial class GameObjectExtensions { }
}
