using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BriteNia.BabTTSNet;
using Castle.DynamicProxy;
using Grpc.Core;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Prodigi.Grpc.Service.DI;
using Xunit;
using Zaltaria.Prodigi.Common.Models.Persistances;
using Zaltaria.Prodigi.Grpc.Service.Services;
using Zaltaria.Prodigi.Launcher.DI.Module;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Service.Repositories;
using Zaltaria.Prodigi.Launcher.Windows;
using Zaltaria.Prodigi.ProdigiCommon.Data;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

/// <summary>
/// The launcher's gRPC host as its modules register it, started on the named pipe, with the
/// stand-in server (stubs/server/server.py) as the licence server; the tests are its other process.
/// </summary>
public sealed class GrpcHostFixture : IDisposable
{
    public readonly ContainerExtension Container = new();
    public readonly IEventAggregator Events = new EventAggregator();
    public readonly IConfiguration Configuration;
    public readonly IGrpcStarterService Host;
    private readonly Process _server;

    public GrpcHostFixture()
    {
        DataContext.DatabasePath = Path.Combine(Path.GetTempPath(), $"prodigi-tests-{Guid.NewGuid():N}.db");
        int port = StandInServer.FreePort();
        _server = StandInServer.Start(port);
        // The launcher's settings, with the stand-in server on the port of this run.
        IConfiguration shipped = new ConfigurationBuilder().SetBasePath(AppDomain.CurrentDomain.BaseDirectory).AddJsonFile("appsettings.json").Build();
        Configuration = new ConfigurationBuilder().AddInMemoryCollection(shipped.AsEnumerable()
            .Where(kv => kv.Value != null)
            .Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value.Replace("127.0.0.1:8765", $"127.0.0.1:{port}")))).Build();
        try
        {
            Host = StartHost();
        }
        catch
        {
            _server.Kill();
            throw;
        }
    }

    private IGrpcStarterService StartHost()
    {
        // The pipe's name is fixed: a launcher running on this machine would answer in place of the host.
        Assert.False(GrpcHelper.IsGrpcServiceAlive(new ProdigiLicenseAuthServiceClient()).Result, "A launcher already serves the pipe");
        ContainerLocator.SetContainerExtension(Container);
        Container.RegisterInstance(Events);
        Container.RegisterInstance(Configuration);
        Container.RegisterInstance(Packages(_ => false, new List<string>()));
        LauncherDatabaseModule.RegisterEssentialTypes(Container, true);
        GrpcServiceModule.RegisterEssentialTypes(Container, true);
        LauncherDatabaseModule.RegisterTypes(Container, true);
        GrpcServiceModule.RegisterTypes(Container, true);
        var host = Container.Resolve<IGrpcStarterService>();
        Assert.True(host.Start().Wait(TimeSpan.FromSeconds(30)), "The host did not start");
        return host;
    }

    /// <summary>A package manager that records the applications asked about and answers with running.</summary>
    public static IPackageManagerService Packages(Func<string, bool> running, List<string> asked) =>
        new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IPackageManagerService>(new PackagesInterceptor(running, asked));

    private sealed class PackagesInterceptor : IInterceptor
    {
        private readonly Func<string, bool> _running;
        private readonly List<string> _asked;
        public PackagesInterceptor(Func<string, bool> running, List<string> asked) { _running = running; _asked = asked; }

        public void Intercept(IInvocation invocation)
        {
            Assert.Equal(nameof(IPackageManagerService.IsApplicationRunningAsync), invocation.Method.Name);
            var name = (string)invocation.Arguments[0];
            _asked.Add(name);
            invocation.ReturnValue = Task.FromResult(_running(name));
        }
    }

    public void Dispose()
    {
        Host.Dispose();
        try { _server.Kill(); } catch (InvalidOperationException) { }
        File.Delete(DataContext.DatabasePath);
    }
}

