/*
 * Registers Prodigi.Common's shared services with the Prism container in the essential phase at
 * start; the later phase registers nothing here.
 */
using Prism.Ioc;
using Zaltaria.Prodigi.Common.Wrappers.Storage;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;

namespace Zaltaria.Prodigi.ProdigiCommon.DI.Module
{
    /// <summary>
    /// Registers the shared services of Prodigi.Common.
    /// </summary>
    public sealed class ProdigiCommonModule : IProdigiModule
    {
        public static void RegisterEssentialTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            // Each registration is a singleton, so every resolve returns the same instance for the
            // life of the container.
            containerRegistry.RegisterSingleton<ILocalApplicationData, LocalApplicationData>();
            containerRegistry.RegisterSingleton<ISettingsHelper, SettingsHelper>();
            containerRegistry.RegisterSingleton<IProdigiHotKeyService, ProdigiHotKeyService>();
            // Registered under its own concrete type, so WindowsBaseMainWindow's IsRegistered
            // check finds it and shares this instance instead of creating its own.
            containerRegistry.RegisterSingleton<ProdigiFocusDispatcher>();
        }

        public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
        }
    }
}
