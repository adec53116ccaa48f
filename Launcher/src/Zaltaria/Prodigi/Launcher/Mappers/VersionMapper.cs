using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Prodigi.Launcher.Mappers
{
    /// <summary>Maps an installed package to its line in the support reports.</summary>
    public static class VersionMapper
    {
        public static ReadableString? GetPackageInfo(ProdigiPackage package) =>
            package == null ? null : (ReadableString)$"{package.Name}: {package.Version}";
    }
}
