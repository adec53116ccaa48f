// Stand-in for the WinRT Windows package store APIs: no package is installed here and this process has no package identity.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        private Package() { }

        /// <summary>The calling process's package; an unpackaged process has none and gets InvalidOperationException.</summary>
        public static Package Current => throw new InvalidOperationException("The process has no package identity.");
    }
}

namespace Windows.Management.Deployment
{
    public sealed class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName) => Enumerable.Empty<Package>();
    }
}
