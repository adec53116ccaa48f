// The program's events. A CrossApplicationEvent can be shared with the other applications through
// the event bus under its id (the type name unless it gives another); the payload's value is JSON.
using Prism.Events;

namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    public sealed class CultureInfoChanged : CrossApplicationEvent { }
    public sealed class LocatorThemeChanged : CrossApplicationEvent { }
    /// <summary>Payload: bool, the banner is visible.</summary>
    public sealed class ButtonBannerVisibilityChanged : CrossApplicationEvent { }
    public sealed class SpeechModeChangedEvent : CrossApplicationEvent { }
    public sealed class SoundChangedEvent : CrossApplicationEvent { }
    public sealed class SpeechRateChangedEvent : CrossApplicationEvent { }
    /// <summary>The launcher is closing; the other applications close too.</summary>
    public sealed class LauncherShutdownEvent : CrossApplicationEvent { }
    /// <summary>New crash logs were found (true when the check came from a new event log entry).</summary>
    public sealed class CrashLogsDialogEvent : PubSubEvent<bool> { }
}

namespace Zaltaria.Prodigi.ProdigiCommon.Events.Systems
{
    /// <summary>A new entry was written to the operating system's event log.</summary>
    public sealed class EntryWrittenEvent : PubSubEvent { }
}

namespace Zaltaria.Prodigi.ProdigiCommon.Events.Foreground
{
    public sealed class CameraForegroundEvent : CrossApplicationEvent { }
}

namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications
{
    public sealed class ForceReconnectionEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133426613);
    }

    /// <summary>Outcome of the launcher's authorization; payload: bool (PublishCrossApplicationEvent).</summary>
    public sealed class IsLauncherAuthorizedEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133426602);
    }

    public sealed class RefreshFilesCarouselEvent : CrossApplicationEvent { }
    /// <summary>The text-to-speech engine failed; payload: the error text.</summary>
    public sealed class TtsEngineErrorEvent : CrossApplicationEvent { }
}

namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings
{
    public sealed class ColorThemeChanged : CrossApplicationEvent { }
    public sealed class InterfaceModeChanged : CrossApplicationEvent { }
    public sealed class FactoryResetEvent : CrossApplicationEvent { }
}

namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Foreground
{
    public sealed class ApplicationIsLaunchedEvent : CrossApplicationEvent { }
}

namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr
{
    public sealed class RanOcrAsynchronouslyEvent : CrossApplicationEvent { }

    public sealed class RunOcrAsynchronouslyEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133427733);
    }

    public sealed class ClearOrcQueueEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133427829);
    }

    public sealed class ExcludeFromWorkspaceWatcherEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133427822);
    }
}
