/*
 * Connects the shared map mirroring code to the Android Mapbox SDK. The layer iterator reads
 * layers, ids, filter strings and the style URI straight from the map's current style. The mirrors
 * act as factories: the overlay collection picks a vector or raster mirror for each overlay. Each
 * vector mirror gets a feature collection mirror bound to its own source, and that mirror picks
 * the point, polyline or polygon handler for each feature.
 */
using Android.Graphics;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using DalleVik.Portable.Map;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Splat;
using DalleVik.Portable.Extensions;

namespace DalleVik.Droid.Map.Mapbox
{
    public static class IDroidLatLonExtensions
    {
        public static LatLng ToLatLng(this ILatLon pos)
        {
            // LatLng takes latitude first, so each value is taken from its named property rather
            // than by position.
            return new LatLng(pos.Latitude, pos.Longitude);
        }
    }

    public class DroidLayerIterator : LayerIterator<Com.Mapbox.Mapboxsdk.Style.Layers.Layer>
    {
        MapboxMap mapbox;

        public DroidLayerIterator(MapboxMap mapbox)
        {
            this.mapbox = mapbox;
        }

        /// <summary>
        /// These members read the live style, so they return null while the map or its style is not
        /// set.
        /// </summary>
        protected override string StyleUrl => this.mapbox?.Style?.Uri;

        protected override IList<Com.Mapbox.Mapboxsdk.Style.Layers.Layer> AllLayers
            => this.mapbox?.Style?.Layers;

        protected override string GetFilterString(Com.Mapbox.Mapboxsdk.Style.Layers.Layer layer) => layer.GetFilterString();

        protected override string GetId(Com.Mapbox.Mapboxsdk.Style.Layers.Layer layer) => layer.Id;
    }

    public class DroidOverlayCollectionMirror : OverlayCollectionMirror, IEnableLogger
    {
        private readonly IThreadInvocationHelper mainThread;

        public DroidOverlayCollectionMirror(DroidMapbox mapAdapter, IThreadInvocationHelper mainThread) : base(mapAdapter)
        {
            this.mainThread = mainThread;
        }

        protected override IOverlayMirror CreateOverlayMirror(MapOverlay overlay)
        {
            // Only vector and raster overlays get a mirror.
            switch (overlay)
            {
                case VectorMapOverlay vectorMapOverlay:
                    return new DroidVectorOverlayMirror(this.mapAdapter, vectorMapOverlay, mainThread);
                case RasterOverlay rasterOverlay:
                    return new RasterOverlayMirror(this.mapAdapter, rasterOverlay);
                default:
                    // Unsupported overlay types are logged and get no mirror.
                    this.Log().Warn(string.Format("Could not create handler for overlay: {0}", overlay));
                    return null;
            }
        }
    }

    public class DroidVectorOverlayMirror : VectorOverlayMirror
    {
        private readonly FeatureCollectionMirror featuresMirror;

        public DroidVectorOverlayMirror(
            IMapbox map,
            VectorMapOverlay overlay,
            IThreadInvocationHelper mainThread
        ) : base(map, overlay)
        {
            // The feature mirror writes to this overlay's SourceName and takes the overlay's
            // Features as its Subject.
            this.featuresMirror = new DroidFeatureCollectionMirror(this.Mapbox, this.SourceName, mainThread)
            {
                Subject = overlay.Features
            };
        }

        protected override FeatureCollectionMirror FeaturesMirror => this.featuresMirror;
    }

    public class DroidFeatureCollectionMirror : FeatureCollectionMirror
    {
        public DroidFeatureCollectionMirror(
            IMapbox map,
            string sourceName,
            IThreadInvocationHelper mainThread
        ) : base(map, sourceName, mainThread)
        {
        }

        protected override FeatureHandler CreateFeatureMirror(MapFeature feature)
        {
            switch (feature)
            {
                case PointFeature pointFeature:
                    return new DroidPointFeatureHandler(pointFeature);
                case PolylineFeature polylineFeature:
                    return new DroidPolylineFeatureHandler(polylineFeature);
                case PolygonFeature polygonFeature:
                    return new DroidPolygonFeatureHandler(polygonFeature);
                default:
                    // Other feature types get no handler.
                    return null;
            }
        }
    }
}
