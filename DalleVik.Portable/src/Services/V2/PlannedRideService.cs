/*
 * Local-first service for planned rides. Each write goes to the planned-ride repository first and
 * then triggers the synchronizer for that ride, while reads come only from the repository. After a
 * sync, the report is searched for a successful RemoteStore log carrying the ride's Guid. If none
 * is found, the report's exceptions are thrown, so a caller can see a failure even though the
 * local write already happened.
 */
namespace DalleVik.Portable.Services.V2
{
    using DalleVik.Portable.Synchronizer2;
    using Models;
    using Storage;
    using Storage.V2;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using PlannedRide = Models.V2.PlannedRide;
    using IPlannedRideRepository = DalleVik.Portable.Storage.V2.IPlannedRideRepository;

    public class PlannedRideService : IPlannedRideService
    {
        private readonly ISynchronizer synchronizer;
        private IPlannedRideRepository plannedRideRepository;

        public PlannedRideService(IPlannedRideRepository plannedRideRepository, ISynchronizer synchronizer)
        {
            this.plannedRideRepository = plannedRideRepository;
            this.synchronizer = synchronizer;
        }

        public EntityType EntityType => EntityType.PlannedRide;

        /// <summary>
        /// A null repository result becomes an empty list, so callers can enumerate without a null
        /// check.
        /// </summary>
        public async Task<IEnumerable<PlannedRide>> Get()
        {
            var plannedRides = await plannedRideRepository.GetAll();
            return plannedRides ?? new List<PlannedRide>();
        }

        /// <summary>
        /// Any repository exception becomes null, so a missing ride and a failed read look the
        /// same.
        /// </summary>
        public async Task<PlannedRide> Get(string guid)
        {
            try
            {
                return await plannedRideRepository.Get(guid);
            }
            catch
            {
                return null;
            }
        }

        public async Task Create(PlannedRide plannedRide)
        {
            await plannedRideRepository.Create(plannedRide);
            var syncReport = await synchronizer.Synchronize(plannedRide);
            // A matching log entry must be a ModelSyncLog, be successful, carry this ride's Guid
            // and have the RemoteStore action. Whether anything is thrown then depends on what
            // ThrowAllExceptions finds in the report.
            if(syncReport.Logs.OfType<ModelSyncLog>().FirstOrDefault(x => x.Successful && x.ModelId == plannedRide.Guid && x.Action == SyncAction.RemoteStore) == null)
            {
                syncReport.ThrowAllExceptions();
            }
        }

        public async Task Delete(PlannedRide plannedRide)
        {
            // The local record is deleted by its string key, then synchronization runs by Guid,
            // followed by the same report check as Create.
            await plannedRideRepository.Delete(plannedRide.GuidKey, true);
            var syncReport = await synchronizer.Synchronize<PlannedRide>(plannedRide.Guid);
            if (syncReport.Logs.OfType<ModelSyncLog>().FirstOrDefault(x => x.Successful && x.ModelId == plannedRide.Guid && x.Action == SyncAction.RemoteStore) == null)
            {
                syncReport.ThrowAllExceptions();
            }
        }

        /// <summary>
        /// With setLastModifiedDate false, the ride is only written locally and no synchronization
        /// or report check runs.
        /// </summary>
        public async Task Upsert(PlannedRide plannedRide, bool setLastModifiedDate = true)
        {
            await plannedRideRepository.Upsert(plannedRide, setLastModifiedDate);
            if (setLastModifiedDate)
            {
                var syncReport = await synchronizer.Synchronize(plannedRide);
                if (syncReport.Logs.OfType<ModelSyncLog>().FirstOrDefault(x => x.Successful && x.ModelId == plannedRide.Guid && x.Action == SyncAction.RemoteStore) == null)
                {
                    syncReport.ThrowAllExceptions();
                }
            }
        }

        /// <summary>
        /// Null when the ride is missing or the lookup throws.
        /// </summary>
        public async Task<Bounds> GetBounds(Guid id)
        {
            var plannedRide = await Get(id.ToString());
            return plannedRide?.GetBounds();
        }

        /// <summary>
        /// Exposes the ride as a ModelBase, with the same null rules as Get.
        /// </summary>
        public async Task<ModelBase> GetEntity(Guid id)
        {
            return await Get(id.ToString());
        }
    }
}
