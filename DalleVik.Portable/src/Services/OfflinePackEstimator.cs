/*
 * Estimates how many tiles and bytes an offline pack will have for given bounds, counting the tile
 * rectangle the bounds cover at each zoom from 13 down to 0. A null bounds gives zero for both.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class OfflinePackEstimator
    {
        public static readonly int MaximumZoom = 13;
        public static readonly int MinimumZoom = 0;
        private static readonly long BytesPerTile = 39_600;
        private static readonly long BasePackageSize = 16777216;

        public long EstimateDownloadSize(Bounds bounds)
        {
            if (bounds == null)
            {
                return 0;
            }

            // Example: 100 tiles give 100 × 39,600 + 16,777,216 = 20,737,216 bytes.
            return EstimatedTileCount(bounds) * BytesPerTile + BasePackageSize;
        }

        public int EstimatedTileCount(Bounds bounds)
        {
            if (bounds == null)
            {
                return 0;
            }

            var result = 0;
            // Covers 14 zoom levels. Bounds that fall inside one tile at every level count one
            // tile per level, which gives 14.
            for (var z = MaximumZoom; z >= 0; z--)
            {
                var start = new Tile(bounds.BottomLeft, z);
                var end = new Tile(bounds.TopRight, z);
                var width = (end.X - start.X) + 1;
                // Height is the bottom-left Y minus the top-right Y, so tile rows are numbered
                // downward. The +1 makes the count inclusive.
                var height = (start.Y - end.Y) + 1;
                result += width * height;
            }

            return result;
        }
    }
}
