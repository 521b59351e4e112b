/*
 * Backs the newer search page, where text of three or more characters is sent as a suggestion
 * search around the map centre. Tapping a result records it as a recent search, fetches its full
 * model and selects it on the ride planning map or the main map before leaving the page. Text and
 * results go out in SearchV2EventArgs and return through OnNavigatingTo, which restores the list.
 * With the SearchV2 release-two flag on, OnLoading loads shortcut groups and
 * ShowDefaultSearchOptionsView toggles between shortcuts and results. HandleSearch and
 * HandleSearchTask share one cancellation source, so only the newest search writes SearchResults.
 */
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.RecentSearches;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class SearchV2PageModel : PageModelBase, IEnableLogger
    {
        private readonly IMainMapController mapController;
        private readonly IRidePlanningMapController ridePlanningMapController;
        private readonly IRidePlanningService ridePlanningService;
        private readonly ISpeechToTextService speechToTextService;
        private readonly INavigationService navigationService;
        private readonly ISearchService searchService;
        private readonly IAuthenticationService authenticationService;
        private readonly ILocationService locationService;
        private readonly IRecentSearchService recentSearchService;
        private readonly IFeatureService featureService;
        private readonly IEventHub eventHub;

        public SearchV2PageModel(IMainMapController mapController, IRidePlanningMapController ridePlanningMapController, IRidePlanningService ridePlanningService, ISpeechToTextService speechToTextService, INavigationService navigationService, ISearchService searchService, IAuthenticationService authenticationService, ILocationService locationService, IRecentSearchService recentSearchService, IFeatureService featureService, IEventHub eventHub)
        {
            this.mapController = mapController;
            this.ridePlanningMapController = ridePlanningMapController;
            this.ridePlanningService = ridePlanningService;
            this.speechToTextService = speechToTextService;
            this.navigationService = navigationService;
            this.searchService = searchService;
            this.authenticationService = authenticationService;
            this.locationService = locationService;
            this.recentSearchService = recentSearchService;
            this.featureService = featureService;
            this.eventHub = eventHub;
        }

        /// <summary>
        /// Every HandleSearch call replaces this source; a running HandleSearchTask keeps the token
        /// it read at its start and drops its results once that token is cancelled.
        /// </summary>
        private CancellationTokenSource searchCancellationTokenSource = new CancellationTokenSource();

        private CommandEx backCommand;

        public CommandEx BackCommand => backCommand ?? (backCommand = new CommandEx(async () =>
        {
            // Text and results are handed back only when a search text exists; SearchResults is
            // copied with ToList so the receiving page gets a fixed list.
            if (SearchText != null)
            {
                var eventargs = new SearchV2EventArgs { SearchText = SearchText, SearchResults = SearchResults.ToList() };
                await navigationService.GoBack(eventargs);
            }
            else
            {
                await navigationService.GoBack();
            }

        }));

        private CommandEx textChangedCommand;

        public CommandEx TextChangedCommand => textChangedCommand ??= new CommandEx(async () =>
        {
            if (featureService.IsSearchV2ReleaseV2Enabled())
            {
                // With the flag on, an empty box shows the default options; a later write to
                // SearchResults can change this again through OnSearchResultChanged.
                ShowDefaultSearchOptionsView = SearchText.Length == 0;
            }

            // Example: "ab" clears the list without calling the service, while "abc" starts a
            // search. Clearing with a new collection calls OnSearchResultChanged, so "ab" also
            // hides the default options, because the text is not empty.
            if (SearchText.Length >= 3)
            {
                await HandleSearch(SearchText);
            }

            else
            {
                // clear search if searchtext < 3
                SearchResults = new ObservableCollection<SearchResult>(new List<SearchResult>());
            }

        });

        public CommandEx CancelSearchCommand
        {
            get
            {
                // Each read of the property builds a new command, which empties the results and
                // then the search text.
                return new CommandEx(() =>
                {
                    SearchResults = new ObservableCollection<SearchResult>(new List<SearchResult>());
                    SearchText = string.Empty;
                });
            }
        }

        private CommandEx voiceSearchTappedCommand;

        public CommandEx VoiceSearchTappedCommand => voiceSearchTappedCommand ?? (voiceSearchTappedCommand = new CommandEx((() =>
        {
            if (LegacyFunctions.OnPlatform(
                false,
                true,
                false))
            {
                speechToTextService.SpeechToText(text =>
                {
                    SearchText = text;
                });
            }
        })));

        /// <summary>
        /// HandleSearchTask sets this at each non-blank search, and it is passed to
        /// RetrieveModelBySearchType; it stays false until a search has run.
        /// </summary>
        private bool isUserAuthenticated;

        public CommandEx ItemTappedCommand => new CommandEx(async arg =>
        {
            // Any argument that is not a SearchResult is ignored.
            if (arg is not SearchResult searchResult) return;

            // The tap is recorded as a recent search before the model is fetched, so it is stored
            // even when retrieval returns null.
            await recentSearchService.AddRecentSearch(new RecentSearch(searchResult.Name, searchResult));

            var model = await searchService.RetrieveModelBySearchType(searchResult, isUserAuthenticated);

            if (model != null)
            {
                eventHub.Publish(new TurnOffSnapToUserLocationMessage());

                var eventargs = new SearchV2EventArgs { SearchText = SearchText, SearchResults = SearchResults.ToList() };

                // In ride planning the item is selected on the ride planning map and the page goes
                // back; otherwise it is selected on the main map and the modal is popped. Both
                // paths pass the current text and results along.
                if (ridePlanningService.IsInRidePlanningMode)
                {
                    await ((IMapController)ridePlanningMapController).SelectOnMap(model, false);
                    await navigationService.GoBack(eventargs);
                }
                else
                {
                    // gets back to map page
                    await ((IMapController)mapController).SelectOnMap(model, false);
                    await navigationService.PopModal(eventargs, true);
                }
            }
            else
            {
                this.Log().Error($"Error retrieving model: {searchResult.Type}.");
            }

        });

        private string searchText;

        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (String.Equals(searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                searchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        private IEnumerable<SearchResult> searchResults = new List<SearchResult>();

        public IEnumerable<SearchResult> SearchResults
        {
            get => searchResults;
            set
            {
                if (Equals(SearchResults, value))
                {
                    return;
                }

                searchResults = value;
                OnSearchResultChanged();
                RaisePropertyChanged(nameof(SearchResults));
            }
        }

        private ILatLon currentMapCenter;

        public ILatLon CurrentMapCenter
        {
            get { return currentMapCenter; }
            set
            {
                // Whether views are notified depends on the value's Equals; a null centre is
                // filled from the device location at the next search.
                if (Equals(currentMapCenter, value))
                {
                    return;
                }

                currentMapCenter = value;
                RaisePropertyChanged(nameof(CurrentMapCenter));
            }
        }

        private List<SearchGroup> searchGroupList = new List<SearchGroup>();

        public List<SearchGroup> SearchGroupList
        {
            get { return searchGroupList; }

            // Because the setter is private, other code can read the groups but only this class
            // replaces the list.
            private set
            {
                if (Equals(SearchGroupList, value))
                {
                    return;
                }

                searchGroupList = value;
                RaisePropertyChanged(nameof(SearchGroupList));
            }
        }

        private bool showDefaultSearchOptionsView;

        public bool ShowDefaultSearchOptionsView
        {
            get => showDefaultSearchOptionsView;
            set
            {
                if (showDefaultSearchOptionsView == value)
                {
                    return;
                }

                showDefaultSearchOptionsView = value;
                RaisePropertyChanged(nameof(ShowDefaultSearchOptionsView));
            }
        }

        public override async Task OnLoading(object parameter = null)
        {
            // recent searches and nearby search configured with feature flag until release
            ShowDefaultSearchOptionsView = featureService.IsSearchV2ReleaseV2Enabled();

            // Assigning through the setter replaces the whole list and notifies the view each time
            // the page loads.
            if (featureService.IsSearchV2ReleaseV2Enabled())
            {
                // handled onload so search shortcuts are always up to date
                SearchGroupList = await searchService.GetSearchSuggestionItems();
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Only SearchV2EventArgs restore state, so other or null parameters leave the page as
            // it is. SearchText is set before SearchResults so that OnSearchResultChanged sees the
            // restored text; for example, "trail" keeps the default options hidden. Wrapping the
            // results in a new ObservableCollection makes the setter treat them as a change.
            if (parameter != null && parameter is SearchV2EventArgs)
            {
                // keep search results if user navigates to second level and back
                var eventargs = parameter as SearchV2EventArgs;
                SearchText = eventargs.SearchText;
                SearchResults = new ObservableCollection<SearchResult>(eventargs.SearchResults);
                CurrentMapCenter = eventargs.CurrentMapCenter;
            }

            return Task.CompletedTask;
        }

        protected virtual void OnSearchResultChanged()
        {
            // The SearchResults setter calls this, so every write of results reapplies it: any
            // non-empty text hides the default options, even when the list is empty.
            ShowDefaultSearchOptionsView = string.IsNullOrEmpty(SearchText);
        }

        private async Task HandleSearch(string query)
        {
            searchCancellationTokenSource.Cancel();
            searchCancellationTokenSource.Dispose();
            // The field must hold the new source before HandleSearchTask runs, because that method
            // reads its token before its first await.
            searchCancellationTokenSource = new CancellationTokenSource();

            var cancelledSource = new TaskCompletionSource<Task>();
            // When the next HandleSearch cancels this source, cancelledSource fails, and the
            // WhenAny below returns without waiting for the older search.
            searchCancellationTokenSource.Token.Register(() => cancelledSource.TrySetCanceled());

            var t = HandleSearchTask(query);
            await Task.WhenAny(t, cancelledSource.Task);
        }

        private async Task HandleSearchTask(string searchKey)
        {
            var token = searchCancellationTokenSource.Token;
            try
            {
                var searchResults = Enumerable.Empty<SearchResult>();

                // Blank or whitespace text leaves SearchResults unchanged here rather than
                // clearing it.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    // If no center map, use current location
                    if (CurrentMapCenter == null)
                    {
                        // The filled-in location is stored, so later searches keep using it as the
                        // centre until OnNavigatingTo or another assignment changes it.
                        CurrentMapCenter = locationService.GetCurrentLocation();
                    }

                    // The centre reaches the service as a Position built from the latitude and
                    // longitude of CurrentMapCenter.
                    var proximity = new Position
                    {
                        Latitude = CurrentMapCenter.Latitude,
                        Longitude = CurrentMapCenter.Longitude
                    };

                    // The filter types depend on ride planning mode, and the sign-in state is
                    // captured just below for ItemTappedCommand.
                    List<string> filterTypes = await searchService.GetSearchFilterTypes(ridePlanningService.IsInRidePlanningMode);
                    isUserAuthenticated = authenticationService.IsUserAuthenticated;
                    List<string> vehicleClassTypeIds = searchService.GetVehicleClasses();
                    List<string> dealerProductLineTypeIds = searchService.GetDealerProductLines();

                    searchResults = await searchService.SearchSuggest(searchKey, filterTypes, isUserAuthenticated, 0, dealerProductLineTypeIds, vehicleClassTypeIds, false, proximity);
                    // A newer search took over while this one was awaiting, so its results are
                    // dropped.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    SearchResults = searchResults;
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Unable to get search results -- SearchV2PageModel.HandleSearch");
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // On failure the list is emptied, unless a newer search is already running.
                SearchResults = new ObservableCollection<SearchResult>(new List<SearchResult>());
            }
        }

        private Xamarin.Forms.Command searchShortcutTappedCommand;

        public Xamarin.Forms.Command SearchShortcutTappedCommand
        {
            get { return searchShortcutTappedCommand; }
            set
            {
                if (Equals(searchShortcutTappedCommand, value))
                {
                    return;
                }

                searchShortcutTappedCommand = value;
                RaisePropertyChanged(nameof(SearchShortcutTappedCommand));
            }
        }

        /// <summary>
        /// Builds the shortcut groups by appending to the current SearchGroupList. It adds a recent
        /// group only when recent searches exist, then a nearby group of three point-of-interest
        /// shortcuts and a user content group of five entries. Adding goes through List.Add rather
        /// than the setter, so no SearchGroupList change notification is raised.
        /// </summary>
        private async Task GetSearchShorcutItems()
        {
            // get recent visits or searches
            var recentSearches = await recentSearchService.FindRecentSearches(string.Empty, 3);
            
            if (recentSearches.Count > 0)
            {
                var recentSearchList = new List<SearchResult>();
                
                foreach(RecentSearch recentSearch in recentSearches)
                {
                    // Atomic entries become a plain result named after the stored query.
                    // Suggestion entries reuse the stored SearchResult object, and the clock icon
                    // is set on that object directly. Entries of any other type are left out.
                    if (recentSearch.RecentSearchType == RecentSearchType.Atomic)
                    {
                        recentSearchList.Add(new SearchResult() { Name = recentSearch.Query, ImageIconSource = "IconClock.png" });
                    }
                    else if (recentSearch.RecentSearchType == RecentSearchType.SearchSuggestion)
                    {
                        SearchResult result = recentSearch.RecentSearchItem;
                        result.ImageIconSource = "IconClock.png";
                        recentSearchList.Add(result);
                    }
                }
                
                SearchGroupList.Add(
                    new SearchGroup(
                    StringResources.SearchGroupRecentText,
                    recentSearchList));
            }

            SearchGroupList.Add(
                new SearchGroup(
                    StringResources.SearchGroupNearbyText,
                    new List<SearchResult>
                    {
                        new SearchResult() { Name = StringResources.PoiFoodText, ImageIconSource = "PoiFood.png", Type = SearchTypeEnum.Poi },
                        new SearchResult() { Name = StringResources.PoiGasText, ImageIconSource = "PoiGas.png", Type = SearchTypeEnum.Poi},
                        new SearchResult() { Name = StringResources.PoiLodgingText, ImageIconSource = "PoiLodging.png", Type = SearchTypeEnum.Poi}
                    }));

            SearchGroupList.Add(
                new SearchGroup(
                    StringResources.SearchGroupUserContentText,
                    new List<SearchResult>
                    {
                        new SearchResult() { Name = StringResources.TrackedRidesText, Type = SearchTypeEnum.TrackedRide, ImageIconSource = "IconTabsRides.png" },
                        new SearchResult() { Name = StringResources.RoutesText, Type = SearchTypeEnum.PlannedRide, ImageIconSource = "IconTabsRoutes.png" },
                        new SearchResult() { Name = StringResources.SavedPlacesText, Type = SearchTypeEnum.PublicWaypoint, ImageIconSource = "IconTabsPlaces.png" },
                        new SearchResult() { Name = StringResources.AreasTabTitle, Type = SearchTypeEnum.Area, ImageIconSource = "IconTabsAreas.png"},
                        new SearchResult() { Name = StringResources.CollectionsText, Type = SearchTypeEnum.Collection, ImageIconSource = "IconTabsCollections.png"}
                    }));
        }
    }
}
