/*
 * Provides the IGeofenceControlService implementation, holding no state of its own.
 */
namespace DalleVik.Portable.Services
{
    public class GeofenceControlService : IGeofenceControlService
    {
        public GeofenceControlService()
        {
        }

        public void SaveGeofence()
        {
        }

    }
}
