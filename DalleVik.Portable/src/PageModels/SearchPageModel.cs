/*
 * Backs the first search page, where typed or spoken text is searched near a location taken from
 * ride planning state or from the device. The page exposes the results and an empty-list message
 * for binding, and tapping a result moves to the map and publishes selection messages.
 * TextChangedCommand calls HandleSearch, which replaces the shared cancellation source before
 * starting HandleSearchTask, so only the newest search may write SearchResults. Writing
 * SearchResults calls OnSearchResultChanged, which picks NoResultsText from the current
 * SearchText. All effects on other pages go through the event hub and the navigation service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class SearchPageModel : PageModelBase
    {
        private const int ThrottleTime = 500;
        private readonly ISpeechToTextService speechToTextService;
        private readonly ISearchService searchService;
        private readonly ILocationService locationService;
        private readonly IRidePlanningService ridePlanningService;
        private readonly IEventHub eventHub;
        private readonly ITrailSystemService trailSystemService;
        private readonly INavigationService navigationService;

        /// <summary>
        /// HandleSearch and HandleSearchTask share this source: each new search cancels and
        /// replaces it, and a running search checks the token it read at its start before
        /// publishing results.
        /// </summary>
        private CancellationTokenSource searchCancellationTokenSource = new CancellationTokenSource();

        public SearchPageModel(
            ISpeechToTextService speechToTextService,
            ISearchService searchService,
            ILocationService locationService,
            IRidePlanningService ridePlanningService,
            IEventHub eventHub,
            ITrailSystemService trailSystemService,
            INavigationService navigationService)
        {
            this.speechToTextService = speechToTextService;
            this.searchService = searchService;
            this.locationService = locationService;
            this.ridePlanningService = ridePlanningService;
            this.eventHub = eventHub;
            this.trailSystemService = trailSystemService;
            this.navigationService = navigationService;

            // Starting with the help text means an empty page shows guidance before any search has
            // run.
            NoResultsText = StringResources.SearchHelpText;
        }

        private CommandEx backCommand;

        public CommandEx BackCommand => backCommand ?? (backCommand = new CommandEx(async () =>
            await navigationService.GoBack()));

        private CommandEx textChangedCommand;

        public CommandEx TextChangedCommand => textChangedCommand ?? (textChangedCommand = new CommandEx(async () =>
            await HandleSearch(SearchText)));

        private CommandEx voiceSearchTappedCommand;

        /// <summary>
        /// Speech is requested only when LegacyFunctions.OnPlatform returns its second argument,
        /// true; otherwise the command does nothing. The recognised text only sets SearchText,
        /// which raises a property change but starts no search by itself.
        /// </summary>
        public CommandEx VoiceSearchTappedCmmand => voiceSearchTappedCommand ?? (voiceSearchTappedCommand = new CommandEx((() =>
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

        private CommandEx resultTappedCommand;

        public CommandEx ResultTappedCommand => resultTappedCommand ?? (resultTappedCommand = new CommandEx(async searchResult =>
        {
            // The order matters here: snapping is turned off and any trail system drawer is closed
            // before the map is shown, then the selection messages are published, and the search
            // page is popped last.
            eventHub.Publish(new TurnOffSnapToUserLocationMessage());
            var result = (SearchResult)searchResult;

            // clean up any open detail panel... then go to map
            CloseAnyOpenTrailSystemDrawers();
            PageNavigationHelper.NavigateToMap(eventHub);

            if (result.Type == SearchTypeEnum.TrailSystem)
            {
                // The trail system is built with only the result's Id as its Guid and the result's
                // coordinate, and is sent with its GuidKey as the selection key.
                var trailSystem = new TrailSystem { Guid = result.Id, GeoCoordinate = result.Coordinate };
                eventHub.Publish(new EntitySelectedMessage(trailSystem, trailSystem.GuidKey));
            }
            else
            {
                eventHub.Publish(new SearchResultMessage(result));

                // In ride planning mode the result also opens the ad hoc location drawer at the
                // result's coordinate, named after the result's Content.
                if (ridePlanningService.IsInRidePlanningMode)
                {
                    var adhocLocation = new NamedAdhocLocation { Name = result.Content, GeoCoordinate = result.Coordinate };
                    eventHub.Publish(new ShowRidePlanningAdhocDrawerMessage(result.Coordinate, adhocLocation));
                }
            }

            await navigationService.GoBack();
        }));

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

        private string noResultsText;

        public string NoResultsText
        {
            get { return noResultsText; }
            set
            {
                if (String.Equals(noResultsText, value, StringComparison.Ordinal))
                {
                    return;
                }

                noResultsText = value;
                RaisePropertyChanged(nameof(NoResultsText));
            }
        }

        private IEnumerable<SearchResult> searchResults;

        public IEnumerable<SearchResult> SearchResults
        {
            get => searchResults;
            set
            {
                // For List or ObservableCollection values this is reference equality, so a fresh
                // empty collection still counts as a change and refreshes NoResultsText.
                if (Equals(SearchResults, value))
                {
                    return;
                }

                searchResults = value;
                OnSearchResultChanged();
                RaisePropertyChanged(nameof(SearchResults));
            }
        }

        protected virtual void OnSearchResultChanged()
        {
            // Example: a SearchText of null or "" gives the help text, while "  " or "trail" with
            // no hits gives the no-results text, because whitespace is not empty here.
            NoResultsText = string.IsNullOrEmpty(SearchText) ? StringResources.SearchHelpText : StringResources.NoSearchResults;
        }

        private async Task HandleSearch(string query)
        {
            // Cancelling the previous source completes the earlier caller's wait early. The
            // earlier HandleSearchTask runs on but drops its results.
            searchCancellationTokenSource.Cancel();
            searchCancellationTokenSource.Dispose();
            // The new source must be in the field before HandleSearchTask starts, because that
            // method reads the token from the field before its first await.
            searchCancellationTokenSource = new CancellationTokenSource();

            var cancelledSource = new TaskCompletionSource<Task>();
            // When the next HandleSearch call cancels this newer source, cancelledSource fails,
            // and that lets the WhenAny below finish.
            searchCancellationTokenSource.Token.Register(() => cancelledSource.TrySetCanceled());

            var t = HandleSearchTask(query);
            await Task.WhenAny(t, cancelledSource.Task);
        }

        private async Task HandleSearchTask(string query)
        {
            var token = searchCancellationTokenSource.Token;
            try
            {
                var searchResults = Enumerable.Empty<SearchResult>();

                // Blank or whitespace text skips the service and falls through with an empty
                // sequence, which clears the list.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    // If we're planning a ride, then search near the last waypoint
                    if (ridePlanningService.IsInRidePlanningMode)
                    {
                        var waypoints = ridePlanningService.InProgressPlannedRide?.FeatureCollection?.Waypoints;
                        // This searches near the coordinate of the last waypoint of the
                        // in-progress ride, and passes default(GeoCoordinate) when there is no
                        // ride or no waypoints. The last waypoint's geometry is cast to
                        // PlannedRidePointGeometry, so any other geometry type throws and ends in
                        // the catch block.
                        searchResults = ridePlanningService.InProgressPlannedRide != null &&
                            waypoints != null &&
                            waypoints.Any()
                                ? await searchService.Search(query, ((PlannedRidePointGeometry)waypoints.Last().Geometry).Coordinate)
                                : await searchService.Search(query, default(GeoCoordinate));
                    }
                    else
                    {
                        // Outside ride planning, the device's current location is the centre of
                        // the search.
                        searchResults = await searchService.Search(query, locationService.GetCurrentLocation());
                    }
                }

                // A newer search replaced the token while this one was awaiting; writing these
                // results would overwrite the newer ones, so they are dropped.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                SearchResults = searchResults;
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Unable to get search results -- SearchPageModel.HandleSearch");
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // On an error the list is emptied, unless a newer search has already taken over.
                SearchResults = new ObservableCollection<SearchResult>(new List<SearchResult>());
            }
        }

        private void CloseAnyOpenTrailSystemDrawers()
        {
            eventHub.Publish(new NavigateToMapItemDetailMessage(new NoTopDrawerViewModel(), false));
        }
    }
}
