using System;

namespace LandeRen.Foundation.Common
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Milliseconds since the Unix epoch. For example, 1970-01-01 00:00:01 UTC gives 1000. A
        /// Local-kind value is converted to UTC first.
        /// </summary>
        public static long GetTime(this DateTime dateTime)
        {
            return (long)(Utc(dateTime) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static long GetTimeInSeconds(this DateTime dateTime)
        {
            // Whole seconds since the epoch, truncated toward zero.
            return (long)(Utc(dateTime) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        private static DateTime Utc(DateTime dateTime)
        {
            return dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
        }
    }
}
