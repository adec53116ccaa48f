using System.Security.Cryptography;
using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;

namespace Zaltaria.Prodigi.Launcher.Models.LMS
{
    /// <summary>
    /// The licence server sign-in of this computer: its session token, the sign-in (in a browser window) and its tokens.
    /// </summary>
    public interface ITendukeSession
    {
        /// <summary>Tokens of the last sign-in; null when not signed in.</summary>
        AuthTokenDto AuthToken { get; }

        string GetSessionToken();

        void Initialize(TendukeConfiguration tendukeConfigurationValue);

        /// <summary>Signs in again, checking the tokens with the licence server's public key.</summary>
        void ConfigureNetwork(RSA publicKey, NetworkQuality networkQuality);

        void Activate(RSA publicKey, ActivationInfo activation, NetworkQuality networkQuality);

        bool IsActivated();
    }
}
