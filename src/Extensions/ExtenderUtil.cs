/*
 * Converts between DateTime and seconds since 1970-01-01. DateTime.MinValue and 0 map to each
 * other, so 1970-01-01 itself round-trips to MinValue. Fractional seconds are truncated.
 */
using System;

namespace BRAVITRA.Extensions
{
    public static class ExtenderUtil
    {
        public static long ToUnix(this DateTime dt)
        {
            return dt == DateTime.MinValue ? 0 : (long)(dt.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        }

        public static DateTime FromUnix(this long seconds)
        {
            return seconds == 0 ? DateTime.MinValue : new DateTime(1970, 1, 1).AddSeconds(seconds);
        }
    }
}
