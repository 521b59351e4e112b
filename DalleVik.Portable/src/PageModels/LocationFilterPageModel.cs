/*
 * Drives a modal page that edits a location filter from two inputs: a radius slider and a choice
 * between the device's current location and another place the user picks. OnNavigatingTo seeds
 * that state from an incoming LocationFilter. DifferentLocationCommand opens
 * ChooseLocationPageModel with the last search text, the last results and a map center, and
 * OnNavigatingBackTo takes the chosen place back. DoneCommand builds a LocationFilter from the
 * current state and pops the modal with it. RemoveLocationFilterCommand pops with a disabled
 * filter instead, and CancelCommand goes back with null. All distances are held in meters; only
 * the slider bounds and labels depend on User.StaticUseMetricUnits.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.Services;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    using LocationFilter = DalleVik.Portable.Models.Community.Filters.LocationFilter;

    public class LocationFilterPageModel : PageModelBase
    {
        /// <summary>
        /// Slider bounds in meters. The metric pair is used when User.StaticUseMetricUnits is true
        /// and the imperial pair otherwise, so the end labels read as round numbers in the user's
        /// unit.
        /// </summary>
        const double MinMetricDistanceInMeters = 25000; // 25 km or 15.5 miles
        const double MaxMetricDistanceInMeters = 1000000; // 1000 km or 621.4 miles

        const double MinImperialDistanceInMeters = 40233.6; // 25 miles or 40.2336 km
        const double MaxImperialDistanceInMeters = 1609344; // 1000 miles or 1609.344 km

        private ILocationService locationService;
        private INavigationService navigationService;
        /// <summary>
        /// Radius in meters, stored as an int. The SliderValue setter rounds to the nearest whole
        /// meter, so 40233.6 is stored as 40234.
        /// </summary>
        int sliderValue;
        /// <summary>
        /// Starts true, so a page opened without a filter defaults to the current location.
        /// </summary>
        private bool isCurrentLocationSelected = true;
        private bool isOtherLocationSelected;
        private string otherSelectedLocationName;
        private GeoCoordinate otherSelectedLocation;
        private string searchText = string.Empty;
        private List<SearchResult> searchResults = new List<SearchResult>();

        public LocationFilterPageModel(ILocationService locationService, INavigationService navigationService)
        {
            this.locationService = locationService;
            this.navigationService = navigationService;
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is LocationFilter filter)
            {
                // With no radius in the incoming filter, the slider starts at the minimum for the
                // active unit system, for example 40233.6 m when imperial units are in use.
                SliderValue = filter.RadiusInMeters ?? SliderMinDistance;
                IsCurrentLocationSelected = filter.UseCurrentLocation;

                // When the filter uses the current location, the other-location fields keep
                // whatever values they already hold.
                if (!IsCurrentLocationSelected)
                {
                    OtherSelectedLocation = filter.Location;
                    OtherSelectedLocationName = filter.LocationName;
                    IsOtherLocationSelected = true;
                }
            }

            return base.OnNavigatingTo(parameter);
        }

        public override Task OnNavigatingBackTo(object parameter)
        {
            // Only a result with a non-blank selected name switches to the other location. Any
            // other return leaves the selection as it was. The search text and results are kept so
            // the next DifferentLocationCommand reopens the chooser with them.
            if (parameter is SearchV2EventArgs args)
            {
                if (!string.IsNullOrWhiteSpace(args.SelectedSearchItemName))
                {
                    OtherSelectedLocation = args.SelectedSearchItemCoordinate;
                    OtherSelectedLocationName = args.SelectedSearchItemName;
                    IsOtherLocationSelected = true;
                    IsCurrentLocationSelected = false;

                    SearchText = args.SearchText;
                    SearchResults = args.SearchResults;
                }
            }

            return base.OnNavigatingBackTo(parameter);
        }

        #region Bindable Properties
        /// <summary>
        /// Converts the meter value to miles or kilometers with no decimals, then passes that
        /// number and the long unit name as the two format arguments of the localized label.
        /// </summary>
        public string WithinLabelText
        {
            get
            {
                var stringToFormat = StringResources.ExploreFilterLocationSliderLabelText;
                var formattedUnitString = UserUnitsConverter.Number(SliderValue, UserUnits.MilesKilometers, "F0");
                return string.Format(stringToFormat, formattedUnitString, MilesOrKilometersText);
            }
        }

        public double SliderValue
        {
            get { return sliderValue; }
            set
            {
                // The comparison is against the stored int. The new value is rounded before it is
                // stored, and WithinLabelText is raised too because that label is derived from the
                // radius.
                if (SliderValue == value)
                {
                    return;
                }

                sliderValue = Convert.ToInt32(value);
                RaisePropertyChanged(() => WithinLabelText);
                RaisePropertyChanged(() => SliderValue);
            }
        }

        /// <summary>
        /// The bounds switch with the unit setting, so the same slider covers 25–1000 km in metric
        /// or 25–1000 miles in imperial.
        /// </summary>
        public double SliderMinDistance
        {
            get { return User.StaticUseMetricUnits ? MinMetricDistanceInMeters : MinImperialDistanceInMeters; }
        }

        public double SliderMaxDistance
        {
            get { return User.StaticUseMetricUnits ? MaxMetricDistanceInMeters : MaxImperialDistanceInMeters; }
        }

        public string SliderMinDistanceLabelText
        {
            get { return UserUnitsConverter.NumberAndUnits(SliderMinDistance, UserUnits.MilesKilometers, "F0"); }
        }

        public string SliderMaxDistanceLabelText
        {
            get { return UserUnitsConverter.NumberAndUnits(SliderMaxDistance, UserUnits.MilesKilometers, "F0"); }
        }

        public bool IsCurrentLocationSelected
        {
            get { return isCurrentLocationSelected; }
            set
            {
                if (isCurrentLocationSelected == value)
                    return;
                isCurrentLocationSelected = value;
                RaisePropertyChanged(() => IsCurrentLocationSelected);
            }
        }

        public bool IsOtherLocationSelected
        {
            get { return isOtherLocationSelected; }
            set
            {
                if (isOtherLocationSelected == value)
                    return;
                isOtherLocationSelected = value;
                RaisePropertyChanged(() => IsOtherLocationSelected);
            }
        }

        public string OtherSelectedLocationName
        {
            get { return otherSelectedLocationName; }
            set
            {
                if (string.Equals(otherSelectedLocationName, value, StringComparison.Ordinal))
                    return;
                otherSelectedLocationName = value;
                // ShowOtherLocationRow is computed from the name, so it must be re-raised whenever
                // the name changes.
                RaisePropertyChanged(() => ShowOtherLocationRow);
                RaisePropertyChanged(() => OtherSelectedLocationName);
            }
        }

        public GeoCoordinate OtherSelectedLocation
        {
            get { return otherSelectedLocation; }
            set
            {
                if (Equals(otherSelectedLocation, value))
                    return;
                otherSelectedLocation = value;
                RaisePropertyChanged(() => OtherSelectedLocation);
            }
        }
        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;
                searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }
        public List<SearchResult> SearchResults
        {
            get { return searchResults; }
            set
            {
                if (Equals(searchResults, value))
                    return;
                searchResults = value;
                RaisePropertyChanged(() => SearchResults);
            }
        }

        /// <summary>
        /// The row is shown only when a non-empty name is set, either restored from the incoming
        /// filter or picked in the chooser.
        /// </summary>
        public bool ShowOtherLocationRow => !string.IsNullOrEmpty(OtherSelectedLocationName);

        /// <summary>
        /// The caller receives a filter with IsEnabled false, which is how removal is told apart
        /// from Cancel, where no filter is returned. Each get creates a new command.
        /// </summary>
        public CommandEx RemoveLocationFilterCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    var resultFilter = new LocationFilter() { IsEnabled = false };
                    await navigationService.PopModal(resultFilter);
                });
            }
        }

        /// <summary>
        /// Together with OtherLocationSelectedCommand, this keeps the two selection flags opposite
        /// to each other.
        /// </summary>
        public CommandEx CurrentLocationSelectedCommand
        {
            get
            {
                return new CommandEx(() =>
                {
                    IsCurrentLocationSelected = true;
                    IsOtherLocationSelected = false;
                });
            }
        }

        public CommandEx OtherLocationSelectedCommand
        {
            get
            {
                return new CommandEx(() =>
                {
                    IsOtherLocationSelected = true;
                    IsCurrentLocationSelected = false;
                });
            }
        }

        public CommandEx DifferentLocationCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    // The chooser's map centers on the chosen place if one is selected, otherwise
                    // on the location service's current position.
                    ILatLon initialLocation = null;

                    if (IsOtherLocationSelected)
                    {
                        initialLocation = OtherSelectedLocation;
                    }
                    else
                    {
                        initialLocation = locationService.GetCurrentLocation();
                    }

                    var searchArgs = new SearchV2EventArgs()
                    {
                        SearchText = SearchText,
                        SearchResults = SearchResults,
                        CurrentMapCenter = initialLocation
                    };

                    // The place picked there comes back through OnNavigatingBackTo as
                    // SearchV2EventArgs.
                    await navigationService.NavigateToModal<ChooseLocationPageModel>(searchArgs);
                });
            }
        }

        public CommandEx DoneCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    // The filter is built before the modal is popped. The analytics event,
                    // carrying the filter's query string, is tagged only after the pop completes.
                    var filter = CreateFilterObject();
                    await navigationService.PopModal(filter);

                    App.Localytics.TagEvent(AnalyticsEventTags.CommunityExplorePage.LocationFilterAdded,
                                            new Dictionary<string, string> { { "filter value", filter.GetQueryString().ToString() } });
                });
            }
        }

        public CommandEx CancelCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    // Goes back with a null parameter, so the caller receives no filter and its
                    // existing filter is left as it was.
                    await navigationService.GoBack(null, false);
                });
            }
        }

        string MilesOrKilometersText
        {
            get
            {
                return User.StaticUseMetricUnits
                    ? StringResources.UnitsKilometersLong
                    : StringResources.UnitsMilesLong;
            }
        }
        #endregion

        /// <summary>
        /// The radius always comes from the slider and results are always sorted by distance. For
        /// another place, the chosen coordinate and its name are copied. For the current location,
        /// the position is read now and wrapped in a new GeoCoordinate, and no name is set.
        /// </summary>
        LocationFilter CreateFilterObject()
        {
            var resultFilter = new LocationFilter()
            {
                RadiusInMeters = SliderValue,
                SortingOptions = CommunityItemsSortingEnum.Distance
            };

            if (IsOtherLocationSelected)
            {
                resultFilter.UseCurrentLocation = false;
                resultFilter.Location = OtherSelectedLocation;
                resultFilter.LocationName = OtherSelectedLocationName;
            }
            else
            {
                var location = new GeoCoordinate(locationService.GetCurrentLocation());
                resultFilter.UseCurrentLocation = true;
                resultFilter.Location = location;
            }
            return resultFilter;
        }
    }
}
