/*
 * Carries one RouteSegmentPreview, set through its public property.
 */
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models
{
    public class ShowRouteSegmentPreviewMessage
    {
        public RouteSegmentPreview RouteSegmentPreview { get; set; }
    }
}
