/*
 * Declares the waypoint server calls on top of the sync source contract. Get fetches all
 * waypoints, or those received after a time, including deleted ones unless told otherwise. The
 * other methods create, change and delete a single waypoint.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Models
{
    /// <summary>The waypoint server: Post/Add create, Put/Update change, Delete removes.</summary>
    public interface IWaypointServiceClient : ISynchronizableSource<Waypoint>
    {
        Task<IEnumerable<Waypoint>> Get();

        Task<IEnumerable<Waypoint>> Get(DateTime? receivedAfter, bool includeDeleted = true, CancellationTokenSource tokenSource = null);

        Task Post(Waypoint waypoint);

        Task Add(Waypoint waypoint);

        Task Put(Waypoint waypoint);

        Task Update(Waypoint waypoint);

        Task Delete(Waypoint waypoint);
    }
}
