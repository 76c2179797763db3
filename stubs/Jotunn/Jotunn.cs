// Stand-in for Jotunn (the modding library): type skeleton; members are added per caller in src/.

namespace Jotunn
{
    public static partial class Main { }
    public static partial class Logger { }
}
