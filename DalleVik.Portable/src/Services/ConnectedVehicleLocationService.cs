/*
 * Keeps vehicle location data current. It fetches recent location fixes from the connected-vehicle
 * client and merges them into each vehicle's connected data. When a vehicle's position changes,
 * its newest fix is reverse-geocoded into an address, and a map snapshot image can be rendered,
 * with its file path stored on the vehicle. The public Update methods load vehicles from the
 * repository, run them through the single-vehicle or batched private flow, then upsert each
 * changed vehicle in the background and publish VehicleLocationUpdatedMessage. The summary-handler
 * overloads apply locations that arrived in vehicle summaries, keeping the last five. Failures
 * whose message carries the 404 or 401 text lead to a default snapshot around the device's
 * position, or to a cleared snapshot path.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Common.Events;
    using Extensions;
    using GeoJSON.Net.Feature;
    using GeoJSON.Net.Geometry;
    using Models;
    using Models.ConnectedVehicle;
    using Models.ConnectedVehicle.VehicleSummary;
    using Models.Messages;
    using Naxam.Mapbox.Expressions;
    using Naxam.Mapbox.Layers;
    using Naxam.Mapbox.Sources;
    using Splat;
    using Storage;

    /// <summary>
    /// Serves both as the location service and as a vehicle-summary data handler, so locations can
    /// come from direct polling or from summary responses.
    /// </summary>
    public class ConnectedVehicleLocationService : IConnectedVehicleLocationService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        // DPI is 264x139 for mdpi, but it's a 3.0x device, so 792x417 is the actual size
        private const int SnapshotWidthDip = 264;
        private const int SnapshotHeightDip = 139;
        /// <summary>
        /// Zoom used for every vehicle snapshot. The default snapshot keeps it only when the device
        /// location is not exactly (0,0); otherwise it uses zoom 0.
        /// </summary>
        private const int SnapshotZoomLevel = 14;

        /// <summary>
        /// Errors are classified by searching the exception message for these texts. Only messages
        /// containing one of them set HasLocationError or produce a default snapshot; every other
        /// failure is just logged.
        /// </summary>
        private const string NotFoundMessage = "404 (Not Found)";
        private const string UnauthorizedMessage = "401 (Unauthorized)";
        private readonly IConnectedVehicleServiceClient connectedVehicleServiceClient;
        private readonly IRepository<Vehicle> vehicleRepository;
        private readonly IEventHub eventHub;
        private readonly IMapSnapshotService mapSnapshotService;
        private readonly IGeocodeService geocodeService;
        private readonly ILocationService locationService;
        private readonly IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IFeatureService featureService;
        private readonly IRolesService rolesService;
        private readonly IAuthStateService authStateService;

        private bool showDebugInfo;

        // Do NOT change this value!  It is being used to sync up location history to the mobile device at the end of a ride.
        // If you change this, we risk sending location history up that is not synced on the device that submits the ride.
        // If you truly and wholeheartedly want to change this, then you must update our API to pull our X seconds of location history
        // from the end of a ride, regardless of when the end of the ride occurs.  Otherwise, LocationHistory in our db for rides
        // MUST be the same values as the device.
        public static int VehicleLocationPollingSeconds = 4;

        public int ConnectedVehicleSummaryDataOrderOfOperations => 1;

        public ConnectedVehicleLocationService(IConnectedVehicleServiceClient connectedVehicleServiceClient, IRepository<Vehicle> vehicleRepository,
            IEventHub eventHub, IMapSnapshotService mapSnapshotService, IGeocodeService geocodeService, ILocationService locationService,
            IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService, IThreadInvocationHelper threadHelper,
            IFeatureService featureService, IRolesService rolesService, IAuthStateService authStateService)
        {
            this.connectedVehicleServiceClient = connectedVehicleServiceClient;
            this.vehicleRepository = vehicleRepository;
            this.eventHub = eventHub;
            this.mapSnapshotService = mapSnapshotService;
            this.geocodeService = geocodeService;
            this.locationService = locationService;
            this.connectedVehicleDeviceManagementService = connectedVehicleDeviceManagementService;
            this.threadHelper = threadHelper;
            this.featureService = featureService;
            this.rolesService = rolesService;
            this.authStateService = authStateService;
        }

        /// <summary>
        /// Loads the vehicle from the repository and returns only its cached locations; no service
        /// call is made.
        /// </summary>
        public async Task<List<ConnectedVehicleLocation>> GetAsync(Guid vehicleGuid)
        {
            var v = await GetVehicleAsync(vehicleGuid);
            return await GetAsync(v);
        }

        /// <summary>
        /// ToList hands back a new list. A non-Vehicle member, a null member, a vehicle whose
        /// connected data is not ConnectedVehicleData, or null Locations all yield an empty list,
        /// never null.
        /// </summary>
        public Task<List<ConnectedVehicleLocation>> GetAsync(IGarageable garageMember)
        {
            var v = garageMember as Vehicle;
            if (v != null)
            {
                return Task.FromResult((v.ConnectedDataProperties as ConnectedVehicleData)?.Locations?.ToList() ?? new List<ConnectedVehicleLocation>());
            }

            return Task.FromResult(new List<ConnectedVehicleLocation>());
        }

        /// <summary>
        /// If the repository has no such vehicle, the flow below returns null, so nothing is saved
        /// or published. A non-null result means the vehicle went through the polling path.
        /// </summary>
        public async Task<List<ConnectedVehicleLocation>> UpdateAndGetAsync(Guid vehicleGuid, bool getDelta = false, bool createMapSnapshotFile = false)
        {
            var v = await GetVehicleAsync(vehicleGuid);
            var ret = await UpdateAndGetAsync(v, getDelta, createMapSnapshotFile);
            if (ret != null)
            {
                // The upsert is started on a background thread and not awaited, so the message can
                // be published before the save finishes; subscribers receive the in-memory
                // vehicle.
                threadHelper.InvokeOnBackgroundThread(() => { return vehicleRepository.Upsert(v); }).Forget();
                eventHub.Publish(new VehicleLocationUpdatedMessage(v));
            }

            return ret;
        }

        /// <summary>
        /// Only vehicles whose Guid appears in the returned dictionary are saved and announced.
        /// Guids not found in the repository are dropped before polling.
        /// </summary>
        public async Task<Dictionary<Guid, List<ConnectedVehicleLocation>>> UpdateAndGetAsync(IEnumerable<Guid> vehicleGuids, bool getDelta = false, bool createMapSnapshotFile = false)
        {
            var vehicles = await GetVehiclesAsync(vehicleGuids);
            var ret = await UpdateAndGetAsync(vehicles, getDelta, createMapSnapshotFile);
            if (ret != null)
            {
                foreach (var vehicle in vehicles)
                {
                    // Keys exist for vehicles the batched flow returned: the ones that were polled
                    // or, when the batch threw, every input vehicle.
                    if (ret.TryGetValue(vehicle.Guid, out var locs))
                    {
                        threadHelper.InvokeOnBackgroundThread(() => { return vehicleRepository.Upsert(vehicle); }).Forget();
                        eventHub.Publish(new VehicleLocationUpdatedMessage(vehicle));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Same as the Guid-list overload, but for every vehicle in the repository.
        /// </summary>
        public async Task<Dictionary<Guid, List<ConnectedVehicleLocation>>> UpdateAndGetAllVehiclesAsync(bool getDelta = false, bool createMapSnapshotFile = false)
        {
            var vehicles = await GetVehiclesAsync();
            var ret = await UpdateAndGetAsync(vehicles, getDelta, createMapSnapshotFile);
            if (ret != null)
            {
                foreach (var vehicle in vehicles)
                {
                    if (ret.TryGetValue(vehicle.Guid, out var locs))
                    {
                        threadHelper.InvokeOnBackgroundThread(() => { return vehicleRepository.Upsert(vehicle); }).Forget();
                        eventHub.Publish(new VehicleLocationUpdatedMessage(vehicle));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null unless the result's connected data is a ConnectedVehicleData, for example
        /// when the input is null or the member is not a Vehicle.
        /// </summary>
        public async Task<List<ConnectedVehicleLocation>> UpdateAndGetAsync(IGarageable vehicle, bool getDelta = false, bool createMapSnapshotFile = false)
        {
            return (await GetLocationsAndUpdateSnapshot(vehicle, getDelta, createMapSnapshotFile)
                .ConfigureAwait(false))?.ConnectedDataProperties
                is ConnectedVehicleData cd ? cd.Locations.ToList() : null;
        }

        /// <summary>
        /// Keys by Guid; members without location data map to an empty list. ToDictionary throws if
        /// two returned members share a Guid.
        /// </summary>
        public async Task<Dictionary<Guid, List<ConnectedVehicleLocation>>> UpdateAndGetAsync(IEnumerable<IGarageable> vehicles, bool getDelta = false, bool createMapSnapshotFile = false)
        {
            return (await GetLocationsAndUpdateSnapshot(vehicles, getDelta, createMapSnapshotFile))
                .ToDictionary(uv => uv.Guid,
                              uv => (uv.ConnectedDataProperties as ConnectedVehicleData)?.Locations?.ToList() ?? new List<ConnectedVehicleLocation>());

        }

        /// <summary>
        /// Resolves the connected status first, because ShouldPollForLocation is checked right
        /// after. Snapshots are always requested here. The catch covers exceptions that escape the
        /// inner flow; the inner flow already builds its own default snapshot for a 401/404 from
        /// the location call.
        /// </summary>
        public async Task<IGarageable> UpdateSnapshotWithDefault(IGarageable garageMember, bool getDelta = false)
        {
            if (garageMember is Vehicle v)
            {
                if (!v.IsConnectedEquipment.HasValue)
                {
                    await connectedVehicleDeviceManagementService.GetVehicleConnectedStatus(v);
                }
            }

            // A null member is returned as is. For AppSku.ORV, a member that should not poll is
            // returned untouched, with no request and no snapshot.
            if (garageMember == null || (!garageMember.ShouldPollForLocation && AppConfig.AppSku == AppSku.ORV))
            {
                return garageMember;
            }

            try
            {
                await GetLocationsAndUpdateSnapshot(garageMember, getDelta, true);
            }
            catch (Exception e)
            {
                // Any other exception is swallowed, and the member is returned unchanged.
                if (e.Message.Contains(UnauthorizedMessage) || e.Message.Contains(NotFoundMessage))
                {
                    await GenerateDefaultSnapshot(garageMember, e);
                }
            }

            return garageMember;
        }

        /// <summary>
        /// Uses the policy already cached on a Vehicle for a synchronous check; otherwise asks the
        /// roles service, which may use its cached policy. A null member gives false. The rider id
        /// is null when no user is signed in, and it is passed on as is.
        /// </summary>
        public async Task<bool> HasConnectedVehiclePermission(IGarageable garageMember, string permissionKey, bool useCachedPolicy = true)
        {
            var hasPermission = false;
            if (garageMember != null)
            {
                var riderId = authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;
                if (garageMember is Vehicle v && v.ConnectedVehicleData?.VehiclePolicy != null)
                {
                    hasPermission = rolesService.HasPermission(riderId, permissionKey, v.ConnectedVehicleData.VehiclePolicy);
                }
                else
                {
                    hasPermission = await rolesService.HasPermissionAsync(garageMember, riderId, permissionKey, useCachedPolicy);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Tries each known permission key in order and stops at the first one granted; each check
        /// is a separate awaited call. Returns false for a null member or when no key is granted.
        /// </summary>
        public async Task<bool> HasConnectedVehicleAnyPermission(IGarageable garageMember)
        {
            var hasPermission = false;
            if (garageMember != null)
            {
                var riderId = authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;
                foreach (var permissionKey in PermissionKeys.KnownConnectedVehiclePermissions)
                {
                    hasPermission = await rolesService.HasPermissionAsync(garageMember, riderId, permissionKey);
                    if (hasPermission)
                    {
                        return hasPermission;
                    }
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Any exception is logged and turned into an empty sequence, so callers cannot tell a
        /// failure from a vehicle with no history in that window.
        /// </summary>
        public async Task<IEnumerable<ConnectedVehicleLocation>> GetVehicleLocations(string vin, DateTime start, DateTime? stop = null, int? size = null)
        {
            try
            {
                return await connectedVehicleServiceClient.GetVehicleLocations(vin, start, stop, size);
            }
            catch (Exception e)
            {
                // The switch from GMSP to CV is currently in progress.  This means that our vinBook in CV does not yet have all of our active
                // vins in it.  Because of this, we're going to intentionally fail silently in this catch block.
                this.Log().Warn($"Failed to retrieve location history for vin '{vin}'.  {e.Message}");
            }

            return Enumerable.Empty<ConnectedVehicleLocation>();
        }

        /// <summary>
        /// An empty selected VIN never equals a real VIN, so this overload never creates snapshots.
        /// </summary>
        public async Task ApplyConnectedVehicleSummaryData(IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests, IEnumerable<ConnectedVehicleSummary> vehicleSummaries)
        {
            await ApplyConnectedVehicleSummaryData(vehicleSummaryRequests, vehicleSummaries, string.Empty);
        }

        /// <summary>
        /// Applies the summary to one vehicle without generating a snapshot file.
        /// </summary>
        public async Task ApplyConnectedVehicleSummaryData(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary)
        {
            await ApplyConnectedVehicleSummaryData(vehicle, vehicleSummary, false);
        }

        /// <summary>
        /// Requests are handled one at a time, in order. A request is skipped when it has no
        /// Vehicle, asks for neither history nor latest location, or has no summary with a matching
        /// VIN.
        /// </summary>
        public async Task ApplyConnectedVehicleSummaryData(IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests, IEnumerable<ConnectedVehicleSummary> vehicleSummaries, string selectedVehicleVin)
        {
            foreach (var summaryRequest in vehicleSummaryRequests)
            {
                if (summaryRequest.Vehicle == null)
                {
                    Console.WriteLine($"ERROR: {nameof(ApplyConnectedVehicleSummaryData)} - Vehicle Summary request does not contain a Vehicle; will not be processsed. ({this})");
                    continue;
                }

                if (summaryRequest.GetLocationHistory == false && summaryRequest.GetLatestLocation == false)
                {
                    // Skip since no location history was requested.
                    continue;
                }

                // Summary VINs are matched with case-sensitive Equals, and the first match wins if
                // there are duplicates.
                var location = vehicleSummaries.FirstOrDefault(a => a.Vin.Equals(summaryRequest.Vehicle.Vin));
                if (location == null)
                {
                    // VehicleSummaryResponse is missing one; could be an error if we are already tracking this vehicle?
                    continue;
                }

                // Only the vehicle whose VIN equals selectedVehicleVin, ignoring case, gets a
                // snapshot.
                await ApplyConnectedVehicleSummaryData(summaryRequest.Vehicle, location,
                    summaryRequest.Vehicle.Vin.Equals(selectedVehicleVin, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Builds the list as the summary history followed by the latest location, so the latest is
        /// always last. If neither is present, the vehicle is left untouched.
        /// </summary>
        public async Task ApplyConnectedVehicleSummaryData(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary, bool createMapSnapshotFile)
        {
            var locations = vehicleSummary.VehicleLocationHistory?.ToList();

            if (vehicleSummary.LatestLocation != null)
            {
                locations = locations ?? new List<ConnectedVehicleLocation>();
                locations.Add(vehicleSummary.LatestLocation);
            }

            if (locations == null || !locations.Any())
            {
                return;
            }

            // The vehicle's data is changed on the main thread, and the caller waits for geocoding
            // and snapshot scheduling to finish.
            await threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                if (vehicle.ConnectedVehicleData == null)
                {
                    vehicle.ConnectedVehicleData = new ConnectedVehicleData();
                }

                // TakeLast(5) keeps the final five entries, which include the appended latest
                // location. For example, 8 history points plus the latest makes 9, and entries 5
                // to 9 are applied. The bool result gates both geocoding and the snapshot refresh.
                var hasLocationChanged = vehicle.ConnectedVehicleData.AddLocations(locations.TakeLast(5).ToList());
                if (hasLocationChanged)
                {
                    // Get a reverse geocode from the first location in the list
                    await UpdateAddressFromGeoCode(vehicle);
                }

                if (createMapSnapshotFile)
                {
                    // A snapshot is also made when no path has been stored yet, so a vehicle gets
                    // its first image even if its location did not change.
                    if (hasLocationChanged || string.IsNullOrEmpty(vehicle.ConnectedDataProperties.LocationSnapshotPath))
                    {
                        await UpdateSnapshot(vehicle);
                    }
                }
            });
        }

        /// <summary>
        /// The repository is keyed by the Guid's string form; a missing vehicle comes back from
        /// there.
        /// </summary>
        private async Task<Vehicle> GetVehicleAsync(Guid vehicleGuid)
        {
            return await vehicleRepository.Get(vehicleGuid.ToString());
        }

        private async Task<IEnumerable<Vehicle>> GetVehiclesAsync()
        {
            return await vehicleRepository.GetAll();
        }

        private async Task<IEnumerable<Vehicle>> GetVehiclesAsync(IEnumerable<Guid> vehicleGuids)
        {
            // Loads every vehicle and filters in memory. Requested Guids with no stored vehicle
            // simply produce no entry.
            return (await GetVehiclesAsync()).Where(v => vehicleGuids.Contains(v.Guid)).ToList();
        }

        /// <summary>
        /// Single-vehicle flow: resolve the connected status, check the poll rule, fetch, merge,
        /// geocode, then snapshot. A member that is not a Vehicle is returned with nothing done.
        /// </summary>
        private async Task<IGarageable> GetLocationsAndUpdateSnapshot(IGarageable garageMember, bool getLocationDelta = false, bool createMapSnapshotFile = false)
        {
            if (garageMember is Vehicle vehicle)
            {
                if (!vehicle.IsConnectedEquipment.HasValue)
                {
                    await connectedVehicleDeviceManagementService.GetVehicleConnectedStatus(garageMember as Vehicle);
                }

                if (!vehicle.ShouldPollForLocation && AppConfig.AppSku == AppSku.ORV)
                {
                    // Do not poll for locations for non-connected RC Owner vehicles.
                    return garageMember;
                }

                var lastLocation = vehicle.ConnectedDataProperties?.LastRecordedLocation;
                // With delta on, the request starts 1 ms after the last recorded fix, so that fix
                // is not returned again; a fix at time T asks for data from T+1 ms. Without delta,
                // or with no recorded fix, since is null.
                var since = getLocationDelta ? lastLocation?.Time.AddMilliseconds(1) : null;
                try
                {
                    var locations = await connectedVehicleServiceClient.GetVehicleLocations(vehicle.Vin, 5, since);

                    // An empty result leaves the vehicle untouched, without even creating
                    // ConnectedVehicleData.
                    if (locations == null || !locations.Any())
                    {
                        return vehicle;
                    }

                    if (vehicle.ConnectedVehicleData == null)
                    {
                        vehicle.ConnectedVehicleData = new ConnectedVehicleData();
                    }

                    // Changed-location results trigger both reverse geocoding and the snapshot
                    // refresh.
                    var hasLocationChanged = vehicle.ConnectedVehicleData.AddLocations(locations);

                    if (hasLocationChanged)
                    {
                        await UpdateAddressFromGeoCode(vehicle);
                    }

                    if (createMapSnapshotFile)
                    {
                        // A refresh also happens when the vehicle has no snapshot path yet.
                        if (hasLocationChanged || string.IsNullOrEmpty(vehicle.ConnectedDataProperties.LocationSnapshotPath))
                        {
                            await UpdateSnapshot(vehicle);
                        }
                    }
                }
                catch (Exception e)
                {
                    // HasLocationError is only ever set to true in this class; nothing here clears
                    // it. A caller that asked for a snapshot gets the default one, as
                    // UpdateSnapshotWithDefault expects. Other failures are only logged.
                    if (e.Message.Contains(UnauthorizedMessage) || e.Message.Contains(NotFoundMessage))
                    {
                        vehicle.HasLocationError = true;
                        if (createMapSnapshotFile)
                        {
                            await GenerateDefaultSnapshot(vehicle, e);
                        }
                    }

                    // Every failure is logged as a warning, including the 401/404 cases handled
                    // above.
                    this.Log().Warn(e, $"Failed to retrieve locations for Vehicle.Vin={vehicle.Vin}: {e.Message}");
                }
            }

            return garageMember;
        }

        /// <summary>
        /// Batched flow. It resolves missing connected statuses in one call and sends one location
        /// request per distinct VIN. It then matches responses back by VIN, so vehicles that share
        /// a VIN receive the same locations. Any exception returns the input unchanged.
        /// </summary>
        private async Task<IEnumerable<IGarageable>> GetLocationsAndUpdateSnapshot(IEnumerable<IGarageable> garageMembers, bool getLocationDelta = false, bool createMapSnapshotFile = false)
        {
            try
            {
                if (garageMembers == null || !garageMembers.Any())
                {
                    return Enumerable.Empty<IGarageable>();
                }

                // Status is resolved for every member lacking it, including non-Vehicle members,
                // before the poll filter reads ShouldPollForLocation.
                var vehiclesNeedingStatus = garageMembers.Where(a => !a.IsConnectedEquipment.HasValue).ToList();
                if (vehiclesNeedingStatus.Any())
                {
                    await connectedVehicleDeviceManagementService.GetVehiclesConnectedStatus(vehiclesNeedingStatus);
                }

                // Deferred query: it is re-evaluated by Any, GroupBy and the foreach below, and
                // only Vehicles that should poll pass.
                var connectedListOfVehicles =
                    garageMembers.Where(
                            garageItem => garageItem is Vehicle && garageItem.ShouldPollForLocation)
                        .Cast<Vehicle>();
                if (connectedListOfVehicles == null || !connectedListOfVehicles.Any())
                {
                    // Do not poll for locations; this request does not contain any non-connected RC Owner vehicles
                    return Enumerable.Empty<IGarageable>();
                }

                // For delta requests, Since comes from the first vehicle in the VIN group that has
                // a last recorded location, plus 1 ms. Groups with none send a null Since.
                var request = connectedListOfVehicles.GroupBy(v => v.Vin)
                    .Select(v => new ConnectedVehicleLocationRequest
                    {
                        Vin = v.Key,
                        Since = getLocationDelta
                            ? v.FirstOrDefault(x => x.ConnectedDataProperties?.LastRecordedLocation != null)
                                ?.ConnectedDataProperties?.LastRecordedLocation?.Time.AddMilliseconds(1)
                            : null
                    })
                    .ToList();

                var responses = await this.connectedVehicleServiceClient.GetVehicleLocations(request);
                foreach (var vehicle in connectedListOfVehicles)
                {
                    // Every polled vehicle gets a ConnectedVehicleData, even one with no response,
                    // unlike the single-vehicle flow.
                    if (vehicle.ConnectedVehicleData == null)
                    {
                        vehicle.ConnectedVehicleData = new ConnectedVehicleData();
                    }

                    // A missing VIN key, a null list, or an empty list all skip the merge and the
                    // save.
                    if (responses.TryGetValue(vehicle.Vin, out var locations) &&
                        locations != null && locations.Any())
                    {
                        var hasLocationChanged = vehicle.ConnectedVehicleData.AddLocations(locations);
                        if (hasLocationChanged)
                        {
                            await UpdateAddressFromGeoCode(vehicle);
                        }

                        if (createMapSnapshotFile)
                        {
                            if (hasLocationChanged || string.IsNullOrEmpty(vehicle.ConnectedVehicleData.LocationSnapshotPath))
                            {
                                await UpdateSnapshot(vehicle);
                            }
                        }

                        // Only vehicles that received locations are written back here. The public
                        // callers also upsert them afterwards.
                        await vehicleRepository.Update(vehicle, true);
                    }
                }

                // Only polled vehicles are returned, so the dictionaries built by callers omit
                // everything else.
                return connectedListOfVehicles;
            }
            catch (Exception)
            {
                /* Do nothing if it fails. We'll try again next time */
                return garageMembers;
            }
        }

        /// <summary>
        /// Requires at least one recorded location and a last recorded location. Rendering is
        /// started on a background thread and not awaited, so this returns before the new path is
        /// stored. Rendering errors are logged inside CreateAndSaveSnapshot rather than reaching
        /// this catch.
        /// </summary>
        private async Task UpdateSnapshot(IGarageable garageMember)
        {
            try
            {
                if (!(garageMember?.ConnectedDataProperties?.RecordedLocations?.Any() == true))
                {
                    return;
                }

                if (garageMember?.ConnectedDataProperties?.LastRecordedLocation == null)
                {
                    return;
                }

                threadHelper.InvokeOnBackgroundThread(() => { return CreateAndSaveSnapshot(garageMember); }).Forget();
            }
            catch (Exception e)
            {
                // For a 401/404, this marks a Vehicle's error and builds the default snapshot. The
                // Error log below is written in every case, so those cases are logged twice.
                if (e.Message.Contains(UnauthorizedMessage) || e.Message.Contains(NotFoundMessage))
                {
                    if (garageMember is Vehicle v)
                    {
                        v.HasLocationError = true;
                    }

                    garageMember = await GenerateDefaultSnapshot(garageMember, e);
                    this.Log().Warn(e, $"Error generating vehicle location snapshot - constructing default.");
                }

                this.Log().Error(e, $"Error generating vehicle location snapshot.");
            }
        }

        /// <summary>
        /// Builds a GeoJSON line of the recorded positions and renders a snapshot centered on the
        /// last recorded location. withBreadcrumbs defaults to false, and the only call here passes
        /// nothing, so no line layer is created. The resulting path is always written back, even
        /// when it is empty.
        /// </summary>
        private async Task CreateAndSaveSnapshot(IGarageable garageMember, bool withBreadcrumbs = false)
        {
            var snapshotPath = string.Empty;

            GeoJsonSource locationHistorySource = null;
            LineLayer LocationHistoryLayer = null;
            try
            {
                // GeoJSON.Net's Position takes latitude first, then longitude.
                var locations = garageMember.ConnectedDataProperties.RecordedLocations.Select(l =>
                                                new GeoJSON.Net.Geometry.Position(l.Latitude, l.Longitude)).ToList();

                // Add the latest location again so that apple watch locations are draw with a circle and not a line.
                if (locations.Count() == 1)
                {
                    // With exactly one recorded location, the list becomes [p, p], so the
                    // LineString gets the two positions it needs.
                    var last = garageMember.ConnectedDataProperties.RecordedLocations.Select(l =>
                       new GeoJSON.Net.Geometry.Position(l.Latitude, l.Longitude)).First();
                    locations.Add(last);
                }

                var locationHistoryFeature = new Feature(new LineString(locations));
                // The id "vehicleLocationHistory" is the source id that the line layer refers to.
                locationHistorySource = new GeoJsonSource($"vehicleLocationHistory", locationHistoryFeature);

                if (withBreadcrumbs)
                {
                    LocationHistoryLayer = new LineLayer(
                        $"vehicleLocationHistoryLine", "vehicleLocationHistory")
                    {
                        LineColor = Expression.Color(ColorPalette.RideRecordingLine),
                        LineWidth = Expression.Literal(10F)
                    };
                }

                // The iOS breadcrumb overload takes the raw locations and a color. If it is
                // skipped or returns an empty path, the generic overload below runs.
                if (withBreadcrumbs && (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS))
                {
                    snapshotPath = await mapSnapshotService.GenerateSnapshot(garageMember.ConnectedDataProperties.LastRecordedLocation,
                                                                garageMember.ConnectedDataProperties.RecordedLocations,
                                                                ColorPalette.VehicleNotificationRed, SnapshotZoomLevel,
                                                                SnapshotWidthDip, SnapshotHeightDip,
                                                                $"vehicle_location_{garageMember.GuidKey}.png");
                }

                if (string.IsNullOrEmpty(snapshotPath))
                {
                    // The history source is passed whenever it was built; the layer array is null
                    // unless breadcrumbs were requested.
                    snapshotPath = await mapSnapshotService.GenerateSnapshot(garageMember.ConnectedDataProperties.LastRecordedLocation, SnapshotZoomLevel,
                                                                 SnapshotWidthDip, SnapshotHeightDip, $"vehicle_location_{garageMember.GuidKey}.png",
                                                                 locationHistorySource != null ? new[] { locationHistorySource } : null,
                                                                 LocationHistoryLayer != null ? new[] { LocationHistoryLayer } : null);
                }

                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                {
                    // This is to give Mapbox Snapshot Ready container a change to reset
                    Thread.Sleep(500);
                }

                locationHistorySource = null;
                LocationHistoryLayer = null;
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to create and save location snapshot.");
            }

#pragma warning disable 4014
            // Make sure to only run on UI thread or iOS will crash due to working with non UI pieces (like UIImage) and deadlocks
            threadHelper.BeginInvoke(() => { garageMember.ConnectedDataProperties.LocationSnapshotPath = snapshotPath; });
#pragma warning restore 4014
        }

        /// <summary>
        /// For a 404, renders a map at the device's current location and stores its path directly;
        /// the source and layer are always null here. For a 401 with a stored path, clears the path
        /// on the UI thread. A message containing both texts takes the 404 branch. Exceptions are
        /// swallowed, and the same member is always returned.
        /// </summary>
        private async Task<IGarageable> GenerateDefaultSnapshot(IGarageable garageMember, Exception exception)
        {
            try
            {
                if (exception.Message.Contains(NotFoundMessage))
                {
                    var location = locationService.GetCurrentLocation();
                    GeoJsonSource locationHistorySource = null;
                    LineLayer LocationHistoryLayer = null;
                    var zoomLevel = 0;
                    // An exact (0,0) location keeps zoom 0, Mapbox's whole-world view; any other
                    // position uses zoom 14.
                    if (location.Longitude != 0 || location.Latitude != 0)
                    {
                        zoomLevel = SnapshotZoomLevel;
                    }

                    // The file name includes the zoom, so a 0-zoom and a 14-zoom default image for
                    // the same key do not overwrite each other.
                    garageMember.ConnectedDataProperties.LocationSnapshotPath = await mapSnapshotService.GenerateSnapshot(location, zoomLevel,
                                                                                                    SnapshotWidthDip, SnapshotHeightDip,
                                                                                                    $"vehicle_location_{garageMember.GuidKey}_{zoomLevel}_ZOOM.png",
                                                                                                    locationHistorySource != null ? new[] { locationHistorySource } : null,
                                                                                                    LocationHistoryLayer != null ? new[] { LocationHistoryLayer } : null);
                }
                else if (exception.Message.Contains(UnauthorizedMessage) && !string.IsNullOrEmpty(garageMember.ConnectedDataProperties.LocationSnapshotPath))
                {
                    threadHelper.BeginInvoke(() => garageMember.ConnectedDataProperties.LocationSnapshotPath = string.Empty);
                }

                return garageMember;
            }
            catch
            {
                return garageMember;
            }
        }

        /// <summary>
        /// Reverse-geocodes the last recorded location and stores the result as the address. On
        /// failure, it only logs, and the previous address stays.
        /// </summary>
        private async Task UpdateAddressFromGeoCode(Vehicle vehicle)
        {
            try
            {
                var address = await geocodeService.ReverseGeocode(vehicle.ConnectedDataProperties.LastRecordedLocation, null);
                vehicle.ConnectedDataProperties.Address = address;
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Error reverse geocoding vehicle location ({e.Message})");
            }
        }
    }
}
