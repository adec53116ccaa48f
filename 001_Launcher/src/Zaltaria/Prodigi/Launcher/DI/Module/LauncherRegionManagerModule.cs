using Prism.Ioc;
using Zaltaria.Prodigi.ProdigiCommon.DI;

namespace Zaltaria.Prodigi.Launcher.DI.Module
{
    /// <summary>
    /// Registers the views that the launcher's regions navigate to, by their type names.
    /// </summary>
    public sealed class LauncherRegionManagerModule : IProdigiModule
    {
        public static void RegisterEssentialTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
        }

        public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
        }
    }
}
