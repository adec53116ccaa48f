/*
 * Wraps the launcher's licence gRPC service and turns each protobuf reply into the program's own
 * models. Each call goes over the shared named pipe and awaits one unary RPC. Enum states are sent
 * as integers and cast back. A reply's Found flag becomes a null result when it is false. Only the
 * fields each reply carries are filled in on the models it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using LicenseAuthServiceProto;
using Newtonsoft.Json;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Licenses;
using Zaltaria.Prodigi.ProdigiCommon.Models.Apps;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients
{
    public interface IProdigiLicenseAuthServiceClient : IProdigiGrpcServiceClient
    {
        /// <summary>
        /// Sends the whole configuration as one JSON string made by Json.NET, which the service
        /// must read back.
        /// </summary>
        Task InitializeAsync(TendukeConfiguration configuration);

        /// <summary>The state of the stored licence token and the network quality.</summary>
        Task<AuthorizationResponse> IsAuthorizedAsync();

        /// <summary>The licence server's public key, or null when it gives none.</summary>
        Task<RSA?> GetRsaPublicKeyAsync(NetworkQuality networkQuality);

        /// <summary>Stores the serialized token of a sign-in; null forgets the stored one.</summary>
        Task UpdateAuthTokenAsync(string? serializedAuthToken);

        Task<LicenseAuthorizationResponse> IsLicenseValidAsync(bool checkOnline);

        Task StartVerificationTimerAsync();

        Task<LicenseDto?> GetCurrentSubscriptionAsync();

        Task<UserSession?> GetLastUserSessionAsync();

        Task<IEnumerable<AppBase>> GetAuthorizedApplicationsAsync();
    }

    public sealed class ProdigiLicenseAuthServiceClient : IProdigiLicenseAuthServiceClient
    {
        private readonly GrpcLicenseAuthService.GrpcLicenseAuthServiceClient _client = new(ProdigiGrpcChannel.Create());

        /// <summary>
        /// gRPC fails a call that is still running at the deadline with an RpcException whose
        /// status is DeadlineExceeded.
        /// </summary>
        public async Task IsAliveAsync(DateTime deadline) => await _client.IsAliveAsync(new Empty(), deadline: deadline);

        /// <summary>
        /// The configuration travels as JSON rather than as protobuf fields, so its shape is
        /// defined by the serializer's output.
        /// </summary>
        public async Task InitializeAsync(TendukeConfiguration configuration) =>
            await _client.InitializeAsync(new TendukeConfigurationMessage { Json = JsonConvert.SerializeObject(configuration) });

        public async Task<AuthorizationResponse> IsAuthorizedAsync()
        {
            AuthorizationReply reply = await _client.IsAuthorizedAsync(new Empty());
            // The integers are cast straight to the enums with no range check, so both ends must
            // number the values the same way; an unknown number stays as an unnamed enum value.
            return new AuthorizationResponse((AuthorizationState)reply.State, (NetworkQuality)reply.NetworkQuality);
        }

        public async Task<RSA?> GetRsaPublicKeyAsync(NetworkQuality networkQuality)
        {
            PublicKeyReply reply = await _client.GetRsaPublicKeyAsync(new NetworkQualityRequest { NetworkQuality = (int)networkQuality });
            // An empty modulus is how the service signals that it has no key.
            if (reply.Modulus.IsEmpty)
            {
                return null;
            }
            RSA rsa = RSA.Create();
            // RSAParameters take big-endian bytes, so the common exponent 65537 arrives as 01 00
            // 01. Each call makes a new RSA object, and the caller owns it.
            rsa.ImportParameters(new RSAParameters { Modulus = reply.Modulus.ToByteArray(), Exponent = reply.Exponent.ToByteArray() });
            return rsa;
        }

        /// <summary>
        /// HasToken lets the service tell null from an empty string. Null gives HasToken false and
        /// Token "", while "" gives HasToken true and Token "".
        /// </summary>
        public async Task UpdateAuthTokenAsync(string? serializedAuthToken) =>
            await _client.UpdateAuthTokenAsync(new AuthTokenRequest { HasToken = serializedAuthToken != null, Token = serializedAuthToken ?? string.Empty });

        public async Task<LicenseAuthorizationResponse> IsLicenseValidAsync(bool checkOnline)
        {
            LicenseAuthorizationReply reply = await _client.IsLicenseValidAsync(new LicenseValidRequest { CheckOnline = checkOnline });
            // The ticks are read as UTC. Zero gives DateTime.MinValue, and a value outside
            // DateTime's range throws ArgumentOutOfRangeException.
            return new LicenseAuthorizationResponse((LicenseAuthState)reply.AuthState, (NetworkQuality)reply.NetworkQuality)
            {
                ExpirationDate = new DateTime(reply.ExpirationTicks, DateTimeKind.Utc)
            };
        }

        public async Task StartVerificationTimerAsync() => await _client.StartVerificationTimerAsync(new Empty());

        public async Task<LicenseDto?> GetCurrentSubscriptionAsync()
        {
            SubscriptionReply reply = await _client.GetCurrentSubscriptionAsync(new Empty());
            // Only EntitlementId is filled in; every other LicenseDto member keeps its default.
            return reply.Found ? new LicenseDto { EntitlementId = reply.EntitlementId } : null;
        }

        public async Task<UserSession?> GetLastUserSessionAsync()
        {
            UserSessionReply reply = await _client.GetLastUserSessionAsync(new Empty());
            // Only the email is filled in on the session's user information.
            return reply.Found ? new UserSession { UserInformation = new UserInformation { Email = reply.Email } } : null;
        }

        /// <summary>
        /// ToList builds the applications once, so enumerating the result again does not re-run the
        /// projection. Each AppBase carries only its package name.
        /// </summary>
        public async Task<IEnumerable<AppBase>> GetAuthorizedApplicationsAsync() =>
            (await _client.GetAuthorizedApplicationsAsync(new Empty())).PackageNames.Select(name => new AppBase { PackageName = name }).ToList();
    }
}
