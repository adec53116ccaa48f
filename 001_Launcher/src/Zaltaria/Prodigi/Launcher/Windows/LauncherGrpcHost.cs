using Zaltaria.Prodigi.ProdigiCommon.Extensions;

namespace Zaltaria.Prodigi.Launcher.Windows;
/// <summary>
/// Hosts the launcher's gRPC services on the shared named pipe and relays events between the event
/// aggregator and the cross-application event bus. It disposes itself when the desktop application
/// exits.
/// </summary>
public sealed class LauncherGrpcHost : Zaltaria.Prodigi.ProdigiCommon.Service.BaseGrpcStarterService, Zaltaria.Prodigi.Launcher.Service.Interfaces.IGrpcStarterService
{
  private GrpcDotNetNamedPipes.NamedPipeServer _namedPipeServer;
  private readonly Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces.IPackageManagerService _packageManagerService;
  public
  LauncherGrpcHost(Zaltaria.Prodigi.ProdigiCommon.Service.Clients.IProdigiGrpcEventBusClient
  eventBusClient, Prism.Events.IEventAggregator
  eventAggregator, Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces.IPackageManagerService
  packageManagerService, Microsoft.Extensions.Configuration.IConfiguration
  configuration)
  :
  base(eventBusClient,eventAggregator,configuration)
  {
    _packageManagerService = packageManagerService;
    // The companion applications connect through this pipe name, so both sides must use the same
    // constant.
    _namedPipeServer = new GrpcDotNetNamedPipes.NamedPipeServer(Zaltaria.Prodigi.ProdigiCommon.Constants.ProdigiConstants.PIPE_CHANNEL_NAME);
    // The lifetime is null when there is no classic desktop lifetime, and then no exit hook is
    // registered.
    Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
    if (lifetime is not null) {
      lifetime.Exit += OnApplicationExit;
    }

  }

  public override void BindGrpcServices()
  {
    Prism.Ioc.IContainerExtension container = Prism.Ioc.ContainerLocator.Current;
    using (Zaltaria.Prodigi.ProdigiCommon.Data.DataContext dataContext = Prism.Ioc.IContainerProviderExtensions.Resolve<Zaltaria.Prodigi.ProdigiCommon.Data.DataContext>(container)) {
      // Migrations are applied before the services that use the database are bound, so the first
      // call sees the current schema.
      if (Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.GetPendingMigrations(dataContext.Database) is not null) {
        Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.Migrate(dataContext.Database);
      }

      // Each service is resolved from the container, so its lifetime follows the container
      // registration and not this using block.
      EventBusProto.GrpcEventBusService.BindService(_namedPipeServer.ServiceBinder,Prism.Ioc.IContainerProviderExtensions.Resolve<Prodigi.Grpc.Service.Services.EventBusService>(container));
      SettingsServiceProto.GrpcSettingService.BindService(_namedPipeServer.ServiceBinder,Prism.Ioc.IContainerProviderExtensions.Resolve<Prodigi.Grpc.Service.Services.SettingService>(container));
      TtsServiceProto.GrpcTtsService.BindService(_namedPipeServer.ServiceBinder,Prism.Ioc.IContainerProviderExtensions.Resolve<Prodigi.Grpc.Service.Services.TtsService>(container));
      LicenseAuthServiceProto.GrpcLicenseAuthService.BindService(_namedPipeServer.ServiceBinder,Prism.Ioc.IContainerProviderExtensions.Resolve<Prodigi.Grpc.Service.Services.LicenseAuthService>(container));
      FeatureLockServiceProto.GrpcFeatureLockService.BindService(_namedPipeServer.ServiceBinder,Prism.Ioc.IContainerProviderExtensions.Resolve<Prodigi.Grpc.Service.Services.FeatureLockService>(container));
    }

    // The server is started once every service is bound to its binder, so the first call finds its service.
    _namedPipeServer.Start();

  }

  /// <summary>
  /// Only the event types listed here are forwarded from the local aggregator to the companion
  /// applications.
  /// </summary>
  protected override void RegisterEventToPublishToEventBus()
  {
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CultureInfoChanged>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.LocatorThemeChanged>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings.ColorThemeChanged>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.ButtonBannerVisibilityChanged>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings.InterfaceModeChanged>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.SpeechModeChangedEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.SoundChangedEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.SpeechRateChangedEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr.RanOcrAsynchronouslyEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.LauncherShutdownEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings.FactoryResetEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.Foreground.CameraForegroundEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Foreground.ApplicationIsLaunchedEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.ForceReconnectionEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.IsLauncherAuthorizedEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.RefreshFilesCarouselEvent>();
    PropagateEventToGrpc<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.TtsEngineErrorEvent>();
  }

