using System;

namespace Zaltaria.Prodigi.ProdigiCommon.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Runs <paramref name="action"/> on the value unless it is null.</summary>
        public static void IfNotNull<T>(this T? value, Action<T> action) where T : class
        {
            if (value != null)
            {
                action(value);
            }
        }
    }
}
