/*
 * Fetches public waypoints for one box modified after a time, for several box and time pairs, or a
 * single waypoint by Guid; each call accepts an optional cancellation token source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public interface IPublicWaypointsServiceClient
    {
        Task<IEnumerable<PublicWaypoint>> GetPublicWaypoints(Bounds box, DateTime modifiedAfter, CancellationTokenSource tokenSource = null);
        Task<IEnumerable<PublicWaypoint>> GetPublicWaypoints(IEnumerable<Tuple<Bounds, DateTime>> boxes, CancellationTokenSource tokenSource = null);
        Task<PublicWaypoint> GetPublicWaypoint(Guid waypointId, CancellationTokenSource tokenSource = null);
    }
}
