using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Extensions
{
    public static class SnapshotExtensions
    {
        /// <summary>
        /// A snapshot of the map type most of the snapshots with a Url have; null when none has a Url.
        /// </summary>
        public static Snapshot GetMajoritySnapshotByMapType(this IEnumerable<Snapshot> snapshots) =>
            snapshots.Where(s => !string.IsNullOrEmpty(s?.Url))
                .GroupBy(s => s.MapType)
                .OrderByDescending(g => g.Count())
                .FirstOrDefault()?.First();
    }
}
