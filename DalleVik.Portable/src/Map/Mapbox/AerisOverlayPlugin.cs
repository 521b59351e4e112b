/*
 * Builds a hidden raster weather overlay from a layer name supplied by a subclass and exposes it
 * with change notifications. Initialize runs the base setup first, then creates the overlay, adds
 * it to the map's overlays and marks the initial switch state as set. The tile URLs come from four
 * numbered hosts that share one template.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Map;

using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Map.Mapbox
{
    /// <summary>
    /// Base for weather raster overlays; the subclass's GetLayer value is both the overlay name and
    /// the tile path segment.
    /// </summary>
    public abstract class AerisOverlayPlugin : MapPlugin
    {
        /// <summary>
        /// Built once per instance from the two configuration values joined by an underscore, and
        /// placed as one path segment in every tile URL.
        /// </summary>
        private readonly string apiKey = $"{AppConfig.AerisID}_{AppConfig.AerisSecret}";
        RasterOverlay overlay;
        public RasterOverlay Overlay
        {
            get
            {
                return overlay;
            }
            private set
            {
                if (Equals(overlay, value))
                {
                    return;
                }

                overlay = value;
                RaisePropertyChanged();
            }
        }

        string tileUrlTemplate;
        public string TileUrlTemplate
        {
            get
            {
                return tileUrlTemplate;
            }

            set
            {
                if (string.Equals(tileUrlTemplate, value, StringComparison.Ordinal))
                {
                    return;
                }

                tileUrlTemplate = value;
                RaisePropertyChanged();
            }
        }

        private bool isInitialSwitchStateSet = false;
        public bool IsInitialSwitchStateSet
        {
            get
            {
                return isInitialSwitchStateSet;
            }

            set
            {
                if (isInitialSwitchStateSet == value)
                {
                    return;
                }

                isInitialSwitchStateSet = value;
                RaisePropertyChanged();
            }
        }

        protected abstract string GetLayer();

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            // The overlay starts hidden. IsInitialSwitchStateSet turns true only after it has been
            // added to map.Overlays.
            Overlay = new RasterOverlay()
            {
                Style = new Portable.Map.RasterLayerStyle(),
                TileUrls = AerisTiles(),
                Name = GetLayer(),
                IsVisible = false
            };

            map.Overlays.Add(Overlay);
            IsInitialSwitchStateSet = true;
        }

        private string[] AerisTiles()
        {
            // {0} takes the host number and {1} the layer. The doubled braces survive
            // string.Format as literal {z}, {x} and {y} for the map to fill per tile; for example,
            // host 2 with layer L gives maps2…/L/{z}/{x}/{y}/current.png.
            var template = "https://maps{0}.aerisapi.com/" + apiKey + "/{1}/{{z}}/{{x}}/{{y}}/current.png";
            // Yields four URLs for hosts 1 to 4 in that order, calling GetLayer once per URL.
            return new[] { 1, 2, 3, 4 }.Select(s => string.Format(template, s, GetLayer())).ToArray();
        }
    }
}
