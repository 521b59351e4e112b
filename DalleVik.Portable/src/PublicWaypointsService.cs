/*
 * Supplies public waypoints for a map area by filling in the tiled model base class with
 * waypoint-specific storage and download steps. GetWaypoints hands the bounds to the base
 * GetModels. The overrides read a tile's stored set, download waypoints for one tile or for a
 * batch of tiles, and write a tile's models back with fresh timestamps. Download failures and null
 * replies become empty lists, so the base gets a collection rather than an exception or null.
 */
namespace DalleVik.Portable
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Services;

    using Xamarin.Forms;

    public class PublicWaypointsService : TiledModelServiceBase<PublicWaypoint>, IPublicWaypointService
    {
        /// <summary>
        /// GetTiledZoom truncates this value, so the default of 5.5 gives tiles at zoom 5.
        /// </summary>
        private const double DefaultMinimumVisibleZoom = 5.5;

        private IPublicWaypointsServiceClient publicWaypointsServiceClient;

        private PublicWaypointsRepository publicWaypointsRepository;

        private double minimumVisibleZoom = DefaultMinimumVisibleZoom;

        public double MinimumVisibleZoom { get => this.minimumVisibleZoom; set => this.minimumVisibleZoom = value; }

        public PublicWaypointsService(
            IPublicWaypointsServiceClient publicWaypointsServiceClient,
            PublicWaypointsRepository publicWaypointsRepository)
        {
            this.publicWaypointsRepository = publicWaypointsRepository;
            this.publicWaypointsServiceClient = publicWaypointsServiceClient;
        }

        public async Task<IEnumerable<PublicWaypoint>> GetWaypoints(Bounds boundingBox)
        {
            return await this.GetModels(boundingBox);
        }

        protected override async Task<TiledModels<PublicWaypoint>> GetCachedModelsForTile(Tile tile)
        {
            var modelsForTile = await this.publicWaypointsRepository?.Get(tile);

            if (modelsForTile != null)
            {
                // The stored set is stamped with the tile that was requested before it is
                // returned.
                modelsForTile.Tile = tile;
            }

            return modelsForTile;
        }

        protected override async Task<IEnumerable<PublicWaypoint>> DownloadModelsForTile(Tile tile, DateTime modifiedAfter)
        {
            IEnumerable<PublicWaypoint> modelsForTile;

            try
            {
                // Any exception here, including one from a null client, turns into an empty list
                // below.
                modelsForTile = await this.publicWaypointsServiceClient?.GetPublicWaypoints(tile.Region, modifiedAfter);
            }
            catch (Exception)
            {
                return new List<PublicWaypoint>();
            }

            if (modelsForTile == null)
            {
                return new List<PublicWaypoint>();
            }

            return modelsForTile;
        }

        protected override async Task<IEnumerable<PublicWaypoint>> DownloadModelsForTiles(IEnumerable<TiledModels<PublicWaypoint>> tiles)
        {
            if (tiles == null || !tiles.Any())
            {
                return new List<PublicWaypoint>();
            }

            IEnumerable<PublicWaypoint> allWaypointsForAllTiles;

            try
            {
                // Each tile goes out with its own LastQuery. One request therefore asks, per tile,
                // only for waypoints changed since that tile was last queried.
                allWaypointsForAllTiles = await this.publicWaypointsServiceClient?.GetPublicWaypoints(tiles.Select(t => new Tuple<Bounds, DateTime>(t.Tile.Region, t.LastQuery)));
            }
            catch (Exception)
            {
                return new List<PublicWaypoint>();
            }

            if (allWaypointsForAllTiles == null)
            {
                return new List<PublicWaypoint>();
            }

            return allWaypointsForAllTiles;
        }

        protected override int GetTiledZoom()
        {
            // The cast truncates toward zero, so 5.9 becomes 5.
            return (int)this.MinimumVisibleZoom;
        }

        protected override async Task UpdateRepository(TiledModels<PublicWaypoint> tiledModels)
        {
            // One timestamp feeds both dates, so a tile's modified time and query time are equal
            // after an update.
            var now = SyncTime.UtcNow;

            // The upsert is keyed by the tile and replaces that tile's stored models with the ones
            // passed in.
            await this.publicWaypointsRepository?.Upsert(c =>
                {
                    c.Tile = tiledModels.Tile;
                    c.Models = tiledModels.Models;
                    c.LastModifiedDate = now;
                    c.LastQuery = now;
                },
                    tiledModels.Tile);
        }
    }
}
