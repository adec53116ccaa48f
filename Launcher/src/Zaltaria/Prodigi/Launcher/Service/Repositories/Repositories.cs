using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.ProdigiCommon.Data;

// EF Core's asynchronous calls fail under Mono (ValueTask types of two assemblies), so the queries
// run synchronously: each call has ended when its task is returned, so crash-log checks started by
// several event log entries at once cannot record the same log twice.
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

    internal static class Database
    {
        /// <summary>Runs the query on a context of its own.</summary>
        public static T Query<T>(System.Func<DataContext, T> query)
        {
            using var dataContext = new DataContext();
            return query(dataContext);
        }
    }

    public sealed class CrashLogsRepository : ICrashLogsRepository
    {
        public Task<bool> CrashLogExistsAsync(CrashLog crashLog) => Task.FromResult(Database.Query(dataContext =>
            dataContext.CrashLogs.Any(c => c.ApplicationName == crashLog.ApplicationName
                && c.TimeGenerated == crashLog.TimeGenerated && c.Message == crashLog.Message)));

        public Task<bool> AddCrashLogAsync(CrashLog crashLog) => Task.FromResult(Database.Query(dataContext =>
        {
            dataContext.CrashLogs.Add(new CrashLog { ApplicationName = crashLog.ApplicationName, Message = crashLog.Message, TimeGenerated = crashLog.TimeGenerated });
            return dataContext.SaveChanges() > 0;
        }));
    }

    public sealed class DLLRepository : IDLLRepository
    {
        public Task<List<InstalledDLL>> GetInstalledDLLsAsync() => Task.FromResult(Database.Query(dataContext =>
            dataContext.InstalledDLLs.AsNoTracking().ToList()));
    }

    public sealed class TtsSettingsRepository : ITtsSettingsRepository
    {
        public IEnumerable<InstalledTtsVoice> GetInstalledTtsVoices() => Database.Query(dataContext => dataContext.InstalledTtsVoices.AsNoTracking().ToList());
    }
}
