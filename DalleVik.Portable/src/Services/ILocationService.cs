/*
 * Gives the best position update, the current location and whether it is valid, location and GPS
 * state, and a coordinate's city name.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Services
{
    public interface ILocationService
    {
        LocationUpdateMessage BestPositionUpdate { get; }
        bool IsLocationServiceEnabled();
        bool HasGpsModuleEnabled();
        bool HasValidCurrentLocation();
        PositionDetail GetCurrentLocation();
        string GetCityName(GeoCoordinate coordinate);
    }
}
