/*
 * Contract exposing a single parameterless SaveGeofence call.
 */
namespace DalleVik.Portable.Services
{
    public interface IGeofenceControlService
    {
        void SaveGeofence();
    }
}
