// Stand-in for the mod loader's Logger: prints messages at or above each tag's level.
using System;
using System.Collections.Generic;
using Celeste.Mod.Host;

namespace Celeste.Mod
{
    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger
    {
        private static readonly Dictionary<string, LogLevel> levels = new Dictionary<string, LogLevel>();

        public static void SetLogLevel(string tag, LogLevel level) => levels[tag] = level;
        public static LogLevel GetLogLevel(string tag) => levels.TryGetValue(tag, out LogLevel l) ? l : LogLevel.Verbose;

        public static void Log(LogLevel level, string tag, string message)
        {
            if (level >= GetLogLevel(tag)) HostLog.Print("log", level + " " + tag + ": " + message);
        }

        public static void Log(string tag, string message) => Log(LogLevel.Verbose, tag, message);
        public static void Info(string tag, string message) => Log(LogLevel.Info, tag, message);
        public static void LogDetailed(Exception e, string tag = null) => Log(LogLevel.Error, tag ?? "host", e.ToString());
    }
}
