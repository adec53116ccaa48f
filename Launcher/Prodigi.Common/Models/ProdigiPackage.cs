using System;

namespace Zaltaria.Prodigi.ProdigiCommon.Models
{
    /// <summary>An installed application package of the program.</summary>
    public sealed partial class ProdigiPackage
    {
        public string Name { get; set; } = string.Empty;

        public Version Version { get; set; } = new(0, 0);
    }
}
