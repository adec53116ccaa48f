/*
 * Serves the licence state over gRPC. The sign-in token is kept AES-encrypted in the shared
 * settings store and is decrypted afresh on each call. Each licence question becomes a GET to the
 * licence server carrying the token's access token. Initialize replaces the configuration built
 * from IConfiguration, so later calls use whichever URIs were set last. ValidateLicenseAsync
 * caches its latest answer, and both offline checks and the verification timer share that answer;
 * once started, the timer publishes a denial to the other applications when validation fails.
 */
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
using Zaltaria.Prodigi.Common.Helpers;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Utils.SecretsHelpers;

namespace Zaltaria.Prodigi.Grpc.Service.Services
{
    /// <summary>
    /// The licence state: the stored sign-in token, and what the licence server says of key, licence,
    /// subscription, session and applications. A refusal means no key, not valid, none.
    /// The token is stored encrypted, and pipe clients can neither read nor write it (SettingService).
    /// </summary>
    public sealed class LicenseAuthService : GrpcLicenseAuthService.GrpcLicenseAuthServiceBase
    {
        /// <summary>
        /// SettingService refuses this key to its own callers, so it is reached only through this
        /// class's static calls to StoreAsync and ReadAsync.
        /// </summary>
        internal const string AUTH_TOKEN_SETTING = "license_auth_token";

        private readonly IEventAggregator _eventAggregator;
        private readonly TimeSpan _verificationInterval;
        private TendukeConfiguration _tenduke;
        /// <summary>
        /// Holds the latest answer of ValidateLicenseAsync, whether valid or not. It is shared by
        /// the gRPC calls and the timer callback.
        /// </summary>
        private LicenseAuthorizationResponse? _lastValidation;
        private Timer? _verificationTimer;

        public LicenseAuthService(IEventAggregator eventAggregator, IConfiguration configuration)
        {
            _eventAggregator = eventAggregator;
            _tenduke = new TendukeConfiguration(configuration, string.Empty);
            // A missing or unparsable setting gives 60 minutes; a value of 0.5 gives a check every
            // 30 seconds.
            _verificationInterval = TimeSpan.FromMinutes(double.TryParse(configuration["Tenduke:VerificationIntervalMinutes"], out double minutes) ? minutes : 60);
        }

        public override Task<Empty> IsAlive(Empty request, ServerCallContext context) => Task.FromResult(new Empty());

        public override Task<Empty> Initialize(TendukeConfigurationMessage request, ServerCallContext context)
        {
            // From here on, every URI used by the calls below comes from this message instead of
            // from IConfiguration.
            _tenduke = JsonConvert.DeserializeObject<TendukeConfiguration>(request.Json);
            return Task.FromResult(new Empty());
        }

        /// <summary>No token, or a stored value that does not decrypt: TokenError. Unexpired: valid (offline on a poor network). Expired: refresh, or sign in again without a refresh token.</summary>
        public override async Task<AuthorizationReply> IsAuthorized(Empty request, ServerCallContext context)
        {
            // A stored value that fails to decrypt or parse comes back as null, so it takes the
            // same TokenError path as an absent setting.
            AuthTokenDto? token = await ReadTokenAsync();
            if (string.IsNullOrEmpty(token?.AccessToken))
            {
                return new AuthorizationReply { State = (int)AuthorizationState.TokenError };
            }
            // The network is measured before the expiry is known, and the measured quality is
            // returned on every path past the token check.
            NetworkQuality quality = await LicenseServerRequests.MeasureNetworkQualityAsync(_tenduke.LicenseApiUri);
            // Expiry is IssuedAt plus ExpiresIn, both in Unix seconds. For example, issued at 1000
            // with ExpiresIn 3600, the token counts as unexpired until 4600 UTC seconds.
            AuthorizationState state = DateTimeOffset.FromUnixTimeSeconds(token!.IssuedAt + token.ExpiresIn) > DateTimeOffset.UtcNow
                ? quality == NetworkQuality.Poor ? AuthorizationState.TokenValidOffline : AuthorizationState.TokenValid
                : string.IsNullOrEmpty(token.RefreshToken) ? AuthorizationState.AttemptReauthentication : AuthorizationState.TokenRefreshRequiredCheckOnline;
            return new AuthorizationReply { State = (int)state, NetworkQuality = (int)quality };
        }

        /// <summary>The first key of the server's key set (JWKS), or an empty reply.</summary>
        public override async Task<PublicKeyReply> GetRsaPublicKey(NetworkQualityRequest request, ServerCallContext context)
        {
            (_, JToken? json) = await LicenseServerRequests.SendAsync(HttpMethod.Get, _tenduke.PublicKeyUri, null, (NetworkQuality)request.NetworkQuality);
            // Takes the first entry of the keys array. A reply without a keys property is read as
            // the key object itself, and anything that is not a JSON object yields null.
            var key = (json?["keys"]?.FirstOrDefault() ?? json) as JObject;
            // n and e are the RSA modulus and exponent, which JWK gives in base64url. If either is
            // missing or empty, the reply is empty.
            string? modulus = key?.Value<string>("n"), exponent = key?.Value<string>("e");
            return string.IsNullOrEmpty(modulus) || string.IsNullOrEmpty(exponent) ? new PublicKeyReply()
                : new PublicKeyReply { Modulus = FromBase64Url(modulus!), Exponent = FromBase64Url(exponent!) };
        }

        public override async Task<Empty> UpdateAuthToken(AuthTokenRequest request, ServerCallContext context)
        {
            // Without a token, null is stored, which removes the setting, so later reads see no
            // token.
            await SettingService.StoreAsync(AUTH_TOKEN_SETTING, request.HasToken ? CryptographyHelper.AesEncrypt(SecretsManager.AuthTokenEncryptionKey, request.Token) : null);
            return new Empty();
        }

