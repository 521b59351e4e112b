using System;

namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// The precision readings are sent with: gauge values to a few decimals, coordinates to about 0.1 m.
    /// </summary>
    public static class RoundingExtensions
    {
        public static double? Gauge(this double? value, int decimals = 1) => value.HasValue ? Math.Round(value.Value, decimals) : (double?)null;

        public static double LatLon(this double degrees) => Math.Round(degrees, 6);
    }
}
