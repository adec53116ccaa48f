using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Prism.Events;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.ProdigiCommon.Events.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Models;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Systems
{
    /// <summary>
    /// The machine's description for the support reports (read from /proc and /etc/os-release here) and the crash
    /// reports of the Application event log (under Mono the local event log of MONO_EVENTLOG_TYPE=local:&lt;folder&gt;).
    /// </summary>
    public sealed partial class OperatingSystemInformationController
    {
        private const string ApplicationLog = "Application";

        private readonly EventLog? _applicationEventLog;

        /// <summary>With an event aggregator, each new entry of the Application event log publishes <see cref="EntryWrittenEvent"/>.</summary>
        public OperatingSystemInformationController(IEventAggregator? eventAggregator = null)
        {
            if (eventAggregator != null)
            {
                _applicationEventLog = new EventLog(ApplicationLog);
                _applicationEventLog.EntryWritten += (_, _) => eventAggregator.GetEvent<EntryWrittenEvent>().Publish();
                _applicationEventLog.EnableRaisingEvents = true;
                // Mono's finalizer of a listening EventLog touches its already finalized file watcher and ends the
                // process at exit; the log lives as long as the program anyway.
                GC.SuppressFinalize(_applicationEventLog);
            }
        }

        public OSInfo GetOperatingSystemInfo() => new()
        {
            Name = ReadFile("/etc/os-release")?.Split('\n').Where(line => line.StartsWith("PRETTY_NAME=")).Select(line => line.Substring(12).Trim('"')).FirstOrDefault()
                ?? Environment.OSVersion.Platform.ToString(),
            Version = Environment.OSVersion.Version.ToString(),
            Architecture = RuntimeInformation.OSArchitecture.ToString()
        };

        public CPUInfo GetCPUInfo() => new()
        {
            Name = ReadProcValue("/proc/cpuinfo", "model name") ?? $"{RuntimeInformation.ProcessArchitecture} processor",
            LogicalProcessors = Environment.ProcessorCount
        };

        public RAMInfo GetRAMInfo() => new()
        {
            TotalBytes = ReadMemInfoBytes("MemTotal"),
            AvailableBytes = ReadMemInfoBytes("MemAvailable")
        };

        public IEnumerable<CrashLog> GetCrashLogs()
        {
            using var eventLog = new EventLog(ApplicationLog);
            return eventLog.Entries.Cast<EventLogEntry>()
                .Where(entry => entry.EntryType == EventLogEntryType.Error)
                .Select(entry => new CrashLog { ApplicationName = entry.Source, Message = entry.Message, TimeGenerated = entry.TimeGenerated })
                .ToList();
        }

        /// <summary>The value of the first "key: value" line of a /proc file; null when there is none.</summary>
        private static string? ReadProcValue(string path, string key) =>
            ReadFile(path)?.Split('\n').Select(line => line.Split(new[] { ':' }, 2))
                .Where(parts => parts.Length == 2 && parts[0].Trim() == key).Select(parts => parts[1].Trim()).FirstOrDefault();

        /// <summary>A /proc/meminfo value ("MemTotal: 24643224 kB") in bytes; 0 when unknown.</summary>
        private static long ReadMemInfoBytes(string key) =>
            long.TryParse(ReadProcValue("/proc/meminfo", key)?.Split(' ')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out long kilobytes) ? kilobytes * 1024 : 0;
    }
}
