using System;

namespace Zaltaria.Prodigi.ProdigiCommon.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>Unix time in seconds of the given moment (local times are converted to UTC first).</summary>
        public static long UtcTimestamp(this DateTime dateTime) => new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
    }
}
