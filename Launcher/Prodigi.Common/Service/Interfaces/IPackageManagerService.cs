using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces
{
    /// <summary>The program's application packages.</summary>
    public partial interface IPackageManagerService
    {
        /// <summary>The launcher's own package; null when it cannot be told.</summary>
        ProdigiPackage? GetLauncherPackage();
    }
}
