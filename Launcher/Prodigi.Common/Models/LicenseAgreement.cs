using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zaltaria.Prodigi.ProdigiCommon.Models
{
    /// <summary>
    /// The stored licence acceptance (with the EULA version it was given for) and whether the
    /// desktop shortcut was made.
    /// </summary>
    public sealed class LicenseAgreement
    {
        public bool IsLicenseAccepted { get; set; }

        // Stored as "1.0": System.Version has no settable properties to read back from an object.
        [JsonConverter(typeof(VersionConverter))]
        public Version? EulaVersion { get; set; }

        public bool IsShortcutCreated { get; set; }
    }
}
