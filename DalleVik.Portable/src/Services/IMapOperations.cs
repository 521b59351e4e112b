/*
 * Declares what shared code can do with a map view. MapReady can be awaited. Zoom, center,
 * follow-user mode and base layer can be read and set. It also fits bounds, draws polylines and
 * callouts, runs a breadcrumb, toggles heading and 2D/3D modes, and adds, moves, removes or
 * highlights annotations. OnViewRegionChanged reports center, zoom, follow-user and course-up
 * modes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public delegate void MapRegionChanged(GeoCoordinate center, float zoomLevel, bool followUserMode, bool courseUpMode);

    public interface IMapOperations
    {
        event MapRegionChanged OnViewRegionChanged;
        Task MapReady { get; }
        float ZoomLevel { get; set; }
        GeoCoordinate MapCenterCoordinate { get; set; }
        bool FollowUserMode { get; set; }
        BaseLayer SelectedLayer { get; set; }
        void AnimateToLocation(GeoCoordinate coordinate);
        void SetVisibleBounds(GeoCoordinate northWest, GeoCoordinate southEast);
        void SetZoomAndCenter(float zoomLevel, GeoCoordinate mapCenterCoordinate);
        /// <summary>
        /// The corners come back as south-west and north-east through out parameters, while
        /// SetVisibleBounds takes north-west and south-east.
        /// </summary>
        void GetBoundingBoxForVisibleMap(out GeoCoordinate southWest, out GeoCoordinate northEast);
        void AddPolyLine(PolyLine polyLine);
        void AddCallout(string callout, GeoCoordinate coordinate);
        void RemoveLineType(LineType lineType);
        void StartBreadcrumb();
        void StopBreadcrumb();
        void ToggleHeadingMode();
        void Toggle2D3DMode();
        void AddAnnotations(IEnumerable<Annotation> annotations, bool animate = true);
        void UpdateAnnotationPosition(Annotation annotation);
        void RemoveAnnotations(IEnumerable<Annotation> annotations);
        void AddHighlightToAnnotation(int id);
        void RemoveHighlightFromAnnotation(int id);
    }
}
