/*
 * Declares the queries for finding connected vehicles that hold a given permission, an event for
 * permission changes, and the calls that fetch connected-vehicle summaries. By default the
 * permission checks use a cached policy, and callers can pass false to skip it. Summary calls pick
 * which sections to include through nullable flags and optional remote operation codes. Update
 * variants work either on one vehicle or on a batch of requests.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleService
    {
        event EventHandler VehiclePermissionsChanged;

        Task<bool> HasConnectedVehicleWithPermission(String permissionKey, bool useCachedPolicy = true);

        Task<IEnumerable<Vehicle>> GetConnectedVehiclesWithPermission(String permissionKey, bool useCachedPolicy = true);

        Task<ConnectedVehicleSummary> GetVehicleSummary(
            Vehicle vehicle,
            DateTime? dateSinceLastRequest = null,
            bool? activeAlerts = null,
            bool? vehicleLocationSecurity = null,
            bool? vehicleIgnitionSecurity = null,
            bool? vehiclePrivacy = null,
            bool? rideSettings = null,
            bool? status = null,
            bool? telemetry = null,
            bool? location = null,
            IEnumerable<string> remoteOperationCodes = null);

        /// <summary>
        /// Adds isSelectedGarageMember, has no rideSettings or telemetry flags, and calls the
        /// privacy flag vehiclePrivacySettings rather than vehiclePrivacy as in GetVehicleSummary.
        /// </summary>
        Task<ConnectedVehicleSummary> GetVehicleSummaryAndUpdate(
            Vehicle vehicle,
            bool isSelectedGarageMember,
            DateTime? dateSinceLastRequest = null,
            bool? activeAlerts = null,
            bool? vehicleLocationSecurity = null,
            bool? vehicleIgnitionSecurity = null,
            bool? vehiclePrivacySettings = null,
            bool? status = null,
            bool? location = null,
            IEnumerable<string> remoteOperationCodes = null);

        Task<IEnumerable<ConnectedVehicleSummary>> GetVehicleSummariesAndUpdate(
            List<ConnectedVehicleSummaryRequest> vehicleSummaryRequests);

        /// <summary>
        /// Builds the request list that GetVehicleSummariesAndUpdate accepts, from persisted and
        /// cached data.
        /// </summary>
        Task<List<ConnectedVehicleSummaryRequest>> GetVehicleSummaryRequestsBasedOnPersistedAndCachedData();
    }
}
