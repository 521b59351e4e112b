/*
 * Mirrors a VectorMapOverlay onto the map. Enabling adds the overlay's own vector source unless it
 * is baked, mirrors its layer selectors, subscribes to property and visibility changes and applies
 * the current visibility. Disabling removes the subscriptions and disables both the layer and
 * feature mirrors. Subclasses supply the feature mirror, which is handed each new Features
 * collection. The detection methods query the map once per layer pattern.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Map.Mapbox
{
    /// <summary>
    /// Keeps a vector overlay on the map: its layers (bound to the overlay's own source unless baked), its features, and
    /// answers which of its features lie at a point or in a rectangle.
    /// </summary>
    public abstract class VectorOverlayMirror : OverlayMirror<VectorMapOverlay>, IOverlayMirrorWithDetectableFeatures
    {
        private LayerSelectorCollectionMirror layersMirror;

        protected VectorOverlayMirror(IMapbox map, VectorMapOverlay overlay) : base(map, overlay)
        {
        }

        protected abstract FeatureCollectionMirror FeaturesMirror { get; }

        private IEnumerable<LayerSelector> Layers => Subject?.Layers ?? Enumerable.Empty<LayerSelector>();

        protected override void OnEnablingMirror()
        {
            if (!Subject.IsBaked)
                Mapbox.AddVectorSourceIfAbsent(SourceName);
            // Baked overlays get a null source name, since their layers draw data already in the
            // map's style.
            layersMirror = new LayerSelectorCollectionMirror(Mapbox, Subject.IsBaked ? null : SourceName) { Subject = Subject.Layers };
            Subject.PropertyChanged += OnOverlayPropertyChanged;
            Subject.VisibilityChanged += OnOverlayVisibilityChanged;
            OnOverlayVisibilityChanged(Subject, null);
        }

        protected override void OnDisablingMirror()
        {
            Subject.PropertyChanged -= OnOverlayPropertyChanged;
            Subject.VisibilityChanged -= OnOverlayVisibilityChanged;
            layersMirror?.Disable();
            // The vector source itself stays on the map.
            FeaturesMirror?.Disable();
        }

        /// <summary>
        /// A hidden overlay detects nothing; otherwise this returns the first feature near the
        /// point, taking layers in their listed order, or null.
        /// </summary>
        public MapFeature DetectFeature(ILatLon latLon) => !Subject.IsVisible ? null
            : Layers.SelectMany(l => Mapbox.GetFeaturesAroundPoint(latLon, l.Pattern)).FirstOrDefault();

        /// <summary>
        /// Collects IDs from all layers with duplicates removed; unlike DetectFeature, it ignores
        /// visibility.
        /// </summary>
        public IEnumerable<string> DetectTrackedRideFeaturesInsideRect(double x, double y, double width, double height) =>
            Layers.SelectMany(l => Mapbox.GetFeatureIDsInsideRectangle(x, y, width, height, l.Pattern)).Distinct().ToList();

        /// <summary>
        /// Duplicates are kept here, so a feature matched by two layer patterns appears twice.
        /// </summary>
        public IEnumerable<string> DetectControlPointFeaturesInsideRect(ILatLon position, float radius) =>
            Layers.SelectMany(l => Mapbox.GetFeaturesAroundPoint(position, l.Pattern, radius)).Select(f => f.FeatureId).ToList();

        /// <summary>
        /// Highest z-order across the layers: layers at 3 and 7 give 7, and no layers give -1.
        /// </summary>
        public int HighestZOrder() => Layers.Select(l => Mapbox.GetHighestZOrder(l.Pattern)).DefaultIfEmpty(-1).Max();

        private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The feature mirror's Subject setter moves an enabled mirror to the new collection.
            if (e.PropertyName == nameof(VectorMapOverlay.Features) && FeaturesMirror != null)
                FeaturesMirror.Subject = Subject.Features;
        }

        private void OnOverlayVisibilityChanged(object sender, System.EventArgs e)
        {
            // A layer shows only when the overlay is visible and its own LayerVisibility is set.
            foreach (var layer in Layers)
                Mapbox.ShowLayers(layer.Pattern, Subject.IsVisible && layer.LayerVisibility);
        }
    }
}
