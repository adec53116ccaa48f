using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils
{
    /// <summary>
    /// The .NET Core file and string calls the program makes that .NET Framework 4.8 lacks, under the same names.
    /// </summary>
    public static class NetFrameworkExtensions
    {
        extension(File)
        {
            public static Task WriteAllTextAsync(string path, string contents) => Task.Run(() => File.WriteAllText(path, contents));
        }

        public static bool Contains(this string text, string value, StringComparison comparisonType) => text.IndexOf(value, comparisonType) >= 0;

        /// <summary>The files matching <paramref name="searchPattern"/>, in subfolders too when asked, skipping folders that cannot be read when asked.</summary>
        public static IEnumerable<FileInfo> EnumerateFiles(this DirectoryInfo directory, string searchPattern, EnumerationOptions options)
        {
            IEnumerable<FileInfo> files;
            IEnumerable<DirectoryInfo> subdirectories;
            try
            {
                files = directory.GetFiles(searchPattern);
                subdirectories = options.RecurseSubdirectories ? directory.GetDirectories() : Array.Empty<DirectoryInfo>();
            }
            catch (Exception e) when (options.IgnoreInaccessible && (e is UnauthorizedAccessException || e is System.Security.SecurityException))
            {
                return Enumerable.Empty<FileInfo>();
            }
            return files.Concat(subdirectories.SelectMany(d => d.EnumerateFiles(searchPattern, options)));
        }
    }

    /// <summary>The options of <see cref="NetFrameworkExtensions.EnumerateFiles"/> (.NET Core's System.IO.EnumerationOptions).</summary>
    public sealed class EnumerationOptions
    {
        public bool IgnoreInaccessible { get; set; }

        public bool RecurseSubdirectories { get; set; }
    }
}
