// Stand-in for Jotunn (the modding library): its GUID and its logger, which prints each message to the console as one line.
using BepInEx.Logging;

namespace Jotunn
{
    public static partial class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
        public const string ModName = "Jotunn";
        public const string Version = "2.20.0";
    }

    public static partial class Logger
    {
        private static readonly ManualLogSource Source = new ManualLogSource("Jotunn");

        public static void LogFatal(object data) => Source.LogFatal(data);
        public static void LogError(object data) => Source.LogError(data);
        public static void LogWarning(object data) => Source.LogWarning(data);
        public static void LogMessage(object data) => Source.LogMessage(data);
        public static void LogInfo(object data) => Source.LogInfo(data);
        public static void LogDebug(object data) => Source.LogDebug(data);
    }
}
