using System.Threading.Tasks;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;

namespace Zaltaria.Prodigi.Launcher.Service.Interfaces
{
    /// <summary>
    /// The launcher's trial: starts it on the first run, then keeps it until its expiry (checked against the time server).
    /// </summary>
    public interface ITrialService
    {
        Task<LicenseAuthorizationResponse> IsAuthorizedAsync();
    }
}
