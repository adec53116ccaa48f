/*
 * Maps each FolderType to a folder and does folder and file work inside it. Every method goes
 * through GetFolderPath, which creates the folder before returning it, so callers never have to
 * create the base folder first. The async methods only move the synchronous file system calls onto
 * the thread pool, so their exceptions show up when the returned task is awaited.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;

namespace Zaltaria.Prodigi.Common.Wrappers.Storage
{
    public sealed class LocalApplicationData : ILocalApplicationData
    {
        public string GetFolderPath(FolderType folderType)
        {
            // The default arm takes Desktop and any other FolderType value, so an unlisted value
            // resolves to the desktop.
            string path = folderType switch
            {
                FolderType.Prodigi => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prodigi"),
                FolderType.BaseExecutingDirectory => AppDomain.CurrentDomain.BaseDirectory,
                _ => Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            Directory.CreateDirectory(path);
            return path;
        }

        public Task CreateFolderAsync(string folderName, FolderType folderType) =>
            Task.Run(() => Directory.CreateDirectory(Path.Combine(GetFolderPath(folderType), folderName)));

        public Task CreateFileAsync(string content, string fileName, FolderType folderType) =>
            Task.Run(() => File.WriteAllText(Path.Combine(GetFolderPath(folderType), fileName), content));

        public Task DeleteItemAsync(string itemName, FolderType folderType) =>
            Task.Run(() =>
            {
                string path = Path.Combine(GetFolderPath(folderType), itemName);
                // An existing folder is removed with everything in it; any other path goes to
                // File.Delete.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
            });
    }
}
