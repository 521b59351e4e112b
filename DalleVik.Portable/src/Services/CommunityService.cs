/*
 * Coordinates community features. Server reads and writes go through ICommunityServiceClient,
 * while ActivityFeedItem records are also kept in a local IRepository. Reporting a post sends the
 * report first and then shows a confirm dialog whose Undo button withdraws it.
 * GetAllActivityFeedItemChildrenModels expands a feed item into child models, and how it does so
 * depends on whether the item wraps an Event, a Collection, a Waypoint or something else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;

using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Services
{
    public class CommunityService : ICommunityService, IEnableLogger
    {
        /// <summary>
        /// The page size is sent only when a page is requested. With page null, both page and size
        /// go to the client as null.
        /// </summary>
        public const int PageSize = 15;
        private readonly IRepository<ActivityFeedItem> activityFeedItemRepository;
        private readonly ICommunityServiceClient communityServiceClient;
        private readonly IUserDialogs userDialogs;
        private readonly IAuthenticationService authenticationService;

        public CommunityService(ICommunityServiceClient communityServiceClient, IRepository<ActivityFeedItem> activityFeedItemRepository, IUserDialogs userDialogs, IAuthenticationService authenticationService)
        {
            this.activityFeedItemRepository = activityFeedItemRepository;
            this.communityServiceClient = communityServiceClient;
            this.userDialogs = userDialogs;
            this.authenticationService = authenticationService;
        }

        public ActivityFeedItem CreateActivityFeedItem()
        {
            return new ActivityFeedItem
            {
                Guid = System.Guid.NewGuid()
            };
        }

        /// <summary>
        /// A null or empty guid is ignored. The item is looked up first, and the delete then uses
        /// its stored GuidKey, so an unknown guid does nothing.
        /// </summary>
        public async Task DeleteActivityFeedItem(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return;

            ActivityFeedItem activityToDelete = await activityFeedItemRepository.Get(guid, false);
            if (activityToDelete != null)
                await activityFeedItemRepository.Delete(activityToDelete.GuidKey, true, true);
        }

        public async Task<ActivityFeedItem> GetActivityFeedItem(Guid guid)
        {
            return await communityServiceClient.GetModel(guid, false);
        }

        public async Task CreateUserCommunityItem(CommunityItemDto communityItem)
        {
            await communityServiceClient.PostUserCommunityItem(communityItem);
        }

        public async Task UpdateUserCommunityItem(CommunityItemDto communityItem)
        {
            await communityServiceClient.PutUserCommunityItem(communityItem);
        }

        public async Task<MyCommunityItem> GetUserCommunityItem(string communityItemId)
        {
            var communityItem = await communityServiceClient.GetUserCommunityItem(communityItemId);

            if (communityItem != null)
                return communityItem.ConvertToModel();

            return null;
        }

        public async Task<List<ActivityFeedItem>> GetActivityFeedItems(ExploreFilterSet exploreFilterSet, int? page = null)
        {
            var activities = new List<ActivityFeedItem>();
            // For example, page 2 sends size 15, and a null page sends size null. The client must
            // return a non-null sequence, because AddRange throws ArgumentNullException on null.
            var activityFeedItems = await communityServiceClient.GetActivityFeedItems(filters: exploreFilterSet, page: page, size: page.HasValue ? PageSize : (int?)null);
            activities.AddRange(activityFeedItems);
            return activities;
        }

        public async Task<CollectionContents> GetCollectionContent(Guid communityItemId, Guid? parentEventId, Guid collectionId)
        {
            // A null result is replaced by an empty CollectionContents, so callers can enumerate
            // it without a null check.
            return await communityServiceClient.GetCollectionContent(communityItemId, parentEventId, collectionId) ?? new CollectionContents();
        }

        public async Task<CollectionContents> GetEventCollectionContent(Guid communityItemId, Guid eventId)
        {
            return await communityServiceClient.GetEventCollectionContent(communityItemId, eventId) ?? new CollectionContents();
        }

        /// <summary>
        /// To choose between Create and Upsert, the method loads every stored item and scans for a
        /// matching GuidKey, so the cost grows with the repository's size. A null item is ignored.
        /// </summary>
        public async Task SaveActivityFeedItem(ActivityFeedItem activityFeedItem)
        {
            if (activityFeedItem == null)
                return;

            var existingItem = (await activityFeedItemRepository.GetAll()).FirstOrDefault(x => x.GuidKey == activityFeedItem.GuidKey);
            if (existingItem == null)
                await activityFeedItemRepository.Create(activityFeedItem);
            else
                await activityFeedItemRepository.Upsert(activityFeedItem, true, false, true);
        }

        public async Task LikeCommunityItem(ActivityListItem activityListItem, LikeType like)
        {
            // Both values go to the server as strings, and the like type is sent as its enum
            // member name.
            await communityServiceClient.Put(activityListItem.Guid.ToString(), like.ToString());
        }

        public async Task<CommunityContent> RateCommunityItem(Guid communityItemId, int rating)
        {
            // Valid ratings run from 0 to 5 inclusive. For example, -1 or 6 throws before any
            // network call, while 0 is accepted.
            if (rating < 0 || rating > 5)
                throw new ArgumentOutOfRangeException(nameof(rating));

            return await communityServiceClient.RateCommunityItem(communityItemId, rating);
        }

        public async Task DeleteCommunityPost(string communityPostId)
        {
            await communityServiceClient.Delete(communityPostId);
        }

        /// <summary>
        /// The report is sent as Offensive before the dialog appears, so it is already recorded
        /// while the user decides. Guests see a different message.
        /// </summary>
        public async Task<PostReportedResult> ReportPostOrUndo(Guid communityItemId)
        {
            await ReportAbuse(communityItemId, AbuseType.Offensive);

            var postMessage = StringResources.PostReportedMessage;
            if (!authenticationService.IsUserAuthenticated)
                postMessage = StringResources.PostReportedMessageGuest;

            // ConfirmAsync returns true for the OK button and false for the Undo button, which is
            // passed as the cancel text.
            if (await userDialogs.ConfirmAsync(postMessage, StringResources.PostReportedTitle, StringResources.OkButtonText, StringResources.PostReportedUndo))
                return new PostReportedResult { CommunityItemId = communityItemId };
            else
            {
                // Undo resends the report with AbuseType.None and the method returns null, so a
                // null result means the report was withdrawn.
                await ReportAbuse(communityItemId, AbuseType.None);
            }

            return null;
        }

        /// <summary>
        /// A null item gives an empty list.
        /// </summary>
        public async Task<IEnumerable<ModelBase>> GetAllActivityFeedItemChildrenModels(ActivityFeedItem item, bool getTopLevelChildren = true)
        {
            var modelList = new List<ModelBase>();
            if (item == null)
                return modelList;

            var mainModel = item.GetModel();

            // For an Event, the list holds the event's own collection contents (when
            // getTopLevelChildren is set) plus the contents of every Collection entry in its
            // Items. Nothing removes duplicates, so a model reached both ways appears twice.
            if (mainModel is Event eventModel)
            {
                if (getTopLevelChildren)
                {
                    var contents = await GetEventCollectionContent(item.Guid, eventModel.Guid);
                    if (contents != null)
                    {
                        modelList.AddRange(contents);
                    }
                }

                if (eventModel.Items != null)
                {
                    foreach (var eventItem in eventModel.Items.Where(e => e.EntityType == EntityType.Collection))
                    {
                        var collectionContents = await GetCollectionContent(item.Guid, eventModel.Guid, eventItem.Id);

                        if (collectionContents != null)
                        {
                            // Nested Collection models are left out, so expansion goes only one
                            // level below the event's collections.
                            var nonCollectionModels = collectionContents.Where(m => !(m is Collection));
                            modelList.AddRange(nonCollectionModels);
                        }
                    }
                }
            }
            else if (mainModel is Collection collectionModel)
            {
                // With getTopLevelChildren false, a Collection item yields an empty list.
                if (getTopLevelChildren)
                {
                    var contents = await GetCollectionContent(item.Guid, null, collectionModel.Guid);
                    if (contents != null)
                    {
                        modelList.AddRange(contents);
                    }
                }
            }
            else if (mainModel is Waypoint waypoint)
            {
                // A Waypoint has no children, so the list holds just the waypoint itself.
                modelList.Add(mainModel);
            }
            else
            {
                // For any other model type, a fresh copy is fetched from the server and its model
                // is used, not the one stored on the item passed in.
                var updatedItem = await GetActivityFeedItem(item.Guid);

                if (updatedItem != null)
                {
                    var newModel = updatedItem.GetModel();
                    if (newModel != null)
                        modelList.Add(newModel);
                }
            }

            return modelList;
        }

        private async Task ReportAbuse(Guid communityItemId, AbuseType type)
        {
            // The abuse type is sent as its enum member name, for example "Offensive" or "None".
            await communityServiceClient.ReportAbuse(communityItemId.ToString(), type.ToString());
        }
    }
}
