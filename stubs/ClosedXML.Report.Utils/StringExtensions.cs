// Stand-in for ClosedXML.Report.Utils: the ReplaceFirst string extension.
using System;

namespace ClosedXML.Report.Utils
{
    public static class StringExtensions
    {
        /// <summary>Replaces the first ordinal occurrence of search; text without it comes back unchanged.</summary>
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            int at = text.IndexOf(search, StringComparison.Ordinal);
            return at < 0 ? text : text.Substring(0, at) + replace + text.Substring(at + search.Length);
        }
    }
}
