using System.Threading.Tasks;

namespace Zaltaria.Prodigi.Launcher.Service.Interfaces
{
    /// <summary>
    /// Records the crash logs of the event log (listening for new entries from its creation), archives them with the
    /// program's logs and mails them to support.
    /// </summary>
    public interface ICrashLogsService
    {
        Task<bool> CheckForCrashLogs();

        Task<bool> SendCrashLogsEmailAsync();

        Task<string> GetSystemReportAsync();

        Task ArchiveCrashLogsAsync();

        void CopyApplicationLogFile(string logFileName, string destinationPath);
    }
}
