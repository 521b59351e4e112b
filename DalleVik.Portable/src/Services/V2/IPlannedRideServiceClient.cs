/*
 * Remote client for V2 planned rides that is also a synchronizable source. Lookups here take a
 * Guid, while IPlannedRideService takes a string guid.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services.V2
{
    public interface IPlannedRideServiceClient : ISynchronizableSource<PlannedRide>
    {
        Task Delete(PlannedRide plannedRide, CancellationTokenSource tokenSource = null);
        Task<PlannedRide> Get(Guid id, CancellationTokenSource tokenSource = null);
        /// <summary>
        /// includeDeleted defaults to true and receivedAfter to null, so a bare call asks for
        /// deleted rides too.
        /// </summary>
        Task<IEnumerable<PlannedRide>> GetWithPositions(DateTime? receivedAfter = null, bool includeDeleted = true, CancellationTokenSource tokenSource = null);
        Task Post(PlannedRide plannedRide, CancellationTokenSource tokenSource = null);
        Task Put(PlannedRide plannedRide, CancellationTokenSource tokenSource = null);
    }
}
