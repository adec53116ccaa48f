using System.Threading.Tasks;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

namespace Zaltaria.Prodigi.Launcher.Service.Interfaces
{
    /// <summary>
    /// The launcher's licence authorization: initializes the licence service, then authorizes or activates.
    /// </summary>
    public interface ILauncherAuthClient : IAuthClient
    {
        /// <summary>Hands the licence configuration to the licence service; throws when the service does not answer.</summary>
        Task FinalizeInitAsync();

        Task<LicenseAuthorizationResponse> ActivateAsync(ActivationInfo activationInfo, NetworkQuality networkQualityStatus);
    }
}
