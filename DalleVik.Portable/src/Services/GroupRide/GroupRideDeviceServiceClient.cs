/*
 * Fetches group-ride devices over HTTP and serves them to the synchronizer as a source that can
 * only pull. A synchronizer pull always asks for devices reported in the last hour. Any request or
 * parse failure is logged, and the caller gets whatever list was built so far, usually empty. The
 * per-item get, store and delete members throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services.GroupRide
{
    public class GroupRideDeviceServiceClient : ServiceClientBase, IGroupRideDeviceServiceClient, ISynchronizableSource<Models.GroupRide.GroupRideDevice>, IEnableLogger
    {
        private const string BaseGroupRideRoute = "/group-ride";
        private const string DevicesRoute = "/group-ride/devices";
        /// <summary>
        /// Matches the SyncType that GroupRideDeviceService passes when it synchronizes devices.
        /// </summary>
        public SyncType SyncType => SyncType.CVC;

        public GroupRideDeviceServiceClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }
        
        /// <summary>
        /// reportedSince is sent in UTC in round-trip "O" format with invariant culture, and when
        /// it is absent no filter is sent. A non-success status throws inside the try and so ends
        /// in the same logged warning and empty result.
        /// </summary>
        public async Task<IEnumerable<Models.GroupRide.GroupRideDevice>> GetDevicesAsync(DateTime? reportedSince = null, CancellationTokenSource token = null)
        {
            var parameters = new QueryStringCollection();
            if (reportedSince.HasValue)
                parameters["reportedSince"] = reportedSince.Value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);
            var devices = new List<Models.GroupRide.GroupRideDevice>();

            try
            {
                using (var response = await MakeGetRequest(DevicesRoute, token, parameters))
                {
                    response.EnsureSuccessStatusCode();
                    var json = await response.DeserializeResponse<GroupRideDeviceResponseDto>();
                    // A null body or a null Devices collection adds nothing, so the list stays
                    // empty.
                    devices.AddRange(json?.Devices?.Select(x => x.ToModel()) ?? Enumerable.Empty<Models.GroupRide.GroupRideDevice>());
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, $"Failed to get devices: {ex.Message}");
            }

            return devices;
        }

        /// <summary>
        /// Devices come only as a whole collection, so the synchronizer must not request them one
        /// at a time.
        /// </summary>
        Task<Models.GroupRide.GroupRideDevice> ISynchronizableSource<Models.GroupRide.GroupRideDevice>.GetModel(Guid id, bool summaryDataOnly)
        {
            throw new NotImplementedException("Group Ride Device is a collection pull down only synchronization, per device get is not supported");
        }

        /// <summary>
        /// summaryDataOnly and receivedAfter are not used; the window is always the last hour
        /// measured from local time. For example, a pull at 14:30 local asks for devices reported
        /// since 13:30 local, which GetDevicesAsync converts to UTC.
        /// </summary>
        Task<IEnumerable<Models.GroupRide.GroupRideDevice>> ISynchronizableSource<Models.GroupRide.GroupRideDevice>.GetModels(bool summaryDataOnly, DateTime? receivedAfter)
        {
            var now = DateTime.Now;
            var oneHourAgo = now.AddHours(-1);
            return GetDevicesAsync(oneHourAgo);
        }

        /// <summary>
        /// Devices are never pushed upstream from here; storing throws.
        /// </summary>
        Task ISynchronizableSource<Models.GroupRide.GroupRideDevice>.StoreModel(Models.GroupRide.GroupRideDevice model)
        {
            throw new NotImplementedException("Group Ride Device is a collection pull down only synchronization, per device store is not supported");
        }

        /// <summary>
        /// Deleting also throws, so the synchronizer must treat this source as read-only.
        /// </summary>
        Task ISynchronizableSource<Models.GroupRide.GroupRideDevice>.DeleteModel(Models.GroupRide.GroupRideDevice model)
        {
            throw new NotImplementedException("Group Ride Device is a collection pull down only synchronization, per device delete is not supported");
        }
    }
}
