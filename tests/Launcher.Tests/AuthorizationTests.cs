using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.Extensions.Configuration;
using Prism.Ioc;
using Xunit;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Systems;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Licenses;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Models.Apps;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Common = Zaltaria.Resources.Common;
using Launcher = Zaltaria.Resources.Launcher;

/// <summary>
/// The launcher's licence authorization against a licence service set up by each test (it answers as told and
/// records what it is asked), with the launcher's settings and sign-in session as its module registers them.
/// </summary>
public sealed class AuthorizationTests
{
    private readonly LicenceService _service = new();
    private readonly List<string> _messages = new();
    private readonly IConfiguration _configuration = new ConfigurationBuilder().SetBasePath(AppDomain.CurrentDomain.BaseDirectory).AddJsonFile("appsettings.json").Build();

    private LicenseAuthClient Client(ITendukeSession? session = null)
    {
        var container = new ContainerExtension();
        container.RegisterInstance<IProdigiLicenseAuthServiceClient>(_service);
        container.RegisterInstance<IOperatingSystemControllers>(new OperatingSystemControllers());
        container.RegisterInstance(_configuration);
        TendukeModule.RegisterTypes(container, true);
        if (session != null)
        {
            container.RegisterInstance(session);
        }
        return container.Resolve<LicenseAuthClient>();
    }

    private Task<LicenseAuthorizationResponse> AuthorizeAsync(LicenseAuthClient client) =>
        client.AuthorizeAsync((message, speak) =>
        {
            Assert.True(speak);
            lock (_messages) _messages.Add(message.DisplayString);
            return Task.CompletedTask;
        });

    private static string BadNetwork => Launcher.login_with_bad_network_quality.DisplayString.Replace(Zaltaria.Prodigi.Launcher.Constants.LQTag, "");

