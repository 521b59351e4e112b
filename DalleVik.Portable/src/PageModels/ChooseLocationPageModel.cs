/*
 * Backs a location search screen: typed or spoken text becomes SearchText, TextChangedCommand
 * decides whether to query, and HandleSearch with HandleSearchTask fetch suggestions near the map
 * center and publish them through SearchResults. Setting SearchResults also recomputes
 * ShowDefaultSearchOptionsView from SearchText, so the suggestion-group view and the result list
 * switch with the text. All searches share one CancellationTokenSource field; each new search
 * cancels the previous one, and a cancelled search drops its results instead of overwriting newer
 * ones. Tapping a result records it as a recent search, loads its model and goes back with the
 * selection's name, address and coordinate, while BackCommand returns only the text and results
 * being browsed.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.RecentSearches;
using Splat;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class ChooseLocationPageModel : PageModelBase
    {
        private readonly IMainMapController mapController;
        private readonly ISpeechToTextService speechToTextService;
        private readonly INavigationService navigationService;
        private readonly ISearchService searchService;
        private readonly IAuthenticationService authenticationService;
        private readonly ILocationService locationService;
        private readonly IRecentSearchService recentSearchService;
        private readonly IFeatureService featureService;
        private readonly IEventHub eventHub;
        private CommandEx backCommand;
        private CommandEx textChangedCommand;
        private CommandEx voiceSearchTappedCommand;
        /// <summary>
        /// Owned by HandleSearch, which cancels, disposes and replaces it on every search;
        /// HandleSearchTask reads its token right after the replacement, so each search watches its
        /// own source. It starts as a live instance so the first Cancel call has something to act
        /// on.
        /// </summary>
        private CancellationTokenSource searchCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Cached from the authentication service by each search and reused by ItemTappedCommand
        /// when loading the tapped model; false until a search has run.
        /// </summary>
        private bool isUserAuthenticated;
        private string searchText;
        private IEnumerable<SearchResult> searchResults;
        private List<SearchGroup> searchGroupList = new List<SearchGroup>();
        private ILatLon currentMapCenter;
        private bool showDefaultSearchOptionsView;
        private string noResultsText;
        private Command searchShortcutTappedCommand;

        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal)) {
                    return;
                }

                searchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        public IEnumerable<SearchResult> SearchResults
        {
            get { return searchResults; }
            set
            {
                // The empty collections this class assigns are new instances each time, so
                // clearing the list still passes this check and raises a change.
                if (Equals(SearchResults, value))
                {
                    return;
                }

                searchResults = value;
                // Runs before the change notification, so ShowDefaultSearchOptionsView is already
                // updated when bound views react to the new results.
                OnSearchResultChanged();
                RaisePropertyChanged(nameof(SearchResults));
            }
        }

        public ILatLon CurrentMapCenter
        {
            get => currentMapCenter;
            set
            {
                if (Equals(currentMapCenter, value)) {
                    return;
                }

                currentMapCenter = value;
                RaisePropertyChanged(nameof(CurrentMapCenter));
            }
        }

        public List<SearchGroup> SearchGroupList
        {
            get => searchGroupList;
            private set
            {
                if (Equals(SearchGroupList, value)) {
                    return;
                }

                searchGroupList = value;
                RaisePropertyChanged(nameof(SearchGroupList));
            }
        }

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

        public ChooseLocationPageModel(IMainMapController mapController,
            ISpeechToTextService speechToTextService,
            INavigationService navigationService,
            ISearchService searchService,
            IAuthenticationService authenticationService,
            ILocationService locationService,
            IRecentSearchService recentSearchService,
            IFeatureService featureService,
            IEventHub eventHub)
        {
            this.mapController = mapController;
            this.speechToTextService = speechToTextService;
            this.navigationService = navigationService;
            this.searchService = searchService;
            this.authenticationService = authenticationService;
            this.locationService = locationService;
            this.recentSearchService = recentSearchService;
            this.featureService = featureService;
            this.eventHub = eventHub;
            // Nothing else in this class assigns NoResultsText, so it keeps this resource text.
            NoResultsText = StringResources.SearchHelpText;
        }

        public string NoResultsText
        {
            get => noResultsText;
            set
            {
                if(string.Equals(noResultsText, value, StringComparison.Ordinal)) {
                    return;
                }

                noResultsText = value;
                RaisePropertyChanged(nameof(NoResultsText));
            }
        }

        public override async Task OnLoading(object parameter = null)
        {
            // One feature flag both shows the default options view and gates loading of the
            // suggestion groups; with it off, SearchGroupList stays the empty list it was created
            // with.
            ShowDefaultSearchOptionsView = featureService.IsSearchV2ReleaseV2Enabled();
            if (featureService.IsSearchV2ReleaseV2Enabled()) {
                SearchGroupList = await searchService.GetSearchSuggestionItems();
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Passed in parameter contains latest Search results, SearchText, 
            // and Center of the map from the previous page (Popout menu).
            if (parameter != null && parameter is SearchV2EventArgs){
                SearchV2EventArgs navigationArgs = parameter as SearchV2EventArgs;
                // SearchText is assigned before SearchResults because the SearchResults setter
                // calls OnSearchResultChanged, which reads SearchText to decide whether the
                // default options view shows.
                SearchText = navigationArgs.SearchText;
                // Copied into a new ObservableCollection, so the page holds its own collection
                // rather than the list carried by the event args.
                SearchResults = new ObservableCollection<SearchResult>(navigationArgs.SearchResults);
                CurrentMapCenter = navigationArgs.CurrentMapCenter;
            }

            return Task.CompletedTask;
        }

        public CommandEx BackCommand => 
            backCommand ?? (backCommand = new CommandEx(async () =>
            {
                // A null SearchText pops the modal with no parameter; otherwise the previous page
                // receives the current text and a list copy of the results so it can restore them.
                if (SearchText != null) {
                    // Will contain the Search results user has just been browsing.
                    var searchNavArgs = new SearchV2EventArgs
                    {
                        SearchText = SearchText,
                        SearchResults = SearchResults.ToList()
                    };
                    await navigationService.PopModal(searchNavArgs, true);
                }
                else {
                    await navigationService.PopModal(null, true);
                }
            }));

        public CommandEx TextChangedCommand =>
            textChangedCommand ?? (textChangedCommand = new CommandEx(async () =>
            {
                if (featureService.IsSearchV2ReleaseV2Enabled()) {
                    // With the feature on, an empty box brings back the default options view and
                    // any text hides it.
                    ShowDefaultSearchOptionsView = (SearchText.Length == 0);
                }

                // Three characters is the minimum query: for example "ab" clears the list at once,
                // while "abc" starts a search that supersedes any search still running.
                if (SearchText.Length >= 3)
                {
                    await HandleSearch(SearchText);
                }
                else 
                {
                    // clear the search results immediately on input of less than 3 characters
                    SearchResults = new ObservableCollection<SearchResult>(new List<SearchResult>());
                }
            }));

        public CommandEx CancelSearchCommand => new CommandEx(() =>
        {
            // Results are cleared before the text; like ItemTappedCommand, this command is built
            // anew on every property read instead of being cached.
            SearchResults = new ObservableCollection<SearchResult>(new List<SearchResult>());
            SearchText = string.Empty;
        });

        public CommandEx VoiceSearchTappedCommand =>
            voiceSearchTappedCommand ?? (voiceSearchTappedCommand = new CommandEx(() =>
            {
                // Speech input is offered only when this platform check returns true; the
                // recognized text then replaces SearchText through the callback.
                if (LegacyFunctions.OnPlatform(false, true, false))
                {
                    speechToTextService.SpeechToText(text => SearchText = text);
                }
            }));

        public CommandEx ItemTappedCommand => new CommandEx(async arg =>
        {
            var searchResult = arg as SearchResult;
            if (searchResult == null)
            {
                return;
            }

            // The tap is recorded as a recent search before the model lookup, so it is kept even
            // when the lookup returns nothing.
            await recentSearchService.AddRecentSearch(new RecentSearch(searchResult.Name, searchResult));

            // Uses the authentication state captured by the last search, not a fresh read.
            var model = await searchService.RetrieveModelBySearchType(searchResult, isUserAuthenticated);

            // Without a model the page logs the type and stays open instead of navigating.
            if (model == null)
            {
                this.Log().Error("Error retrieving model: " + searchResult.Type + ".");
                return;
            }

            SearchV2EventArgs navigationArgs = null;

            // Selection details go back only when SearchText is set and the model has a
            // coordinate; the address is optional and stays null unless the model exposes one.
            if (SearchText != null) {
                // Hoping to find the address/geocoordinate for the match.
                GeoCoordinate? selectedMatchGeocoordinate = null;
                Address selectedMatchAddress = null;

                if (model is ModelWithLocation modelWithLocation) {
                    selectedMatchGeocoordinate = modelWithLocation.GeoCoordinate;
                } 

                if (model is ISearchProperties modelWithSearchProperties && modelWithSearchProperties.Address != null) {
                    selectedMatchAddress = modelWithSearchProperties.Address;
                } 

                // When there is no coordinate, navigationArgs stays null and GoBack below returns
                // without selection data.
                if (selectedMatchGeocoordinate.HasValue) {
                    // Will contain the Search results user has just been browsing.
                    navigationArgs = new SearchV2EventArgs
                    {
                        SearchText = SearchText,
                        SearchResults = SearchResults.ToList(),
                        SelectedSearchItemName = model.Name,
                        SelectedSearchItemAddress = selectedMatchAddress,
                        SelectedSearchItemCoordinate = selectedMatchGeocoordinate.Value
                    };
                }
            }

            // Unlike BackCommand, which pops the modal, a tapped result leaves through GoBack.
            await navigationService.GoBack(navigationArgs);
        });

        public Command SearchShortcutTappedCommand
        {
            get => searchShortcutTappedCommand;
            set
            {
                if(Equals(searchShortcutTappedCommand, value)) {
                    return;
                }

                searchShortcutTappedCommand = value;
                RaisePropertyChanged(nameof(SearchShortcutTappedCommand));
            }
        }

        protected virtual void OnSearchResultChanged()
        {
            // The default options view shows only while the text is null or empty, whatever the
            // results are.
            ShowDefaultSearchOptionsView = string.IsNullOrEmpty(SearchText);
        }

        private async Task HandleSearch(string query)
        {
            // Cancelling the old source fires the old search's registration, which cancels its
            // waiting task so the older HandleSearch call returns at once; that source is then
            // disposed and a fresh one is created for this query.
            searchCancellationTokenSource.Cancel();
            searchCancellationTokenSource.Dispose();
            searchCancellationTokenSource = new CancellationTokenSource();

            // This task can only end by cancellation, so WhenAny lets the await finish either when
            // the search completes or when a newer search cancels this one, without waiting for
            // the network call.
            var cancellationTcs = new TaskCompletionSource<Task>();
            searchCancellationTokenSource.Token.Register(() => cancellationTcs.TrySetCanceled());
            // HandleSearchTask reads the token before its first await, so it picks up the source
            // created just above.
            var newTask = HandleSearchTask(query);
            // WhenAny does not rethrow the cancelled task, and HandleSearchTask catches its own
            // exceptions, so this await does not fault.
            await Task.WhenAny(newTask, cancellationTcs.Task);
        }

        private async Task HandleSearchTask(string searchKey)
        {
            var token = searchCancellationTokenSource.Token;
            try 
            {
                IEnumerable<SearchResult> results = Enumerable.Empty<SearchResult>();
                // Checks the current SearchText rather than searchKey, so whitespace-only text
                // skips the query and leaves the results as they are.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    // Without a map center from navigation, the device location is used and kept
                    // in CurrentMapCenter for later searches.
                    if (CurrentMapCenter == null)
                    {
                        CurrentMapCenter = locationService.GetCurrentLocation();
                    }

                    var proximity = new Position { Latitude = CurrentMapCenter.Latitude, Longitude = CurrentMapCenter.Longitude };
                    var types = await searchService.GetSearchFilterTypes(false);
                    // Stored so ItemTappedCommand can reuse it for the model lookup.
                    isUserAuthenticated = authenticationService.IsUserAuthenticated;
                    var vehicleClasses = searchService.GetVehicleClasses();
                    var dealerProductLines = searchService.GetDealerProductLines();
                    results = await searchService.SearchSuggest(searchKey, types, isUserAuthenticated, 0, dealerProductLines, vehicleClasses, false, proximity);
                    // A newer search has replaced this one, so these results are dropped rather
                    // than overwriting the newer ones.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    SearchResults = results;
                }
            }
            catch (Exception exception)
            {
                this.Log().Warn(exception, "Unable to get search results -- SearchV2PageModel.HandleSearch");
                // A failure in a search that was already superseded leaves the list alone;
                // otherwise the list is emptied.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                SearchResults = new ObservableCollection<SearchResult>(new List<SearchResult>());
            }
        }
    }
}
