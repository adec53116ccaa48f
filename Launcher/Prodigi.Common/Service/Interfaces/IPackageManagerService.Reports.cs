using System;
using System.Collections.Generic;
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces
{
    public partial interface IPackageManagerService
    {
        /// <summary>The installed packages of the program that <paramref name="filter"/> accepts.</summary>
        IEnumerable<ProdigiPackage> GetProdigiPackages(Func<ProdigiPackage, bool> filter);
    }
}
