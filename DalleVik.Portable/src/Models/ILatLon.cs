/*
 * A geographic point with latitude, longitude and elevation.
 */
namespace DalleVik.Portable.Models
{
    public interface ILatLon
    {
        double Latitude { get; }
        double Longitude { get; }

        double Elevation { get; }
    }
}
