// Stand-in for Jotunn.Extensions: the namespace the plug-in imports; it calls none of its extension methods.

namespace Jotunn.Extensions
{
    public static partial class GameObjectExtensions { }
}
