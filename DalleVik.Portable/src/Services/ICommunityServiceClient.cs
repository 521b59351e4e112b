using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services
{ 
    /// <summary>
    /// Extended Community client interface.
    /// </summary>
    public interface ICommunityServiceClient : ISynchronizableSource<ActivityFeedItem>
    {
        /// <summary>
        /// Every call takes an optional token source used to cancel the request; it defaults to
        /// null.
        /// </summary>
        Task<ActivityFeedItem> Get(Guid id, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// Get the list of <see cref="ActivityFeedItem"/>s in the system after <paramref name="modifiedAfter"/>.
        /// </summary>
        /// <param name="modifiedAfter">The date to filter results by.</param>
        /// <param name="filters">A set of filters to filter the results by.</param>
        /// <param name="page">The page to retrieve.</param>
        /// <param name="size">The size of a page to retrieve.</param>
        /// <param name="tokenSource">The token source used for the API call.</param>
        /// <returns>A list of <see cref="ActivityFeedItem"/>s.</returns>
        Task<List<ActivityFeedItem>> GetActivityFeedItems(DateTime? modifiedAfter = null, ExploreFilterSet filters = null, int? page = null, int? size = null, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// parentEventId is null when the collection is not inside an event.
        /// </summary>
        Task<CollectionContents> GetCollectionContent(Guid communityItemId, Guid? parentEventId, Guid collectionId, CancellationTokenSource tokenSource = null);

        Task<CollectionContents> GetEventCollectionContent(Guid communityItemId, Guid eventId, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// Saves a whole activity feed item.
        /// </summary>
        Task Put(ActivityFeedItem activityFeedItem, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// This overload sends only a like value for the item with the given id.
        /// </summary>
        Task Put(string activityFeedItemId, string like, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// Post creates a user community item; Put updates an existing one.
        /// </summary>
        Task PostUserCommunityItem(CommunityItemDto communityItemDto, CancellationTokenSource tokenSource = null);

        Task PutUserCommunityItem(CommunityItemDto communityItemDto, CancellationTokenSource tokenSource = null);

        Task<CommunityItemDto> GetUserCommunityItem(string commcommunityItemId, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// Copies a saved community item by its id.
        /// </summary>
        Task PostCopySavedCommunityItem(string communityItemId, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// Returns the updated community content after rating.
        /// </summary>
        Task<CommunityContent> RateCommunityItem(Guid communityItemId, int rating, CancellationTokenSource tokenSource = null);

        Task Delete(string communityPostId, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// Reports abuse on an item; type names the kind of report.
        /// </summary>
        Task ReportAbuse(string communityItemId, string type, CancellationTokenSource tokenSource = null);

        /// <summary>
        /// Fetches the community policy for the user.
        /// </summary>
        Task<CommunityPolicy> GetCommunityPolicy(CancellationTokenSource tokenSource = null);
    }
}