public sealed class GrpcHostTests : IClassFixture<GrpcHostFixture>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    private readonly GrpcHostFixture _fixture;

    public GrpcHostTests(GrpcHostFixture fixture) => _fixture = fixture;

    private static async Task<T> Within<T>(Task<T> task)
    {
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(Wait)));
        return await task;
    }

    [Fact]
    public async Task EachServiceAnswersAnotherProcessOverThePipe()
    {
        var settings = new ProdigiSettingServiceClient();
        await settings.SetSettingAsync("grpc_test_key", "42");
        Assert.Equal("42", await settings.GetSettingAsync("grpc_test_key"));
        Assert.Null(await settings.GetSettingAsync("grpc_test_missing"));

        var featureLock = new ProdigiFeatureLockServiceClient();
        Assert.True(await featureLock.IsFeatureLockedAsync("menu"));
        _fixture.Events.GetEvent<IsLauncherAuthorizedEvent>().PublishCrossApplicationEvent(true);
        Assert.False(await featureLock.IsFeatureLockedAsync("menu"));
        _fixture.Events.GetEvent<IsLauncherAuthorizedEvent>().PublishCrossApplicationEvent(false);
        Assert.True(await featureLock.IsFeatureLockedAsync("menu"));

        // The licence server refuses everything: no key, not valid, no subscription, session or application.
        var licence = new ProdigiLicenseAuthServiceClient();
        Assert.True(await GrpcHelper.IsGrpcServiceAlive(licence));
        await licence.InitializeAsync(new TendukeConfiguration(_fixture.Configuration, "session"));
        Assert.Equal(AuthorizationState.TokenError, (await licence.IsAuthorizedAsync()).State);
        Assert.Null(await licence.GetRsaPublicKeyAsync(NetworkQuality.High));
        LicenseAuthorizationResponse validation = await licence.IsLicenseValidAsync(true);
        Assert.False(validation.IsValid);
        Assert.Equal(LicenseAuthState.NotAuthorized, validation.AuthState);
        Assert.Null(await licence.GetCurrentSubscriptionAsync());
        Assert.Null(await licence.GetLastUserSessionAsync());
        Assert.Empty(await licence.GetAuthorizedApplicationsAsync());
    }

    [Fact]
    public async Task AStoredTokenIsCheckedAndForgotten()
    {
        var licence = new ProdigiLicenseAuthServiceClient();
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        await licence.UpdateAuthTokenAsync($"{{\"AccessToken\":\"a\",\"RefreshToken\":\"r\",\"ExpiresIn\":60,\"IssuedAt\":{now - 3600}}}");
        AuthorizationResponse expired = await licence.IsAuthorizedAsync();
        Assert.Equal(AuthorizationState.TokenRefreshRequiredCheckOnline, expired.State);
        Assert.Equal(NetworkQuality.High, expired.NetworkQuality);
        await licence.UpdateAuthTokenAsync($"{{\"AccessToken\":\"a\",\"ExpiresIn\":3600,\"IssuedAt\":{now}}}");
        Assert.Equal(AuthorizationState.TokenValid, (await licence.IsAuthorizedAsync()).State);
        // A valid token does not make the licence valid: the server still refuses it.
        Assert.False((await licence.IsLicenseValidAsync(false)).IsValid);
        await licence.UpdateAuthTokenAsync(null);
        Assert.Equal(AuthorizationState.TokenError, (await licence.IsAuthorizedAsync()).State);

        // A hand-written plain token is no token, and pipe clients can neither write nor read it.
        string plain = $"{{\"AccessToken\":\"x\",\"ExpiresIn\":999999,\"IssuedAt\":{now}}}";
        var settings = new ProdigiSettingServiceClient();
        Assert.Equal(StatusCode.PermissionDenied, (await Assert.ThrowsAsync<RpcException>(() => settings.SetSettingAsync("license_auth_token", plain))).StatusCode);
        await Assert.ThrowsAsync<RpcException>(() => settings.GetSettingAsync("license_auth_token"));
        using (var dataContext = new DataContext())
        {
            dataContext.Settings.Add(new Setting { Key = "license_auth_token", Value = plain });
            dataContext.SaveChanges();
        }
        Assert.Equal(AuthorizationState.TokenError, (await licence.IsAuthorizedAsync()).State);
        await licence.UpdateAuthTokenAsync(null);
    }

    [Fact]
    public async Task ASharedLocalEventReachesABusSubscriberOnceAndIsNotEchoed()
    {
        var received = new TaskCompletionSource<CrossApplicationEventPayload>();
        using var leave = new CancellationTokenSource();
        await new ProdigiGrpcEventBusClient().SubscribeAsync("test-banner", p => received.TrySetResult(p), leave.Token);
        int local = 0;
        _fixture.Events.GetEvent<ButtonBannerVisibilityChanged>().Subscribe(_ => Interlocked.Increment(ref local));

        _fixture.Events.GetEvent<ButtonBannerVisibilityChanged>().PublishCrossApplicationEvent(true);

        CrossApplicationEventPayload payload = await Within(received.Task);
        Assert.Equal(nameof(ButtonBannerVisibilityChanged), payload.EventId);
        Assert.True(payload.GetPayload<bool>());
        await Task.Delay(500);
        Assert.Equal(1, local);
        leave.Cancel();
    }

    [Fact]
    public async Task BusEventsComeOutLocallyByTheirId()
    {
        var fromHost = new ConcurrentBag<CrossApplicationEventPayload>();
        using var leave = new CancellationTokenSource();
        var bus = new ProdigiGrpcEventBusClient();
        await bus.SubscribeAsync("test-ids", fromHost.Add, leave.Token);
        int runOcr = 0, reconnect = 0, banner = 0;
        _fixture.Events.GetEvent<RunOcrAsynchronouslyEvent>().Subscribe(_ => Interlocked.Increment(ref runOcr));
        _fixture.Events.GetEvent<ForceReconnectionEvent>().Subscribe(_ => Interlocked.Increment(ref reconnect));
        _fixture.Events.GetEvent<ButtonBannerVisibilityChanged>().Subscribe(p => { if (p.SenderId == "test-ids") Interlocked.Increment(ref banner); });

        await bus.PublishAsync(new CrossApplicationEventPayload(StringTable.Lookup(-2133427733), "{}", "test-ids"));
        await bus.PublishAsync(new CrossApplicationEventPayload(StringTable.Lookup(-2133426613), "{}", "test-ids"));
        await bus.PublishAsync(new CrossApplicationEventPayload(nameof(ButtonBannerVisibilityChanged), "false", "test-ids"));
        await bus.PublishAsync(new CrossApplicationEventPayload(StringTable.Lookup(-2133426602), "true", "test-ids"));
        await Task.Delay(1000);

        // RunOcr is handled by the host only; ForceReconnection by the host and again by the base
        // (a shared event); the banner only by the base.
        Assert.Equal(1, runOcr);
        Assert.Equal(2, reconnect);
        Assert.Equal(1, banner);
        // Events that came from the bus are not sent back to it, and another program's authorization unlocks nothing.
        Assert.Empty(fromHost);
        Assert.True(await new ProdigiFeatureLockServiceClient().IsFeatureLockedAsync("menu"));
        leave.Cancel();
    }

    [Fact]
    public async Task FocusGoesToTheFirstRunningApplicationInListOrderAndDisposeAnnouncesTheShutdown()
    {
        var asked = new List<string>();
        string running = StringTable.Lookup(-2133427949);
        var events = new EventAggregator();
        var host = new LauncherGrpcHost(new ProdigiGrpcEventBusClient(), events,
            GrpcHostFixture.Packages(name => name == running, asked), _fixture.Configuration);

        await host.GiveFocusToOtherProdigiApplicationAsync();

        Assert.Equal(new[] { StringTable.Lookup(-2133427847), StringTable.Lookup(-2133427953), running }, asked);
        string? shutdown = null;
        events.GetEvent<LauncherShutdownEvent>().Subscribe(p => shutdown = p.GetPayload<string>());
        host.Dispose();
        Assert.Equal(string.Empty, shutdown);
    }

    [Fact]
    public async Task SpeakingRaisesTheEngineWordsAndTheVoicesAreRecorded()
    {
        var words = new ConcurrentQueue<string>();
        var ended = new TaskCompletionSource<bool>();
        var tts = _fixture.Container.Resolve<TtsService>();
        tts.WordSpoken += word => { words.Enqueue(word); if (word == "world") ended.TrySetResult(true); };

        await new ProdigiTtsServiceClient().SpeakAsync("Hello brave world.");

        await Within(ended.Task);
        Assert.Equal(new[] { "Hello", "brave", "world" }, words);
        Assert.Contains(new DLLRepository().GetInstalledDLLsAsync().Result, dll => dll.Variant == "tts" && dll.VersionString == BabTTS.Version);
        Assert.Contains(new TtsSettingsRepository().GetInstalledTtsVoices(), voice => voice.Variant == "English" && voice.VersionString == "1.0");
    }

    [Fact]
    public void AnEngineThatCannotStartIsReported()
    {
        var errors = new List<CrossApplicationEventPayload>();
        var events = new EventAggregator();
        events.GetEvent<TtsEngineErrorEvent>().Subscribe(errors.Add);
        string voices = Helpers.AcaTTSPath;
        Helpers.Release();
        try
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new[] { new KeyValuePair<string, string>("Tts:VoicesPath", "no-voices-here") }).Build();
            new TtsService(events, configuration);
        }
        finally
        {
            Helpers.AcaTTSPath = voices;
            Helpers.Load();
        }
        Assert.Contains("no-voices-here", Assert.Single(errors).GetPayload<string>());
    }
}
