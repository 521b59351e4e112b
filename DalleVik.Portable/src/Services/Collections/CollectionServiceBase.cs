/*
 * Configures CollectionService with a fixed list of entity services for waypoints, planned rides,
 * rides and geofences, so only collection items of those entity types can be resolved for bounds
 * and entity lookups.
 */
using System.Collections.Generic;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services.Collections
{
    public class CollectionServiceBase : CollectionService
    {
        /// <summary>
        /// The list order decides which service is used if two report the same EntityType, since
        /// the base takes the first match.
        /// </summary>
        public CollectionServiceBase(ICollectionRepository collectionRepository,
                                     ISynchronizer synchronizer,
                                     IWaypointService waypointService,
                                     IPlannedRideService plannedRideService,
                                     IRideService rideService,
                                     IGeofenceService geofenceService,
                                     IEntityTypeProcessorService entityTypeProcessorService,
                                     ICollectionServiceClient collectionServiceClient)
            : base(collectionRepository,
                   synchronizer,
                   new List<IEntityService>{ waypointService, plannedRideService, rideService, geofenceService },
                   entityTypeProcessorService,
                   collectionServiceClient)
        {
        }
    }
}
