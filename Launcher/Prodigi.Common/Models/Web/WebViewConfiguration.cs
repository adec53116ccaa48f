using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;

namespace Zaltaria.Prodigi.ProdigiCommon.Models.Web
{
    /// <summary>Settings of an embedded browser window.</summary>
    public sealed class WebViewConfiguration
    {
        public bool ClearCookies { get; set; }

        public bool DisableDefaultContextMenu { get; set; }

        /// <summary>HTML colour text (e.g. "#787878"); empty means white.</summary>
        public string DefaultBackgroundColor { get; set; } = string.Empty;

        public NetworkQuality NetworkQuality { get; set; }
    }
}