    [Fact]
    public async Task WithoutATokenTheLauncherRequiresActivation()
    {
        LicenseAuthClient client = Client();
        await client.FinalizeInitAsync();
        LicenseAuthorizationResponse result = await AuthorizeAsync(client);

        Assert.Equal(LicenseAuthState.RequiresActivation, result.AuthState);
        Assert.Equal(new[] { $"Initialize {_configuration["Tenduke:TokenUri"]}" }, _service.Calls);
        Assert.Equal(new[] { Common.authentication_validation.DisplayString }, _messages);

        _service.Alive = false;
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.FinalizeInitAsync());
    }

    [Theory]
    [InlineData(AuthorizationState.TokenValid, NetworkQuality.High, "Validate False,Timer", false)]
    [InlineData(AuthorizationState.TokenValidOffline, NetworkQuality.Poor, "Timer", false)]
    [InlineData(AuthorizationState.TokenRefreshRequiredCheckOnline, NetworkQuality.High, "Validate False,Timer", false)]
    [InlineData(AuthorizationState.TokenRefreshRequiredCheckOnline, NetworkQuality.Poor, "Validate True,Timer", true)]
    public async Task AValidTokenIsCheckedWithTheLicenceServiceAsItsStateSays(AuthorizationState state, NetworkQuality quality, string calls, bool badNetwork)
    {
        _service.Token = new AuthorizationResponse(state, quality);
        _service.Licence = LicenseAuthState.Valid;

        LicenseAuthorizationResponse result = await AuthorizeAsync(Client());

        Assert.True(result.IsValid);
        Assert.Equal(calls.Split(','), _service.Calls);
        Assert.Equal(badNetwork, _messages.Contains(BadNetwork));
    }

    [Theory]
    [InlineData(LicenseAuthState.NotAuthorized)]
    [InlineData(LicenseAuthState.LicenseBlockedByAdmin)]
    public async Task ARefusedLicenceIsReportedAndNotVerifiedLater(LicenseAuthState refusal)
    {
        _service.Token = new AuthorizationResponse(AuthorizationState.TokenValid, NetworkQuality.High);
        _service.Licence = refusal;

        LicenseAuthorizationResponse result = await AuthorizeAsync(Client());

        Assert.Equal(refusal, result.AuthState);
        Assert.Equal(new[] { "Validate False" }, _service.Calls);
        Assert.Equal(refusal == LicenseAuthState.LicenseBlockedByAdmin ? Common.license_blocked_by_admin.DisplayString : Common.license_validation_failure.DisplayString,
            _messages.Last());
    }

    [Theory]
    [InlineData(AuthorizationState.AttemptReauthentication, NetworkQuality.High, false)]
    [InlineData(AuthorizationState.AttemptReauthentication, NetworkQuality.Poor, true)]
    [InlineData(AuthorizationState.TokenRefreshRequiredCheckOnline, NetworkQuality.Low, false)]
    public async Task WithoutTheLicenceServersKeyNoSignInRuns(AuthorizationState state, NetworkQuality quality, bool badNetwork)
    {
        _service.Token = new AuthorizationResponse(state, quality);
        var session = new Session();

        LicenseAuthorizationResponse result = await AuthorizeAsync(Client(session));

        Assert.Equal(LicenseAuthState.RequiresActivation, result.AuthState);
        Assert.Equal(quality, result.NetworkQuality);
        Assert.Equal(new[] { $"Key {quality}" }, _service.Calls);
        Assert.Equal(0, session.SignIns);
        Assert.Equal(badNetwork, _messages.Contains(BadNetwork));
        Assert.Equal(Launcher.authentication_timeout.DisplayString.Replace(Zaltaria.Prodigi.Launcher.Constants.LQTag, ""), _messages.Last());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task WithTheKeyTheSessionSignsInAgainAndItsTokenIsValidatedOnline(bool signedIn)
    {
        _service.Token = new AuthorizationResponse(AuthorizationState.AttemptReauthentication, NetworkQuality.High);
        _service.Key = RSA.Create();
        _service.Licence = LicenseAuthState.Valid;
        var session = new Session { Token = signedIn ? new AuthTokenDto { AccessToken = "a" } : null };

        LicenseAuthorizationResponse result = await AuthorizeAsync(Client(session));

        Assert.Equal(1, session.SignIns);
        if (signedIn)
        {
            Assert.True(result.IsValid);
            Assert.Equal(new[] { "Key High", $"Token {session.Token!.SerializeAuthToken()}", "Validate True", "Timer" }, _service.Calls);
        }
        else
        {
            Assert.Equal(LicenseAuthState.TokenRefreshFailed, result.AuthState);
            Assert.Equal(new[] { "Key High" }, _service.Calls);
            Assert.Equal(Common.authentication_failure.DisplayString, _messages.Last());
        }
    }

    [Fact]
    public async Task ActivationIsRefusedWithoutTheLicenceServersKey()
    {
        LicenseAuthorizationResponse result = await Client().ActivateAsync(new ActivationInfo { ActivationCode = "code", Email = "a@b.c" }, NetworkQuality.Low);

        Assert.Equal(LicenseAuthState.RequiresActivation, result.AuthState);
        Assert.Equal(NetworkQuality.Low, result.NetworkQuality);
        Assert.Equal(new[] { "Key Low" }, _service.Calls);
    }

    [Fact]
    public void TheSignInClientNeedsItsConfiguration()
    {
        var client = new TendukeWinClient();

        Assert.Throws<InvalidOperationException>(() => client.Authorize(NetworkQuality.High));
        Assert.Throws<InvalidOperationException>(() => client.Activate(new ActivationInfo(), NetworkQuality.High, new TendukeConfiguration()));
        Assert.False(client.IsAuthorized());
    }

    /// <summary>The sign-in window's outcome: signed in (a token) or not; counts the sign-ins.</summary>
    private sealed class Session : ITendukeSession
    {
        public AuthTokenDto? Token;
        public int SignIns;
        public AuthTokenDto? AuthToken => SignIns > 0 ? Token : null;
        public string GetSessionToken() => "computer";
        public void Initialize(TendukeConfiguration tendukeConfigurationValue) { }
        public void ConfigureNetwork(RSA publicKey, NetworkQuality networkQuality) => SignIns++;
        public void Activate(RSA publicKey, ActivationInfo activation, NetworkQuality networkQuality) => SignIns++;
        public bool IsActivated() => AuthToken != null;
    }

    private sealed class LicenceService : IProdigiLicenseAuthServiceClient
    {
        public bool Alive = true;
        public AuthorizationResponse Token = new(AuthorizationState.TokenError);
        public RSA? Key;
        public LicenseAuthState Licence = LicenseAuthState.NotAuthorized;
        public readonly List<string> Calls = new();

        private Task Call(string call)
        {
            lock (Calls) Calls.Add(call);
            return Task.CompletedTask;
        }

        public Task IsAliveAsync(DateTime deadline) => Alive ? Task.CompletedTask : throw new RpcException(new Status(StatusCode.Unavailable, "down"));
        public Task InitializeAsync(TendukeConfiguration configuration) => Call($"Initialize {configuration.TokenUri}");
        public Task<AuthorizationResponse> IsAuthorizedAsync() => Task.FromResult(Token);
        public async Task<RSA?> GetRsaPublicKeyAsync(NetworkQuality networkQuality) { await Call($"Key {networkQuality}"); return Key; }
        public Task UpdateAuthTokenAsync(string? serializedAuthToken) => Call($"Token {serializedAuthToken}");
        public async Task<LicenseAuthorizationResponse> IsLicenseValidAsync(bool checkOnline) { await Call($"Validate {checkOnline}"); return new(Licence); }
        public Task StartVerificationTimerAsync() => Call("Timer");
        public Task<LicenseDto?> GetCurrentSubscriptionAsync() => throw new NotSupportedException();
        public Task<UserSession?> GetLastUserSessionAsync() => throw new NotSupportedException();
        public Task<IEnumerable<AppBase>> GetAuthorizedApplicationsAsync() => throw new NotSupportedException();
    }
}
