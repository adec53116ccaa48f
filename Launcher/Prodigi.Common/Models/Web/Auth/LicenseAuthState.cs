/*
 * States a licence check can end in; only Valid and Authorized count as valid.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth
{
    public enum LicenseAuthState
    {
        NotAuthorized,
        Authorized,
        Valid,
        RequiresActivation,
        ActivationFailed,
        TokenRefreshFailed,
        LicenseBlockedByAdmin
    }
}
