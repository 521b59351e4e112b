/*
 * Resolves a trail system for a coordinate: it raises OnTrailSystemRequested so a subscriber can
 * find the matching point feature in the baked map data, then parses that feature into a
 * TrailSystem. ToTrailSystem skips the lookup and parses a given feature.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.Map;
using DalleVik.Portable.Map.Mapbox;
using Xamarin.Essentials;

namespace DalleVik.Portable.Services
{
    public class TrailSystemService : ITrailSystemService
    {
        public TrailSystem GetTrailSystemFromBakedMapDataByCoordinate(ILatLon coordinate)
        {
            var mapParseEvent = new TrailSystemEventArgs
            {
                SearchCoordinate = coordinate
            };

            // Handlers run synchronously, so any feature they set is on the args when it is read
            // next.
            OnTrailSystemRequested?.Invoke(this, mapParseEvent);

            PointFeature mapFeature = mapParseEvent.TrailSystemFeature;
            var parser = new TrailSystemStringAttributeParser();
            return parser.ToTrailSystem(mapFeature);
        }

        public TrailSystem ToTrailSystem(PointFeature trailSystemMapFeature)
        {
            TrailSystemStringAttributeParser parser = new TrailSystemStringAttributeParser();
            return parser.ToTrailSystem(trailSystemMapFeature);
        }

        public event EventHandler<TrailSystemEventArgs> OnTrailSystemRequested;
    }
}
