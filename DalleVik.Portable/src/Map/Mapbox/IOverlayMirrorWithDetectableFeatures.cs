/*
 * Extends an overlay mirror with hit-testing. It finds the feature at a coordinate, returns
 * feature IDs inside a rectangle or within a radius of a position, and reports the highest
 * z-order.
 */
using System.Collections.Generic;

using DalleVik.Portable.Models;

namespace DalleVik.Portable.Map.Mapbox
{
    public interface IOverlayMirrorWithDetectableFeatures : IOverlayMirror
    {
        MapFeature DetectFeature(ILatLon latLon);

        IEnumerable<string> DetectTrackedRideFeaturesInsideRect(double x, double y, double width, double height);

        IEnumerable<string> DetectControlPointFeaturesInsideRect(ILatLon position, float radius);

        int HighestZOrder();

    }
}
