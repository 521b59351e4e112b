/*
 * Drives a paged community activity feed: RefreshActivities restarts from page one and replaces
 * Items, LoadMoreActivitiesCommand appends the next page until an empty page marks the end, and
 * both go through GetActivities, which advances the shared feedListPage counter. GetActivities
 * builds a default location filter around the device when no filter is set, and retries with an
 * empty filter set when that returns nothing. While the page is visible, a network-change
 * subscription made in OnAppearing and removed in OnDisappearing updates HasConnectivity and, when
 * the network returns, resumes a deferred load-more or refreshes an empty list. ToggleLikeCommand
 * updates a like at once and rolls it back when the service call fails.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Favorites;
using DalleVik.Portable.Services.RecentSearches;
using Splat;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace DalleVik.Portable.PageModels
{
    using LocationFilter = DalleVik.Portable.Models.Community.Filters.LocationFilter;

    public class CommunityFeedPageModelBase : PageModelBase
    {
        /// <summary>
        /// Distance in kilometers used as the radius of the default location filter built in
        /// GetActivities.
        /// </summary>
        private const int EarthSearchDistance = 40075;

        private readonly ICommunityService communityService;
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly IEventHub eventHub;
        private readonly IFavoritesService favoritesService;
        private readonly IFeatureService featureService;
        private readonly IAuthenticationService authenticationService;
        private readonly ILocationService locationService;
        /// <summary>
        /// Next page to request; GetActivities post-increments it and RefreshActivities resets it
        /// to 1.
        /// </summary>
        private int feedListPage = 1;
        private ObservableCollectionEx<ActivityListItem> items = new ObservableCollectionEx<ActivityListItem>();
        private object networkChangedMessageToken;
        private bool isRefreshing;
        private bool hasConnectivity = true;
        private CommandEx loadMoreActivities;
        private bool hasReachedEndOfActivityFeed;
        private bool isLoadingMore;
        /// <summary>
        /// Set when load-more is requested while offline, so the network handler can retry it once
        /// connectivity returns.
        /// </summary>
        private bool tryingToLoadMore;
        /// <summary>
        /// Starts as an empty set, which GetActivities treats like null and replaces with the
        /// default location filter on first use.
        /// </summary>
        private ExploreFilterSet exploreFilterSet = new ExploreFilterSet();

        /// <summary>
        /// Static, so this flag and PersistedFilters below are shared by every instance of this
        /// class and its subclasses.
        /// </summary>
        public static bool ResetFiltersOnDisappearing;

        public static Dictionary<IExploreFilter, IEnumerable<EntityType>> PersistedFilters { get; set; } = new Dictionary<IExploreFilter, IEnumerable<EntityType>>();

        public CommunityFeedPageModelBase(ICommunityService communityItemService,
            INetworkConnectivityService networkConnectivityService,
            IEventHub eventHub,
            IFavoritesService favoritesService,
            IAuthenticationService authenticationService,
            IFeatureService featureService,
            ILocationService locationService)
        {
            this.communityService = communityItemService;
            this.networkConnectivityService = networkConnectivityService;
            this.eventHub = eventHub;
            this.favoritesService = favoritesService;
            this.authenticationService = authenticationService;
            this.featureService = featureService;
            this.locationService = locationService;
        }

        public ObservableCollectionEx<ActivityListItem> Items
        {
            get => items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                items = value;
                // HasItems is derived from Items, so replacing the collection notifies both.
                RaisePropertyChanged(nameof(HasItems));
                RaisePropertyChanged(nameof(Items));
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }

                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool HasConnectivity {
            get => hasConnectivity;
            set
            {
                if (hasConnectivity == value)
                {
                    return;
                }

                hasConnectivity = value;
                RaisePropertyChanged(nameof(HasConnectivity));
            }
        }

        public bool HasReachedEndOfActivityFeed
        {
            get => hasReachedEndOfActivityFeed;
            private set
            {
                if (hasReachedEndOfActivityFeed == value)
                {
                    return;
                }

                hasReachedEndOfActivityFeed = value;
                RaisePropertyChanged(nameof(HasReachedEndOfActivityFeed));
            }
        }

        public bool IsLoadingMore
        {
            get => isLoadingMore;
            private set
            {
                if (isLoadingMore == value) {
                    return;
                }

                isLoadingMore = value;
                RaisePropertyChanged(nameof(IsLoadingMore));
            }
        }

        public bool TryingToLoadMore
        {
            get => tryingToLoadMore;
            private set
            {
                if (tryingToLoadMore == value)
                {
                    return;
                }
 
                tryingToLoadMore = value;
                RaisePropertyChanged(nameof(TryingToLoadMore));
            }
        }

        public ExploreFilterSet ExploreFilterSet
        {
            get => exploreFilterSet;
            private set
            {
                if (Equals(exploreFilterSet, value))
                {
                    return;
                }

                exploreFilterSet = value;
                RaisePropertyChanged(nameof(ExploreFilterSet));
            }
        }

        public CommandEx RefreshActivitiesCommand => new CommandEx(async () =>
        {
            await RefreshActivities();
        });

        public CommandEx LoadMoreActivitiesCommand => 
            loadMoreActivities ?? (loadMoreActivities = new CommandEx(async () =>
            {
                if (!HasConnectivity) {
                    // Offline, the request is parked: TryingToLoadMore marks it for retry and
                    // IsLoadingMore blocks further attempts until the network handler clears both.
                    TryingToLoadMore = true;
                    IsLoadingMore = true;
                }
                else if (!IsLoadingMore && !HasReachedEndOfActivityFeed) {
                    IsLoadingMore = true;

                    try {
                        var activities = await GetActivities();

                        // A null or empty page marks the end of the feed; only RefreshActivities
                        // clears that flag again.
                        if ((activities != null) && activities.Any()) {
                            Items.AddRange(activities);
                        }
                        else {
                            HasReachedEndOfActivityFeed = true;
                        }
                    }
                    catch (Exception exception) {
                        // Network failures are not logged; the load simply ends.
                        if (!exception.IsNetworkException()) {
                            this.Log().Warn(exception, "Error retrieving more community list items.");
                        }
                    }
                    finally {
                        // Always cleared, even after an error, so the next trigger can try again.
                        IsLoadingMore = false;
                    }
                }
            }));

        public bool HasItems => Items.Any();

        /// <summary>
        /// Clears the shared filters only when ResetFiltersOnDisappearing is set; otherwise they
        /// are kept across visits.
        /// </summary>
        public static void ManagePersistedFilters() {
            if (ResetFiltersOnDisappearing) {
                PersistedFilters.Clear();
            }
        }

        public override Task OnAppearing()
        {
            // Read on appearing so the handler below compares each message against the current
            // state.
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
            networkChangedMessageToken = eventHub.Subscribe<NetworkChangedMessage>(msg =>
            {
                // Computed before HasConnectivity is updated, so it is true only for an
                // offline-to-online change, e.g. HasConnectivity false and a message whose new
                // access can make calls.
                var networkCameBackOnline = (!HasConnectivity && msg.NewAccess.CanMakeNetworkCall());
                HasConnectivity = msg.NewAccess.CanMakeNetworkCall();

                if (!networkCameBackOnline)
                {
                    return;
                }

                if (TryingToLoadMore)
                {
                    // Both flags are cleared first because the command skips while IsLoadingMore
                    // is true.
                    TryingToLoadMore = false;
                    IsLoadingMore = false;
                    LoadMoreActivitiesCommand.Execute(null);
                }
                else if (Items == null || !Items.Any())
                {
                    // With nothing loaded, a full refresh is run instead of a load-more.
                    RefreshActivitiesCommand.Execute(null);
                }
            });

            // Refreshed from the feature flag on each appearance.
            PlannedRideDisplaySettings.EstTimeOn = featureService.IsRouteEstimatedRideTimeEnabled();

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            // Guarded so a repeated call, or one without a prior OnAppearing, does not unsubscribe
            // twice.
            if (networkChangedMessageToken != null)
            {
                eventHub.Unsubscribe<NetworkChangedMessage>(networkChangedMessageToken);
                networkChangedMessageToken = null;
            }

            return base.OnDisappearing();
        }

        public CommandEx ToggleLikeCommand => new CommandEx(async param =>
        {
            // Guests are asked to log in; if that does not succeed, nothing changes.
            var isAuthenticated = await authenticationService.EnsureLoggedIn(StringResources.GuestLogInToLikeCommunityItem);
            if (!isAuthenticated)
            {
                return;
            }

            var activityListItem = (ActivityListItem)param;
            // Optimistic update: flag and count change before the server call, e.g. an unliked
            // item with 5 likes shows as liked with 6.
            activityListItem.IsLikedByUser = !activityListItem.IsLikedByUser;
            LikeType typeOfLike;

            if (activityListItem.IsLikedByUser)
            {
                activityListItem.Likes++;
                typeOfLike = LikeType.Like;

                App.Localytics.TagEvent(AnalyticsEventTags.CommunityList.LikeItem, new Dictionary<string, string>
                {
                    { "content type", activityListItem.EntityType.ToString() }
                });
            }
            else
            {
                activityListItem.Likes--;
                // Unliking sends LikeType.Unknown rather than a separate unlike value.
                typeOfLike = LikeType.Unknown;
            }

            try
            {
                await communityService.LikeCommunityItem(activityListItem, typeOfLike);
            }
            catch (Exception e)
            {
                // The server did not take it, so the flag and count go back.
                activityListItem.IsLikedByUser = typeOfLike != LikeType.Like;
                // Trace: after a failed like the flag returns to false and 6 drops back to 5;
                // after a failed unlike the flag returns to true and the count rises by one.
                activityListItem.Likes += typeOfLike == LikeType.Like ? -1 : 1;
                this.Log().Warn("Failed to like feed item: " + e.Message);
                return;
            }

            try
            {
                // Only favorited items are re-saved, after UpdateFeedItem runs on the list item; a
                // failure here is only logged and the like already accepted by the server stays.
                if (activityListItem.IsFavoritedByUser)
                {
                    activityListItem.UpdateFeedItem();
                    await favoritesService.UpsertFavorite(activityListItem.ActivityFeedItem);
                }
            }
            catch (Exception e)
            {
                this.Log().Warn("Failed to update favorited feed item: " + e.Message);
            }
        });

        private async Task RefreshActivities()
        {
            // Offline, the existing items are left untouched.
            if (!HasConnectivity) {
                return;
            }

            try {
                // Resets paging so the fetch below asks for page 1 and load-more can run again.
                feedListPage = 1;
                HasReachedEndOfActivityFeed = false;
                var activities = await GetActivities();
                // Cleared only after the fetch returns, so a failed refresh keeps the old items on
                // screen.
                Items.Clear();

                if (activities != null && activities.Any())
                {
                    foreach (var activity in activities)
                    {
                        Items.Add(activity);
                    }
                }
            }
            catch (Exception exception){
                if (!exception.IsNetworkException()) {
                    this.Log().Warn(exception, "Error retrieving community list items.");
                }
            }
            finally {
                IsRefreshing = false;
                // Raised here because Items is changed in place, which does not go through the
                // Items setter.
                RaisePropertyChanged(nameof(HasItems));
            }
        }

        private async Task<IEnumerable<ActivityListItem>> GetActivities()
        {
            // Read on every call but used only when the default filter has to be built.
            var currentLocation = locationService.GetCurrentLocation();

            // Create and use a default user exploreFilterSet if it doesn't exist.
            if (ExploreFilterSet == null || !ExploreFilterSet.Any()) {
                var defaultDistanceFilter = Distance.InKilometers(EarthSearchDistance);
                ExploreFilterSet = new ExploreFilterSet {
                    new LocationFilter {
                        RadiusInMeters = defaultDistanceFilter.Meters, 
                        Location = new GeoCoordinate {
                            Latitude = currentLocation.Latitude, 
                            Longitude = currentLocation.Longitude},
                        UseCurrentLocation = true,
                        SortingOptions = CommunityItemsSortingEnum.Distance
                    }
                };
            }

            // Post-increment: the request uses the current page and the counter then moves on,
            // e.g. a refresh asks for page 1 and leaves the counter at 2.
            var activities = await communityService.GetActivityFeedItems(
                ExploreFilterSet, feedListPage++);

            // If there aren't any activities near the user, fall back to an unfiltered feed.
            if (activities == null || !activities.Any()) {
                // An empty set here also makes the next call rebuild the default location filter,
                // so the unfiltered fallback applies to this call only.
                ExploreFilterSet = new ExploreFilterSet();
                activities = await communityService.GetActivityFeedItems(ExploreFilterSet, feedListPage);
            }

            var activityListItem = new List<ActivityListItem>();
            if (activities != null && activities.Any())
            {
                foreach (var activity in activities)
                {
                    var listItem = new ActivityListItem(activity);
                    // Items whose list wrapper has no Model are dropped, so a page can come back
                    // shorter than what the service returned.
                    if (listItem.Model != null) {
                        activityListItem.Add(listItem);
                    }
                }
            }

            return activityListItem;
        }
    }
}
