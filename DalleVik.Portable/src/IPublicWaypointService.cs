/*
 * Returns public waypoints inside a bounding box and holds a settable minimum visible zoom.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public interface IPublicWaypointService
    {
        double MinimumVisibleZoom { get; set; }

        Task<IEnumerable<PublicWaypoint>> GetWaypoints(Bounds boundingBox);
    }
}
