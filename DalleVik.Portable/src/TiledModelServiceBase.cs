/*
 * Answers a bounding-box query by cutting it into tiles at the zoom a subclass chooses, reading
 * each tile from the cache and collecting tiles that are missing, stale or invalidated for one
 * batch download. Cached and downloaded models are merged by Guid, a downloaded model replacing a
 * cached one only when its LastModifiedDate is later. Downloaded models are attached to their
 * tile, and every downloaded tile is stamped with the query time, written back through
 * UpdateRepository and cleared from invalidation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.TiledModels;

namespace DalleVik.Portable
{
    public abstract class TiledModelServiceBase<T> : ITiledModelService<T> where T : ModelWithLocation
    {
        const double DefaultTimeBetweenQueriesInMinutes = 5.0;
        const bool TestMode = false;

        /// <summary>
        /// Tiles in this set are downloaded on the next query whatever their age; each is removed
        /// once written back.
        /// </summary>
        protected HashSet<Tile> InvalidatedTiles { get; set; } = new HashSet<Tile>();

        #region Abstract

        protected abstract int GetTiledZoom();
        protected abstract Task UpdateRepository(TiledModels<T> tiledModels);
        protected abstract Task<TiledModels<T>> GetCachedModelsForTile(Tile tile);
        protected abstract Task<IEnumerable<T>> DownloadModelsForTile(Tile tile, DateTime modifiedAfter);
        protected abstract Task<IEnumerable<T>> DownloadModelsForTiles(IEnumerable<TiledModels<T>> tiles);

        #endregion

        public TiledModelServiceBase()
        {
            TimeBetweenQueriesInMinutes = DefaultTimeBetweenQueriesInMinutes;
        }

        public double TimeBetweenQueriesInMinutes
        {
            get;
            set;
        }

        public async Task<IEnumerable<T>> GetModels(Bounds boundingBox)
        {
            var tiles = Tile.GetTiles(boundingBox, GetTiledZoom());
            return await GetModelsForTiles(tiles);
        }

        protected virtual DateTime MinimumDateTimeValue()
        {
            return DateTime.MinValue;
        }

        protected virtual bool ReportedAfter(T tiledModel)
        {
            return true;
        }

        private async Task<IEnumerable<T>> GetModelsForTiles(IEnumerable<Tile> tiles)
        {
            var mergedModels = new Dictionary<Guid, T>();
            var tilesToDownload = new HashSet<TiledModels<T>>();
            // Taken once so the staleness check and the LastQuery stamped at the end use the same
            // instant.
            var now = SyncTime.UtcNow;
            foreach (var tile in tiles)
            {
                var cachedTile = await GetCachedModelsForTile(tile);
                if (cachedTile != null)
                {
                    var timeSinceLastQuery = (now - cachedTile.LastQuery.ToUniversalTime()).TotalMinutes;
                    // With the default 5 minutes, a tile last queried 3 minutes ago is served from
                    // cache alone and one queried 7 minutes ago is also downloaded; its cached
                    // models are returned either way.
                    if (timeSinceLastQuery >= TimeBetweenQueriesInMinutes || InvalidatedTiles.Contains(tile))
                    {
                        tilesToDownload.Add(cachedTile);
                    }
                    if (cachedTile.Models != null)
                    {
                        foreach (var cachedModel in cachedTile.Models)
                        {
                            if (ReportedAfter(cachedModel))
                            {
                                mergedModels[cachedModel.Guid] = cachedModel;
                            }
                        }
                    }
                }
                else
                {
                    // An uncached tile gets an empty placeholder whose LastQuery comes from
                    // MinimumDateTimeValue, which is DateTime.MinValue unless overridden.
                    tilesToDownload.Add(new TiledModels<T>()
                    {
                        Models = new List<T>(),                            
                        LastQuery = MinimumDateTimeValue(),
                        Tile = tile
          
                    });
                }
            }

            var models = await DownloadModelsForTiles(tilesToDownload);

            var tiledModels = tilesToDownload;
            foreach (var model in models)
            {
                var exists = mergedModels.TryGetValue(model.Guid, out var existingModel);
                if (exists)
                {
                    // Equal dates keep the cached copy: cached 10:00 against downloaded 10:00
                    // skips, against 10:05 falls through to the block below, which also handles
                    // models not seen before.
                    if (!(existingModel.LastModifiedDate < model.LastModifiedDate))
                        continue;
                } 
                {
                    // ReportedAfter only filters what is returned; the model is still added to its
                    // tile below and so stored.
                    if (ReportedAfter(model))
                    {
                        mergedModels[model.Guid] = model;
                    }

                    var modelTile = new Tile(new Position(model.GeoCoordinate), GetTiledZoom());

                    // Only tiles in the download set can receive the model; a model falling in a
                    // tile that was not downloaded is returned but not stored.
                    var tile = tiledModels.FirstOrDefault(t => t.Tile.Equals(modelTile));
                    if (tile != null && !tile.Models.Contains(model))
                    {
                        tile.Models.Add(model);
                        tile.LastQuery = SyncTime.UtcNow;

                    }
                }
            }

            foreach (var modelToUpsert in tiledModels)
            {
                // Replaces any earlier stamp, so each written tile counts as fresh until
                // TimeBetweenQueriesInMinutes passes again.
                modelToUpsert.LastQuery = now;
                await UpdateRepository(modelToUpsert);
                InvalidatedTiles.Remove(modelToUpsert.Tile);
            }

            return mergedModels.Values;
        }
    }
}
