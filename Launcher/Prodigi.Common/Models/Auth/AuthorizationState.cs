namespace Zaltaria.Prodigi.ProdigiCommon.Models.Auth
{
    /// <summary>State of the stored licence token, as the licence service reports it.</summary>
    public enum AuthorizationState
    {
        TokenError,
        TokenValid,
        TokenValidOffline,
        TokenRefreshRequiredCheckOnline,
        AttemptReauthentication
    }
}
