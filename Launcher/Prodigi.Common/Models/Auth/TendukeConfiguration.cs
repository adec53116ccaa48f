using Microsoft.Extensions.Configuration;

namespace Zaltaria.Prodigi.ProdigiCommon.Models.Auth
{
    /// <summary>
    /// The licence server's addresses and client settings, read from the "Tenduke" section of the
    /// configuration, with the session token of this computer.
    /// </summary>
    public sealed class TendukeConfiguration
    {
        public const string SECTION = "Tenduke";

        public static string Scope => "openid profile email";

        public TendukeConfiguration(IConfiguration configuration, string sessionToken)
        {
            IConfigurationSection section = configuration.GetSection(SECTION);
            AuthzUri = section[nameof(AuthzUri)];
            LocalisedAuthzUri = section[nameof(LocalisedAuthzUri)] ?? AuthzUri;
            TokenUri = section[nameof(TokenUri)];
            UserInfoUri = section[nameof(UserInfoUri)];
            ClientId = section[nameof(ClientId)];
            RedirectUri = section[nameof(RedirectUri)];
            InvitationUri = section[nameof(InvitationUri)];
            ActivationUri = section[nameof(ActivationUri)];
            LicenseApiUri = section[nameof(LicenseApiUri)];
            PublicKeyUri = section[nameof(PublicKeyUri)];
            SessionToken = sessionToken;
        }

        /// <summary>Used by the gRPC service, which receives the values over the pipe.</summary>
        public TendukeConfiguration()
        {
        }

        public string AuthzUri { get; set; }
        public string LocalisedAuthzUri { get; set; }
        public string TokenUri { get; set; }
        public string UserInfoUri { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        /// <summary>Format string: {0} activation code, {1} email.</summary>
        public string InvitationUri { get; set; }
        /// <summary>Format string: {0} activation code, {1} email.</summary>
        public string ActivationUri { get; set; }
        /// <summary>Base address of the licence API (licences, subscription, session, applications).</summary>
        public string LicenseApiUri { get; set; }
        public string PublicKeyUri { get; set; }
        public string SessionToken { get; set; }
    }
}
