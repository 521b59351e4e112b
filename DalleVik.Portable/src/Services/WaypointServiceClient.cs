/*
 * Maps waypoint create, read, update and delete calls onto a single REST route, covering both the
 * plain calls and the sync-facing GetModel/GetModels/StoreModel/DeleteModel. Single waypoints are
 * addressed by their Guid. Lists go through the inherited GetList helper, and the incremental
 * fetch adds the shared receivedAfter/includeDeleted query.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Waypoints under v1/waypoints; the list takes receivedAfter/includeDeleted like the other synced lists.
    /// </summary>
    public class WaypointServiceClient : ModelServiceClient, IWaypointServiceClient
    {
        const string Route = "v1/waypoints";

        public WaypointServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        {
        }

        public SyncType SyncType => SyncType.CVC;

        public Task<IEnumerable<Waypoint>> Get() => GetList<Waypoint>(Route);
        /// <summary>
        /// Deleted waypoints are included unless the caller passes false; a null receivedAfter
        /// leaves that parameter out, so the full list is requested.
        /// </summary>
        public Task<IEnumerable<Waypoint>> Get(DateTime? receivedAfter, bool includeDeleted = true, CancellationTokenSource tokenSource = null)
            => GetList<Waypoint>(FormatQueryString(Route, CreateQueryString(receivedAfter, includeDeleted)));
        public Task Post(Waypoint waypoint) => Post(Route, waypoint);
        public Task Add(Waypoint waypoint) => Post(Route, waypoint);
        public Task Put(Waypoint waypoint) => Put($"{Route}/{waypoint.Guid}", waypoint);
        public Task Update(Waypoint waypoint) => Put(waypoint);
        public Task Delete(Waypoint waypoint) => Remove($"{Route}/{waypoint.Guid}");

        public async Task<Waypoint> GetModel(Guid id, bool summaryDataOnly = false)
        {
            // A failed status or an empty body yields null rather than an exception, and the
            // response is disposed after its body is read.
            using (var response = await MakeGetRequest($"{Route}/{id}").ConfigureAwait(false))
                return response.IsSuccessStatusCode && HasContent(response) ? await response.DeserializeResponse<Waypoint>().ConfigureAwait(false) : null;
        }

        /// <summary>
        /// Always uses the default includeDeleted of true, so the synchronizer also receives
        /// deleted waypoints.
        /// </summary>
        public Task<IEnumerable<Waypoint>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null) => Get(receivedAfter);
        public Task StoreModel(Waypoint model) => Put(model);
        public Task DeleteModel(Waypoint model) => Delete(model);
    }
}
