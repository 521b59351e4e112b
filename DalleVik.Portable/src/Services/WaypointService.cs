/*
 * Manages waypoints across the local repository and the remote waypoint client, and exposes them
 * to generic entity lookups through IEntityService. GetWaypoints prefers the remote list and
 * stores it locally without touching last-modified dates, falling back to the stored list when the
 * remote one is empty. CreateWaypointAtPositionAndSync names a new waypoint from reverse
 * geocoding, pushes it to the server and runs a synchronisation. If any of that fails, it keeps
 * the waypoint locally.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Storage;
    using DalleVik.Portable.Synchronizer2;
    using Splat;

    public class WaypointService : IWaypointService, IEntityService, IEnableLogger
    {
        private readonly IWaypointServiceClient dtoClient;
        private readonly IRepository<Waypoint> waypointRepository;
        private readonly IGeocodeService cityService;
        private readonly IAuthStateService authService;
        private readonly ISynchronizer synchronizer;

        public WaypointService(
            IWaypointServiceClient dtoClient,
            IRepository<Waypoint> waypointRepository,
            IGeocodeService cityService,
            IAuthStateService authService,
            ISynchronizer synchronizer)
        {
            this.dtoClient = dtoClient;
            this.waypointRepository = waypointRepository;
            this.cityService = cityService;
            this.authService = authService;
            this.synchronizer = synchronizer;
        }

        public EntityType EntityType => EntityType.Waypoint;

        public async Task<Waypoint?> Get(string guid)    
            => await waypointRepository.Get(guid);

        /// <summary>
        /// A null waypoint is ignored; only InvalidOperationException from the repository is logged
        /// and swallowed, and any other exception reaches the caller.
        /// </summary>
        public async Task Delete(Waypoint? waypoint)
        {
            if (waypoint == null)
            {
                return;
            }

            try
            {
                await waypointRepository.Delete(waypoint.GuidKey, true, true);
            }
            catch (InvalidOperationException e)
            {
                this.Log().Warn(e, "Entity does not exist in repository on Waypoint delete.");
            }
        }

        public async Task<IEnumerable<Waypoint>> GetLocalWaypoints()
        {
            var waypoints = await this.waypointRepository.GetAll();
            // Normalises a null or empty repository result to a new empty list so callers can
            // enumerate without a null check.
            return Is.NullOrEmpty(waypoints) ? new List<Waypoint>() : waypoints;
        }

        public async Task<IEnumerable<Waypoint>> GetRemoteWaypoints(
            DateTime? receivedAfter = null,
            bool includeDeleted = true,
            CancellationTokenSource? tokenSource = null)
            => await dtoClient.Get(receivedAfter, includeDeleted, tokenSource);

        /// <summary>
        /// An empty remote result, which can also mean nothing new since receivedAfter, makes this
        /// return every stored waypoint rather than an empty list.
        /// </summary>
        public async Task<IEnumerable<Waypoint>> GetWaypoints(
            DateTime? receivedAfter = null,
            bool includeDeleted = true,
            CancellationTokenSource? tokenSource = null)
        {
            var list = await this.GetRemoteWaypoints(receivedAfter, includeDeleted, tokenSource);
            if (Is.NullOrEmpty(list))
            {
                list = (await this.GetLocalWaypoints()).ToList();
            }
            else
            {
                // Remote waypoints are stored before returning, so the stored copy matches the
                // list handed back.
                await this.SaveWaypoints(list);
            }

            return list;
        }

        public async Task SaveWaypoints(IEnumerable<Waypoint> waypoints)
        {
            foreach (var w in waypoints)
            {
                // setLastModifiedDate false keeps the server's modification dates on the stored
                // copies.
                await this.waypointRepository.Upsert(w, setLastModifiedDate: false);
            }
        }

        public async Task UpsertWaypoint(Waypoint? waypoint, bool setLastModifiedDate = true)
            => await this.waypointRepository.Upsert(waypoint, setLastModifiedDate);

        /// <summary>
        /// Always returns a waypoint: the stored version when one exists after the attempt,
        /// otherwise the object built here.
        /// </summary>
        public async Task<Waypoint> CreateWaypointAtPositionAndSync(ILatLon position)
        {
            var coordinate = new GeoCoordinate(position);
            // Reverse geocoding is given 3000 ms; City is preferred over Place, and with neither
            // the name comes from Waypoint.GetNextDefaultName over all stored waypoints.
            var address = await this.cityService.ReverseGeocode(coordinate, new CancellationTokenSource(3000));
            var placeName = address?.City ?? address?.Place;

            var waypointName = !string.IsNullOrEmpty(placeName)
                ? string.Format(StringResources.WaypointNearText, placeName)
                : Waypoint.GetNextDefaultName(await this.waypointRepository.GetAll());
            var profile = this.authService.CurrentAuthenticatedUser.Profile;

            var waypoint = new Waypoint
            {
                GeoCoordinate = coordinate,
                Name = waypointName,
                AppType = AppConfig.AppSku,
                UserId = profile?.RiderId
            };

            // Any failure in Put, in Synchronize, or in the exceptions raised from the sync result
            // leads to a local upsert, so the waypoint is kept even when the server is
            // unreachable.
            try
            {
                await this.dtoClient.Put(waypoint);

                var result = await this.synchronizer.Synchronize<Waypoint>(waypoint.Guid, SyncType.CVC);
                result.ThrowAllExceptions();
            }
            catch
            {
                await this.waypointRepository.Upsert(waypoint, setLastModifiedDate: false);
            }

            return await this.waypointRepository.Get(waypoint.GuidKey)
                ?? waypoint;
        }

        /// <summary>
        /// Returns null when no stored waypoint has this id.
        /// </summary>
        public async Task<Bounds?> GetBounds(Guid id)
        {
            var entity = await this.Get(id.ToString());
            return entity?.GetBounds();
        }

        public async Task<ModelBase?> GetEntity(Guid id)
            => await this.Get(id.ToString());
    }
}
