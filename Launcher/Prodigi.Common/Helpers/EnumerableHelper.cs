using System.Collections.Generic;
using System.Linq;

namespace Zaltaria.Prodigi.ProdigiCommon.Helpers
{
    public static class EnumerableHelper
    {
        /// <summary>The first item, or default when the sequence is null or empty.</summary>
        public static T? CheckAndReturnFirstOrDefault<T>(this IEnumerable<T>? source)
        {
            return source == null ? default : source.FirstOrDefault();
        }
    }
}
