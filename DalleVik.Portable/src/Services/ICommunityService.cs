/*
 * Service contract for the community feed. It reads, saves and deletes activity feed items, loads
 * collection and event collection contents, manages the user's own community items, and likes,
 * rates and reports posts. Every member returns a Task except CreateActivityFeedItem, which
 * returns its item directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Models.ConnectedVehicle;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Services
{
    public interface ICommunityService
    {
        /// <summary>
        /// Takes the item id as a string, whereas GetActivityFeedItem takes a Guid.
        /// </summary>
        Task DeleteActivityFeedItem(string guid);

        Task SaveActivityFeedItem(ActivityFeedItem activityFeedItem);

        Task<ActivityFeedItem> GetActivityFeedItem(Guid guid);

        Task<List<ActivityFeedItem>> GetActivityFeedItems(ExploreFilterSet exploreFilterSet, int? page = null);

        /// <summary>
        /// parentEventId is nullable, so collection content can be requested without a parent
        /// event.
        /// </summary>
        Task<CollectionContents> GetCollectionContent(Guid communityItemId, Guid? parentEventId, Guid collectionId);

        Task<CollectionContents> GetEventCollectionContent(Guid communityItemId, Guid eventId);

        Task CreateUserCommunityItem(CommunityItemDto communityItem);

        Task UpdateUserCommunityItem(CommunityItemDto communityItem);

        Task<MyCommunityItem> GetUserCommunityItem(string communityItemId);

        Task LikeCommunityItem(ActivityListItem activityListItem, LikeType like);

        ActivityFeedItem CreateActivityFeedItem();

        Task<CommunityContent> RateCommunityItem(Guid communityItemId, int rating);

        Task DeleteCommunityPost(string item);

        Task<IEnumerable<ModelBase>> GetAllActivityFeedItemChildrenModels(ActivityFeedItem item, bool getTopLevelChildren = true);

        Task<PostReportedResult> ReportPostOrUndo(Guid communityItemId);
    }
}
