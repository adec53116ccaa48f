/*
 * Registers the Windows classes for the operating-system controller, settings, information and
 * sound-player interfaces as container singletons, so each resolve of one of these interfaces
 * yields the same instance.
 */
using Prism.Ioc;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Systems;
using Zaltaria.Prodigi.Common.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;

namespace Zaltaria.Prodigi.ProdigiCommon.DI.Module
{
    /// <summary>
    /// Registers the Windows-side wrappers of Prodigi.Common.Windows.
    /// </summary>
    public sealed class ProdigiCommonWindowsModule : IProdigiModule
    {
        /// <summary>
        /// Each line maps one interface to its Windows class. These are all the registrations this
        /// module makes, because RegisterTypes registers nothing.
        /// </summary>
        public static void RegisterEssentialTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            containerRegistry.RegisterSingleton<IOperatingSystemControllers, OperatingSystemControllers>();
            containerRegistry.RegisterSingleton<ISoundPlayer, SoundPlayer>();
            containerRegistry.RegisterSingleton<IOperatingSystemSettingsController, OperatingSystemSettingsController>();
            containerRegistry.RegisterSingleton<IOperatingSystemInformationController, OperatingSystemInformationController>();
        }

        public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
        }
    }
}
