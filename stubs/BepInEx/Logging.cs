// Stand-in for BepInEx.Logging: type skeleton; members are added per caller in src/.

namespace BepInEx.Logging
{
    public partial class ManualLogSource { }
    public enum LogLevel { None }
}
