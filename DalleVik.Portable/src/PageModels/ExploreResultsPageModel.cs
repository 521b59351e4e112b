/*
 * Drives an explore results feed for one explore type. Navigating in with an ExploreType rebuilds
 * ExploreFilterSet with a content-type filter, re-adds persisted filters that were recorded for
 * the same content-type set, and marks the feed as refreshing. Search and filter changes flow
 * through ExploreFilterSet and the static PersistedFilters map from CommunityFeedPageModelBase,
 * which outlives this page. Tapping a filter opens a modal editor, and the edited filter comes
 * back through OnNavigatingBackTo, replaces any filter of the same runtime type and triggers
 * another refresh. Search and filter editing both check the network first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Services.Favorites;

namespace DalleVik.Portable.PageModels
{
    public class ExploreResultsPageModel : CommunityFeedPageModelBase
    {
        private readonly INavigationService navigationService;
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly IUserDialogs dialogService;
        private readonly ILocationService locationService;
		private CommandEx searchCommand;
		private CommandEx cancelSearchCommand;
		private CommandEx filterTappedCommand;
        /// <summary>
        /// Content types of the filter built by SetUpFilters, or null when ExploreType matches none
        /// of its cases; it is the key under which filters are persisted and matched again later.
        /// </summary>
        private IEnumerable<EntityType> currentFilterEntities;
        private ExploreType exploreType;
        private string searchText;
        public ExploreResultsPageModel(ICommunityService communityItemService,
            INavigationService navigationService,
            INetworkConnectivityService networkConnectivityService,
            IUserDialogs dialogService,
            IEventHub eventHub,
            IFavoritesService favoritesService,
            IAuthenticationService authenticationService,
            IFeatureService featureService,
            ILocationService locationService) : base(communityItemService,
            networkConnectivityService,
            eventHub,
            favoritesService,
            authenticationService,
            featureService,
            locationService)
        {
            this.navigationService = navigationService;
            this.networkConnectivityService = networkConnectivityService;
            this.dialogService = dialogService;
            this.locationService = locationService;
        }

        public ExploreType ExploreType
        {
            get => exploreType;
            private set => SetProperty(ref exploreType, value);
        }

        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        /// <summary>
        /// The getter always returns null, so a bound list never keeps a row selected and the same
        /// row can be tapped again. Assigning null is a no-op because Equals(null, null) is true. A
        /// non-null item opens its details page without waiting and is tagged with its entity type,
        /// and the change notification then makes the view re-read null.
        /// </summary>
        public ActivityListItem SelectedItem
        {
            get => null; // So it doesn't remain selected
            set
            {
                if (Equals(SelectedItem, value))
                {
                    return;
                }

                if (value != null)
                {
                    navigationService.NavigateTo<ActivityItemDetailsPageModel>(
                        new ActivityItemDetailsPageModelArguments(value)).Forget();
                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityExplorePage.OpenItem,
                        new Dictionary<string, string>
                        {
                            {"content type", value.EntityType.ToString()},
                        });
                }

                RaisePropertyChanged();
            }
        }
		/// <summary>
		/// Any earlier SearchFilter is removed first, so blank text or an offline failure leaves
		/// the feed with no search filter rather than a stale one. At most one SearchFilter is
		/// present at a time; the new one is added to ExploreFilterSet before the refresh command
		/// runs.
		/// </summary>
		public CommandEx SearchCommand =>
	        searchCommand ?? (searchCommand = new CommandEx(async parameter => {
				ResetSearchFilter();

				// Can't search if no text entered
				if(string.IsNullOrWhiteSpace(SearchText))
		            return;

		        // If you type something while offline, it's completely blank and useless info - Let the user know they are offline and can't search
		        if (!networkConnectivityService.CanMakeNetworkCall())
		        {
			        await dialogService.ShowAndLogErrorMessage(StringResources.GlobalAlertNetworkConnectionNotAvailable, this);
			        return;
		        }

		        ExploreFilterSet.Add(new SearchFilter(SearchText));
				RefreshActivitiesCommand.Execute(null);
		        App.Localytics.TagEvent(AnalyticsEventTags.CommunityExplorePage.Search,
			        new Dictionary<string, string>
			        {
				        { "search term", SearchText }
			        });
			}));

		/// <summary>
		/// Clears the text and the SearchFilter, then refreshes so the feed shows results for the
		/// remaining filters only.
		/// </summary>
		public CommandEx CancelSearchCommand =>
			cancelSearchCommand ?? (cancelSearchCommand = new CommandEx(parameter => {
				SearchText = string.Empty;
				ResetSearchFilter();
				RefreshActivitiesCommand.Execute(null);
			}));
		public CommandEx FilterTappedCommand =>
            filterTappedCommand ?? (filterTappedCommand = new CommandEx(async parameter => {
                await HandleFilterTapped(parameter);
            }));

        /// <summary>
        /// Only an ExploreType parameter rebuilds filters; other parameters leave the current ones
        /// in place. The order matters: SetUpFilters clears ExploreFilterSet and sets
        /// currentFilterEntities, which ReapplyPreviousFilters needs in order to match persisted
        /// entries.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            if (parameter is ExploreType exploreType)
            {
                ExploreType = exploreType;
                SetUpFilters();
                ReapplyPreviousFilters();
                IsRefreshing = true;
            }

            await base.OnNavigatingTo(parameter);
        }

        /// <summary>
        /// Handles values returned from modal pages. A returned filter replaces the first existing
        /// filter of the same runtime type in both ExploreFilterSet and PersistedFilters. It is
        /// re-added only when enabled, so returning a disabled filter just removes that kind of
        /// filter. A PostReportedResult drops the reported item from Items without a reload.
        /// </summary>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            if (parameter is IExploreFilter filter)
            {
                var filterType = filter.GetType();
                IExploreFilter existingFilterOfType = null;
                foreach (var existingFilter in ExploreFilterSet)
                {
                    if (existingFilter.GetType() != filterType)
                    {
                        continue;
                    }
                    existingFilterOfType = existingFilter;
                    break;
                }

                if (existingFilterOfType != null)
                {
                    PersistedFilters.Remove(existingFilterOfType);
                    ExploreFilterSet.Remove(existingFilterOfType);
                }

                if (filter.IsEnabled)
                {
                    ExploreFilterSet.Add(filter);
                    PersistedFilters.Add(filter, currentFilterEntities);
                }

                IsRefreshing = true;
            }
            else if (parameter is PostReportedResult reportedResult)
            {
                // SingleOrDefault expects at most one item with that Guid; when none matches,
                // Items is left unchanged.
                var reportedActivity = Items.SingleOrDefault(a => a.Guid == reportedResult.CommunityItemId);
                if(reportedActivity != null)
            		Items.Remove(reportedActivity);
            }
            
            await base.OnNavigatingBackTo(parameter);
        }

        /// <summary>
        /// Example: Rides yields a filter over PlannedRide then TrackedRide, and Places over
        /// Waypoint then Geofence. An ExploreType outside the three cases leaves the set empty and
        /// currentFilterEntities null.
        /// </summary>
        private void SetUpFilters()
        {
            ExploreFilterSet.Clear();
            
            ContentTypeFilter contentTypeFilter = null;
            switch (ExploreType)
            {
                case ExploreType.Rides:
                    contentTypeFilter = new ContentTypeFilter(EntityType.PlannedRide, EntityType.TrackedRide);
                    break;
                case ExploreType.Events:
                    contentTypeFilter = new ContentTypeFilter(EntityType.Event);
                    break;
                case ExploreType.Places:
                    contentTypeFilter = new ContentTypeFilter(EntityType.Waypoint, EntityType.Geofence);
                    break;
            }

            if (contentTypeFilter != null)
            {
                ExploreFilterSet.Add(contentTypeFilter);
            }

            currentFilterEntities = contentTypeFilter?.ContentTypes;
        }

        /// <summary>
        /// A persisted filter is re-added only when its recorded entity list equals
        /// currentFilterEntities element by element and in the same order. So a filter saved on
        /// Rides (PlannedRide, TrackedRide) comes back on Rides but not on Events (Event).
        /// </summary>
        private void ReapplyPreviousFilters()
        {
            foreach (var pair in CommunityFeedPageModelBase.PersistedFilters)
            {
                if (pair.Value.SequenceEqual(currentFilterEntities))
                {
                    ExploreFilterSet.Add(pair.Key);
                }
            }
        }

        /// <summary>
        /// Finds the first SearchFilter and removes it from both collections; with none present
        /// nothing changes.
        /// </summary>
        private void ResetSearchFilter()
        {
            IExploreFilter filterToRemove = null;
			foreach (var existingFilter in ExploreFilterSet)
            {
                if (!(existingFilter is SearchFilter))
                {
                    continue;
                }

                filterToRemove = existingFilter;
                break;
            }

            if (filterToRemove != null)
            {
                PersistedFilters.Remove(filterToRemove);
                ExploreFilterSet.Remove(filterToRemove);
            }
        }

        /// <summary>
        /// Editing filters needs the network, so when offline this shows an error and opens
        /// nothing. A concrete filter opens its own modal editor with that filter as the parameter,
        /// and any non-filter parameter opens the general filter list for the current ExploreType.
        /// The edited filter returns through OnNavigatingBackTo.
        /// </summary>
        private async Task HandleFilterTapped(object parameter)
        {
            // Can't add filters if we arent connected!
            if (!networkConnectivityService.CanMakeNetworkCall())
            {
                await dialogService.ShowAndLogErrorMessage(StringResources.GlobalAlertNetworkConnectionNotAvailable, this);
                return;
            }
            
            if (parameter is IExploreFilter)
            {
                switch (parameter)
                {
                    case DateFilter dateFilter:
                    {
                        await navigationService.NavigateToModal<ExploreFilterDatePageModel>(dateFilter, true);
                        break;
                    }

                    case LengthFilter lengthFilter:
                    {
                        await navigationService.NavigateToModal<ExploreLengthFilterPageModel>(lengthFilter, true);
                        break;
                    }
                    case LocationFilter locationFilter:
                    {
                        await navigationService.NavigateToModal<LocationFilterPageModel>(locationFilter, true);
                        break;
                    }
                    case RatingFilter ratingFilter:
                    {
                        await navigationService.NavigateToModal<RatingFilterPageModel>(ratingFilter, true);
                        break;
                    }
                    case VehicleTypeFilter _:
                    {
                        break;
                    }
                }
            }
            else
            {
                await navigationService.NavigateToModal<ExploreFiltersPageModel>(ExploreType, true);
            }
        }
	}
}
