/*
 * Stores tiled public waypoint sets through the shared tiled repository base, adding only the
 * mapping from a tile to its Guid key.
 */
namespace DalleVik.Portable
{
    using System;

    using Akavache;

    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Storage;

    public class PublicWaypointsRepository : TiledModelRepository<TiledPublicWaypoints>
    {
        public PublicWaypointsRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<TiledPublicWaypoints> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }

        /// <summary>
        /// Puts X, Y, zoom and slice into the Guid's leading fields, casting Y and zoom to short
        /// and slice to byte. The next byte is fixed at 1 and the rest are zero.
        /// </summary>
        protected override Guid ToGuid(Tile tile)
        {
            return new Guid(tile.X, (short)tile.Y, (short)tile.Zoom, (byte)tile.Slice, (byte)1, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0);
        }
    }
}
