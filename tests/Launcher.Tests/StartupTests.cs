/*
 * Tests that a headless start builds the main window with its view model, and that the
 * second-phase module registrations resolve each launcher service to its expected concrete type. A
 * separate test checks that another process carrying this program's file name is detected. Both
 * tests set process-wide state (the headless flag, the container locator, Application.Current),
 * which is why their collection turns off parallel runs.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Avalonia;
using Avalonia.Headless;
using Prism.Ioc;
using Prodigi.Grpc.Service.DI;
using Xunit;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.DI.Module;
using Zaltaria.Prodigi.Launcher.Mappers;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Windows;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels;
using Zaltaria.Prodigi.Launcher.Windows.Views;
using Zaltaria.Prodigi.ProdigiCommon;
using Zaltaria.Prodigi.ProdigiCommon.DI.Module;

[CollectionDefinition(nameof(StartupCollection), DisableParallelization = true)]
public sealed class StartupCollection
{
}

[Collection(nameof(StartupCollection))]
public sealed class StartupTests
{
    [Fact]
    public void TheApplicationComposesTheMainWindowAndEveryFirstCommitClass()
    {
        // Set before the app is configured, because Initialize runs inside SetupWithoutStarting
        // below.
        BasePrismApplication.IsRunningInHeadlessMode = true;
        // App.Initialize registers the essential types and creates the shell, as at a real start.
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).SetupWithoutStarting();
        // The container App built; the module calls below add to this same container, so later
        // resolutions see both phases.
        IContainerExtension container = ContainerLocator.Current;
        var window = Assert.IsType<MainWindow>(((App)Application.Current).Shell);
        Assert.IsType<MainWindowViewModel>(window.DataContext);

        // The second phase, in MainWindowViewModel.OnWindowActivated's order.
        ProdigiCommonModule.RegisterTypes(container, true);
        ProdigiCommonWindowsModule.RegisterTypes(container, true);
        LauncherDatabaseModule.RegisterTypes(container, true);
        LauncherRegionManagerModule.RegisterTypes(container, true);
        LauncherServiceModule.RegisterTypes(container, true);
        TendukeModule.RegisterTypes(container, true);
        GrpcServiceModule.RegisterTypes(container, true);

        Assert.IsType<LicenseShortcutService>(container.Resolve<IAppInitializationService>());
        Assert.IsType<LauncherGrpcHost>(container.Resolve<IGrpcStarterService>());
        Assert.IsType<LicenseAuthClient>(container.Resolve<ILauncherAuthClient>());
        // Compared by short type name only, so a class of that name in any namespace passes.
        Assert.Equal("TendukeAuthController", container.Resolve<Zaltaria.Prodigi.Launcher.Models.LMS.ITendukeSession>().GetType().Name);
        Assert.IsType<TrialService>(container.Resolve<ITrialService>());
        Assert.Equal("SettingsExportService", container.Resolve<ISettingsExportService>().GetType().Name);
        Assert.IsType<Zaltaria.Prodigi.Launcher.Service.CrashLogsService>(container.Resolve<ICrashLogsService>());
        Assert.IsType<MenuMapperLauncherWindows>(container.Resolve<MenuMapperLauncher>());
        // Only checks that the view model can be built, not its type.
        Assert.NotNull(container.Resolve<WindowLicenseAgreementViewModel>());
    }

    [Fact]
    public void ASecondProcessOfTheSameProgramIsDetected()
    {
        // Falls back to the main module's file when the entry assembly has no location.
        string program = Path.GetFileName(Assembly.GetEntryAssembly()?.Location ?? Process.GetCurrentProcess().MainModule.FileName);
        using Process other = Process.Start(new ProcessStartInfo("bash", $"-c \"sleep 20; true\" {program}") { UseShellExecute = false });
        try
        {
            Assert.True(new ProcessController().IsAlreadyRunning());
        }
        finally
        {
            // Killed in finally so a failed assertion does not leave the child sleeping.
            other.Kill();
        }
    }
}
