/*
 * Contract converting between coordinates and places: reverse geocoding yields an Address,
 * geocoding search text yields a MapboxFeature.
 */
using DalleVik.Portable.Models.DTOs.Mapbox;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IGeocodeService
    {
        Task<Address> ReverseGeocode(ILatLon coordinate, CancellationTokenSource cts = null);
        Task<MapboxFeature> Geocode(string searchText, CancellationTokenSource cts = null);
    }
}
