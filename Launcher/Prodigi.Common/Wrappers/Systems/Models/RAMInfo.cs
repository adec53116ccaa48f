using System.Globalization;

namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems.Models
{
    /// <summary>The machine's memory in bytes, as written in the support reports.</summary>
    public sealed class RAMInfo
    {
        public long TotalBytes { get; set; }

        public long AvailableBytes { get; set; }

        /// <summary>The total memory in GB; with <paramref name="withAvailable"/> the available memory too.</summary>
        public string ToString(bool withAvailable) =>
            withAvailable ? $"{ToGigabytes(TotalBytes)} GB ({ToGigabytes(AvailableBytes)} GB available)" : $"{ToGigabytes(TotalBytes)} GB";

        private static string ToGigabytes(long bytes) => (bytes / 1073741824.0).ToString("0.0", CultureInfo.InvariantCulture);
    }
}
