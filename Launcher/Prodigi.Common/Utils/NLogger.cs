using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils
{
    /// <summary>
    /// The program's log: a file per application under %LOCALAPPDATA%\Prodigi\Logs and, when a port
    /// is set, the same lines sent to a UDP listener on this machine.
    /// </summary>
    public static class NLogger
    {
        /// <summary>
        /// Port of the local UDP log listener; empty means no UDP target.
        /// </summary>
        public static string UDP_PORT { get; set; } = string.Empty;

        private static Logger? _logger;

        private static Logger Log => _logger ??= Configure();

        /// <summary>
        /// The log file's name without extension: "ProdigiOnline" and the entry assembly's name, the application's
        /// setting scope (SettingScope), under which the support reports look for it.
        /// </summary>
        public static string LogName => "ProdigiOnline" + (System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty);

        public static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prodigi", "Logs");

        private static Logger Configure()
        {
            var config = new LoggingConfiguration();
            const string layout = "${longdate}|${level:uppercase=true}|${event-properties:category}|${message}${onexception:|${exception:format=tostring}}";
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(LogFolder, LogName + ".log"),
                ArchiveFileName = Path.Combine(LogFolder, LogName + ".{#}.log"),
                ArchiveAboveSize = 5 * 1024 * 1024,
                MaxArchiveFiles = 5,
                Layout = layout
            };
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, file);
            if (!string.IsNullOrEmpty(UDP_PORT))
            {
                config.AddRule(LogLevel.Trace, LogLevel.Fatal, new NetworkTarget("udp") { Address = $"udp://127.0.0.1:{UDP_PORT}", Layout = layout });
            }
            LogManager.Configuration = config;
            return LogManager.GetLogger(LogName);
        }

        private static void Write(LogLevel level, string msg, Exception? ex, string? category, int line)
        {
            var entry = LogEventInfo.Create(level, LogName, ex, null, line > 0 ? $"{msg} (line {line})" : msg);
            entry.Properties["category"] = category ?? string.Empty;
            Log.Log(entry);
        }

        public static void Trace(string msg, string? category = null, int line = 0) => Write(LogLevel.Trace, msg, null, category, line);

        public static void Debug(string msg, string? category = null, int line = 0) => Write(LogLevel.Debug, msg, null, category, line);

        public static void Info(string msg, string? category = null, int line = 0) => Write(LogLevel.Info, msg, null, category, line);

        public static void Warn(string msg, Exception? ex = null, string? category = null, int line = 0) => Write(LogLevel.Warn, msg, ex, category, line);

        public static void Error(string msg, Exception? ex = null, string? category = null, int line = 0) => Write(LogLevel.Error, msg, ex, category, line);
    }

    /// <summary>
    /// Categories written with each log line.
    /// </summary>
    public static class ApplicationLogCategories
    {
        public const string Service = "Service";
        public const string View = "View";
    }
}
