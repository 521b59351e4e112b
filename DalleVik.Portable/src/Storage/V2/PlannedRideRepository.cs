/*
 * Stores planned rides in the blob-cache repository and keeps each ride's feature geometry in a
 * separate positions file handled by the file repository. Create, Get and StoreModel wait on the
 * shared safeMutex, and inside it they call base.Get and base.Delete rather than the locking
 * override of Get. StoreModel replaces a ride by hard-deleting the old record, and its file when
 * new geometry is given, then creating record and file afresh. The delete paths remove the
 * positions file before the record.
 */
namespace DalleVik.Portable.Storage.V2
{
    using Akavache;
    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models.V2;
    using DalleVik.Portable.Synchronizer2;
    using Splat;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <inheritdoc cref="Repository{PlannedRide}" />
    public class PlannedRideRepository : Repository<PlannedRide>, IPlannedRideRepository, ISynchronizableSource<PlannedRide>, IEnableLogger
    {
        private const int MaxPointsInPolyline = 2000;

        private IPlannedRideFileRepository plannedRideFileRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlannedRideRepository"/> class.
        /// </summary>
        /// <param name="blobCache">The blob cache.</param>
        public PlannedRideRepository(IBlobCache blobCache, IPlannedRideFileRepository plannedRideFileRepository, IEventHub eventHub, IInMemoryDataCache<PlannedRide> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
            this.plannedRideFileRepository = plannedRideFileRepository;
        }

        public SyncType SyncType => SyncType.Local;

        /// <inheritdoc />
        public async Task Create(PlannedRide plannedRide)
        {
            var isLocked = false;
            try
            {
                // Holding the lock across CreateHelper makes Get and StoreModel wait until both
                // the record and its positions file are written.
                isLocked = await safeMutex.WaitAsync();

                await CreateHelper(plannedRide).ConfigureAwait(false);
            }
            finally
            {
                if (isLocked)
                {
                    safeMutex.Release();
                }
            }
        }

        /// <inheritdoc />
        public async Task<PlannedRideFeatureCollection> GetPlannedRideFeatures(PlannedRide plannedRide)
        {
            var features = new PlannedRideFeatureCollection();
            if (plannedRide != null)
            {
                // ParseFile returns null for a null PositionsFile or a missing file, so the empty
                // collection made above comes back only when the ride itself is null.
                features = await plannedRideFileRepository.ParseFile(plannedRide.PositionsFile);
            }

            return features;
        }

        /// <inheritdoc />
        public async Task DeleteRideAndFiles(PlannedRide ride, bool softDelete = true)
        {
            // The file goes first; base.Get bypasses the locking override, so this can run inside
            // StoreModel, which already holds safeMutex. A soft-deleted ride is not found by
            // base.Get, so its file is removed but its record is not deleted again.
            await DeletePositionFile(ride);
            var existingRoute = await base.Get(ride.GuidKey);
            if (existingRoute != null)
            {
                await Delete(ride.GuidKey, softDelete);
            }
        }

        /// <inheritdoc/>
        public override async Task<PlannedRide> Get(string key, bool includeSoftDeleted = false)
        {
            PlannedRide plannedRide = null;
            var isLocked = false;
            try
            {
                isLocked = await safeMutex.WaitAsync();
                // Any exception is logged and swallowed, so a failed read returns null just like a
                // missing key.
                plannedRide = await base.Get(key, includeSoftDeleted).ConfigureAwait(false);
            }
            catch
            {
                this.Log().Debug("Unable to get planned ride.");
            }
            finally
            {
                if (isLocked)
                {
                    safeMutex.Release();
                }
            }

            return plannedRide;
        }

        /// <summary>
        /// includeSoftDeleted is true, so soft-deleted rides are returned too, and summaryDataOnly
        /// has no effect.
        /// </summary>
        public async Task<PlannedRide> GetModel(Guid id, bool summaryDataOnly = false)
        {
            // We don't support summary data for this repository
            return await Get(id.ToString(), includeSoftDeleted: true);
        }

        public async Task<IEnumerable<PlannedRide>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // We don't support summary data for this repository
            var models = await GetAll(includeSoftDeleted: true);

            if (receivedAfter != null)
            {
                // A ride with null Snapshots passes whatever its LastModifiedDate, so an old ride
                // without snapshots is still returned for a recent receivedAfter.
                models = models.Where(r => r.LastModifiedDate > receivedAfter || r.Snapshots == null);
            }

            return models;
        }

        /// <summary>
        /// Uses the default soft delete, unlike the replace in StoreModel, which hard-deletes.
        /// </summary>
        public Task DeleteModel(PlannedRide model)
            => DeleteRideAndFiles(model);

        public async Task StoreModel(PlannedRide model)
        {
            var isLocked = false;
            try
            {
                isLocked = await safeMutex.WaitAsync();

                // With geometry in the new model the old record and its positions file are both
                // hard-deleted; otherwise only a stored, non-soft-deleted record is hard-deleted
                // and no file is removed here.
                if (model.FeatureCollection != null && model.FeatureCollection.RouteSegmentsOrPlannedTrackWithGeometry.Any())
                {
                    await DeleteRideAndFiles(model, softDelete: false).ConfigureAwait(false);
                }
                else
                {
                    var existingRoute = await base.Get(model.GuidKey, includeSoftDeleted: false).ConfigureAwait(false);
                    if (existingRoute != null)
                    {
                        await base.Delete(model.GuidKey, softDelete: false).ConfigureAwait(false);
                    }
                }

                await CreateHelper(model).ConfigureAwait(false);
            }
            catch
            {
                // Failures are logged and passed on to the caller.
                this.Log().Debug("Unable to update planned ride.");
                throw;
            }
            finally
            {
                if (isLocked)
                {
                    safeMutex.Release();
                }
            }
        }

        /// <inheritdoc/>
        public override async Task DeleteAll(bool softDelete = true, bool includeSoftDeleted = false)
        {
            // The list is materialized before the loop, so every matching ride's file is removed
            // before base.DeleteAll touches the records.
            var allRides = (await GetAll(includeSoftDeleted)).ToList();

            foreach (var ride in allRides)
            {
                await DeletePositionFile(ride);
            }

            await base.DeleteAll(softDelete, includeSoftDeleted);
        }

        private async Task CreateHelper(PlannedRide plannedRide)
        {
            if (plannedRide != null)
            {
                // PositionsFile is reset to the default name before storing, replacing any name
                // the caller set.
                plannedRide.PositionsFile = plannedRide.GetDefaultPositionsFilename();

                // The record is stored first; the file is written only when a feature collection
                // is present, so a ride without one gets a PositionsFile name and nothing is
                // written for it.
                await base.Create(plannedRide).ConfigureAwait(false);
                if (plannedRide.PositionsFile != null && plannedRide.FeatureCollection != null)
                {
                    await plannedRideFileRepository.WriteFile(plannedRide.PositionsFile, plannedRide.FeatureCollection).ConfigureAwait(false);
                }
            }
        }

        private async Task DeletePositionFile(PlannedRide ride)
        {
            // Rides with no file name skip the file repository; DeleteFile itself also returns
            // when the file is absent.
            if (ride.PositionsFile != null)
            {
                await plannedRideFileRepository.DeleteFile(ride.PositionsFile);
            }
        }
    }
}
