using System.IO;

namespace Zaltaria.Prodigi.ProdigiCommon.Helpers
{
    public static partial class IOHelper
    {
        /// <summary>Deletes the file when it is there; a missing file is not an error.</summary>
        public static void DeleteFileIfExist(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
