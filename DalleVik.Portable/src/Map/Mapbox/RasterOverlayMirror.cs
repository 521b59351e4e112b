/*
 * Mirrors a RasterOverlay onto the map. Enabling adds the raster tile source if it is absent,
 * subscribes to visibility changes and syncs a layer named after the source with the overlay's
 * visibility. Disabling unsubscribes and removes the layer but leaves the source on the map.
 */
using System;

namespace DalleVik.Portable.Map.Mapbox
{
    /// <summary>
    /// Keeps a raster overlay on the map: its tile source always, its layer while the overlay is visible.
    /// </summary>
    public class RasterOverlayMirror : OverlayMirror<RasterOverlay>
    {
        public RasterOverlayMirror(IMapbox map, RasterOverlay overlay) : base(map, overlay)
        {
        }

        private string LayerName => SourceName + "-layer";

        protected override void OnEnablingMirror()
        {
            Mapbox.AddRasterSourceIfAbsent(SourceName, Subject.TileUrls);
            Subject.VisibilityChanged += OnVisibilityChanged;
            // Applies the current visibility at once rather than waiting for the next
            // VisibilityChanged.
            OnVisibilityChanged(Subject, EventArgs.Empty);
        }

        protected override void OnDisablingMirror()
        {
            Subject.VisibilityChanged -= OnVisibilityChanged;
            Mapbox.RemoveLayerIfPresent(LayerName);
        }

        private void OnVisibilityChanged(object sender, EventArgs e)
        {
            if (Subject.IsVisible)
                Mapbox.AddLayerIfAbsent(LayerName, SourceName, Subject.Style ?? new RasterLayerStyle());
            else
                Mapbox.RemoveLayerIfPresent(LayerName);
        }
    }
}
