// Stand-in for the WinRT Windows package store APIs: no package is installed here and this process has no package identity.
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        private Package() { }
    }
}

namespace Windows.Management.Deployment
{
    public sealed class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName) => Enumerable.Empty<Package>();
    }
}
