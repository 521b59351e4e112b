/*
 * Keeps a connected vehicle's list of active alerts up to date and returns it. Alerts come from
 * three sources: the remote alert client, pending security-setting changes, and pending
 * ignition-security states. They are merged with the locations already stored on the vehicle and,
 * for bump and geofence-breach alerts, filled in from the location service. The result is written
 * back onto the vehicle, upserted to the repository and announced on the event hub. The Guid,
 * vehicle and garage-member overloads all end in the vehicle overload of UpdateAndGetAsync, and
 * most failures are logged as warnings instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Storage;
using RoleService.Contracts;
using Splat;

namespace DalleVik.Portable.Services
{
    public class ConnectedVehicleActiveAlertService : IConnectedVehicleActiveAlertService, IEnableLogger
    {
        /// <summary>
        /// This is a mutable static shared by every instance, and nothing in this class reads it.
        /// </summary>
        public static int VehicleLocationAlertPollingSeconds = 30;

        private readonly IConnectedVehicleActiveAlertClient connectedVehicleActiveAlertClient;
        private readonly IConnectedVehicleLocationService connectedVehicleLocationService;
        private readonly IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService;
        private readonly IRepository<Vehicle> vehicleRepository;
        private readonly IEventHub eventHub;
        private readonly IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService;
        private readonly IFeatureService featureService;
        private readonly IAuthStateService authStateService;
        private readonly IRolesService rolesService;
        private bool showDebugInfo;

        /// <summary>
        /// Two alerts count as equal when both VIN and notification type match, ignoring case. This
        /// comparer is passed to ReplaceAndPreserveEqualItems when the stored list is rewritten.
        /// </summary>
        private IEqualityComparer<ConnectedVehicleActiveAlert> activeAlertEqualityComparer = new DelegateEqualityComparer<ConnectedVehicleActiveAlert>(
            (a, b) => a.Vin.Equals(b.Vin, StringComparison.InvariantCultureIgnoreCase) && a.NotificationType.Equals(b.NotificationType, StringComparison.InvariantCultureIgnoreCase),
            g => g.GetHashCode());

        public ConnectedVehicleActiveAlertService(
            IConnectedVehicleActiveAlertClient connectedVehicleActiveAlertClient,
            IConnectedVehicleLocationService connectedVehicleLocationService,
            IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService,
            IRepository<Vehicle> vehicleRepository,
            IEventHub eventHub,
            IFeatureService featureService,
            IAuthStateService authStateService,
            IRolesService rolesService,
            IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService)
        {
            this.connectedVehicleActiveAlertClient = connectedVehicleActiveAlertClient;
            this.connectedVehicleLocationService = connectedVehicleLocationService;
            this.connectedVehicleSecuritySettingsService = connectedVehicleSecuritySettingsService;
            this.vehicleRepository = vehicleRepository;
            this.eventHub = eventHub;
            this.featureService = featureService;
            this.authStateService = authStateService;
            this.rolesService = rolesService;
            this.connectedVehicleIgnitionSecurityService = connectedVehicleIgnitionSecurityService;
        }

        /// <summary>
        /// Loads the vehicle and reads its stored alerts. Any exception, including one from a
        /// missing vehicle, is logged, and the empty list is returned instead.
        /// </summary>
        public async Task<List<ConnectedVehicleActiveAlert>> GetAsync(Guid vehicleGuid, bool includeDeleted = false)
        {
            var result = new List<ConnectedVehicleActiveAlert>();

            try
            {
                var vehicle = await GetVehicleAsync(vehicleGuid);

                result = await GetAsync(vehicle, includeDeleted);

            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to retrieve active alerts for vehicle '{vehicleGuid}'. {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Makes no remote call and does no refresh. It hands back the list held on the vehicle
        /// itself, so this is whatever the last UpdateAndGetAsync stored.
        /// </summary>
        public Task<List<ConnectedVehicleActiveAlert>> GetAsync(Vehicle vehicle, bool includeDeleted = false)
        {
            return Task.FromResult(vehicle.ConnectedVehicleData.ActiveAlerts);
        }

        public async Task<List<ConnectedVehicleActiveAlert>> UpdateAndGetAsync(Guid vehicleGuid, bool includeDeleted = false)
        {
            var result = new List<ConnectedVehicleActiveAlert>();

            // When location alerts are switched off, nothing is loaded, fetched or stored.
            if (!featureService.IsLocationAlertsEnabled())
            {
                return result;
            }

            try
            {
                var vehicle = await GetVehicleAsync(vehicleGuid);

                // Null policy and profile make the vehicle overload resolve both itself.
                result = await UpdateAndGetAsync(vehicle, null, null, includeDeleted);

            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to update and retrieve active alerts for vehicle '{vehicleGuid}'. {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// The steps run in this order: resolve the policy and profile, collect alerts from every
        /// permitted source, merge and enrich their locations, sort and store them, persist, then
        /// publish. Any exception skips the remaining steps. The stored list is still returned,
        /// possibly unchanged.
        /// </summary>
        public async Task<List<ConnectedVehicleActiveAlert>> UpdateAndGetAsync(Vehicle vehicle,
            VehiclePolicyContract vehiclePolicy = null, UserProfileDetail userProfile = null, bool includeDeleted = false)
        {
            var alerts = new List<ConnectedVehicleActiveAlert>();

            if (!featureService.IsLocationAlertsEnabled())
            {
                return alerts;
            }

            try
            {
                // A policy passed in by the caller is used as given. Only a missing one is fetched
                // from the roles service.
                if (vehiclePolicy == null)
                {
                    vehiclePolicy = await rolesService.GetVehiclePolicy(vehicle);
                }

                if (userProfile == null)
                {
                    // With no signed-in user the profile stays null, and the permission block
                    // below is skipped.
                    var authState = authStateService.CurrentAuthenticatedUser;
                    userProfile = authState?.Profile;
                }

                // Remote and security-setting alerts need an owner grant and a known profile. The
                // user must also be the owner or hold "view_telemetry". Without these, only
                // ignition alerts can be added.
                if (vehiclePolicy?.OwnerGrant?.RiderId != null && userProfile != null)
                {
                    // A RiderId that is not a valid ObjectId string makes this constructor throw.
                    // The outer catch then skips the whole update, including the repository write.
                    var riderId = new ObjectId(userProfile.RiderId);
                    var hasLocationViewRoles = vehiclePolicy.IsVehicleOwner(riderId) || vehiclePolicy.HasPermission(riderId, "view_telemetry");

                    if (hasLocationViewRoles)
                    {
                        alerts.AddRange(await UpdateVehicleSecuritySettingsAndGetAlerts(vehicle));

                        alerts.AddRange(await connectedVehicleActiveAlertClient.Get(vehicle.Vin, includeDeleted));
                    }
                }

                // This step is independent of the permission check above, so a user without
                // telemetry rights can still get ignition-security alerts.
                if (featureService.IsIgnitionSecurityEnabled())
                {
                    alerts.AddRange(await GetVehicleIgnitionSecurityAlerts(vehicle));
                }

                // Locations already stored on an alert of the same notification type are carried
                // over, matched by plain equality rather than the case-insensitive comparer.
                // Points are deduplicated by Time. For example, if the fresh locations are [10:00]
                // and the stored ones are [09:00, 10:00], only 09:00 is appended, giving [10:00,
                // 09:00].
                foreach (var alert in alerts)
                {
                    var existing = vehicle.ConnectedVehicleData.ActiveAlerts?.FirstOrDefault(a => a.NotificationType == alert.NotificationType);

                    if (existing != null)
                    {
                        foreach (var existingLocation in existing.Locations)
                        {
                            if (alert.Locations.FirstOrDefault(l => l.Time == existingLocation.Time) == null)
                            {
                                alert.Locations.Add(existingLocation);
                            }
                        }
                    }

                    // A bump alert gets at most one point, requested from its EventDate with size
                    // 1. This happens only when it has no locations yet and has an event date.
                    if (alert.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (alert.Locations == null || !alert.Locations.Any())
                        {
                            if (alert.EventDate != null)
                            {
                                var locations = await connectedVehicleLocationService.GetVehicleLocations(vehicle.Vin, alert.EventDate.Value, size: 1);

                                alert.Locations = locations.OrderBy(l => l.Time).ToList();
                            }
                        }
                    }
                    else if (alert.NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A geofence breach with no points is filled from its EventDate onward.
                        // One that already has points only asks for newer ones.
                        var geofenceBreachLocations = new List<ConnectedVehicleLocation>();

                        if (alert.Locations == null || !alert.Locations.Any())
                        {
                            if (alert.EventDate != null)
                            {
                                geofenceBreachLocations = (await connectedVehicleLocationService.GetVehicleLocations(vehicle.Vin, alert.EventDate.Value)).ToList();
                            }
                        }
                        else
                        {
                            // Last() takes the final entry in list order. Starting one millisecond
                            // later keeps that point from being fetched again: a last time of
                            // 12:00:00.000 gives a start of 12:00:00.001.
                            var lastAlertedDate = alert.Locations.Last().Time;
                            var fetchLocationsStartTime = lastAlertedDate.AddMilliseconds(1);

                            geofenceBreachLocations = (await connectedVehicleLocationService.GetVehicleLocations(vehicle.Vin, fetchLocationsStartTime)).ToList();
                        }

                        // The fetched points are added to the list, which is kept in time order.
                        alert.Locations = (alert.Locations ?? new List<ConnectedVehicleLocation>()).Concat(geofenceBreachLocations).OrderBy(l => l.Time).ToList();
                    }
                }

                // Alerts are ordered by ascending Priority, and ties put the newest EventDate
                // first. That list is then applied to the vehicle's stored list through the
                // VIN-and-type comparer.
                vehicle.ConnectedVehicleData.ActiveAlerts.ReplaceAndPreserveEqualItems(alerts.OrderBy(a => a.Priority).ThenByDescending(a => a.EventDate).ToList(), activeAlertEqualityComparer);

                // The vehicle is persisted before the message is sent, so subscribers reading the
                // repository see the new alerts. If the upsert throws, no message is published.
                await vehicleRepository.Upsert(vehicle);

                eventHub.Publish(new ConnectedVehicleActiveAlertsUpdatedMessage(vehicle));
            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to update and retrieve active alerts for vin '{vehicle.Vin}'. {ex.Message}");
            }

            // The stored list is returned even after a failure, so callers get the last known
            // alerts instead of an empty list.
            return vehicle.ConnectedVehicleData.ActiveAlerts;
        }

        public async Task<List<ConnectedVehicleActiveAlert>> UpdateAndGetAsync(IGarageable garageMember, bool includeDeleted = false)
        {
            var result = new List<ConnectedVehicleActiveAlert>();

            if (!featureService.IsLocationAlertsEnabled())
            {
                return result;
            }

            // Only a vehicle flagged as connected equipment is refreshed, and a null flag counts
            // as not connected. Any other garage member gets an empty list.
            if (garageMember is Vehicle v && (v.IsConnectedEquipment ?? false))
            {
                var authState = authStateService.CurrentAuthenticatedUser;
                // The policy cached on the vehicle is preferred here. If it is null, the vehicle
                // overload falls back to the roles service.
                var policy = v.ConnectedVehicleData?.VehiclePolicy;

                result = await UpdateAndGetAsync(v, policy, authState?.Profile, includeDeleted);
            }

            return result;
        }

        /// <summary>
        /// Resolves the vehicle, then deletes. A missing vehicle or any other error is logged and
        /// not rethrown.
        /// </summary>
        public async Task DeleteAsync(Guid vehicleGuid, string notificationType)
        {
            try
            {
                var vehicle = await GetVehicleAsync(vehicleGuid);

                await DeleteAsync(vehicle, notificationType);
            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to delete vehicle '{vehicleGuid}'.  {ex.Message}");
            }
        }

        public async Task DeleteAsync(Vehicle vehicle, string notificationType)
        {
            try
            {
                // The remote delete runs first, so the refresh below no longer receives the
                // removed alert from the client.
                await connectedVehicleActiveAlertClient.DeleteActiveAlert(vehicle.Vin, notificationType);

                // The refresh stores and publishes the reduced list. It logs its own failures, so
                // the catch below mostly covers the remote delete.
                await UpdateAndGetAsync(vehicle);
            }
            catch (Exception ex)
            {
                this.Log().Warn("Failed to delete vin '" + vehicle.Vin + "'.  " + ex.Message);
            }
        }

        /// <summary>
        /// A local alert is created when ignition security is pending on or pending off,
        /// timestamped now so it sorts as the newest. No remote call is made. The work runs
        /// synchronously and is wrapped in a completed task, and errors yield an empty sequence.
        /// </summary>
        private Task<IEnumerable<ConnectedVehicleActiveAlert>> GetVehicleIgnitionSecurityAlerts(Vehicle vehicle)
        {
            VehicleIgnitionSecurityStatus status = null;
            List<ConnectedVehicleActiveAlert> result = new List<ConnectedVehicleActiveAlert>();

            // The flag is checked again here, so this method returns nothing when called while
            // ignition security is disabled.
            if (featureService.IsIgnitionSecurityEnabled())
            {
                try
                {
                    status = vehicle?.ConnectedVehicleData?.IgnitionSecurityStatus;

                    if (status != null)
                    {
                        if (status.Status == IgnitionSecurityStatus.PendingOff || status.Status == IgnitionSecurityStatus.PendingOn)
                        {
                            result.Add(new ConnectedVehicleActiveAlert()
                            {
                                CreationDate = DateTime.UtcNow,
                                EventDate = DateTime.UtcNow,
                                NotificationType = NotificationTypeEnum.IgnitionSecurityUpdated.ToString(),
                                Vin = vehicle.Vin,
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex, $"Failed to get alerts for vehicle ignition security for vin '{vehicle.Vin}'.");
                }
            }

            return Task.FromResult((IEnumerable<ConnectedVehicleActiveAlert>)result);
        }

        private async Task<Vehicle> GetVehicleAsync(Guid vehicleGuid)
        {
            // The repository is keyed by the Guid's string form.
            return await vehicleRepository.Get(vehicleGuid.ToString(), false);
        }

        /// <summary>
        /// Refreshes the vehicle's security settings through their own service. If a setting change
        /// is still pending, a SecuritySettingChangePending alert timestamped now is added. Errors
        /// are logged and give an empty result, so one failed source does not stop the other alert
        /// sources from being collected.
        /// </summary>
        private async Task<IEnumerable<ConnectedVehicleActiveAlert>> UpdateVehicleSecuritySettingsAndGetAlerts(Vehicle vehicle)
        {
            var result = new List<ConnectedVehicleActiveAlert>();

            if (!featureService.IsLocationAlertsEnabled())
            {
                return result;
            }

            try
            {
                // This call can update the stored security settings as a side effect, so every
                // alert refresh also refreshes the settings.
                var securitySettings = await connectedVehicleSecuritySettingsService.UpdateAndGetAsync(vehicle, false);

                if (securitySettings?.HasPendingSettingChange ?? false)
                {
                    result.Add(new ConnectedVehicleActiveAlert()
                    {
                        Vin = vehicle.Vin,
                        CreationDate = DateTime.UtcNow,
                        EventDate = DateTime.UtcNow,
                        NotificationType = NotificationTypeEnum.SecuritySettingChangePending.ToString(),
                    });
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, $"Failed to get alerts for vehicle security settings for vin '{vehicle.Vin}'.");
            }

            return result;
        }
    }
}
