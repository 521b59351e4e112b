/*
 * Remote planned ride client that is also a synchronizable source of PlannedRide. Every call
 * accepts an optional CancellationTokenSource, and Post and Put are declared as separate calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{
    public interface IPlannedRideServiceClient : ISynchronizableSource<PlannedRide>
    {
        Task Delete(PlannedRide plannedRide, CancellationTokenSource tokenSource = null);
        Task<PlannedRide> Get(Guid id, CancellationTokenSource tokenSource = null);
        /// <summary>
        /// includeDeleted defaults to true, so a caller that omits it asks for deleted rides as
        /// well; receivedAfter defaults to null.
        /// </summary>
        Task<IEnumerable<PlannedRide>> GetWithPositions(DateTime? receivedAfter = null, bool includeDeleted = true, CancellationTokenSource tokenSource = null);
        Task Post(PlannedRide plannedRide, CancellationTokenSource tokenSource = null);
        Task Put(PlannedRide plannedRide, CancellationTokenSource tokenSource = null);
    }
}
