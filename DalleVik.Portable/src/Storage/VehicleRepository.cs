/*
 * Keeps vehicles in the blob-cache repository and exposes them to the synchronizer through
 * deletes, lookups and listings. On the first launch of a version when the previous version is
 * older than the migration version, GetModels first copies vehicles held on the user record into
 * this repository and clears them from the user, so the listing includes them.
 */
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Synchronizer2;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Abstracts all database interactions
    /// </summary>
    public class VehicleRepository : Repository<Vehicle>, ISynchronizableSource<Vehicle>, IEnableLogger
    {
        /// <summary>
        /// Parsed by Version, which reads it as 7.0.4; a previous version of 6.9.1 is lower and
        /// triggers the migration, while 7.0.5 does not.
        /// </summary>
        private const string VehicleMigrationVersion = "7.0.04";

        private readonly ISingletonRepository<User> userRepo;
        private readonly IXamarinEssentialsService xamarinEssentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="VehicleRepository"/> class.
        /// </summary>
        /// <param name="blobCache">The local storage cache for persisting data offline.</param>
        public VehicleRepository(
            IBlobCache blobCache,
            IEventHub eventHub,
            IInMemoryDataCache<Vehicle> vehicle,
            ISingletonRepository<User> userRepo,
            IXamarinEssentialsService xamarinEssentials)
            : base(blobCache, eventHub, vehicle)
        {
            this.userRepo = userRepo;
            this.xamarinEssentials = xamarinEssentials;
        }

        /// <inheritdoc/>
        public SyncType SyncType => SyncType.Local;

        /// <inheritdoc/>
        public override async Task Delete(string key, bool softDelete = true, bool setLastModified = true)
        {
            await base.Delete(key, softDelete, setLastModified);
        }

        /// <inheritdoc/>
        public async Task DeleteModel(Vehicle model)
        {
            // Soft-deletes by default, through the Delete override.
            await Delete(model.GuidKey);
        }

        /// <inheritdoc/>
        public async Task<Vehicle> GetModel(Guid id, bool summaryDataOnly = false)
        {
            // We don't support summary data for this repository
            return await Get(id.ToString(), includeSoftDeleted: true);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<Vehicle>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // The check runs on each GetModels call during the first launch of a version; once the
            // user's Vehicles has been set to null, a repeat copies nothing and only clears it
            // again.
            if (ShouldMigrateVehiclesFromUserRepo())
            {
                await MigrateVehicles();
            }

            // We don't support summary data for this repository
            var models = await GetAll(includeSoftDeleted: true);

            if (receivedAfter != null)
            {
                models = models.Where(r => r.LastModifiedDate > receivedAfter);
            }

            return models;
        }

        /// <inheritdoc/>
        public async Task StoreModel(Vehicle model)
        {
            await Upsert(model, false, true, true);
        }

        private bool ShouldMigrateVehiclesFromUserRepo()
        {
            // A null or unparseable previous version makes TryParse fail, so the test is false and
            // migration is skipped.
            if (xamarinEssentials.IsFirstLaunchForCurrentVersion
                && Version.TryParse(xamarinEssentials.PreviousVersion, out var previousVersion)
                && previousVersion < new Version(VehicleMigrationVersion))
            {
                return true;
            }

            return false;
        }

        private async Task MigrateVehicles()
        {
            var user = await this.userRepo.Get(false);
            var vehicles = user.Vehicles;
            if (vehicles != null)
            {
                // Soft-deleted vehicles on the user are not copied and are dropped when Vehicles
                // is cleared below.
                foreach (var vehicle in vehicles.Where(v => !v.IsSoftDeleted))
                {
                    await Upsert(vehicle, false, false, true);
                }
            }

            // Runs even when Vehicles was already null, so the user record is written on each
            // migration call.
            await this.userRepo.Upsert(u => u.Vehicles = null);
        }
    }
}
