/*
 * Manages geofences held in a local repository and their links to vehicles in the garage, and uses
 * a remote geofence client to build map snapshots. Deleting a geofence removes it from the
 * repository, then strips its youth geofence entries from each vehicle that references it and
 * saves those vehicles through the garage service. Turning an entry on for a vehicle turns off
 * that vehicle's other entries. Snapshots are made by putting the geofence to the remote service
 * and then fetching it back to read the snapshots the server returns. Guid lookups go through the
 * string-keyed repository by way of GetGeofence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    public class GeofenceService : IGeofenceService, IEntityService
    {
        private readonly IRepository<Models.Geofence> geofenceRepository;
        private IGeofenceServiceClient geofenceServiceClient;
        private IB1DisplayTypeService displayTypeSpeedRangeService;
        private IGarageService garageService;
        private ISynchronizer synchronizer;
        public GeofenceService(IRepository<Models.Geofence> geofenceRepository, IGeofenceServiceClient geofenceServiceClient, IB1DisplayTypeService displayTypeSpeedRangeService,
            IGarageService garageService, ISynchronizer synchronizer)
        {
            this.geofenceRepository = geofenceRepository;
            this.geofenceServiceClient = geofenceServiceClient;
            this.displayTypeSpeedRangeService = displayTypeSpeedRangeService;
            this.garageService = garageService;
            this.synchronizer = synchronizer;
        }

        public Models.EntityType EntityType => Models.EntityType.Geofence;

        /// <inheritdoc />
        public async Task DeleteGeofence(string guid)
        {
            // A null or empty id is ignored without an error, and so is an id the repository does
            // not find.
            if (string.IsNullOrEmpty(guid)) return;
            var geofenceToDelete = await geofenceRepository.Get(guid);
            if (geofenceToDelete != null)
            {
                await geofenceRepository.Delete(geofenceToDelete.GuidKey, true);
                //Update any associated vehicles to now NOT have any associated geofence.
                var associatedVehicles = garageService.GarageMembers.OfType<Models.Vehicle>()?.Where(v => (v.HasAssociatedGeofence.HasValue && v.HasAssociatedGeofence.Value && v.VehicleIntegrationProperties.ActiveGeofenceId == geofenceToDelete.Guid)
                    || v.VehicleIntegrationProperties?.YouthGeofenceData?.Any(y => y.GeofenceId == geofenceToDelete.Guid) == true).ToList();
                if (associatedVehicles != null)
                {
                    // A vehicle matches if it is flagged as having a geofence whose
                    // ActiveGeofenceId is this one, or if any of its youth entries points at this
                    // one. Each match is cleaned and saved in turn, and with no matches the loop
                    // does nothing.
                    foreach (var vehicle in associatedVehicles)
                    {
                        // The caller's guid string is passed on, and the unassociate step compares
                        // it with GeofenceId.ToString(), so the entry is removed only when the
                        // string matches Guid's default lowercase, hyphenated form.
                        await UnassociateGeofenceWithVehicle(guid, vehicle);
                    }
                }
                else
                {
                    await synchronizer.Synchronize<Models.Geofence>(SyncType.CVC);
                }
            }            
        }

        /// <inheritdoc />
        public async Task DeleteGeofence(Models.Geofence geofence)
        {
            if (geofence == null) return;
            await DeleteGeofence(geofence.GuidKey);
        }

        /// <summary>
        /// Removes the vehicle's youth geofence entry whose GeofenceId, as a string, equals id. It
        /// then saves the vehicle through the garage service even when no entry matched.
        /// </summary>
        public async Task UnassociateGeofenceWithVehicle(string id, Models.Vehicle vehicle)
        {
            if (string.IsNullOrEmpty(id)) return;
            if (vehicle == null) return;
            // Only the first matching entry is removed, so a second entry for the same fence would
            // stay on the vehicle.
            var geofenceData = vehicle.VehicleIntegrationProperties.YouthGeofenceData.FirstOrDefault(x => x.GeofenceId.ToString() == id);
            if (geofenceData != null)
            {
                vehicle.VehicleIntegrationProperties.YouthGeofenceData.Remove(geofenceData);
            }
            await garageService.UpsertVehicle(vehicle, true, false);
        }

        /// <inheritdoc />
        public async Task SaveGeofence(Models.Geofence geofence)
        {
            if (geofence == null) return;
            // The fence list is loaded once and used twice: to choose between create and upsert by
            // GuidKey, and as input when generating a default name.
            var allFences = await geofenceRepository.GetAll();
            var existingFence = allFences.FirstOrDefault(x => x.GuidKey == geofence.GuidKey);
            if (string.IsNullOrWhiteSpace(geofence.Name))
            {
                // A null, empty or whitespace name is replaced by an ordinal name built from
                // AreaDefaultNameFormat and the existing fences.
                geofence.Name = StringExtensions.GenerateGenericOrdinalName<Models.Geofence>(StringResources.AreaDefaultNameFormat, allFences);
            }
            // An unknown GuidKey goes through Create, and a key already stored goes through
            // Upsert.
            if (existingFence == null)
            {
                await geofenceRepository.Create(geofence);
            }
            else
            {
                await geofenceRepository.Upsert(geofence, true, false);
            }
        }

        /// <summary>
        /// Associates the youth geofence data with the vehicle and saves the vehicle.
        /// </summary>
        /// <param name="geofenceData">The youth geofence data.</param>
        /// <param name="vehicle">The vehicle.</param>
        public async Task AssociateGeofenceWithVehicle(Models.YouthGeofenceData geofenceData, Models.Vehicle vehicle)
        {
            if (geofenceData == null) return;
            if (vehicle == null) return;
            // Entries are matched by GeofenceId, so an existing entry is kept rather than added
            // again, and its fields are not replaced by the passed data; only IsActive is carried
            // over below.
            var existingData = vehicle.VehicleIntegrationProperties.YouthGeofenceData.FirstOrDefault(x => x.GeofenceId == geofenceData.GeofenceId);
            
            //Add this youth geofence data to the vehicle.
            if (existingData == null)
            {
                vehicle.VehicleIntegrationProperties.YouthGeofenceData.Add(geofenceData);
            }
            //If this geofenceData has been set to be active, we're going to make it active.
            if (geofenceData.IsActive)
            {
                //If it's active, set all other geofences to NOT active, only one can be active and ride notifications only work with the active geofence flag is on.
                if (existingData != null)
                {
                    existingData.IsActive = true;
                }
                // A copy of the list is looped over, and each other entry is looked up again in
                // the live list and turned off. For example, with entries A (active) and B,
                // associating B as active sets B true and A false. An inactive association leaves
                // the other entries as they are.
                var otherGeofences = new List<Models.YouthGeofenceData>(vehicle.VehicleIntegrationProperties.YouthGeofenceData);
                foreach (var youthGeofenceData in otherGeofences)
                {
                    if (youthGeofenceData.GeofenceId != geofenceData.GeofenceId)
                    {
                        var dataToModify = vehicle.VehicleIntegrationProperties.YouthGeofenceData.FirstOrDefault(x => x.GeofenceId == youthGeofenceData.GeofenceId);
                        if (dataToModify != null)
                        {
                            dataToModify.IsActive = false;
                        }
                    }
                }
            }

            //Get the vehicle and update it.            
            await garageService.UpsertVehicle(vehicle, true, false);
        }

        /// <inheritdoc />
        public async Task<Models.Geofence> GetGeofence(string guid, bool includeSoftDeleted = false)
        {
            // An empty id returns null without reaching the repository, and includeSoftDeleted is
            // passed straight through.
            if(string.IsNullOrEmpty(guid))
            {
                return null;
            }
            return await geofenceRepository.Get(guid, includeSoftDeleted);
        }

        /// <inheritdoc />
        public Models.Geofence CreateGeofence()
        {
            // Only a fresh Guid is filled in; nothing is stored until SaveGeofence is called.
            return new Models.Geofence { Guid = Guid.NewGuid() };
        }

        /// <inheritdoc />
        public Models.Vehicle GetAssociatedVehicle(Models.Geofence geofence)
        {
            if (geofence == null)
            {
                return null;
            }

            Models.Vehicle vehicle = null;
            // First choice is a vehicle flagged HasAssociatedGeofence that has a youth entry for
            // this fence's Guid. The first such vehicle in garage order wins.
            var vehiclesAssociatedWithThisFence = garageService.GarageMembers.OfType<Models.Vehicle>()?.Where(v => v.HasAssociatedGeofence.HasValue && v.HasAssociatedGeofence.Value).ToList();
            if (vehiclesAssociatedWithThisFence is { } && vehiclesAssociatedWithThisFence.Any())
            {
                vehicle = vehiclesAssociatedWithThisFence.FirstOrDefault(x => x.VehicleIntegrationProperties.YouthGeofenceData.Any(y => y.GeofenceId.Equals(geofence.Guid)));
            }

            //YES, this is reasonable to happen. If the user has no vehicles to associate the geofence, we need to
            //look for any S3 vehicle on the user's Garage to load the default bounds.
            if (vehicle is null)
            {
                // Fallback: the first garage vehicle whose DisplayType is a key in the mph speed
                // range table is returned, whatever its geofence links. If none qualifies, the
                // result is null.
                var garageS3Vehicles = garageService.GarageMembers.OfType<Models.Vehicle>();
                if (garageS3Vehicles.Any())
                {
                    //We need to check each of our models until we find one that is not missing from our source mapping for the display types.
                    //At this point if there are any vehicles associated with a youth geofence, load the first one into the UI.
                    foreach (var youthableVehicle in garageS3Vehicles.ToList())
                    {
                        if (youthableVehicle.DisplayType != null && displayTypeSpeedRangeService.DisplayTypeSpeedRangesInMph.ContainsKey(youthableVehicle.DisplayType))
                        {
                            vehicle = youthableVehicle;
                            break;
                        }
                    }
                }
            }
            return vehicle;
        }

        /// <inheritdoc />
        public async Task RegenerateSnapshot(Models.Geofence geofence)
        {
            // Only sends a PUT; the snapshot methods below read the result back with a separate
            // Get.
            await geofenceServiceClient.Put(geofence);
        }

        /// <inheritdoc />
        public async Task<Models.Snapshot> CreateSnapshot(Models.Geofence geofence)
        {
            // The PUT is awaited before the fetch so the Get follows the update. The first
            // snapshot in the order returned is used, or null when the list is null or empty.
            await RegenerateSnapshot(geofence);
            var fetchedGeofence = await geofenceServiceClient.Get(geofence.Guid);
            if (fetchedGeofence.Snapshots is { } && fetchedGeofence.Snapshots.Any())
            {
                return fetchedGeofence.Snapshots.First();
            }
            return null;
            
        }

        /// <inheritdoc />
        public async Task<Models.Snapshot> CreateSatelliteSnapshot(Models.Geofence geofence)
        {
            await RegenerateSnapshot(geofence);
            var fetchedGeofence = await geofenceServiceClient.Get(geofence.Guid);
            if (fetchedGeofence.Snapshots is { } && fetchedGeofence.Snapshots.Any())
            {
                // Picks the widest snapshot. Ties keep the order returned, since OrderByDescending
                // is a stable sort.
                return fetchedGeofence.Snapshots.OrderByDescending(x => x.Width).FirstOrDefault();
            }
            return null;
        }

        /// <inheritdoc />
        public async Task<Models.Bounds> GetBounds(Guid id)
        {
            // The Guid is turned into its string key for the repository, and a missing fence gives
            // null bounds.
            var fence = await GetGeofence(id.ToString());
            return fence?.GetBounds();
        }

        public async Task<Models.ModelBase> GetEntity(Guid id)
        {
            // Serves the generic entity lookup by returning the geofence typed as ModelBase.
            return await GetGeofence(id.ToString());
        }

        /// <inheritdoc />
        public async Task<IEnumerable<Models.Geofence>> GetGeofences()
        {
            return await geofenceRepository.GetAll();
        }
    }
}
