/*
 * Defines REST clients for vehicles, maintenance records and rides over a base that lists, puts,
 * posts and deletes JSON at relative routes. Each client is also an ISynchronizableSource.
 * GetModels lists items, and GetModel fetches that whole list and picks one by Guid. StoreModel
 * updates or creates (rides are always put), and DeleteModel deletes. The base's helpers call
 * EnsureSuccessStatusCode, so a failure status throws, and they dispose each response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// The vehicle calls next to the synchronizer's source members, which VehicleServiceClient maps
    /// onto them.
    /// </summary>
    public interface IVehicleServiceClient : ISynchronizableSource<Vehicle>
    {
        Task<IEnumerable<Vehicle>> Get();
        Task Create(Vehicle vehicle);
        Task Update(Vehicle vehicle);
        Task Delete(Vehicle vehicle);
    }

    /// <summary>
    /// Covers two record types: MaintenanceRecord, read and written per vehicle, and
    /// MaintenanceServiceRecord, the synchronized source. It also serves the category and type
    /// lookups.
    /// </summary>
    public interface IMaintenanceRecordServiceClient : ISynchronizableSource<MaintenanceServiceRecord>
    {
        Task<IEnumerable<MaintenanceRecord>> GetByVehicleId(Guid vehicleId);
        Task Insert(MaintenanceRecord record);
        Task Update(MaintenanceRecord record);
        Task Delete(Guid recordId);
        Task DeleteForVehicle(Guid vehicleId);
        Task Delete(MaintenanceServiceRecord record);
        Task<List<MaintenanceVehicleCategory>> GetMaintenanceVehicleCategories();
        Task<List<MaintenanceProviderType>> GetMaintenanceProviderTypes();
        Task<List<MaintenanceServiceCategory>> GetMaintenanceServiceTypes();
    }

    /// <summary>
    /// Rides travel with their positions as RideRecordingWithPositionDetails, while the
    /// synchronized model is the bare RideRecording.
    /// </summary>
    public interface IRideServiceClient : ISynchronizableSource<RideRecording>
    {
        Task<IEnumerable<RideRecordingWithPositionDetails>> Get();
        Task Save(RideRecordingWithPositionDetails ride);
        Task Delete(RideRecordingWithPositionDetails ride);
        Task Put(RideRecording ride, List<PositionDetail> positionDetails);
        Task Delete(RideRecording ride, List<PositionDetail> positionDetails);
        Task<string> GetFlyBy(Guid rideGuid);
        Task<RideRecording> AddImagesToRideByGuid(RideRecording ride, List<Guid> imageGuids);
    }

    /// <summary>
    /// The first clients' shape: a list under one route, and each item at route/{Guid}. A failed call throws.
    /// </summary>
    public abstract class ModelServiceClient : ServiceClientBase
    {
        protected ModelServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        {
        }

        /// <summary>
        /// A failure status throws HttpRequestException before the body is read. When HasContent is
        /// false, or the body deserializes to null, the result is an empty list, so callers never
        /// get null.
        /// </summary>
        protected async Task<IEnumerable<T>> GetList<T>(string route)
        {
            using (var response = await MakeGetRequest(route).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return HasContent(response) ? await response.DeserializeResponse<List<T>>().ConfigureAwait(false) ?? new List<T>() : new List<T>();
            }
        }

        /// <summary>
        /// Only the status matters here; any body of a success answer is ignored, and the response
        /// is disposed once the status has been checked.
        /// </summary>
        protected async Task Put(string route, object model)
        {
            using (var response = await MakePutRequest(route, model).ConfigureAwait(false))
                response.EnsureSuccessStatusCode();
        }

        protected async Task Post(string route, object model)
        {
            using (var response = await MakePostRequest(route, model).ConfigureAwait(false))
                response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Sends a DELETE to the route; as with Put and Post, a failure status throws.
        /// </summary>
        protected async Task Remove(string route)
        {
            using (var response = await MakeDeleteRequest(route).ConfigureAwait(false))
                response.EnsureSuccessStatusCode();
        }
    }

    public class VehicleServiceClient : ModelServiceClient, IVehicleServiceClient
    {
        /// <summary>
        /// Base route for the list and for creating; a single vehicle lives at v1/vehicles/{Guid}.
        /// </summary>
        const string Route = "v1/vehicles";

        public VehicleServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        {
        }

        public Task<IEnumerable<Vehicle>> Get() => GetList<Vehicle>(Route);
        public Task Create(Vehicle vehicle) => Post(Route, vehicle);
        /// <summary>
        /// Example: a vehicle with Guid g is sent as PUT v1/vehicles/g, with the whole vehicle as
        /// the body.
        /// </summary>
        public Task Update(Vehicle vehicle) => Put($"{Route}/{vehicle.Guid}", vehicle);
        public Task Delete(Vehicle vehicle) => Remove($"{Route}/{vehicle.Guid}");

        public SyncType SyncType => SyncType.CVC;
        /// <summary>
        /// Lists every vehicle on each call and returns the one whose Guid matches, or null when
        /// none does.
        /// </summary>
        public async Task<Vehicle> GetModel(Guid id, bool summaryDataOnly = false) => (await Get()).FirstOrDefault(v => v.Guid == id);
        public Task<IEnumerable<Vehicle>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null) => Get();
        /// <summary>
        /// ExistsOnServer picks the call: true sends PUT v1/vehicles/{Guid}, false sends POST
        /// v1/vehicles.
        /// </summary>
        public Task StoreModel(Vehicle vehicle) => vehicle.ExistsOnServer ? Update(vehicle) : Create(vehicle);
        public Task DeleteModel(Vehicle vehicle) => Delete(vehicle);
    }

    /// <summary>
    /// A vehicle's records (MaintenanceRecord) live under v1/vehicles/{vehicleId}/maintenance-records, the stored service records
    /// (MaintenanceServiceRecord) under v1/maintenance-records; a record of either is deleted at v1/maintenance-records/{id}.
    /// </summary>
    public class MaintenanceRecordServiceClient : ModelServiceClient, IMaintenanceRecordServiceClient
    {
        /// <summary>
        /// Route for the synchronized service records and for deleting one record of either kind.
        /// </summary>
        const string Route = "v1/maintenance-records";

        public MaintenanceRecordServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        {
        }

        /// <summary>
        /// A vehicle's records come from the route nested under that vehicle, not from Route.
        /// </summary>
        public Task<IEnumerable<MaintenanceRecord>> GetByVehicleId(Guid vehicleId) => GetList<MaintenanceRecord>($"v1/vehicles/{vehicleId}/maintenance-records");
        /// <summary>
        /// Insert and Update build their route from the record's VehicleId, and Update also from
        /// its Guid, so these values decide where the record goes.
        /// </summary>
        public Task Insert(MaintenanceRecord record) => Post($"v1/vehicles/{record.VehicleId}/maintenance-records", record);
        public Task Update(MaintenanceRecord record) => Put($"v1/vehicles/{record.VehicleId}/maintenance-records/{record.Guid}", record);
        public Task Delete(Guid recordId) => Remove($"{Route}/{recordId}");
        /// <summary>
        /// One DELETE to the vehicle's nested records route rather than one per record.
        /// </summary>
        public Task DeleteForVehicle(Guid vehicleId) => Remove($"v1/vehicles/{vehicleId}/maintenance-records");
        public Task Delete(MaintenanceServiceRecord record) => Remove($"{Route}/{record.Guid}");

        public SyncType SyncType => SyncType.CVC;
        /// <summary>
        /// Lists every service record and returns the Guid match, or null.
        /// </summary>
        public async Task<MaintenanceServiceRecord> GetModel(Guid id, bool summaryDataOnly = false) => (await GetModels()).FirstOrDefault(r => r.Guid == id);
        public Task<IEnumerable<MaintenanceServiceRecord>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null) => GetList<MaintenanceServiceRecord>(Route);
        /// <summary>
        /// Same choice as for vehicles: PUT v1/maintenance-records/{Guid} for a record already on
        /// the server, otherwise POST v1/maintenance-records.
        /// </summary>
        public Task StoreModel(MaintenanceServiceRecord record) => record.ExistsOnServer ? Put($"{Route}/{record.Guid}", record) : Post(Route, record);
        public Task DeleteModel(MaintenanceServiceRecord record) => Delete(record);
        /// <summary>
        /// Each lookup is copied into a List to fit the interface; a missing body gives an empty
        /// list.
        /// </summary>
        public async Task<List<MaintenanceVehicleCategory>> GetMaintenanceVehicleCategories() => (await GetList<MaintenanceVehicleCategory>("v1/maintenance-vehicle-categories")).ToList();
        public async Task<List<MaintenanceProviderType>> GetMaintenanceProviderTypes() => (await GetList<MaintenanceProviderType>("v1/maintenance-provider-types")).ToList();
        public async Task<List<MaintenanceServiceCategory>> GetMaintenanceServiceTypes() => (await GetList<MaintenanceServiceCategory>("v1/maintenance-service-types")).ToList();
    }

    /// <summary>
    /// A ride goes up with its recorded positions; a changed ride is deleted and saved again by the synchronizer.
    /// </summary>
    public class RideServiceClient : ModelServiceClient, IRideServiceClient
    {
        const string Route = "v1/rides";

        public RideServiceClient(UserRepository userRepository, ConfigurationRepository configRepository, ILoginUIService loginService)
            : base(userRepository, configRepository, loginService)
        {
        }

        public Task<IEnumerable<RideRecordingWithPositionDetails>> Get() => GetList<RideRecordingWithPositionDetails>(Route);
        /// <summary>
        /// Save posts a ride with its positions to create it. The Put overload wraps a bare ride
        /// and its positions for an update at the ride's own route.
        /// </summary>
        public Task Save(RideRecordingWithPositionDetails ride) => Post(Route, ride);
        public Task Delete(RideRecordingWithPositionDetails ride) => Remove($"{Route}/{ride.RideRecording.Guid}");
        public Task Put(RideRecording ride, List<PositionDetail> positionDetails) => Put($"{Route}/{ride.Guid}", new RideRecordingWithPositionDetails(ride, positionDetails));
        public Task Delete(RideRecording ride, List<PositionDetail> positionDetails) => Remove($"{Route}/{ride.Guid}");

        public SyncType SyncType => SyncType.CVC;
        public async Task<RideRecording> GetModel(Guid id, bool summaryDataOnly = false) => (await GetModels()).FirstOrDefault(r => r.Guid == id);
        /// <summary>
        /// Each server ride arrives with its positions beside it. They are copied onto its
        /// RideRecording before it is returned, so StoreModel and DeleteModel get them back. The
        /// Select is lazy: the copy happens as the result is enumerated, and again on each
        /// enumeration.
        /// </summary>
        public async Task<IEnumerable<RideRecording>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null) =>
            (await Get()).Select(r => { r.RideRecording.PositionDetails = r.PositionDetails; return r.RideRecording; });
        /// <summary>
        /// Always a PUT to v1/rides/{Guid} carrying the ride's own PositionDetails; there is no
        /// create branch, unlike the other clients.
        /// </summary>
        public Task StoreModel(RideRecording ride) => Put(ride, ride.PositionDetails);
        public Task DeleteModel(RideRecording ride) => Delete(ride, ride.PositionDetails);

        /// <summary>
        /// Returns the body of v1/rides/{guid}/flyby deserialized as a string; a failure status
        /// throws.
        /// </summary>
        public async Task<string> GetFlyBy(Guid rideGuid)
        {
            using (var response = await MakeGetRequest($"{Route}/{rideGuid}/flyby").ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.DeserializeResponse<string>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The image Guids are the PUT body; the returned ride is the one the server sends back,
        /// not the one passed in.
        /// </summary>
        public async Task<RideRecording> AddImagesToRideByGuid(RideRecording ride, List<Guid> imageGuids)
        {
            using (var response = await MakePutRequest($"{Route}/{ride.Guid}/images", imageGuids).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.DeserializeResponse<RideRecording>().ConfigureAwait(false);
            }
        }
    }
}