        public override async Task<LicenseAuthorizationReply> IsLicenseValid(LicenseValidRequest request, ServerCallContext context)
        {
            LicenseAuthorizationResponse result = await ValidateLicenseAsync(request.CheckOnline);
            // For a valid answer with no expirationDate, ExpirationDate is default and the ticks
            // sent are 0.
            return new LicenseAuthorizationReply { AuthState = (int)result.AuthState, NetworkQuality = (int)result.NetworkQuality, ExpirationTicks = result.ExpirationDate.Ticks };
        }

        /// <summary>Asks the licence server, unless an offline check may reuse the last valid answer; 423 (locked) is a licence blocked by an administrator.</summary>
        private async Task<LicenseAuthorizationResponse> ValidateLicenseAsync(bool checkOnline)
        {
            LicenseAuthorizationResponse? last = _lastValidation;
            // Only a valid cached answer is reused. After a refusal, or before any validation,
            // even an offline check asks the server.
            if (!checkOnline && last?.IsValid == true)
            {
                return last;
            }
            (int status, JToken? json) = await LicenseServerRequests.SendAsync(HttpMethod.Get, $"{_tenduke.LicenseApiUri}/validate", (await ReadTokenAsync())?.AccessToken);
            // Any JSON body counts as valid, and the status is looked at only when no JSON came
            // back. Then 423 means blocked and every other status means not authorized. Each
            // answer replaces the cache.
            return _lastValidation = json != null
                ? new LicenseAuthorizationResponse(LicenseAuthState.Valid) { ExpirationDate = json.Value<DateTime?>("expirationDate") ?? default }
                : new LicenseAuthorizationResponse(status == 423 ? LicenseAuthState.LicenseBlockedByAdmin : LicenseAuthState.NotAuthorized);
        }

        /// <summary>Validates again at each interval; a licence no longer valid ends the launcher's authorization.</summary>
        public override Task<Empty> StartVerificationTimer(Empty request, ServerCallContext context)
        {
            // Disposing the earlier timer first leaves only one timer running after repeated
            // calls.
            _verificationTimer?.Dispose();
            // The first check runs one interval after the start and then once per interval, and
            // each check goes online.
            _verificationTimer = new Timer(async _ =>
            {
                if (!(await ValidateLicenseAsync(true)).IsValid)
                {
                    NLogger.Warn("The licence is no longer valid");
                    // The timer stops itself after the first failure, so the denial is published
                    // once. Checking resumes only with a new StartVerificationTimer.
                    _verificationTimer?.Dispose();
                    _eventAggregator.GetEvent<IsLauncherAuthorizedEvent>().PublishCrossApplicationEvent(false);
                }
            }, null, _verificationInterval, _verificationInterval);
            return Task.FromResult(new Empty());
        }

        public override async Task<SubscriptionReply> GetCurrentSubscription(Empty request, ServerCallContext context)
        {
            // No reply, or a reply without entitlementId, gives Found false.
            string? entitlementId = (await AskAsync($"{_tenduke.LicenseApiUri}/subscription"))?.Value<string>("entitlementId");
            return entitlementId == null ? new SubscriptionReply() : new SubscriptionReply { Found = true, EntitlementId = entitlementId };
        }

        public override async Task<UserSessionReply> GetLastUserSession(Empty request, ServerCallContext context)
        {
            JToken? json = await AskAsync(_tenduke.UserInfoUri);
            // Any JSON reply counts as a found session, and a missing email becomes an empty
            // string.
            return json == null ? new UserSessionReply() : new UserSessionReply { Found = true, Email = json.Value<string>("email") ?? string.Empty };
        }

        /// <summary>A list of package names, or of objects with packageName.</summary>
        public override async Task<ApplicationsReply> GetAuthorizedApplications(Empty request, ServerCallContext context)
        {
            var reply = new ApplicationsReply();
            // A reply that is not a JSON array gives no names. An object entry gives its
            // packageName and any other entry gives its text; null or empty names are dropped.
            reply.PackageNames.AddRange(((await AskAsync($"{_tenduke.LicenseApiUri}/applications")) as JArray ?? new JArray())
                .Select(a => a.Type == JTokenType.Object ? a.Value<string>("packageName") : a.ToString()).Where(name => !string.IsNullOrEmpty(name)));
            return reply;
        }

        /// <summary>
        /// Sends the stored access token, or none when no token is readable. Only the JSON part of
        /// the answer is kept.
        /// </summary>
        private async Task<JToken?> AskAsync(string url) => (await LicenseServerRequests.SendAsync(HttpMethod.Get, url, (await ReadTokenAsync())?.AccessToken)).Json;

        private static async Task<AuthTokenDto?> ReadTokenAsync()
        {
            // The setting is read on every call, so a token written by UpdateAuthToken applies
            // from the next call on.
            string? encrypted = await SettingService.ReadAsync(AUTH_TOKEN_SETTING);
            if (string.IsNullOrEmpty(encrypted))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<AuthTokenDto>(CryptographyHelper.AesDecrypt(SecretsManager.AuthTokenEncryptionKey, encrypted!));
            }
            catch (Exception e)
            {
                NLogger.Warn("The stored licence token does not decrypt: it is no token", e);
                return null;
            }
        }

        private static ByteString FromBase64Url(string value)
        {
            // Turns base64url into standard base64 and pads it to a multiple of four. A
            // 22-character value gets (4 - 22 % 4) % 4 = 2 '=' characters, and a 24-character
            // value gets none.
            string base64 = value.Replace('-', '+').Replace('_', '/');
            return ByteString.FromBase64(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
