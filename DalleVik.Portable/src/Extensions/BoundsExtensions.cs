/*
 * Converts the app's Bounds model into a Naxam Mapbox LatLngBounds, taking BottomLeft as the
 * south-west corner and TopRight as the north-east corner. A null Bounds yields
 * default(LatLngBounds).
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Extensions
{
    public static class BoundsExtensions
    {
        public static Naxam.Mapbox.LatLngBounds ToNaxamBounds(this Bounds bounds)
        {
            if (bounds == null)
                return default(Naxam.Mapbox.LatLngBounds);

			return new Naxam.Mapbox.LatLngBounds()
            {
                SouthWest = new Naxam.Mapbox.LatLng(bounds.BottomLeft.Latitude, bounds.BottomLeft.Longitude),
                NorthEast = new Naxam.Mapbox.LatLng(bounds.TopRight.Latitude, bounds.TopRight.Longitude)
            };
        }
    }
}
