/*
 * Groups a typed list of GeoPoint coordinates with a properties object that holds one email
 * string.
 */
using System.Collections.Generic;

namespace DalleVik.Portable
{
    public class GeoMultiPoint
    {
        public string Type { get; set; }

        public GeoMultiPointProperties Properties { get; set; }
        public List<GeoPoint> Coordinates { get; set; }
    }

    public class GeoMultiPointProperties
    {
        public string Email { get; set; }
    }
}
