/*
 * Turns search requests from the UI into calls on the search service client and shapes the replies
 * into SearchResult objects. Filter types, vehicle classes and dealer product lines are derived
 * from feature flags, sign-in state, the current ride type and the app SKU, and callers pass them
 * into SearchResults or SearchSuggest. A suggestion keeps its session id and raw properties in
 * Entity. RetrieveModelBySearchType later uses them either to fetch the full record through
 * SearchRetrieve or to reload it from a local repository. GetSearchSuggestionItems builds the
 * groups shown before any text is typed, starting with recent searches.
 */
using System.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.Search;
using DalleVik.Portable.Models.Search;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.RecentSearches;
using DalleVik.Portable.Storage;
using SearchResultModel = DalleVik.Portable.Models.Search.SearchResponse;
using DalleVik.Portable.Storage.V2;
using IPlannedRideRepository = DalleVik.Portable.Storage.V2.IPlannedRideRepository;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.Models.V2;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable
{
    public class SearchService : ISearchService
    {
        private readonly IFeatureService featureService;
        /// <summary>
        /// Read only by GetSearchSuggestionItems, to fill the recent searches group.
        /// </summary>
        private readonly IRecentSearchService recentSearchService;
        private readonly ISearchServiceClient searchServiceClient;
        /// <summary>
        /// The planned ride, ride recording, collection, geofence and dealer repositories are read
        /// only in RetrieveModelBySearchType, where a chosen result is reloaded by its key.
        /// </summary>
        private readonly IPlannedRideRepository plannedRideRepository;
        private readonly IRideRecordingRepository rideRecordingRepository;
        private readonly ICollectionRepository collectionRepository;
        private readonly IRepository<Geofence> geofenceRepository;
        private readonly IRepository<Dealer> dealerRepository;
        private readonly IAuthenticationService authenticationService;
        private readonly IRideTypeService rideTypeService;

        /// <summary>
        /// Exposes GetById on the concrete type; the cast requires the injected
        /// IRepository&lt;Dealer&gt; to be a DealerRepository, otherwise reading this property
        /// throws InvalidCastException.
        /// </summary>
        protected DealerRepository DealerRepository => (DealerRepository)dealerRepository;

        public SearchService(IFeatureService featureService,
                             IRecentSearchService recentSearchService,
                             ISearchServiceClient searchServiceClient,
                             IPlannedRideRepository plannedRideRepository,
                             IRideRecordingRepository rideRecordingRepository,
                             ICollectionRepository collectionRepository,
                             IRepository<Geofence> geofenceRepository,
                             IRepository<Dealer> dealerRepository,
                             IAuthenticationService authenticationService,
                             IRideTypeService rideTypeService)
        {
            this.featureService = featureService;
            this.recentSearchService = recentSearchService;
            this.searchServiceClient = searchServiceClient;
            this.plannedRideRepository = plannedRideRepository;
            this.rideRecordingRepository = rideRecordingRepository;
            this.collectionRepository = collectionRepository;
            this.geofenceRepository = geofenceRepository;
            this.dealerRepository = dealerRepository;
            this.authenticationService = authenticationService;
            this.rideTypeService = rideTypeService;
        }

        /// <summary>
        /// Converts each DTO from the experience lookup and, when coordinates are given, fills
        /// DistanceFromMe. The Select is lazy, so conversion and distance math run again every time
        /// the returned sequence is enumerated.
        /// </summary>
        public async Task<IEnumerable<SearchResult>> Search(string query, ILatLon coordinates = null)
        {
            var data = await searchServiceClient.GetSearchResultsFromServices(query, coordinates);
            return data.Select(
                            dto =>
                            {
                                var result = dto.ConvertToSearchResult();
                                // Without coordinates DistanceFromMe keeps whatever
                                // ConvertToSearchResult gave it.
                                if (coordinates != null)
                                {
                                    // Coordinates equal to default(GeoCoordinate) count as no
                                    // position and give a null distance instead of one measured
                                    // from them.
                                    result.DistanceFromMe = coordinates.Equals(default(GeoCoordinate))
                                                          ? (Distance?)null
                                                          : coordinates.DistanceTo(result.Coordinate);
                                }

                                return result;
                            });
        }

        /// <summary>
        /// Builds the type names the server filters on. Example: signed in, not planning, every
        /// flag off gives geography, dealer, poi, waypoint, collection, plannedRide, trackedRide;
        /// signed out in planning mode gives only geography, dealer, poi. Opt-in types always come
        /// before authenticated ones because authGroup is appended last.
        /// </summary>
        public async Task<List<string>> GetSearchFilterTypes(bool isRidePlanningMode)
        {
            //All Users
            var filterGroup = new List<string>() { "geography", "dealer", "poi" };

            //Auth Users
            var authGroup = new List<string>() { "waypoint" };

            // Ride planning mode leaves waypoint as the only authenticated type.
            if (!isRidePlanningMode)
            {
                authGroup.AddRange(new List<string>() { "collection", "plannedRide", "trackedRide" });
            }

            // Add opt-in filter types
            if (featureService.IsTrailSystemEnabled())
            {
                filterGroup.Add("trailSystem");
            }

            if (featureService.IsSponsorPOIEnabled())
            {
                filterGroup.Add("sponsor");
            }

            if (featureService.IsPublicWaypointsEnabled())
            {
                filterGroup.Add("publicWaypoint");
            }

            //Authenticated Users
            if (authenticationService.IsUserAuthenticated)
            {
                // area needs both its feature flag and non-planning mode, and lands after the
                // other authenticated types.
                if (featureService.IsAreaEnabled() && !isRidePlanningMode)
                {
                    authGroup.Add("area");
                }

                // For signed-out users authGroup is dropped, so none of its types are requested.
                filterGroup.AddRange(authGroup);
            }

            // No asynchronous work happens; the list is wrapped in a completed task to fit the
            // async signature.
            return await Task.FromResult(filterGroup);
        }

        /// <summary>
        /// Chooses the vehicle class filter from the ride type currently set on rideTypeService;
        /// any ride type other than ORV and MAR yields null.
        /// </summary>
        public List<string> GetVehicleClasses()
        {
            List<string> vehicleClasses = null;

            if (rideTypeService.CurrentRideType == AppSku.ORV)
            {
                // ATV is sent as the enum member's name, while Snow below is sent as whatever
                // GetEnumMemberValue returns for it.
                vehicleClasses = new List<string> { VehicleType.ATV.ToString() };
            }
            else if (rideTypeService.CurrentRideType == AppSku.MAR)
            {
                vehicleClasses = new List<string> { EnumExtensions.GetEnumMemberValue(VehicleType.Snow) };
            }

            return vehicleClasses;
        }

        /// <summary>
        /// Unlike GetVehicleClasses this reads the build-wide AppConfig.AppSku and never returns
        /// null: IND and SLG each get one line, every other SKU gets the five-entry list.
        /// </summary>
        public List<string> GetDealerProductLines()
        {
            List<string> dealerLines = null;

            if (AppConfig.AppSku == AppSku.IND)
            {
                dealerLines = new List<string> { VehicleType.IND.ToString() };
            }
            else if (AppConfig.AppSku == AppSku.SLG)
            {
                dealerLines = new List<string> { VehicleType.SLG.ToString() };
            }
            else
            {
                dealerLines = new List<string> { VehicleType.ATV.ToString(),
                                                 VehicleType.RGR.ToString(),
                                                 VehicleType.RZR.ToString(),
                                                 VehicleType.GEN.ToString(),
                                                 EnumExtensions.GetEnumMemberValue(VehicleType.Snow) };
            }

            return dealerLines;
        }

        /// <summary>
        /// Runs a full search and returns one SearchResult per returned feature, carrying only Name
        /// and Type. Any exception while building the request, calling the client or reading the
        /// reply is caught, and whatever was collected before it is returned, so the caller sees an
        /// empty or partial list instead of an error.
        /// </summary>
        public async Task<IEnumerable<SearchResult>> SearchResults(string searchText,
                                                                   List<string> types,
                                                                   bool isUserAuthenticated,
                                                                   int limit = 0,
                                                                   List<string> dealerLines = null,
                                                                   List<string> vehicleClasses = null,
                                                                   bool includeNearby = false,
                                                                   ILatLon proximity = null,
                                                                   ILatLon maxLoc = null,
                                                                   ILatLon minLoc = null)
        {
            List<SearchResult> results = new List<SearchResult>();
            // Typed as object because one of two DTO types is sent, and GetSearchResultItems
            // accepts either.
            object searchOptions = null;

            try
            {
                LatLonDto proximityLatLon = null;

                if (proximity != null)
                {
                    proximityLatLon = new LatLonDto() { Lat = proximity.Latitude, Lon = proximity.Longitude };
                }

                // A bounding box is sent only when includeNearby is set and both corners are
                // present; if either corner is missing the request falls back to SearchOptionsDto
                // with includeNearby forced to false.
                if (includeNearby && maxLoc != null && minLoc != null)
                {
                    var maxLocation = new LatLonDto() { Lat = maxLoc.Latitude, Lon = maxLoc.Longitude };
                    var minLocation = new LatLonDto() { Lat = minLoc.Latitude, Lon = minLoc.Longitude };
                    var boundingBox = new BoundingBoxDto() { Maxloc = maxLocation, Minloc = minLocation };

                    searchOptions = new SearchDto(searchText,
                                                types,
                                                limit,
                                                dealerLines,
                                                vehicleClasses,
                                                includeNearby,
                                                proximityLatLon,
                                                boundingBox);
                }
                else
                {
                    searchOptions = new SearchOptionsDto(searchText,
                                                        types,
                                                        limit,
                                                        dealerLines,
                                                        vehicleClasses,
                                                        false,
                                                        proximityLatLon);
                }

                var searchResultData = await searchServiceClient.GetSearchResultItems(searchOptions, isUserAuthenticated);

                // A null reply gives the empty list.
                if (searchResultData == null)
                {
                    return results;
                }

                var sessionId = searchResultData.SessionId;

                // Only Name and Type are copied; the session id read above and the feature
                // properties are not put on the result.
                foreach (var fearure in searchResultData.Results.Features)
                {
                    var transformedSearchResult = new SearchResult
                    {
                        Name = fearure.Properties.Name,
                        Type = fearure.Properties.SearchType
                    };
                    results.Add(transformedSearchResult);
                }
            }
            catch (Exception e)
            {
            }

            return results;
        }

        /// <summary>
        /// Fetches the full record for one suggestion id within the session that produced it.
        /// Entity holds the first feature's properties; the result is null when the client returns
        /// null or anything throws.
        /// </summary>
        public async Task<SearchResult> SearchRetrieve(string sessionId, string type, string id, bool isUserAuthenticated)
        {
            SearchResult result = null;

            try
            {
                // The retrieve DTO takes an array of ids, so the single id becomes a one-element
                // array.
                var idList = new List<string>();
                idList.Add(id);
                var ids = idList.ToArray();

                var searchRetrieveOptions = new SearchRetriveDto(type, sessionId, ids);

                var searchResultData = await searchServiceClient.GetSearchRetrieveItem(searchRetrieveOptions, isUserAuthenticated);

                if (searchResultData == null)
                {
                    return result;
                }

                // Only the first feature is used; with no features, feature is null, the property
                // access throws, and the catch below leaves the result null.
                var feature = searchResultData.Results.Features.FirstOrDefault();

                result = new SearchResult
                {
                    Name = feature.Properties.Name,
                    Type = feature.Properties.SearchType,
                    Entity = feature.Properties
                };

                return result;
            }
            catch (Exception e)
            {
            }

            return result;
        }

        /// <summary>
        /// Requests typeahead suggestions. Each result keeps the response SessionId and the raw
        /// feature properties in Entity, which RetrieveModelBySearchType needs to retrieve the full
        /// record later. A null response or null Results gives an empty list, and any exception
        /// yields what was collected before it.
        /// </summary>
        public async Task<IEnumerable<SearchResult>> SearchSuggest(string searchText,
                                                                   List<string> types,
                                                                   bool isUserAuthenticated,
                                                                   int limit = 0,
                                                                   List<string> dealerLines = null,
                                                                   List<string> vehicleClasses = null,
                                                                   bool includeNearby = false,
                                                                   ILatLon proximity = null)
        {
            List<SearchResult> results = new List<SearchResult>();

            try
            {
                LatLonDto proximityLatLon = null;

                if (proximity != null)
                {
                    proximityLatLon = new LatLonDto() { Lat = proximity.Latitude, Lon = proximity.Longitude };
                }

                var searchOptions = new SearchSuggestDto(searchText,
                                                        types,
                                                        limit,
                                                        dealerLines,
                                                        vehicleClasses,
                                                        includeNearby,
                                                        proximityLatLon);

                var searchSuggestResponse = await searchServiceClient.GetSearchSuggestItems(searchOptions, isUserAuthenticated);

                if (searchSuggestResponse == null || searchSuggestResponse.Results == null)
                {
                    return results;
                }

                var sessionId = searchSuggestResponse.SessionId;

                foreach (var fearure in searchSuggestResponse.Results.Features)
                {
                    var transformedSearchResult = new SearchResult
                    {
                        SessionId = sessionId,
                        Name = fearure.Properties.Name,
                        Address = fearure.Properties?.Address,
                        Type = fearure.Properties.SearchType,
                        Entity = fearure.Properties
                    };

                    // Icons comes from the typed properties' AssetsData for POI, public waypoint
                    // and sponsor features; if the cast to the matching subtype fails, Icons keeps
                    // its initial value.
                    if (fearure.Properties.SearchType == SearchTypeEnum.Poi)
                    {
                        var poiResult = fearure.Properties as PoiSearch;

                        if (poiResult != null)
                        {
                            transformedSearchResult.Icons = poiResult.AssetsData;
                        }
                    }
                    else if (fearure.Properties.SearchType == SearchTypeEnum.PublicWaypoint)
                    {
                        var publicWaypointResult = fearure.Properties as PublicWaypointSearch;

                        if (publicWaypointResult != null)
                        {
                            transformedSearchResult.Icons = publicWaypointResult.AssetsData;
                        }
                    }
                    else if (fearure.Properties.SearchType == SearchTypeEnum.Sponsor)
                    {
                        var sponsorResult = fearure.Properties as SponsorSearch;

                        if (sponsorResult != null)
                        {
                            transformedSearchResult.Icons = sponsorResult.AssetsData;
                        }
                    }
                    else
                    {
                        // Every other type gets a pair of its search type with an empty string
                        // value.
                        transformedSearchResult.Icons = new KeyValuePair<SearchTypeEnum, string>(fearure.Properties.SearchType, string.Empty);
                    }

                    results.Add(transformedSearchResult);
                }
            }
            catch (Exception e)
            {

            }

            return results;
        }

        /// <summary>
        /// Resolves a selected result into the model the app opens. Geography and suggested POIs
        /// are fetched with SearchRetrieve. Sponsor, trail system, public waypoint and waypoint
        /// entities are returned as they are. Dealer, area, planned ride, tracked ride and
        /// collection results are reloaded from local storage by key. An unmatched type, an empty
        /// retrieve or a missing record gives null.
        /// </summary>
        public async Task<ModelBase> RetrieveModelBySearchType(SearchResult searchResult, bool isAuthenticated)
        {
            var sessionId = searchResult.SessionId;
            // The lowercased enum name is the type string for the retrieve call, e.g.
            // SearchTypeEnum.Geography becomes "geography" and Poi becomes "poi".
            var type = searchResult.Type.ToString().ToLower();

            // Trasform Geo to POI
            if (searchResult.Type == SearchTypeEnum.Geography)
            {
                // The suggestion id comes from the GeographySearch that SearchSuggest stored in
                // Entity.
                var geoSearch = searchResult.Entity as GeographySearch;
                var poi = await SearchRetrieve(sessionId, type, geoSearch.SearchSuggest.Id, isAuthenticated);
                if (poi == null || poi.Entity == null)
                {
                    return null;
                }
                // A retrieved entity that is not a PointOfInterest comes back as null from the as
                // cast.
                return poi.Entity as PointOfInterest;
            }

            if (searchResult.Type == SearchTypeEnum.Poi)
            {
                var poiSearch = searchResult.Entity as PoiSearch;
                SearchResult poi;
                // The presence of SearchSuggest tells a suggestion, which needs a server retrieve,
                // apart from a result that already holds the full POI.
                if (poiSearch.SearchSuggest != null)
                {
                    // This is a "suggetion" so get the full POI result from server.
                    poi = await SearchRetrieve(sessionId, type, poiSearch.SearchSuggest.Id, isAuthenticated);
                }
                else
                {
                // This is a "retribe" so just use the POI.
                    poi = searchResult;
                }

                if (poi == null || poi.Entity == null)
                {
                    return null;
                }

                var poiResult = poi.Entity as PointOfInterest;

                // A Generic POI takes a more specific POIType from its icon asset value when the
                // entity is also a PoiSearch and that value parses, ignoring letter case, as a
                // POIType name; otherwise it stays Generic.
                if (poiResult.POIType == POIType.Generic)
                {
                    var poiSearchResult = poi.Entity as PoiSearch;

                    if (poiSearchResult != null)
                    {
                        POIType assetParseResult;

                        if (Enum.TryParse(poiSearchResult.AssetsData.Value, true, out assetParseResult))
                        {
                            poiResult.POIType = assetParseResult;
                        }
                    }
                }

                return poiResult;
            }

            if (searchResult.Type == SearchTypeEnum.Sponsor)
            {
                return searchResult.Entity as Sponsor;
            }

            if (searchResult.Type == SearchTypeEnum.Dealer)
            {
                var dealerSearch = searchResult.Entity as Dealer;
                // Looked up by the entity's Id through the concrete DealerRepository, so the
                // stored dealer is returned, not the search payload.
                var dealer = await DealerRepository.GetById(dealerSearch.Id);

                return dealer == null ? null : dealer;
            }

            // --- User Content ---
            if (searchResult.Type == SearchTypeEnum.TrailSystem)
            {
                return searchResult.Entity as TrailSystem;
            }

            if (searchResult.Type == SearchTypeEnum.PublicWaypoint)
            {
                return searchResult.Entity as PublicWaypoint;
            }

            if (searchResult.Type == SearchTypeEnum.Area)
            {
                var geofence = searchResult.Entity as Geofence;
                // Areas, planned rides, tracked rides and collections are reloaded by GuidKey,
                // giving the stored copy instead of the search payload.
                var geo = await geofenceRepository.Get(geofence.GuidKey);

                return geo == null ? null : geo;
            }

            if (searchResult.Type == SearchTypeEnum.PlannedRide)
            {
                var savedRoute = searchResult.Entity as PlannedRide;
                var pr = await plannedRideRepository.Get(savedRoute.GuidKey);

                return pr == null ? null : pr;
            }

            if (searchResult.Type == SearchTypeEnum.TrackedRide)
            {
                var tracked = searchResult.Entity as RideRecording;
                var rr = await rideRecordingRepository.Get(tracked.GuidKey);

                return rr == null ? null : rr;
            }

            if (searchResult.Type == SearchTypeEnum.Collection)
            {
                var savedCollection = searchResult.Entity as Collection;
                var sc = await collectionRepository.Get(savedCollection.GuidKey);

                return sc == null ? null : sc;
            }

            if (searchResult.Type == SearchTypeEnum.Waypoint)
            {
                return searchResult.Entity as Waypoint;
            }

            return null;
        }

        /// <summary>
        /// Builds the groups shown before the user types: recent searches when any exist, then
        /// three nearby POI shortcuts, then five user content shortcuts, in that order.
        /// </summary>
        public async Task<List<SearchGroup>> GetSearchSuggestionItems()
        {
            var searchSuggestionGroupList = new List<SearchGroup>();

            // ---------------- Rencent Searches Area ----------------
            var rencentSearches = await recentSearchService.FindRecentSearches(string.Empty, 3);
            // The recent group is added whenever entries came back, even if none are Atomic or
            // SearchSuggestion and the group ends up empty.
            if (rencentSearches.Count > 0)
            {
                var searches = new List<SearchResult>();
                foreach (var recentSearch in rencentSearches)
                {
                    // For rencent search text
                    if (recentSearch.RecentSearchType == RecentSearchType.Atomic)
                    {
                        // Atomic entries hold only the typed text, so they become a name-only
                        // result with the clock icon.
                        searches.Add(new SearchResult
                        {
                            Name = recentSearch.Query,
                            ImageIconSource = "IconClock.png"
                        });
                    }
                    // For rencent search object
                    else if (recentSearch.RecentSearchType == RecentSearchType.SearchSuggestion)
                    {
                        // A stored suggestion keeps its own fields but gets the clock icon in
                        // place of its ImageIconSource.
                        SearchResult transformedSearchResult = recentSearch.RecentSearchItem;
                        transformedSearchResult.ImageIconSource = "IconClock.png";
                        searches.Add(transformedSearchResult);
                    }
                }
                searchSuggestionGroupList.Add(new SearchGroup(StringResources.SearchGroupRecentText, searches));
            }

            // ---------------- Nearby Area ----------------
            var nearbyResultType = new List<SearchResult>
            {
                new SearchResult
                {
                    // These shortcuts carry only a name, icon and type, and all three use the Poi
                    // type.
                    Name = StringResources.PoiFoodText,
                    ImageIconSource = "PoiFood.png",
                    Type = SearchTypeEnum.Poi
                },
                new SearchResult
                {
                    Name = StringResources.PoiGasText,
                    ImageIconSource = "PoiGas.png",
                    Type = SearchTypeEnum.Poi
                },
                new SearchResult
                {
                    Name = StringResources.PoiLodgingText,
                    ImageIconSource = "PoiLodging.png",
                    Type = SearchTypeEnum.Poi
                }
            };

            searchSuggestionGroupList.Add(new SearchGroup(StringResources.SearchGroupNearbyText, nearbyResultType));

            // ---------------- User Content Area ----------------
            var userContentResultType = new List<SearchResult>
            {
                new SearchResult
                {
                    // The saved places entry below uses the PublicWaypoint type.
                    Name = StringResources.TrackedRidesText,
                    Type = SearchTypeEnum.TrackedRide,
                    ImageIconSource = "IconTabsRides.png"
                },
                new SearchResult
                {
                    Name = StringResources.RoutesText,
                    Type = SearchTypeEnum.PlannedRide,
                    ImageIconSource = "IconTabsRoutes.png"
                },
                new SearchResult
                {
                    Name = StringResources.SavedPlacesText,
                    Type = SearchTypeEnum.PublicWaypoint,
                    ImageIconSource = "IconTabsPlaces.png"
                },
                new SearchResult
                {
                    Name = StringResources.AreasTabTitle,
                    Type = SearchTypeEnum.Area,
                    ImageIconSource = "IconTabsAreas.png"
                },
                new SearchResult
                {
                    Name = StringResources.CollectionsText,
                    Type = SearchTypeEnum.Collection,
                    ImageIconSource = "IconTabsCollections.png"
                }
            };

            searchSuggestionGroupList.Add(new SearchGroup(StringResources.SearchGroupUserContentText, userContentResultType));

            return searchSuggestionGroupList;
        }
    }
}
