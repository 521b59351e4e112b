using System;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Utilities
{
    public static class DateTimeUtilities
    {
        // Seconds since 1970 stay below 1e11 until the year 5138, so a larger value is milliseconds.
        public static DateTime DateTimeFromUnixMillisecondsOrSeconds(long value)
        {
            return value >= 100000000000L ? SyncTime.FromUnixMilliseconds(value) : SyncTime.FromUnixSeconds(value);
        }
    }
}
