// Stand-in for the Tenduke.Client sign-in SDK: the desktop client base that holds the configuration, the last
// authorization and the computer's id.
using System;
using System.Security.Cryptography;
using System.Text;
using Tenduke.Client.Authorization;

namespace Tenduke.Client.WinBase
{
    public abstract class BaseWinClient<TConfig>
    {
        public TConfig OAuthConfig { get; set; }

        public AuthorizationInfo Authorization { get; set; }

        /// <summary>Identifies this computer: a hash of its name, the same on every run.</summary>
        public string ComputerId { get; set; } = ComputeComputerId();

        public bool IsAuthorized() => Authorization?.AccessTokenResponse != null;

        private static string ComputeComputerId()
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").ToLowerInvariant();
        }
    }
}
