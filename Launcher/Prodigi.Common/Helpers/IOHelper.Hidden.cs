using System.IO;
using System.Threading.Tasks;

namespace Zaltaria.Prodigi.ProdigiCommon.Helpers
{
    public static partial class IOHelper
    {
        /// <summary>Writes (or overwrites) the file with the content and marks it hidden; its folder is made if missing.</summary>
        public static async Task CreateHiddenFileAsync(string path, string content)
        {
            string? folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // A hidden file cannot be opened for overwriting on Windows, so its attributes are reset first.
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }

            using (var writer = new StreamWriter(path, false))
            {
                await writer.WriteAsync(content).ConfigureAwait(false);
            }

            File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
        }
    }
}
