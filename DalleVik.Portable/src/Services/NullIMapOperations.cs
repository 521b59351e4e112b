/*
 * Stands in for a map with no rendering. Every method returns at once without effect, the
 * properties only hold whatever is assigned, and the event keeps no subscribers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class NullIMapOperations : IMapOperations
    {
        /// <summary>
        /// Both accessors discard the handler, so subscribing is allowed but no region change is
        /// ever delivered.
        /// </summary>
        public event MapRegionChanged OnViewRegionChanged { add { } remove { } }

        /// <summary>
        /// A completed task, so callers awaiting map readiness continue immediately.
        /// </summary>
        public Task MapReady { get; } = Task.FromResult(true);

        /// <summary>
        /// Setting this changes only the stored value. SetZoomAndCenter does not update this
        /// property or MapCenterCoordinate.
        /// </summary>
        public float ZoomLevel { get; set; }

        public GeoCoordinate MapCenterCoordinate { get; set; }

        public bool FollowUserMode { get; set; }

        public BaseLayer SelectedLayer { get; set; }

        public void AnimateToLocation(GeoCoordinate coordinate)
        {
        }

        public void SetVisibleBounds(GeoCoordinate northWest, GeoCoordinate southEast)
        {
        }

        public void SetZoomAndCenter(float zoomLevel, GeoCoordinate mapCenterCoordinate)
        {
        }

        /// <summary>
        /// Out parameters must be assigned, so both bounds are newly constructed coordinates,
        /// whatever MapCenterCoordinate or ZoomLevel hold.
        /// </summary>
        public void GetBoundingBoxForVisibleMap(out GeoCoordinate southWest, out GeoCoordinate northEast)
        {
            southWest = new GeoCoordinate();
            northEast = new GeoCoordinate();
        }

        public void RefreshLayer()
        {
        }

        public void AddPolyLine(PolyLine polyLine)
        {
        }

        public void RemoveLineType(LineType lineType)
        {
        }

        public void StartBreadcrumb()
        {
        }

        public void StopBreadcrumb()
        {
        }

        public void ToggleHeadingMode()
        {
        }

        public void Toggle2D3DMode()
        {
        }

        public void UpdateUserPosition(Position coordinate)
        {
        }

        public void UpdateUserHeading(double heading)
        {
        }

        public void AddCallout(string callout, GeoCoordinate coordinate)
        {

        }

        /// <summary>
        /// The animate flag is ignored, like the annotations themselves.
        /// </summary>
        public void AddAnnotations(IEnumerable<Annotation> annotations, bool animate = true)
        {

        }

        public void UpdateAnnotationPosition(Annotation annotation)
        {

        }

        public void RemoveAnnotations(IEnumerable<Annotation> annotations)
        {

        }

        public void AddHighlightToAnnotation(int id)
        {

        }

        public void RemoveHighlightFromAnnotation(int id)
        {

        }
    }
}
