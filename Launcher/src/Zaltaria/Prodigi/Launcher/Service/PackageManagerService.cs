using System.Reflection;
using Zaltaria.Prodigi.ProdigiCommon.Models;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

namespace Zaltaria.Prodigi.Launcher.Service
{
    /// <summary>
    /// The program's packages. The Windows package store has no package of the launcher here, so the
    /// launcher's own package is told by its assembly (the launcher executable, which holds this class).
    /// </summary>
    public sealed partial class PackageManagerService : IPackageManagerService
    {
        public ProdigiPackage? GetLauncherPackage()
        {
            AssemblyName launcher = typeof(PackageManagerService).Assembly.GetName();
            return launcher.Version is null ? null : new ProdigiPackage { Name = launcher.Name, Version = launcher.Version };
        }
    }
}
