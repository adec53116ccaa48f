namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces
{
    /// <summary>
    /// Handed to the main window's view model; the launcher's start uses no member of it.
    /// </summary>
    public interface ISettingsHelper
    {
    }

    /// <summary>
    /// Whether the program's hot keys (key presses handled by the main window) may run now.
    /// </summary>
    public interface IProdigiHotKeyService
    {
        bool IsHotKeyExecutionAllowed { get; set; }
    }
}
