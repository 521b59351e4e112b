/*
 * Searches dealers by name and lists the matches ordered by distance. OnNavigatedTo loads nearby
 * dealers and records whether the user's location is set. SearchCommand then filters
 * dealerService.AllDealers, putting names that start with the search text ahead of names that only
 * contain it. Each group is sorted by distance to the user when location is enabled, and otherwise
 * by distance to the map camera's center. Picking a dealer through SelectedDealer runs
 * ShowDealerCommand, which selects the dealer on the map and closes the modal.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class DealersSearchPageModel : PageModelBase, IEnableLogger
    {
        private readonly IDealerService dealerService;
        private readonly ILocationService locationService;
        private readonly IUserDialogs dialogService;
        private readonly IEventHub eventHub;
        private readonly MapPageModel mapPageModel;
        private readonly IMainMapController mapController;

        public DealersSearchPageModel(IDealerService dealerService,
                                      ILocationService locationService,
                                      IUserDialogs dialogService,
                                      IEventHub eventHub,
                                      MapPageModel mapPageModel,
                                      IMainMapController mapController)
        {
            this.dealerService = dealerService;
            this.locationService = locationService;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.mapPageModel = mapPageModel;
            this.mapController = mapController;
        }

        string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Ordinal comparison means only a real change notifies. SearchCommand builds a new
                // CommandEx on every read, so raising its change makes bindings fetch a fresh
                // command.
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;
                searchText = value;
                this.RaisePropertyChanged("SearchCommand");
                this.RaisePropertyChanged(nameof(SearchText));
            }
        }

        ObservableCollection<Dealer> results = new ObservableCollection<Dealer>();
        public ObservableCollection<Dealer> Results
        {
            get => results;
            set
            {
                // ObservableCollection uses reference equality, so assigning any new collection
                // always notifies, even an identical one.
                if (Equals(Results, value))
                    return;
                results = value;
                this.RaisePropertyChanged(nameof(ShowSearchResults));
                this.RaisePropertyChanged(nameof(SearchCommand));
                this.RaisePropertyChanged(nameof(Results));
            }
        }

        /// <summary>
        /// Derived from Results and has no setter, so the Results setter raises its change.
        /// </summary>
        public bool ShowSearchResults => Results.Any();

        bool showNoResults;
        public bool ShowNoResults
        {
            get => showNoResults;
            set
            {
                if (showNoResults == value)
                    return;
                showNoResults = value;
                this.RaisePropertyChanged(nameof(ShowNoResults));
            }
        }

        private bool hasLocationEnabled;
        public bool HasLocationEnabled
        {
            get => hasLocationEnabled;
            set
            {
                if (hasLocationEnabled == value)
                    return;
                hasLocationEnabled = value;
                this.RaisePropertyChanged(nameof(SearchCommand));
                this.RaisePropertyChanged(nameof(HasLocationEnabled));
            }
        }

        /// <summary>
        /// The getter always returns null, so a binding that rereads it after the change
        /// notification sees no selection. A null value equals the getter's null and returns early.
        /// </summary>
        public Dealer SelectedDealer
        {
            get => null;
            set
            {
                if (Equals(SelectedDealer, value))
                    return;

                ShowDealerCommand.Execute(value);
                this.RaisePropertyChanged(nameof(SelectedDealer));
            }
        }

        /// <summary>
        /// Arguments that are not a Dealer are ignored. The dealer is selected on the map before
        /// the modal is popped.
        /// </summary>
        public CommandEx ShowDealerCommand => new CommandEx(async arg =>
        {
            if (arg is Dealer dealer)
            {
                await mapController.SelectOnMap(dealer);
                await PopModal();
            }
        });

        /// <summary>
        /// A null or empty SearchText matches every dealer, because every string contains the empty
        /// string.
        /// </summary>
        public CommandEx SearchCommand => new CommandEx(() =>
        {
            // Each dealer Name must be non-null, because ToLower on null throws. A null SearchText
            // is treated as empty.
            // Matching ignores case by lower-casing both sides with the current culture.
            var nameResults = dealerService.AllDealers.Where(d => d.Name.ToLower().Contains((SearchText ?? string.Empty).ToLower()));

            // The starts-with matches are a subset of nameResults. Both are deferred queries that
            // only run when Results is built.
            var startsWithResults = nameResults.Where(d => d.Name.ToLower().StartsWith((SearchText ?? string.Empty).ToLower()));

            if (HasLocationEnabled)
            {
                var distanceConverter = new DistanceToUserConverter(locationService);

                // Ascending order puts the nearest dealer first, using the converter's distance
                // cast to double.
                startsWithResults = startsWithResults.OrderBy(d => (double)distanceConverter.Convert(d.GeoCoordinate, typeof(double), null, CultureInfo.InvariantCulture));
                nameResults = nameResults.OrderBy(d => (double)distanceConverter.Convert(d.GeoCoordinate, typeof(double), null, CultureInfo.InvariantCulture));
            }
            else
            {
                // Without a user location, distances are measured from the point the map camera is
                // centred on.
                var location = mapPageModel.Mapbox.CurrentCamera.Center;

                startsWithResults = startsWithResults.OrderBy(d => d.GeoCoordinate.DistanceTo(location).Meters);
                nameResults = nameResults.OrderBy(d => d.GeoCoordinate.DistanceTo(location).Meters);
            }

            // Distinct keeps the first occurrence, so starts-with matches lead and their repeats
            // from nameResults are dropped. For example, with "ba", "Bay Motors" comes before
            // "Abbas Cars", even if Abbas is nearer.
            var searchResults = startsWithResults.Concat(nameResults).Distinct();

            Results = new ObservableCollection<Dealer>(searchResults);
            // ShowNoResults becomes true only after a search finds nothing, so the empty message
            // does not show before any search.
            ShowNoResults = !Results.Any(); ;
        });

        /// <summary>
        /// Resets the page to its pre-search state, and the Results setter hides the results list.
        /// </summary>
        public CommandEx CancelSearchCommand => new CommandEx(() =>
        {
            SearchText = string.Empty;
            Results = new ObservableCollection<Dealer>();
            ShowNoResults = false;
        });

        /// <summary>
        /// If GetNearbyDealers throws, IsCurrentLocationSet is skipped and HasLocationEnabled keeps
        /// its earlier value. The error is shown to the user and logged as a warning instead of
        /// being rethrown.
        /// </summary>
        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            try
            {
                await dealerService.GetNearbyDealers();
                HasLocationEnabled = await dealerService.IsCurrentLocationSet();
            }
            catch (Exception ex)
            {
                await dialogService.ShowAndLogErrorMessage(GlobalAlert.DealerServiceError.GetDisplayValue(), this);
                this.Log().Warn(ex, GlobalAlert.DealerServiceError.GetDisplayValue());
     
            }
        }
    }
}
