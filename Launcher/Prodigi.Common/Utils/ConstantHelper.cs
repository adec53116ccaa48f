namespace Zaltaria.Prodigi.ProdigiCommon.Utils
{
    public static class ConstantHelper
    {
        /// <summary>
        /// The settings file that ships beside the executable.
        /// </summary>
        public const string ConfigurationFilename = "appsettings.json";

        public const string CONFIG_APP_UDP_PORT = "App:UdpPort";
    }
}
