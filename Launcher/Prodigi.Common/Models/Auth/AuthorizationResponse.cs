using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;

namespace Zaltaria.Prodigi.ProdigiCommon.Models.Auth
{
    /// <summary>The token state and the network quality measured while checking it.</summary>
    public sealed class AuthorizationResponse
    {
        public AuthorizationResponse(AuthorizationState state = default, NetworkQuality networkQuality = default)
        {
            State = state;
            NetworkQuality = networkQuality;
        }

        public AuthorizationState State { get; set; }

        public NetworkQuality NetworkQuality { get; set; }
    }
}
