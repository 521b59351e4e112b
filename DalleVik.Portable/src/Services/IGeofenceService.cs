/*
 * Contract for geofences on top of the inherited entity lookup by Guid: create, get, list, save
 * and delete them, link or unlink them to vehicles, and build map snapshot images.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IGeofenceService : IEntityService
    {
        Task DeleteGeofence(string guid);
        Task DeleteGeofence(Geofence geofence);
        Task UnassociateGeofenceWithVehicle(string id, Vehicle vehicle);
        Task SaveGeofence(Geofence geofence);
        Task AssociateGeofenceWithVehicle(YouthGeofenceData geofenceData, Vehicle vehicle);
        /// <summary>
        /// includeSoftDeleted defaults to false; pass true to ask for soft-deleted geofences as
        /// well.
        /// </summary>
        Task<Geofence> GetGeofence(string guid, bool includeSoftDeleted = false);
        Task<IEnumerable<Geofence>> GetGeofences();
        Geofence CreateGeofence();
        Vehicle GetAssociatedVehicle(Geofence geofence);
        Task RegenerateSnapshot(Geofence geofence);
        Task<Snapshot> CreateSnapshot(Geofence geofence);
        Task<Snapshot> CreateSatelliteSnapshot(Geofence geofence);


    }
}
