// Stand-in for BepInEx.Logging: a log source that prints each message to the console as one line.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
    }

    public partial class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            System.Console.WriteLine(Format(level, SourceName, data));
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);

        /// <summary>One console line: "[Level  :    Source] text", with line breaks of the text folded into " | ".</summary>
        public static string Format(LogLevel level, string source, object data)
        {
            string text = data?.ToString() ?? "null";
            text = text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", " | ");
            return string.Format("[{0,-7}:{1,10}] {2}", level, source, text);
        }
    }
}
