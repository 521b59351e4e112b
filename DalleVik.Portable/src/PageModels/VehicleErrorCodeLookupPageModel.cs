/*
 * Lets the user look up an error code for the selected garage member and shows the preferred and
 * nearby dealers alongside the result. SearchCommand sends the member's class code and the
 * upper-cased SearchText to the error-code client. It stores the answer in ErrorCodeResult and
 * HasNoResult, and HasErrorCode and ShowErrorCodeDescription are computed from those two;
 * CancelSearchCommand clears all three. On any navigation that is not in place, OnNavigatedTo
 * loads dealers either for the current location or for the map camera centre. SetNearbyDealers
 * fills NearbyDealers, PreferredDealer and PreferredDealerCellViewModel, and their setters raise
 * change events for the header texts computed from them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Cells;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class VehicleErrorCodeLookupPageModel : SelectedVehiclePageModel, IEnableLogger
    {
        private readonly IVehicleErrorCodeServiceClient errorCodeServiceClient;
        private readonly IDealerService dealerService;
        private readonly MapPageModel mapPageModel;
        private readonly IMainMapController mapController;
        private string searchText = string.Empty;
        private CommandEx searchCommand;
        private CommandEx cancelSearchCommand;
        private CommandEx showNearbyDealersCommand;
        private ILocationService locationService;
        private DeviceInformationServiceBase deviceInformationService;
        private IMessagingService messagingService;
        private VehicleErrorCode errorCodeResult;
        private bool hasNoResult;
        private ObservableCollection<Dealer> nearbyDealers;
        private Dealer preferredDealer;
        /// <summary>
        /// Starts as an empty cell model so bindings have an object before any dealer has been
        /// loaded; SetNearbyDealers replaces it.
        /// </summary>
        private DealerCellViewModel preferredDealerCellViewModel = new DealerCellViewModel();
        private bool hasLocationEnabled;

        public VehicleErrorCodeLookupPageModel(IVehicleErrorCodeServiceClient errorCodeServiceClient,
                                               IDealerService dealerService,
                                               MapPageModel mapPageModel,
                                               ILocationService locationService,
                                               DeviceInformationServiceBase deviceInformationService,
                                               IMessagingService messagingService,
                                               IThreadInvocationHelper uIThreadInvocation,
                                               IAuthenticationService authenticationService,
                                               IGarageService garageService,
                                               IEventHub eventHub,
                                               IMainMapController mapController)
            : base(uIThreadInvocation, authenticationService, garageService, eventHub)
        {
            this.errorCodeServiceClient = errorCodeServiceClient;
            this.dealerService = dealerService;
            this.mapPageModel = mapPageModel;
            this.LocationService = locationService;
            this.DeviceInformationService = deviceInformationService;
            this.MessagingService = messagingService;
            this.mapController = mapController;
            // Assigned through the property so the header and HasNearbyDealers change events are
            // raised. Until dealers load, HasNearbyDealers is false and the distance text is
            // empty.
            NearbyDealers = new ObservableCollection<Dealer>();
        }

        public ILocationService LocationService
        {
            get
            {
                return this.locationService;
            }

            private set
            {
                if (Equals(this.locationService, value))
                {
                    return;
                }

                this.locationService = value;
                // The distance header is computed with this service, so it has to be re-read
                // whenever the service changes.
                this.RaisePropertyChanged(nameof(NearbyDealersHeaderDistanceText));
                this.RaisePropertyChanged(nameof(LocationService));
            }
        }

        public DeviceInformationServiceBase DeviceInformationService
        {
            get
            {
                return this.deviceInformationService;
            }

            private set
            {
                if (Equals(this.deviceInformationService, value))
                {
                    return;
                }

                this.deviceInformationService = value;
                this.RaisePropertyChanged(nameof(this.DeviceInformationService));
            }
        }

        public IMessagingService MessagingService
        {
            get
            {
                return this.messagingService;
            }

            private set
            {
                if (Equals(this.messagingService, value))
                {
                    return;
                }

                this.messagingService = value;
                this.RaisePropertyChanged(nameof(this.MessagingService));
            }
        }

        public VehicleErrorCode ErrorCodeResult
        {
            get
            {
                return this.errorCodeResult;
            }

            private set
            {
                if (Equals(this.errorCodeResult, value))
                {
                    return;
                }

                this.errorCodeResult = value;

                // HasErrorCode and ShowErrorCodeDescription are computed from this value and hold
                // no state of their own, so each assignment has to announce them too.
                this.RaisePropertyChanged(nameof(HasErrorCode));
                this.RaisePropertyChanged(nameof(ShowErrorCodeDescription));
                this.RaisePropertyChanged(nameof(ErrorCodeResult));
            }
        }

        public bool HasNoResult
        {
            get
            {
                return this.hasNoResult;
            }

            set
            {
                if (this.hasNoResult == value)
                {
                    return;
                }

                this.hasNoResult = value;
                // ShowErrorCodeDescription depends on this flag as well as on ErrorCodeResult.
                this.RaisePropertyChanged(nameof(ShowErrorCodeDescription));
                this.RaisePropertyChanged(nameof(HasNoResult));
            }
        }

        public ObservableCollection<Dealer> NearbyDealers
        {
            get
            {
                return this.nearbyDealers;
            }

            set
            {
                if (Equals(this.NearbyDealers, value))
                {
                    return;
                }

                this.nearbyDealers = value;
                // All three header properties are computed from this collection. Only replacing
                // the collection, as SetNearbyDealers does, raises these events; adding items to
                // the existing collection raises none of them here.
                this.RaisePropertyChanged(nameof(this.NearbyDealersHeaderText));
                this.RaisePropertyChanged(nameof(this.NearbyDealersHeaderDistanceText));
                this.RaisePropertyChanged(nameof(this.HasNearbyDealers));
                this.RaisePropertyChanged(nameof(this.NearbyDealers));
            }
        }

        public Dealer PreferredDealer
        {
            get
            {
                return this.preferredDealer;
            }

            set
            {
                if (Equals(this.preferredDealer, value))
                {
                    return;
                }

                this.preferredDealer = value;
                this.RaisePropertyChanged(nameof(PreferredDealer));
            }
        }

        public DealerCellViewModel PreferredDealerCellViewModel
        {
            get
            {
                return this.preferredDealerCellViewModel;
            }

            set
            {
                if (Equals(this.preferredDealerCellViewModel, value))
                {
                    return;
                }

                this.preferredDealerCellViewModel = value;
                this.RaisePropertyChanged(nameof(PreferredDealerCellViewModel));
            }
        }

        public bool HasLocationEnabled
        {
            get
            {
                return this.hasLocationEnabled;
            }

            private set
            {
                if (this.hasLocationEnabled == value)
                {
                    return;
                }

                this.hasLocationEnabled = value;
                this.RaisePropertyChanged(nameof(HasLocationEnabled));
            }
        }

        public string SearchText
        {
            get
            {
                return this.searchText;
            }

            set
            {
                if (string.Equals(this.searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Input is stored upper-cased, so typing "p0420" stores "P0420". The equality
                // check above compares the raw input against that stored upper-cased text.
                this.searchText = value.ToUpper();
                this.RaisePropertyChanged(nameof(SearchText));
            }
        }

        public bool HasErrorCode
        {
            get
            {
                return ErrorCodeResult != null;
            }
        }

        public bool ShowErrorCodeDescription
        {
            get
            {
                // True only while no search outcome is present. Before the first search and after
                // a cancel, both parts are false and the description shows; a found code or a
                // no-result answer hides it.
                return !HasErrorCode && !HasNoResult;
            }
        }

        public string NearbyDealersHeaderText
        {
            get
            {
                return GetNearbyDealersLabelText();
            }
        }

        public string NearbyDealersHeaderDistanceText
        {
            get
            {
                if (HasNearbyDealers)
                {
                    // Only the first dealer in the list is measured. Its coordinate goes through
                    // DistanceToUserConverter with a units parameter asking for format F1 as
                    // number plus unit, and the invariant culture is passed as the converter's
                    // culture.
                    var distanceConverter = new DistanceToUserConverter(this.LocationService);
                    return distanceConverter.Convert(
                        NearbyDealers.FirstOrDefault()?.GeoCoordinate,
                        typeof(string),
                        new UserUnitsConverter(UserUnits.MiKm, format:"F1", displayOption: UserUnitsDisplay.NumberAndUnits),
                        System.Globalization.CultureInfo.InvariantCulture).ToString();
                }

                return string.Empty;
            }
        }

        public bool HasNearbyDealers
        {
            get
            {
                // The null check is needed because the public setter accepts null.
                return this.NearbyDealers != null && this.NearbyDealers.Any();
            }
        }

        public CommandEx SearchCommand
        {
            get
            {
                // Created on first read and cached, so every binding shares one instance.
                return this.searchCommand ?? (this.searchCommand = new CommandEx(async () =>
                {
                    // ClassCode.Value is read, so the selected member must have a class code
                    // before this runs. ConfigureAwait(true) continues on the captured context,
                    // where the result properties are then set.
                    var result = await errorCodeServiceClient.GetErrorCodeInformation(SelectedGarageMember.ClassCode.Value, SearchText).ConfigureAwait(true);
                    this.ErrorCodeResult = result;
                    // A null answer from the client is the no-result case: HasErrorCode becomes
                    // false and HasNoResult true, which hides the description. Any non-null answer
                    // sets HasNoResult back to false.
                    this.HasNoResult = (this.ErrorCodeResult == null);
                }));
            }
        }

        public CommandEx CancelSearchCommand
        {
            get
            {
                return this.cancelSearchCommand ?? (this.cancelSearchCommand = new CommandEx(
                    () =>
                    {
                        // Resetting all three returns the page to its initial state, where
                        // ShowErrorCodeDescription is true again.
                        SearchText = string.Empty;
                        ErrorCodeResult = null;
                        HasNoResult = false;
                    }));
            }
        }

        public CommandEx ShowPreferredDealerCommand
        {
            get
            {
                // Unlike the other commands this one is not cached, so each read builds a new
                // instance; SetNearbyDealers reads it once per load for the preferred dealer cell.
                return new CommandEx(async arg =>
                {
                    // Arguments that are not a Dealer, including null, do nothing. The dealer is
                    // selected on the main map first, and only then is this modal page popped.
                    if (arg is Dealer dealer)
                    {
                        await mapController.SelectOnMap(dealer).ConfigureAwait(true);
                        await this.PopModal(true).ConfigureAwait(true);
                    }
                });
            }
        }

        public CommandEx ShowNearbyDealersCommand
        {
            get
            {
                return this.showNearbyDealersCommand ?? (this.showNearbyDealersCommand = new CommandEx(() =>
                {
                    // The selected member's class code is passed on as-is, possibly without a
                    // value, as the navigation parameter.
                    return this.NavigateTo<DealersListPageModel>(SelectedGarageMember.ClassCode);
                }));
            }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            await base.OnNavigatedTo(navEventArgs);
            // Loading is skipped for a null argument and for in-place navigation, so only the
            // other navigation modes refetch dealers.
            if (navEventArgs != null && navEventArgs.PageModelNavigationMode != PageModelNavigationMode.InPlace)
            {
                // When the dealer service reports a current location, SetNearbyDealers is called
                // with no location. Otherwise the map page's camera centre is used if every link
                // in that chain exists. If neither is available, no dealers are loaded and the
                // earlier values stay.
                HasLocationEnabled = await dealerService.IsCurrentLocationSet();
                if (HasLocationEnabled)
                {
                    await SetNearbyDealers();
                }
                else if (mapPageModel?.Mapbox?.CurrentCamera?.Center != null)
                {
                    await SetNearbyDealers(mapPageModel.Mapbox.CurrentCamera.Center);
                }
            }
        }

        private string GetNearbyDealersLabelText()
        {
            // For example, zero dealers and three dealers both give NearbyDealersPreviewText,
            // while exactly one gives the singular NearbyDealerPreviewText.
            if (Is.NullOrEmpty(NearbyDealers))
            {
                return StringResources.NearbyDealersPreviewText;
            }

            if (NearbyDealers.Count == 1)
            {
                return StringResources.NearbyDealerPreviewText;
            }

            return StringResources.NearbyDealersPreviewText;
        }

        private async Task SetNearbyDealers(ILatLon location = null)
        {
            // An exception from the dealer service leaves all three dealer properties as they were
            // and is not passed on to OnNavigatedTo.
            try
            {
                // The location is null when the caller relies on the current location. The service
                // returns a pair: Item1 holds preferred dealers, of which only the first is kept
                // (null when empty), and Item2 holds the nearby dealers.
                var dealers = await dealerService.GetPreferredAndNearbyDealers(location, 2, SelectedGarageMember.ClassCode);
                // A new collection is built instead of refilling the old one, so the setter raises
                // the header change events.
                NearbyDealers = new ObservableCollection<Dealer>(dealers.Item2);
                PreferredDealer = dealers.Item1.FirstOrDefault();
                // Rebuilt on every load so the cell binding refreshes. It carries the preferred
                // dealer, which may be null, and a fresh ShowPreferredDealerCommand.
                PreferredDealerCellViewModel = new DealerCellViewModel
                {
                    Dealer = PreferredDealer,
                    ShowInfoCommand = ShowPreferredDealerCommand,
                };
            }
            catch (Exception)
            {
            }
        }
    }
}
