/*
 * Reads, deletes and upserts planned rides in the local PlannedRideRepository, while Create goes
 * through the synchronizer. Create succeeds only when the remote store of that ride is logged as
 * successful. The service also exposes rides by Guid as generic entities of
 * EntityType.PlannedRide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services
{
    public class PlannedRideService : IPlannedRideService, IEntityService, IEnableLogger
    {
        private readonly ISynchronizer synchronizer;
        private PlannedRideRepository plannedRideRepository;

        public PlannedRideService(
            PlannedRideRepository plannedRideRepository,
            ISynchronizer synchronizer)
        {
            this.plannedRideRepository = plannedRideRepository;
            this.synchronizer = synchronizer;
        }

        public EntityType EntityType => EntityType.PlannedRide;

        public async Task<IEnumerable<PlannedRide>> Get()
        {
            var plannedRideList = await this.plannedRideRepository.GetAll(false);
            // A null result from the repository becomes an empty list, so callers never get null
            // here.
            return plannedRideList ?? new List<PlannedRide>();
        }

        public async Task<PlannedRide> Get(string guid)
        {
            try
            {
                // Any exception from the repository lookup is swallowed and reported as null.
                return await this.plannedRideRepository.Get(guid, false);
            }
            catch
            {
                return null;
            }
        }

        public async Task Create(PlannedRide plannedRide)
        {
            // The ride is not written to the repository here. It is pushed with SyncType.CVC, and
            // the report is inspected afterwards.
            SyncReport report = await this.synchronizer.Synchronize(plannedRide, SyncType.CVC, false);

            IEnumerable<ModelSyncLog> logs = report.Logs.OfType<ModelSyncLog>();
            ModelSyncLog successfulCvcSyncLog = logs.FirstOrDefault(x =>
                x.Successful &&
                x.ModelId == plannedRide.Guid &&
                x.Action == SyncAction.RemoteStore);

            // If no successful RemoteStore log has a ModelId equal to this ride's Guid,
            // ThrowAllExceptions rethrows the errors collected in the report.
            if (successfulCvcSyncLog == null)
            {
                report.ThrowAllExceptions();
            }
        }

        public async Task Delete(PlannedRide plannedRide)
        {
            await this.plannedRideRepository.Delete(plannedRide.GuidKey, true, true);
        }

        public async Task Upsert(PlannedRide plannedRide, bool setLastModifiedDate = true)
        {
            await this.plannedRideRepository.Upsert(
                plannedRide,
                setLastModifiedDate,
                includeSoftDeleted: true);
        }

        public async Task<Bounds> GetBounds(Guid id)
        {
            PlannedRide plannedRide = await this.Get(id.ToString());
            // Returns null when the ride is not found or the lookup threw, since Get(string) maps
            // failures to null.
            return plannedRide?.GetBounds();
        }

        public async Task<ModelBase> GetEntity(Guid id)
        {
            return await this.Get(id.ToString());
        }
    }
}
