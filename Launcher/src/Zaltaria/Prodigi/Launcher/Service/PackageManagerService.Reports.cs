using System;
using System.Collections.Generic;
using System.Linq;
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.Launcher.Service
{
    public sealed partial class PackageManagerService
    {
        /// <summary>
        /// The Windows package store holds no package of the program here, so the installed packages are the
        /// launcher's own.
        /// </summary>
        public IEnumerable<ProdigiPackage> GetProdigiPackages(Func<ProdigiPackage, bool> filter) =>
            new[] { GetLauncherPackage() }.Where(p => p != null && filter(p)).ToList();
    }
}
