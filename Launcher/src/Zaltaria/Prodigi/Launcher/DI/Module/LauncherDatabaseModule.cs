/*
 * Registers with the Prism container, in the essential step, a factory that builds a new
 * DataContext on each resolve, plus three repository singletons. The full step registers nothing.
 */
using Prism.Ioc;
using Zaltaria.Prodigi.Launcher.Service.Repositories;
using Zaltaria.Prodigi.ProdigiCommon.DI;
using Zaltaria.Prodigi.ProdigiCommon.Data;

namespace Zaltaria.Prodigi.Launcher.DI.Module
{
    /// <summary>Registers the database context (a new one on each resolve) and the repositories over it.</summary>
    public sealed class LauncherDatabaseModule : IProdigiModule
    {
        public static void RegisterEssentialTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            // A plain Register with a factory runs the lambda on every resolve, so no two callers
            // get the same context, and one that a caller disposes is never handed to another.
            containerRegistry.Register<DataContext>(() => new DataContext());
            containerRegistry.RegisterSingleton<ICrashLogsRepository, CrashLogsRepository>();
            containerRegistry.RegisterSingleton<IDLLRepository, DLLRepository>();
            containerRegistry.RegisterSingleton<ITtsSettingsRepository, TtsSettingsRepository>();
        }

        public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
        }
    }
}
