using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Constants
{
    public static partial class ProdigiConstants
    {
        public const string CONFIG_TIME_SERVER_URL = "Urls:TimeServer";
        public const string CONFIG_ESSENTIAL_RESOURCES_LOCATION = "Urls:EssentialResourcesLocation";

        /// <summary>Hidden folder under the user's profile that keeps the program's own records.</summary>
        public static readonly string HiddenProdigiSubFolderName = ".prodigi" + Path.DirectorySeparatorChar;

        public static readonly char[] FORBIDDEN_CHARACTERS_WINDOWS_FILENAME = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

        /// <summary>
        /// Base URL of the resource server (ends with '/'), read from the settings file beside the executable.
        /// </summary>
        public static string EssentialResourcesLocation { get; set; } = new ConfigurationBuilder()
            .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
            .AddJsonFile(ConstantHelper.ConfigurationFilename, optional: true)
            .Build()[CONFIG_ESSENTIAL_RESOURCES_LOCATION] ?? string.Empty;
    }
}