  /// <summary>
  /// The first two matches return without calling the base class, so those events are handled only
  /// here. Every other id, matched or not, also reaches base.PropagateEvents.
  /// </summary>
  protected override void PropagateEvents(Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplicationEventPayload payload)
  {
    var eventId = payload.EventId;
    if (eventId == StringTable.Lookup(-2133427733))
    {
      _eventAggregator.GetEvent<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr.RunOcrAsynchronouslyEvent>().Publish(payload);
      return;
    }

    if (eventId == StringTable.Lookup(-2133427829))
    {
      _eventAggregator.GetEvent<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr.ClearOrcQueueEvent>().Publish(payload);
      return;
    }

    if (eventId == StringTable.Lookup(-2133427822))
    {
      _eventAggregator.GetEvent<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr.ExcludeFromWorkspaceWatcherEvent>().Publish(payload);
    }
    else if (eventId == StringTable.Lookup(-2133426613))
    {
      _eventAggregator.GetEvent<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.ForceReconnectionEvent>().Publish(payload);
    }
    else if (eventId == StringTable.Lookup(-2133426602))
    {
      _eventAggregator.GetEvent<Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.IsLauncherAuthorizedEvent>().Publish(payload);
    }

    base.PropagateEvents(payload);
  }

  public async System.Threading.Tasks.Task GiveFocusToOtherProdigiApplicationAsync()
  {
    var processNames = new System.Collections.Generic.List<string>{StringTable.Lookup(-2133427847), StringTable.Lookup(-2133427953), StringTable.Lookup(-2133427949), StringTable.Lookup(-2133427910), StringTable.Lookup(-2133427774)};
    foreach (var processName in processNames)
    {
      // Processes are checked in list order, and the loop stops at the first one reported as
      // running.
      if (await _packageManagerService.IsApplicationRunningAsync(processName, true, null))
      {
        break;
      }

    }
  }

  /// <summary>
  /// The lifetime exit hook calls Dispose, which runs the whole shutdown sequence.
  /// </summary>
  private void OnApplicationExit(object sender, Avalonia.Controls.ApplicationLifetimes.ControlledApplicationLifetimeExitEventArgs e)
  {
    Dispose();
  }

  /// <summary>
  /// Polls every 500 ms while any listed process is still running, for about two seconds at most.
  /// After that it returns even if a process is still alive.
  /// </summary>
  private static void WaitForProdigiApplicationsToExit()
  {
    string[] processNames =  {Zaltaria.Prodigi.ProdigiCommon.Constants.ProdigiConstants.GetApplicationProcessName(StringTable.Lookup(-2133427847)), Zaltaria.Prodigi.ProdigiCommon.Constants.ProdigiConstants.GetApplicationProcessName(StringTable.Lookup(-2133427910)), Zaltaria.Prodigi.ProdigiCommon.Constants.ProdigiConstants.GetApplicationProcessName(StringTable.Lookup(-2133427774)), Zaltaria.Prodigi.ProdigiCommon.Constants.ProdigiConstants.GetApplicationProcessName(StringTable.Lookup(-2133427949))};
    var stopwatch = new System.Diagnostics.Stopwatch();
    stopwatch.Start();
    bool isRunning;
    do {
      isRunning = false;
      foreach (var processName in processNames) {
        // Finding one running process is enough to sleep and restart the scan, so the log names
        // only that process.
        System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(processName);
        foreach (var process in processes) process.Dispose();
        if (processes.Length > 0) {
          isRunning = true;
          Zaltaria.Prodigi.ProdigiCommon.Utils.NLogger.Info(StringTable.Lookup(-2133426570) + processName, StringTable.Lookup(-2133426642), 177);
          System.Threading.Thread.Sleep(500);
          break;
        }

      }

    } while (isRunning && stopwatch.ElapsedMilliseconds < 2000);

    stopwatch.Stop();
  }

  /// <summary>
  /// The order matters here. The shutdown event is published first so the companions can close. The
  /// wait then gives them time to exit before the base class and the pipe server are torn down.
  /// </summary>
  public override void Dispose()
  {
    _eventAggregator.GetEvent<Zaltaria.Prodigi.ProdigiCommon.Events.LauncherShutdownEvent>().PublishCrossApplicationEvent(string.Empty);
    WaitForProdigiApplicationsToExit();
    base.Dispose();
    // The pipe is killed last so the shutdown event can still be delivered while the companions
    // exit.
    _namedPipeServer?.Kill();
  }
}
