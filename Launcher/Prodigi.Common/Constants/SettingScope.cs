using System.Collections.Generic;

namespace Zaltaria.Prodigi.ProdigiCommon.Constants
{
    /// <summary>The scopes of the program's settings, one for each application; each is also its log's name.</summary>
    public static class SettingScope
    {
        public const string LAUNCHER = "ProdigiOnlineLauncher";

        public static readonly IReadOnlyList<string> ALL_SCOPES = new[] { LAUNCHER };
    }
}
