/*
 * Pairs a search coordinate with a trail system point feature as event data.
 */
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Map
{
    public class TrailSystemEventArgs
    {
        public ILatLon SearchCoordinate { get; set; }

        public PointFeature TrailSystemFeature { get; set; }
    }
}
