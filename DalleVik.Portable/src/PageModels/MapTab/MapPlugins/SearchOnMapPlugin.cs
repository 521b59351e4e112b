/*
 * Centres the map on search results and answers trail-system lookups from the map. Initialize
 * subscribes to SearchResultMessage on the UI thread and attaches to the service's
 * OnTrailSystemRequested event. CleanUp removes both.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins {
    public class SearchOnMapPlugin : MapPlugin, IEnableLogger
    {
        private readonly IEventHub eventHub;
        private readonly ITrailSystemService trailSystemService;

        private object searchResultMessageToken;

        public SearchOnMapPlugin(IEventHub eventHub, ITrailSystemService trailSystemService)
        {
            this.eventHub = eventHub;
            this.trailSystemService = trailSystemService;
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            searchResultMessageToken = eventHub.SubscribeOnUiThread<SearchResultMessage>((message) =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }
                
                // Runs only while messages are enabled. Otherwise the result is ignored.
                ZoomToSearchResult(message.Search);
            });

            trailSystemService.OnTrailSystemRequested += TrailSystemService_OnTrailSystemRequested;
        }


        public override void CleanUp()
        {
            eventHub.Unsubscribe<SearchResultMessage>(searchResultMessageToken);
            trailSystemService.OnTrailSystemRequested -= TrailSystemService_OnTrailSystemRequested;
        }

        /// <summary>
        /// Answers the request by filling the event args in place. The result is null when Mapbox
        /// has no lookup function or the lookup returns something other than a PointFeature.
        /// </summary>
        private void TrailSystemService_OnTrailSystemRequested(object sender, TrailSystemEventArgs eventArgs)
        {
            eventArgs.TrailSystemFeature = Mapbox.GetTrailSystemByCoordinateFunc?.Invoke(eventArgs.SearchCoordinate) as PointFeature;
        }

        private void ZoomToSearchResult(SearchResult search)
        {
            // A result with an invalid coordinate leaves the camera unchanged. A valid one is
            // centred at zoom 12.
            if (search.Coordinate.IsValid())
            {
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(search.Coordinate, 12f, 0f, 0f);
            }
        }
    }
}
