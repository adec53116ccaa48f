using System.Threading.Tasks;

namespace Zaltaria.Prodigi.Launcher.Service.Interfaces
{
    /// <summary>
    /// The "save support information" action: a system report and the program's logs, zipped onto the desktop.
    /// </summary>
    public interface ISettingsExportService
    {
        Task<bool> SaveSupportInformationsToDesktopAsync();

        Task<string> GetSystemInfoAsync();
    }
}
