/*
 * Remote contract for geofences that is also a synchronizable source of Geofence; it gets one by
 * Guid, lists, puts and deletes, each with an optional token source.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IGeofenceServiceClient : ISynchronizableSource<Geofence>
    {
        Task<Geofence> Get(Guid id, CancellationTokenSource tokenSource = null);
        
        /// <summary>
        /// modifiedAfter defaults to null and includeDeleted to true.
        /// </summary>
        Task<List<Geofence>> GetGeofences(DateTime? modifiedAfter = null, bool includeDeleted = true, CancellationTokenSource tokenSource = null);

        Task Put(Geofence geofence, CancellationTokenSource tokenSource = null);

        Task Delete(Geofence geofence, CancellationTokenSource tokenSource = null);
    }
}
