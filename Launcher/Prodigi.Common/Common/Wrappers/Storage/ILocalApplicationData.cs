using System.Threading.Tasks;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;

namespace Zaltaria.Prodigi.Common.Wrappers.Storage
{
    /// <summary>
    /// The program's folders and the files it keeps in them.
    /// </summary>
    public interface ILocalApplicationData
    {
        string GetFolderPath(FolderType folderType);

        Task CreateFolderAsync(string folderName, FolderType folderType);

        Task CreateFileAsync(string content, string fileName, FolderType folderType);

        Task DeleteItemAsync(string itemName, FolderType folderType);
    }
}

namespace Zaltaria.Prodigi.Common.Wrappers.Storage.Enums
{
    public enum FolderType
    {
        /// <summary>The program's data folder (%LOCALAPPDATA%\Prodigi).</summary>
        Prodigi,
        /// <summary>The folder the executable runs from.</summary>
        BaseExecutingDirectory,
        /// <summary>The user's desktop.</summary>
        Desktop
    }
}
