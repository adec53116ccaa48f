using System;

namespace Zaltaria.Prodigi.Common.Models.Persistances
{
    /// <summary>A stored setting: its key and its value as text.</summary>
    public class Setting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A crash report of the operating system's event log, recorded once.</summary>
    public class CrashLog
    {
        public int Id { get; set; }
        public string ApplicationName { get; set; }
        public string? Message { get; set; }
        public DateTime TimeGenerated { get; set; }
    }

    /// <summary>A component library and its version (variant "tts" or "ocr").</summary>
    public class InstalledDLL
    {
        public int Id { get; set; }
        public string Variant { get; set; }
        public string? VersionString { get; set; }
    }

    /// <summary>A voice of the text-to-speech engine and its version.</summary>
    public class InstalledTtsVoice
    {
        public int Id { get; set; }
        public string Variant { get; set; }
        public string? VersionString { get; set; }
    }
}
