using System;

namespace DalleVik.Portable.Extensions
{
    public static class DataStaleExtensions
    {
        /// <summary>
        /// A reading with no time, or older than StaleAfter, is stale.
        /// </summary>
        public static readonly TimeSpan StaleAfter = TimeSpan.FromDays(1);

        public static bool DataIsStale(this DateTime? time) => time == null || time.Value.DataIsStale();

        public static bool DataIsStale(this DateTime time) => DateTime.UtcNow - time.ToUniversalTime() > StaleAfter;
    }
}
