/*
 * The check's state and the network quality measured along with it, plus an expiry date; IsValid
 * folds the state into one yes-or-no answer.
 */
using System;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;

namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth
{
    /// <summary>Outcome of a licence or trial check.</summary>
    public sealed class LicenseAuthorizationResponse
    {
        public LicenseAuthorizationResponse(LicenseAuthState authState, NetworkQuality networkQuality = default)
        {
            AuthState = authState;
            NetworkQuality = networkQuality;
        }

        public LicenseAuthState AuthState { get; set; }

        /// <summary>
        /// No setter, so the quality is fixed when the response is built; AuthState, by contrast,
        /// can be changed later.
        /// </summary>
        public NetworkQuality NetworkQuality { get; }

        /// <summary>
        /// The constructor does not set this, so it stays DateTime.MinValue unless a caller assigns
        /// it.
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>A validated licence or a granted trial.</summary>
        public bool IsValid => AuthState == LicenseAuthState.Valid || AuthState == LicenseAuthState.Authorized;
    }
}
