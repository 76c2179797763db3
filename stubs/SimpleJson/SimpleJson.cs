// Stand-in for SimpleJson (bundled with the game): type skeleton; members are added per caller in src/.

namespace SimpleJson
{
    public static partial class SimpleJson { }
}
