/*
 * Base for mirrors of a MapOverlay. The source name is derived from the overlay handle, so handle
 * "trails" gives "trails-source".
 */
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Map.Mapbox
{
    public abstract class OverlayMirror<TOverlay> : Mirror<TOverlay>, IOverlayMirror where TOverlay : MapOverlay
    {
        public string OverlayHandle => Subject?.Handle;

        protected string SourceName { get; private set; }
        protected IMapbox Mapbox { get; private set; }

        public OverlayMirror(IMapbox map, TOverlay overlay)
        {
            Mapbox = map;
            Subject = overlay;
            // The overlay is dereferenced here, so it must be non-null, unlike OverlayHandle,
            // which tolerates a null Subject.
            SourceName = overlay.Handle + "-source";
        }
    }
}
