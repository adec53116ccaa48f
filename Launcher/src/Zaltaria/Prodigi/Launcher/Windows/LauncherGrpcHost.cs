/*
 * Hosts the launcher's gRPC services over a named pipe and relays events between this process's
 * event aggregator and the cross-application event bus. The constructor creates the pipe server.
 * BindGrpcServices then applies database migrations, binds the services and starts the server.
 * Shutdown goes through Dispose, which the desktop lifetime's Exit event also triggers. Dispose
 * first announces launcher shutdown to the other applications, waits briefly for their processes
 * to end, and only then disposes the base and kills the pipe server. Incoming cross-application
 * payloads are matched by event id and published as local events.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using GrpcDotNetNamedPipes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Zaltaria.Prodigi.Grpc.Service.Services;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Data;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Foreground;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings;
using Zaltaria.Prodigi.ProdigiCommon.Events.Foreground;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.Launcher.Windows;
public sealed class LauncherGrpcHost : BaseGrpcStarterService, IGrpcStarterService
{
  private NamedPipeServer _namedPipeServer;
  private readonly IPackageManagerService _packageManagerService;
  public
  LauncherGrpcHost(IProdigiGrpcEventBusClient
  eventBusClient, IEventAggregator
  eventAggregator, IPackageManagerService
  packageManagerService, IConfiguration
  configuration)
  :
  base(eventBusClient,eventAggregator,configuration)
  {
    _packageManagerService = packageManagerService;
    // The server is created here but not started, so no client can reach it on this pipe name
    // until BindGrpcServices has run.
    _namedPipeServer = new NamedPipeServer(ProdigiConstants.PIPE_CHANNEL_NAME);
    // The lifetime is only a classic desktop lifetime in a desktop Avalonia application. With no
    // current application, or with another lifetime type, no exit hook is added and Dispose must
    // be called by the owner.
    IClassicDesktopStyleApplicationLifetime lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
    if (lifetime is not null) {
      lifetime.Exit += OnApplicationExit;
    }

  }

  public override void BindGrpcServices()
  {
    IContainerExtension container = ContainerLocator.Current;
    // The using block disposes the context when the block ends, after the migration and the
    // service bindings.
    using (DataContext dataContext = container.Resolve<DataContext>()) {
      if (dataContext.Database.GetPendingMigrations() is not null) {
        // Migrations run before any service is bound and before the server starts, so incoming
        // calls meet the migrated schema.
        dataContext.Database.Migrate();
      }

      EventBusProto.GrpcEventBusService.BindService(_namedPipeServer.ServiceBinder,container.Resolve<EventBusService>());
      SettingsServiceProto.GrpcSettingService.BindService(_namedPipeServer.ServiceBinder,container.Resolve<SettingService>());
      TtsServiceProto.GrpcTtsService.BindService(_namedPipeServer.ServiceBinder,container.Resolve<TtsService>());
      LicenseAuthServiceProto.GrpcLicenseAuthService.BindService(_namedPipeServer.ServiceBinder,container.Resolve<LicenseAuthService>());
      FeatureLockServiceProto.GrpcFeatureLockService.BindService(_namedPipeServer.ServiceBinder,container.Resolve<FeatureLockService>());
    }

    // The server is started once every service is bound to its binder, so the first call finds its service.
    _namedPipeServer.Start();

  }

  protected override void RegisterEventToPublishToEventBus()
  {
    // Adding a local event type to this list is what passes it to PropagateEventToGrpc; a type not
    // listed here is not passed on by this method.
    PropagateEventToGrpc<CultureInfoChanged>();
    PropagateEventToGrpc<LocatorThemeChanged>();
    PropagateEventToGrpc<ColorThemeChanged>();
    PropagateEventToGrpc<ButtonBannerVisibilityChanged>();
    PropagateEventToGrpc<InterfaceModeChanged>();
    PropagateEventToGrpc<SpeechModeChangedEvent>();
    PropagateEventToGrpc<SoundChangedEvent>();
    PropagateEventToGrpc<SpeechRateChangedEvent>();
    PropagateEventToGrpc<RanOcrAsynchronouslyEvent>();
    PropagateEventToGrpc<LauncherShutdownEvent>();
    PropagateEventToGrpc<FactoryResetEvent>();
    PropagateEventToGrpc<CameraForegroundEvent>();
    PropagateEventToGrpc<ApplicationIsLaunchedEvent>();
    PropagateEventToGrpc<ForceReconnectionEvent>();
    PropagateEventToGrpc<IsLauncherAuthorizedEvent>();
    PropagateEventToGrpc<RefreshFilesCarouselEvent>();
    PropagateEventToGrpc<TtsEngineErrorEvent>();
  }

  protected override void PropagateEvents(CrossApplicationEventPayload payload)
  {
    var eventId = payload.EventId;
    // The first two ids are handled only locally: they return before base.PropagateEvents, so the
    // base never receives them.
    if (eventId == StringTable.Lookup(-2133427733))
    {
      _eventAggregator.GetEvent<RunOcrAsynchronouslyEvent>().Publish(payload);
      return;
    }

    if (eventId == StringTable.Lookup(-2133427829))
    {
      _eventAggregator.GetEvent<ClearOrcQueueEvent>().Publish(payload);
      return;
    }

    // These three ids are published locally and then still fall through to base.PropagateEvents.
    if (eventId == StringTable.Lookup(-2133427822))
    {
      _eventAggregator.GetEvent<ExcludeFromWorkspaceWatcherEvent>().Publish(payload);
    }
    else if (eventId == StringTable.Lookup(-2133426613))
    {
      _eventAggregator.GetEvent<ForceReconnectionEvent>().Publish(payload);
    }
    else if (eventId == StringTable.Lookup(-2133426602))
    {
      _eventAggregator.GetEvent<IsLauncherAuthorizedEvent>().Publish(payload);
    }

    // This is reached for the three ids above and for any id that matches none of the checks.
    base.PropagateEvents(payload);
  }

  public async Task GiveFocusToOtherProdigiApplicationAsync()
  {
    // Names are checked in list order, and the loop stops at the first one for which
    // IsApplicationRunningAsync returns true, so later names are not queried. If none is running,
    // all five are queried and the method ends with no further action.
    var processNames = new List<string>{StringTable.Lookup(-2133427847), StringTable.Lookup(-2133427953), StringTable.Lookup(-2133427949), StringTable.Lookup(-2133427910), StringTable.Lookup(-2133427774)};
    foreach (var processName in processNames)
    {
      if (await _packageManagerService.IsApplicationRunningAsync(processName, true, null))
      {
        break;
      }

    }
  }

  private void OnApplicationExit(object sender, ControlledApplicationLifetimeExitEventArgs e)
  {
    // Exiting through the desktop lifetime runs the same shutdown sequence as an explicit Dispose.
    Dispose();
  }

  /// <summary>
  /// Blocks the calling thread for up to about two seconds while any of the four processes is still
  /// found, then returns without killing anything. Example: if one process stays up, it is found at
  /// about 0, 500, 1000 and 1500 ms, and the loop ends once the elapsed time passes 2000 ms after a
  /// sleep.
  /// </summary>
  private static void WaitForProdigiApplicationsToExit()
  {
    string[] processNames =  {ProdigiConstants.GetApplicationProcessName(StringTable.Lookup(-2133427847)), ProdigiConstants.GetApplicationProcessName(StringTable.Lookup(-2133427910)), ProdigiConstants.GetApplicationProcessName(StringTable.Lookup(-2133427774)), ProdigiConstants.GetApplicationProcessName(StringTable.Lookup(-2133427949))};
    var stopwatch = new Stopwatch();
    stopwatch.Start();
    bool isRunning;
    do {
      isRunning = false;
      foreach (var processName in processNames) {
        Process[] processes = Process.GetProcessesByName(processName);
        // The Process objects are disposed right away, because only the array length is used to
        // decide whether the name is still running.
        foreach (var process in processes) process.Dispose();
        if (processes.Length > 0) {
          isRunning = true;
          NLogger.Info(StringTable.Lookup(-2133426570) + processName, StringTable.Lookup(-2133426642), 177);
          Thread.Sleep(500);
          // Once a running name is found, the scan starts again from the first name after the
          // sleep instead of checking the remaining names.
          break;
        }

      }

    } while (isRunning && stopwatch.ElapsedMilliseconds < 2000);

    stopwatch.Stop();
  }

  public override void Dispose()
  {
    // Shutdown is announced first so the other applications can close during the wait below. The
    // pipe server is killed last, after the base has been disposed.
    _eventAggregator.GetEvent<LauncherShutdownEvent>().PublishCrossApplicationEvent(string.Empty);
    WaitForProdigiApplicationsToExit();
    base.Dispose();
    _namedPipeServer?.Kill();
  }
}
