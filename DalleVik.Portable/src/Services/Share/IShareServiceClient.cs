/*
 * Client contract for share records, for loading each kind of shared model out of an external
 * share, and for copying share items into the caller's account. It is also a synchronizable Share
 * source. Each call takes an optional CancellationTokenSource that defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services.Share
{
    public interface IShareServiceClient : ISynchronizableSource<Models.Share>
    {
        Task<Models.Share> Create(ShareRequest request, CancellationTokenSource tokenSource = null);
        Task<Models.Share> Get(Guid id, CancellationTokenSource tokenSource = null);
        /// <summary>
        /// receivedAfter is nullable and defaults to null, while includeDeleted and includeInactive
        /// default to true, so a bare call asks for deleted and inactive shares as well.
        /// </summary>
        Task<IEnumerable<Models.Share>> GetAll(DateTime? receivedAfter = null, bool includeDeleted = true, bool includeInactive = true, CancellationTokenSource tokenSource = null);
        Task Update(Models.Share share, CancellationTokenSource tokenSource = null);
        Task Delete(Models.Share share, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// The waypoint, ride, planned ride and geofence lookups take an optional collectionId. The
        /// collection and event lookups take none.
        /// </summary>
        Task<IShareableModel> GetExternalShareWaypoint(Guid shareId, Guid modelId, Guid collectionId = default, CancellationTokenSource tokenSource = null);
        Task<IShareableModel> GetExternalShareCollection(Guid shareId, Guid modelId, CancellationTokenSource tokenSource = null);
        Task<IShareableModel> GetExternalShareRide(Guid shareId, Guid modelId, Guid collectionId = default, CancellationTokenSource tokenSource = null);
        Task<IShareableModel> GetExternalSharePlannedRide(Guid shareId, Guid modelId, Guid collectionId = default, CancellationTokenSource tokenSource = null);
        Task<IShareableModel> GetExternalShareGeofence(Guid shareId, Guid modelId, Guid collectionId = default, CancellationTokenSource tokenSource = null);
        Task<IShareableModel> GetExternalShareEvent(Guid shareId, Guid modelId, CancellationTokenSource tokenSource = null);
        /// <summary>
        /// Returns every shareable model tied to one event in the share, where
        /// GetExternalShareEvent returns only the event itself.
        /// </summary>
        Task<IEnumerable<IShareableModel>> GetExternalShareEventContent(Guid shareId, Guid eventId, CancellationTokenSource tokenSource = null);


        /// <summary>
        /// Copies items by share id and returns one ShareItemCopy sequence describing the copies.
        /// </summary>
        Task<IEnumerable<ShareItemCopy>> CopyShareItemsToMyAccount(Guid shareId, IEnumerable<ShareItem> shareItems, CancellationTokenSource tokenSource = null);
    }
}
