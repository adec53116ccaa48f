using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.ProdigiCommon.Data;

namespace Zaltaria.Prodigi.Launcher.Service.Repositories
{
    /// <summary>The crash logs already recorded.</summary>
    public interface ICrashLogsRepository
    {
        /// <summary>True when a log of the same application, time and message was recorded.</summary>
        Task<bool> CrashLogExistsAsync(CrashLog crashLog);

        Task<bool> AddCrashLogAsync(CrashLog crashLog);
    }

    public interface IDLLRepository
    {
        Task<List<InstalledDLL>> GetInstalledDLLsAsync();
    }

    public interface ITtsSettingsRepository
    {
        IEnumerable<InstalledTtsVoice> GetInstalledTtsVoices();
    }

    public sealed class CrashLogsRepository : ICrashLogsRepository
    {
        public async Task<bool> CrashLogExistsAsync(CrashLog crashLog)
        {
            using var dataContext = new DataContext();
            return await dataContext.CrashLogs.AnyAsync(c => c.ApplicationName == crashLog.ApplicationName
                && c.TimeGenerated == crashLog.TimeGenerated && c.Message == crashLog.Message);
        }

        public async Task<bool> AddCrashLogAsync(CrashLog crashLog)
        {
            using var dataContext = new DataContext();
            dataContext.CrashLogs.Add(new CrashLog { ApplicationName = crashLog.ApplicationName, Message = crashLog.Message, TimeGenerated = crashLog.TimeGenerated });
            return await dataContext.SaveChangesAsync() > 0;
        }
    }

    public sealed class DLLRepository : IDLLRepository
    {
        public async Task<List<InstalledDLL>> GetInstalledDLLsAsync()
        {
            using var dataContext = new DataContext();
            return await dataContext.InstalledDLLs.AsNoTracking().ToListAsync();
        }
    }

    public sealed class TtsSettingsRepository : ITtsSettingsRepository
    {
        public IEnumerable<InstalledTtsVoice> GetInstalledTtsVoices()
        {
            using var dataContext = new DataContext();
            return dataContext.InstalledTtsVoices.AsNoTracking().ToList();
        }
    }
}
