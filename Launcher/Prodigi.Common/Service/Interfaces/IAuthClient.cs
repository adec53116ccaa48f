using System.Threading.Tasks;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces
{
    /// <summary>
    /// Licence authorization of an application: checks the stored sign-in and validates the licence,
    /// reporting its progress through the callback.
    /// </summary>
    public interface IAuthClient
    {
        Task<LicenseAuthorizationResponse> AuthorizeAsync(AuthenticationProgressDelegate showStatusMessageCallback, string? onlineMessageOverride = null, bool reportValidationStart = true);
    }
}
