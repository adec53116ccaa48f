// Stand-in for the Tenduke.Client sign-in SDK: the OAuth configuration types (plain holders of the values the launcher sets).
using System.Security.Cryptography;

namespace Tenduke.Client.Config
{
    /// <summary>Configuration of a sign-in that runs in a browser window and exchanges its result at the token endpoint.</summary>
    public interface IBrowserBasedAuthorizationConfig
    {
        string AuthzUri { get; }
        string TokenUri { get; }
        string ClientID { get; }
        string RedirectUri { get; }
        string Scope { get; }
        /// <summary>Public key of the licence server; the ID token it issues must be signed with it.</summary>
        RSA SignerKey { get; }
    }

    public interface IAuthorizationCodeGrantConfig : IBrowserBasedAuthorizationConfig
    {
        bool UsePkce { get; }
    }

    public class AuthorizationCodeGrantConfig : IAuthorizationCodeGrantConfig
    {
        public string AuthzUri { get; set; }
        public string TokenUri { get; set; }
        public string UserInfoUri { get; set; }
        public string ClientID { get; set; }
        public string RedirectUri { get; set; }
        public string Scope { get; set; }
        public RSA SignerKey { get; set; }
        public bool UsePkce { get; set; }
    }
}
