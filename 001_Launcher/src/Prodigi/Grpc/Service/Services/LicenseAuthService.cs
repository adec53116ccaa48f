using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using LicenseAuthServiceProto;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prodigi.Grpc.Service.Helper;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Prodigi.Grpc.Service.Services
{
    /// <summary>
    /// The program's licence state: the stored sign-in token, and the licence server's answers about
    /// key, licence, subscription, session and applications. A refusal means no key, not valid, none.
    /// </summary>
    public sealed class LicenseAuthService : GrpcLicenseAuthService.GrpcLicenseAuthServiceBase, IDisposable
    {
        internal const string AUTH_TOKEN_SETTING = "license_auth_token";

        private readonly IEventAggregator _eventAggregator;
        private readonly TimeSpan _verificationInterval;
        private TendukeConfiguration _tenduke;
        private LicenseAuthorizationResponse? _lastValidation;
        private Timer? _verificationTimer;

        public LicenseAuthService(IEventAggregator eventAggregator, IConfiguration configuration)
        {
            _eventAggregator = eventAggregator;
            _tenduke = new TendukeConfiguration(configuration, string.Empty);
            _verificationInterval = TimeSpan.FromMinutes(double.TryParse(configuration[$"{TendukeConfiguration.SECTION}:VerificationIntervalMinutes"], out double minutes) ? minutes : 60);
        }

        public override Task<Empty> IsAlive(Empty request, ServerCallContext context) => Task.FromResult(new Empty());

        public override Task<Empty> Initialize(TendukeConfigurationMessage request, ServerCallContext context)
        {
            _tenduke = new TendukeConfiguration
            {
                AuthzUri = request.AuthzUri, LocalisedAuthzUri = request.LocalisedAuthzUri, TokenUri = request.TokenUri,
                UserInfoUri = request.UserInfoUri, ClientId = request.ClientId, RedirectUri = request.RedirectUri,
                InvitationUri = request.InvitationUri, ActivationUri = request.ActivationUri, LicenseApiUri = request.LicenseApiUri,
                PublicKeyUri = request.PublicKeyUri, SessionToken = request.SessionToken
            };
            return Task.FromResult(new Empty());
        }

        public override async Task<AuthorizationReply> IsAuthorized(Empty request, ServerCallContext context)
        {
            AuthTokenDto? token = await ReadTokenAsync();
            if (string.IsNullOrEmpty(token?.AccessToken))
            {
                return new AuthorizationReply { State = (int)AuthorizationState.TokenError };
            }
            NetworkQuality networkQuality = await LicenseServerRequests.MeasureNetworkQualityAsync(_tenduke.LicenseApiUri);
            bool expired = DateTimeOffset.FromUnixTimeSeconds(token!.IssuedAt + token.ExpiresIn) <= DateTimeOffset.UtcNow;
            AuthorizationState state = !expired
                ? networkQuality == NetworkQuality.Poor ? AuthorizationState.TokenValidOffline : AuthorizationState.TokenValid
                : string.IsNullOrEmpty(token.RefreshToken) ? AuthorizationState.AttemptReauthentication : AuthorizationState.TokenRefreshRequiredCheckOnline;
            return new AuthorizationReply { State = (int)state, NetworkQuality = (int)networkQuality };
        }

        public override async Task<PublicKeyReply> GetRsaPublicKey(NetworkQualityRequest request, ServerCallContext context)
        {
            (_, JToken? json) = await LicenseServerRequests.SendAsync(HttpMethod.Get, _tenduke.PublicKeyUri, null, (NetworkQuality)request.NetworkQuality);
            // A key set (JWKS) gives its first key.
            JToken? key = json?["keys"]?.FirstOrDefault() ?? json;
            string? modulus = (key as JObject)?.Value<string>("n");
            string? exponent = (key as JObject)?.Value<string>("e");
            if (string.IsNullOrEmpty(modulus) || string.IsNullOrEmpty(exponent))
            {
                return new PublicKeyReply();
            }
            return new PublicKeyReply { Modulus = ByteString.CopyFrom(FromBase64Url(modulus!)), Exponent = ByteString.CopyFrom(FromBase64Url(exponent!)) };
        }

        public override async Task<Empty> UpdateAuthToken(AuthTokenRequest request, ServerCallContext context)
        {
            await SettingService.StoreAsync(AUTH_TOKEN_SETTING, request.HasToken ? request.Token : null);
            return new Empty();
        }

        public override async Task<LicenseAuthorizationReply> IsLicenseValid(LicenseValidRequest request, ServerCallContext context)
        {
            LicenseAuthorizationResponse result = await ValidateLicenseAsync(request.CheckOnline);
            return new LicenseAuthorizationReply { AuthState = (int)result.AuthState, NetworkQuality = (int)result.NetworkQuality, ExpirationTicks = result.ExpirationDate.Ticks };
        }

        /// <summary>Asks the licence server unless an offline check may reuse the last successful answer.</summary>
        private async Task<LicenseAuthorizationResponse> ValidateLicenseAsync(bool checkOnline)
        {
            LicenseAuthorizationResponse? last = _lastValidation;
            if (!checkOnline && last?.IsValid == true)
            {
                return last;
            }
            AuthTokenDto? token = await ReadTokenAsync();
            (int status, JToken? json) = await LicenseServerRequests.SendAsync(HttpMethod.Get, $"{_tenduke.LicenseApiUri}/validate", token?.AccessToken);
            LicenseAuthorizationResponse result = json != null
                ? new LicenseAuthorizationResponse(LicenseAuthState.Valid) { ExpirationDate = json.Value<DateTime?>("expirationDate") ?? default }
                : new LicenseAuthorizationResponse(status == 423 ? LicenseAuthState.LicenseBlockedByAdmin : LicenseAuthState.NotAuthorized);
            _lastValidation = result;
            return result;
        }

        public override Task<Empty> StartVerificationTimer(Empty request, ServerCallContext context)
        {
            _verificationTimer?.Dispose();
            _verificationTimer = new Timer(_ => _ = VerifyAsync(), null, _verificationInterval, _verificationInterval);
            return Task.FromResult(new Empty());
        }

        private async Task VerifyAsync()
        {
            if (!(await ValidateLicenseAsync(true)).IsValid)
            {
                NLogger.Warn("The licence is no longer valid");
                _verificationTimer?.Dispose();
                _eventAggregator.GetEvent<IsLauncherAuthorizedEvent>().PublishCrossApplicationEvent(false);
            }
        }

        public override async Task<SubscriptionReply> GetCurrentSubscription(Empty request, ServerCallContext context)
        {
            (_, JToken? json) = await LicenseServerRequests.SendAsync(HttpMethod.Get, $"{_tenduke.LicenseApiUri}/subscription", (await ReadTokenAsync())?.AccessToken);
            string? entitlementId = json?.Value<string>("entitlementId");
            return entitlementId == null ? new SubscriptionReply() : new SubscriptionReply { Found = true, EntitlementId = entitlementId };
        }

        public override async Task<UserSessionReply> GetLastUserSession(Empty request, ServerCallContext context)
        {
            (_, JToken? json) = await LicenseServerRequests.SendAsync(HttpMethod.Get, _tenduke.UserInfoUri, (await ReadTokenAsync())?.AccessToken);
            return json == null ? new UserSessionReply() : new UserSessionReply { Found = true, Email = json.Value<string>("email") ?? string.Empty };
        }

        public override async Task<ApplicationsReply> GetAuthorizedApplications(Empty request, ServerCallContext context)
        {
            (_, JToken? json) = await LicenseServerRequests.SendAsync(HttpMethod.Get, $"{_tenduke.LicenseApiUri}/applications", (await ReadTokenAsync())?.AccessToken);
            var reply = new ApplicationsReply();
            foreach (JToken application in json as JArray ?? new JArray())
            {
                string? packageName = application.Type == JTokenType.Object ? application.Value<string>("packageName") : application.ToString();
                if (!string.IsNullOrEmpty(packageName))
                {
                    reply.PackageNames.Add(packageName);
                }
            }
            return reply;
        }

        private static async Task<AuthTokenDto?> ReadTokenAsync()
        {
            string? serialized = await SettingService.ReadAsync(AUTH_TOKEN_SETTING);
            return string.IsNullOrEmpty(serialized) ? null : JsonConvert.DeserializeObject<AuthTokenDto>(serialized!);
        }

        private static byte[] FromBase64Url(string value)
        {
            string base64 = value.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        public void Dispose() => _verificationTimer?.Dispose();
    }
}
