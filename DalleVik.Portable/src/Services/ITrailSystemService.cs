/*
 * Builds a TrailSystem either from baked map data at a coordinate or from a Mapbox PointFeature,
 * and raises OnTrailSystemRequested.
 */
using System;
using DalleVik.Portable.Map;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using static DalleVik.Portable.TrailSystem;

namespace DalleVik.Portable.Services
{
    public interface ITrailSystemService
    {
        event EventHandler<TrailSystemEventArgs> OnTrailSystemRequested;
        TrailSystem GetTrailSystemFromBakedMapDataByCoordinate(ILatLon coordinate);
        TrailSystem ToTrailSystem(PointFeature trailSystemMapFeature);
    }
}
