using System.IO;

namespace Zaltaria.Prodigi.ProdigiCommon.Constants
{
    public static partial class ProdigiConstants
    {
        /// <summary>The named pipe on which the launcher hosts the gRPC services for every application.</summary>
        public const string PIPE_CHANNEL_NAME = "ProdigiGrpcPipe";

        /// <summary>The process name of an application (its executable's name without the extension).</summary>
        public static string GetApplicationProcessName(string applicationName) => Path.GetFileNameWithoutExtension(applicationName);
    }
}
