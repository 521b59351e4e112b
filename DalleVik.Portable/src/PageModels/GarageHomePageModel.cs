/*
 * Drives a garage screen for the selected garage member, which is usually a Vehicle and can also
 * be a Generator. It exposes bindable state for warranty, resource links, dealers, bulletins,
 * diagnostic codes, maintenance records, subscription status and owner-only options, along with
 * the commands that navigate from that screen. Most getters read through to
 * garageService.SelectedGarageMember instead of caching it, so whenever the selection or its data
 * changes, RaisePropertyChanges and the Update* methods must raise notifications for the UI to
 * re-read them. The page lifecycle is: OnNavigatingTo reads navigation parameters, OnLoading
 * subscribes to event-hub messages, OnAppearing registers the poller and runs LoadData on the main
 * thread before hooking service events, and OnDisappearing undoes each subscription. LoadData runs
 * maintenance, then vehicle information, then the maintenance widget, then dealers, in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.PageModels.Cells;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.Reauth;
using DalleVik.Portable.Models.RideCommandPlus;
using DalleVik.Portable.Pages;
using DalleVik.Portable.PageModels.Maintenance;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.RideCommandPlus;
using DalleVik.Portable.WorkPoller;
using RoleService.Contracts;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Inherits AuthenticationService, eventHub and LoginCommand from LoginPageModel; they are used
    /// for authentication checks, message subscriptions and redirecting signed-out users to login
    /// before any authenticated navigation.
    /// </summary>
    public class GarageHomePageModel : LoginPageModel, IEnableLogger
    {
        public readonly DeviceInformationServiceBase DeviceService;
        public readonly IMessagingService MessageService;
        public readonly ILocationService LocationService;
        public readonly IFeatureService FeatureService;
        private const int ExpirationDateDiffNotification = 14;
        /// <summary>
        /// Used as the id of the work-poll provider built in the constructor; OnDisappearing
        /// unregisters the provider by that id, so the key must stay unique among registered
        /// providers.
        /// </summary>
        public const string VehicleDataAndLocationWorkPollerKey = "VehicleDataAndLocationWorkPollerKey";
        /// <summary>
        /// Invoked once in the constructor and again on every BuildMaintWidgetAsync run, so each
        /// rebuild binds a fresh widget view model instead of mutating the old one.
        /// </summary>
        private readonly Func<IUpcomingServiceWidgetViewModel> upcomingServiceWidgetViewModelFactory;
        /// <summary>
        /// Marshals LoadData and record deletion onto the main thread, because both replace bound
        /// properties and observable collections.
        /// </summary>
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly IGarageService garageService;
        private readonly IMaintenanceReminderService maintenanceReminderService;
        private readonly IVehicleNotificationService serviceNotificationService;
        private readonly IVinService vinService;
        private readonly INavigationService navigationService;
        private readonly IB1DisplayTypeService b1DisplayTypeService;
        private readonly IRolesService rolesService;
        private readonly IAuthStateService authStateService;
        private readonly IUserDialogs userDialogs;
        private readonly IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService;
        private readonly IWorkPoller workPoller;
        private readonly IDTCService dtcService;
        private readonly IDealerService dealerService;
        private readonly IMaintenanceService maintService;
        private readonly IMainMapController mapController;
        private readonly IXamarinEssentialsService xamarinEssentialsService;
        private readonly IActiveAlertStateService activeAlertStateService;
        private readonly IFCSService fcsService;
        private readonly MapPageModel mapPageModel;
        private readonly IRcpSubscriptionService rcpSubscriptionService;

        /// <summary>
        /// Backing cache for ShowVehicleSettingsPageCommand, despite its name; it is created on
        /// first read and reused afterwards.
        /// </summary>
        private CommandEx showYouthCommand;
        private CommandEx addVehicleCommand;
        private CommandEx editVehicleCommand;
        private CommandEx navigateToVehicleHealthCommand;
        /// <summary>
        /// Backing list for ServiceRecords; the ServiceRecords getter recreates it if it is ever
        /// null, so bindings never receive null.
        /// </summary>
        private ObservableCollectionEx<ModelBase> listItems;
        /// <summary>
        /// Holds the last warranty fetched successfully. UpdateWarranty replaces it only on a
        /// non-null result, and ClearVehicleInformation nulls it.
        /// </summary>
        private Warranty selectedVehicleWarranty;
        /// <summary>
        /// Reminders for the selected vehicle. It stays null until the Maintenance tab first loads,
        /// and ShowServiceNotificationsPlaceholder takes that null case into account.
        /// </summary>
        private ObservableCollection<MaintenanceReminder> vehicleMaintenanceReminderCollection;
        private CommandEx navigateToResourceCommand;
        private CommandEx showServiceBulletinCommand;
        private CommandEx showVehicleErrorCodeLookupPageCommand;
        private CommandEx showVehicleExtendedWarrantyPageCommand;
        private CommandEx showOffBrandVehicleListPageCommand;
        private CommandEx showVehicleSpecsPageCommand;
        private CommandEx showVehicleWarrantyPageCommand;
        private CommandEx viewAllDealersCommand;
        private CommandEx viewAllVehicleNotificationsCommand;
        private CommandEx addSpeedLimitAccessoryCommand;
        private CommandEx refreshCommand;
        private GaragePageSegment currentTab;
        /// <summary>
        /// Replaced on every UpdateMaintenanceCollections call. Cancelling the old source releases
        /// the caller that is still waiting on the previous update.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// An event-hub subscription token; null means "not subscribed". OnLoading subscribes only
        /// while the token is null, and OnDisappearing unsubscribes and nulls it, so repeated
        /// OnLoading calls never stack handlers.
        /// </summary>
        private object maintRecordSyncStatusToken;
        private object authenticationStateChangedMessageToken;
        /// <summary>
        /// Lets LoadData skip the loading indicator and pass withSync=false on the very first load
        /// only; LoadData's finally block clears it even when loading fails.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Re-entrancy guard for EditVehicle, so that a second tap made while navigation is in
        /// progress is ignored.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// A record that OnAppearing reconciles. If it has a DeletionDate it is removed and
        /// deleted; otherwise it is repositioned in MaintenanceRecords. In both cases the field is
        /// cleared afterwards.
        /// </summary>
        private MaintenanceServiceRecord maintenanceServiceRecordInView;
        /// <summary>
        /// The most recent maintenance records returned for the selected member while the
        /// Maintenance tab was active.
        /// </summary>
        private List<MaintenanceServiceRecord> updatedRecords;
        /// <summary>
        /// The policy fetched by VIN in BuildMaintWidgetAsync and handed to the upcoming-service
        /// widget together with the vehicle, profile and schedule.
        /// </summary>
        private VehiclePolicyContract vehiclePolicy;
        private bool showDebugInfo;
        /// <summary>
        /// Set to true by the IsSubscriptionVisible getter when the selected vehicle has no
        /// subscription entry. The activation navigation method then opens the external manage URL
        /// instead of the claim-owner page.
        /// </summary>
        private bool noSubs;

        /// <summary>
        /// Only rolesService, authStateService and userDialogs are null-checked. The other
        /// dependencies are stored as given, and the factory is invoked immediately, so a null
        /// factory fails here with a NullReferenceException.
        /// </summary>
        public GarageHomePageModel(
            Func<IUpcomingServiceWidgetViewModel> upcomingServiceWidgetViewModelFactory,
            IThreadInvocationHelper uiThreadInvocation,
            IAuthenticationService authenticationService,
            IGarageService garageService,
            IMaintenanceReminderService maintenanceReminderService,
            IVehicleNotificationService serviceNotificationService,
            IEventHub eventHub,
            IFeatureService featureService,
            IVinService vinService,
            INavigationService navigationService,
            IB1DisplayTypeService b1DisplayTypeService,
            IRolesService rolesService,
            IAuthStateService authStateService,
            IUserDialogs userDialogs,
            IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService,
            IWorkPoller workPoller,
            IDTCService dtcService,
            DeviceInformationServiceBase deviceService,
            IMessagingService messageService,
            ILocationService locationService,
            IDealerService dealerService,
            IMainMapController mapController,
            MapPageModel mapPageModel,
            IMaintenanceService maintService,
            IXamarinEssentialsService xamarinEssentialsService,
            IActiveAlertStateService activeAlertStateService,
            IFCSService fcsService,
            IRcpSubscriptionService rcpSubscriptionService)
            : base(authenticationService, eventHub)
        {
            this.upcomingServiceWidgetViewModelFactory = upcomingServiceWidgetViewModelFactory;
            this.uiThreadInvocation = uiThreadInvocation;
            this.garageService = garageService;
            this.maintenanceReminderService = maintenanceReminderService;
            this.serviceNotificationService = serviceNotificationService;
            FeatureService = featureService;
            this.vinService = vinService;
            this.navigationService = navigationService;
            this.b1DisplayTypeService = b1DisplayTypeService;
            this.rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            this.authStateService = authStateService ?? throw new ArgumentNullException(nameof(authStateService));
            this.userDialogs = userDialogs ?? throw new ArgumentNullException(nameof(userDialogs));
            this.connectedVehicleDeviceManagementService = connectedVehicleDeviceManagementService;
            this.workPoller = workPoller;
            this.dtcService = dtcService;
            DeviceService = deviceService;
            MessageService = messageService;
            LocationService = locationService;
            this.dealerService = dealerService;
            this.mapController = mapController;
            this.mapPageModel = mapPageModel;
            this.maintService = maintService;
            this.xamarinEssentialsService = xamarinEssentialsService;
            this.activeAlertStateService = activeAlertStateService;
            this.fcsService = fcsService;
            this.rcpSubscriptionService = rcpSubscriptionService;

            // The list is created before CurrentTab is set, because the CurrentTab setter raises
            // ServiceRecords and HasServiceRecords and starts an update that reads it.
            listItems = new ObservableCollectionEx<ModelBase>();
            // This goes through the CurrentTab setter. Unless Info equals the enum field's default
            // value, it also tags an analytics event and starts a fire-and-forget
            // UpdateListForCurrentTabAsync from inside the constructor.
            CurrentTab = GaragePageSegment.Info;
            UpcomingService = upcomingServiceWidgetViewModelFactory.Invoke();
            // The provider pairs the poller key with UpdateVehicleDataAndLocationVisibility as its
            // callback. The three app-state flags are OR-ed into a single PollerAppStateValue bit
            // mask.
            VehicleDataAndLocationWorkPollerProvider = new WorkPollProvider(
                VehicleDataAndLocationWorkPollerKey,
                UpdateVehicleDataAndLocationVisibility,
                PollerAppStateValue.AppFocused | PollerAppStateValue.UserAuthenticated | PollerAppStateValue.HasNetworkConnectivity);
        }

        /// <summary>
        /// Null when there is no authenticated user or the user has no profile. Ownership checks,
        /// check-in contact filtering and navigation parameters then work with a null rider id.
        /// </summary>
        private string RiderId => this.authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;

        #region properties

        private DealerCellViewModel preferredDealer;
        public DealerCellViewModel PreferredDealer
        {
            get { return preferredDealer; }
            set
            {
                if(Equals(preferredDealer, value))
                { return; }
                
                preferredDealer = value;
                RaisePropertyChanged();
            }
        }

        private IEnumerable<Dealer> nearbyDealers = new List<Dealer>();
        /// <summary>
        /// The header text and HasNearbyDealers are both computed from this list, so all three
        /// notifications fire together. Equals compares references, so assigning any new list
        /// always notifies.
        /// </summary>
        public IEnumerable<Dealer> NearbyDealers
        {
            get { return nearbyDealers; }
            set
            {
                if(Equals(NearbyDealers, value))
                { return; }
                
                nearbyDealers = value;
                RaisePropertyChanged(nameof(NearbyDealersHeaderText));
                RaisePropertyChanged(nameof(HasNearbyDealers));
                RaisePropertyChanged();
            }
        }

        private WorkPollProvider vehicleDataAndLocationWorkPollerProvider;
        public WorkPollProvider VehicleDataAndLocationWorkPollerProvider
        {
            get { return vehicleDataAndLocationWorkPollerProvider; }
            protected set
            {
                if(Equals(vehicleDataAndLocationWorkPollerProvider, value))
                { return; }
                
                vehicleDataAndLocationWorkPollerProvider = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// SetDealers assigns a lazy Select here, so every enumeration of this sequence builds new
        /// DealerCellViewModel instances.
        /// </summary>
        private IEnumerable<DealerCellViewModel> preferredDealerCellViewModels = new List<DealerCellViewModel>();
        public IEnumerable<DealerCellViewModel> PreferredDealerCellViewModels
        {
            get { return preferredDealerCellViewModels; }
            set
            {
                if(Equals(PreferredDealerCellViewModels, value))
                { return; }

                preferredDealerCellViewModels = value;
                RaisePropertyChanged();
            }
        }

        private View preferredDealerView;
        public View PreferredDealerView
        {
            get { return preferredDealerView; }
            set
            {
                if(Equals(preferredDealerView, value))
                { return; }

                preferredDealerView = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Written only by SetupDealers, from the dealer service's check of whether a current
        /// location is set; it decides whether the map centre is used as a fallback.
        /// </summary>
        private bool isLocationEnabled;
        public bool IsLocationEnabled
        {
            get { return isLocationEnabled; }
            private set
            {
                if(isLocationEnabled == value)
                { return; }

                isLocationEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Every navigation command branches on this flag. When the page is already modal it pushes
        /// within the modal stack; otherwise it opens a new modal. It is set from the
        /// IsPresentedModally navigation parameter.
        /// </summary>
        private bool isPagePresentedModally;
        public bool IsPagePresentedModally
        {
            get { return isPagePresentedModally; }
            set
            {
                if(isPagePresentedModally == value)
                { return; }

                isPagePresentedModally = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True when the FromPageModelType navigation parameter is HomePageModel; it is set in
        /// ProcessNavigationParameters.
        /// </summary>
        private bool isHomePageSelection;
        public bool IsHomePageSelection
        {
            get { return isHomePageSelection; }
            set
            {
                if(isHomePageSelection == value)
                { return; }

                isHomePageSelection = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Shown only on the Maintenance tab. Once both collections exist, it also requires both of
        /// them to be empty. Example: on the Maintenance tab with 2 notifications it is false; on
        /// the Maintenance tab before reminders load (still null) it is true; on the Info tab it is
        /// always false.
        /// </summary>
        public bool ShowServiceNotificationsPlaceholder
        {
            get
            {
                if(VehicleNotificationsCollection != null && vehicleMaintenanceReminderCollection != null)
                { return !VehicleNotificationsCollection.Any() && !vehicleMaintenanceReminderCollection.Any() && CurrentTab == GaragePageSegment.Maintenance; }
                else
                { return CurrentTab == GaragePageSegment.Maintenance; }
            }
        }

        public bool ShowMaintenanceRecordsPlaceholder
            => CurrentTab == GaragePageSegment.Maintenance;

        /// <summary>
        /// Read through on every access, never cached. Dependent getters always see the service's
        /// current member, but the UI notices a change only when notifications are raised.
        /// </summary>
        public IGarageable SelectedGarageMember => this.garageService.SelectedGarageMember;

        /// <summary>
        /// Empty when nothing is selected or the member is not a Vehicle.
        /// UpdateVehicleDataAndLocationVisibility uses the empty value to skip its polling work.
        /// </summary>
        public string SelectedVehicleVIN
        {
            get
            {
                var vehicle = SelectedGarageMember as Vehicle;

                if(vehicle == null)
                { return string.Empty; }

                return vehicle.Vin;
            }
        }

        /// <summary>
        /// Filled in by GetCheckInContactDetails with either the add text, a contact summary or a
        /// verification summary.
        /// </summary>
        private string checkInContactDetails;
        public string CheckInContactDetails
        {
            get { return checkInContactDetails; }
            set
            {
                if(string.Equals(checkInContactDetails, value, StringComparison.Ordinal))
                { return; }

                checkInContactDetails = value;
                RaisePropertyChanged();
            }
        }

        private bool hasUnverifiedCheckInContact;
        public bool HasUnverifiedCheckInContact
        {
            get { return hasUnverifiedCheckInContact; }
            set
            {
                if(hasUnverifiedCheckInContact == value)
                { return; }

                hasUnverifiedCheckInContact = value;
                RaisePropertyChanged();
            }
        }

        private bool hasTitleIndicator;
        public bool HasTitleIndicator
        {
            get { return hasTitleIndicator; }
            set
            {
                if(hasTitleIndicator == value)
                { return; }

                hasTitleIndicator = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reports the member's IsGeofenceEnabled flag, and false when nothing is selected.
        /// </summary>
        public bool IsSelectedVehicleYouth
        {
            get
            {
                if(SelectedGarageMember == null)
                { return false; }

                return SelectedGarageMember.IsGeofenceEnabled;
            }
        }

        /// <summary>
        /// True only when the selected member carries a ClassCode value;
        /// ShouldShowVehicleSpecOption also requires it.
        /// </summary>
        public bool IsSelectedVehiclePolaris
        {
            get
            {
                if(SelectedGarageMember == null)
                { return false; }

                return SelectedGarageMember.ClassCode.HasValue;
            }
        }

        /// <summary>
        /// False when the SKU member list is null or empty, and true from one member upward.
        /// Example: 0 members gives false, 1 gives true.
        /// </summary>
        public bool ShouldShowAddVehicle
        {
            get
            {
                var garageMembers = SkuVehicles;

                if(garageMembers == null)
                { return false; }

                return garageMembers.Count() >= 1;
            }
        }
        
        /// <summary>
        /// Requires OffBrandVehicles to be non-null, because Any would throw on null; the property
        /// starts as an empty list.
        /// </summary>
        public bool ShouldShowOffBrandVehicleOption
        {
            get
            {
                return OffBrandVehicles.Any();
            }
        }

        /// <summary>
        /// This applies the same rules as WarrantyExpiration, so the option appears exactly when
        /// that text is non-empty. A set RensarenEndDate (not MinValue) hides it, a MinValue
        /// expiration is treated as unset, and a past expiration hides it. Example: if today is the
        /// 10th, an expiration on the 10th shows it, because the comparison is strictly less-than.
        /// </summary>
        public bool ShouldShowExtendedWarrantyOption
        {
            get
            {
                if(SelectedGarageMember == null
                        || selectedVehicleWarranty == null)
                { return false; }

                // Uses local time and drops the time of day, so a warranty stays current through
                // its whole expiration day.
                DateTime today = DateTime.Now.Date;

                if(selectedVehicleWarranty.RensarenEndDate.Date != DateTime.MinValue.Date)
                { return false; }
                else if(selectedVehicleWarranty.ExpirationDate.Date == DateTime.MinValue.Date)
                { return false; }
                else if(selectedVehicleWarranty.ExpirationDate.Date < today)
                { return false; }

                return true;
            }
        }

        public bool ShouldShowVehicleSpecOption
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SelectedGarageMember?.ModelId) && IsSelectedVehiclePolaris;
            }
        }


        /// <summary>
        /// Returns the expiration as month/day/year through ToMonthDayYearFormat only while the
        /// warranty is still current, and an empty string in every other case, including when
        /// nothing is selected.
        /// </summary>
        public string WarrantyExpiration
        {
            get
            {
                if(SelectedGarageMember == null
                        || selectedVehicleWarranty == null)
                { return string.Empty; }

                DateTime today = DateTime.Now.Date;
                
                if(selectedVehicleWarranty.RensarenEndDate.Date != DateTime.MinValue.Date)
                { return string.Empty; }
                else if(selectedVehicleWarranty.ExpirationDate.Date == DateTime.MinValue.Date)
                { return string.Empty; }
                else if(selectedVehicleWarranty.ExpirationDate.Date < today)
                { return string.Empty; }

                return selectedVehicleWarranty.ExpirationDate.ToMonthDayYearFormat();
            }
        }
        
        public string RideCommandPlusDetails
        {
            get
            {
                return StringResources.Activate;
            }
        }
        
        public string RideCommandPlusSubscriptionValidity
        {
            get { return string.Empty; }
        }
        
        public string ExtendedWarrantyLearnMore
        {
            get
            {
                return StringResources.GarageHomePageExtendedWarrantyListViewItemDetail;
            }
        }

        /// <summary>
        /// Requires a Vehicle without the B1 gauge display type, with a non-blank ModelId, a
        /// ModelYear, a ModelId starting with A or R, and a year of 2021 or later. Example: a
        /// vehicle with ModelId "r123" and year 2022 gives true; the same vehicle with year 2020
        /// gives false.
        /// </summary>
        public bool ShouldShowSpeedLimitAccessoryOption
        {
            get
            {
                if(!(SelectedGarageMember is Vehicle vehicle)
                    || b1DisplayTypeService.VehicleHasB1GaugeDisplayType(vehicle)
                    || string.IsNullOrWhiteSpace(vehicle.ModelId)
                    || !vehicle.ModelYear.HasValue)
                {
                    return false;
                }

                // Upper-casing first makes lowercase model ids match as well; the prefix test
                // itself uses invariant culture.
                if(!vehicle.ModelId.ToUpper().StartsWith("A", StringComparison.InvariantCulture) && !vehicle.ModelId.ToUpper().StartsWith("R", StringComparison.InvariantCulture))
                {
                    return false;
                }

                return vehicle.ModelYear.Value >= 2021;
            }
        }

        /// <summary>
        /// The negation, for bindings that need the opposite flag.
        /// </summary>
        public bool ShouldNotShowSpeedLimitAccessoryOption => !ShouldShowSpeedLimitAccessoryOption;

        /// <summary>
        /// Starts at the app's default manual URL before any vehicle loads. The setter also raises
        /// HasOwnersManualUrl and NavigateToOwnersManual, so bound visibility and the command are
        /// read again.
        /// </summary>
        private string ownersManualUrl = AppConfig.DefaultOwnersManualUrl;
        public string OwnersManualUrl
        {
            get { return ownersManualUrl; }
            set
            {
                if(string.Equals(ownersManualUrl, value, StringComparison.Ordinal))
                { return; }

                ownersManualUrl = value;
                RaisePropertyChanged(nameof(HasOwnersManualUrl));
                RaisePropertyChanged(nameof(NavigateToOwnersManual));
                RaisePropertyChanged();
            }
        }

        private string vehicleHelpUrl = AppConfig.GetVehicleHelpUrl();
        public string VehicleHelpUrl
        {
            get { return vehicleHelpUrl; }
            set
            {
                if(string.Equals(vehicleHelpUrl, value, StringComparison.Ordinal))
                { return; }

                vehicleHelpUrl = value;
                RaisePropertyChanged(nameof(HasVehicleHelpUrl));
                RaisePropertyChanged(nameof(NavigateToVehicleHelp));
                RaisePropertyChanged();
            }
        }

        private string recommendedMaintenanceUrl = AppConfig.GetRecommendedMaintenanceUrl();
        public string RecommendedMaintenanceUrl
        {
            get { return recommendedMaintenanceUrl; }
            set
            {
                if(string.Equals(recommendedMaintenanceUrl, value, StringComparison.Ordinal))
                { return; }

                recommendedMaintenanceUrl = value;
                RaisePropertyChanged(nameof(HasRecommendedMaintenanceUrl));
                RaisePropertyChanged(nameof(NavigateToRecommendedMaintenance));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts with the recommended-maintenance URL; UpdateResourceCollection and
        /// ClearVehicleInformation leave it unchanged.
        /// </summary>
        private string maintenanceScheduleUrl = AppConfig.GetRecommendedMaintenanceUrl();
        public string MaintenanceScheduleUrl
        {
            get { return maintenanceScheduleUrl; }
            set
            {
                if(string.Equals(maintenanceScheduleUrl, value, StringComparison.Ordinal))
                { return; }

                maintenanceScheduleUrl = value;
                RaisePropertyChanged();
            }
        }

        private string maintenanceSuppliesUrl = AppConfig.GetMaintenanceItemsUrl();
        public string MaintenanceSuppliesUrl
        {
            get { return maintenanceSuppliesUrl; }
            set
            {
                if(string.Equals(maintenanceSuppliesUrl, value, StringComparison.Ordinal))
                { return; }

                maintenanceSuppliesUrl = value;
                RaisePropertyChanged(nameof(HasMaintenanceSuppliesUrl));
                RaisePropertyChanged(nameof(NavigateToMaintenanceSupplies));
                RaisePropertyChanged();
            }
        }

        private string partsCatalogUrl = AppConfig.GetPartsCatalogUrl();
        public string PartsCatalogUrl
        {
            get { return partsCatalogUrl; }
            set
            {
                if(string.Equals(partsCatalogUrl, value, StringComparison.Ordinal))
                { return; }

                partsCatalogUrl = value;
                RaisePropertyChanged(nameof(HasPartsCatalogUrl));
                RaisePropertyChanged(nameof(NavigateToPartsCatalog));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// These flags turn false when ClearVehicleInformation sets the URLs to empty, which hides
        /// the matching resource rows.
        /// </summary>
        public bool HasOwnersManualUrl => !string.IsNullOrWhiteSpace(OwnersManualUrl);

        public bool HasVehicleHelpUrl => !string.IsNullOrWhiteSpace(VehicleHelpUrl);

        public bool HasRecommendedMaintenanceUrl => !string.IsNullOrWhiteSpace(RecommendedMaintenanceUrl);

        public bool HasMaintenanceSuppliesUrl => !string.IsNullOrWhiteSpace(MaintenanceSuppliesUrl);

        public bool HasPartsCatalogUrl => !string.IsNullOrWhiteSpace(PartsCatalogUrl);

        /// <summary>
        /// Set by LoadData on every load except the first, and always cleared in LoadData's finally
        /// block.
        /// </summary>
        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                if(isLoading == value)
                { return; }

                isLoading = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True only when the connected data implements ISecurityAwareConnectedData and its
        /// nullable HasOwner is exactly true; a null value counts as no owner.
        /// </summary>
        public bool HasOwner
        {
            get
            {
                if(SelectedGarageMember?.ConnectedDataProperties is ISecurityAwareConnectedData connectedData)
                    return connectedData.HasOwner == true;

                return false;
            }
        }

        /// <summary>
        /// Delegates to IsUserOwner with the current RiderId; missing or unsupported connected data
        /// yields false.
        /// </summary>
        public bool UserIsOwner
        {
            get
            {
                return (SelectedGarageMember?.ConnectedDataProperties as ISecurityAwareConnectedData)?.IsUserOwner(RiderId) ?? false;
            }
        }

        /// <summary>
        /// True when the vehicle has an owner who is not the signed-in rider. Example:
        /// HasOwner=true and UserIsOwner=false gives true.
        /// </summary>
        public bool OtherOwner
        {
            get { return HasOwner && !UserIsOwner; }
        }

        public bool IsConnected
        {
            get { return SelectedGarageMember?.IsConnectedEligible == true; }
        }

        public bool IsVehicleSelected
        {
            get { return SelectedGarageMember != null; }
        }

        /// <summary>
        /// Requires the owner-controls feature, a connected-eligible member, no owner at all, and
        /// the owner-controls option to be hidden.
        /// </summary>
        public bool IsRideCommandPlusVisible
        {
            get
            {
                return FeatureService.IsOwnerControlsEnabled()
                    && IsConnected
                    && !HasOwner
                    && !IsOwnersControlsOptionVisible;
            }
        }

        /// <summary>
        /// Requires the feature, a connected Vehicle and ownership by the current rider. With the
        /// subscriptions feature on, only an explicit false for a valid subscription hides the row;
        /// null, meaning unknown, still shows it.
        /// </summary>
        public bool IsCheckInContactsVisible
        {
            get
            {
                if(!FeatureService.IsCheckInContactsEnabled() || !(SelectedGarageMember is Vehicle selectedVehicle) || !IsConnected || !UserIsOwner)
                {
                    return false;
                }

                if(FeatureService.IsRideCommandPlusSubscriptionsEnabled())
                {
                    return selectedVehicle.ConnectedVehicleData?.HasValidRideCommandPlusSubscription != false;
                }

                return true;
            }
        }

        private string subscriptionStatus;

        public string SubscriptionStatus
        {
            get { return subscriptionStatus; }
            set
            {
                if(string.Equals(subscriptionStatus, value, StringComparison.Ordinal))
                { return; }

                subscriptionStatus = value;
                RaisePropertyChanged();
            }
        }

        private string subscriptionExpirationDetails;

        public string SubscriptionExpirationDetails
        {
            get { return subscriptionExpirationDetails; }
            set
            {
                if(string.Equals(subscriptionExpirationDetails, value, StringComparison.Ordinal))
                { return; }

                subscriptionExpirationDetails = value;
                RaisePropertyChanged();
            }
        }

        private bool hasSubscriptionExpiringIndicator;
        public bool HasSubscriptionExpiringIndicator
        {
            get { return hasSubscriptionExpiringIndicator; }
            set
            {
                if(hasSubscriptionExpiringIndicator == value)
                { return; }

                hasSubscriptionExpiringIndicator = value;
                RaisePropertyChanged();
            }
        }

        private bool rcPlusHeaderTappable = true;
        public bool RCPlusHeaderTappable
        {
            get { return rcPlusHeaderTappable; }
            set
            {
                if(rcPlusHeaderTappable == value)
                { return; }

                rcPlusHeaderTappable = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The getter has side effects. Every read resets RCPlusHeaderTappable,
        /// HasSubscriptionExpiringIndicator and SubscriptionStatus, then recomputes them from the
        /// first subscription, and may set noSubs. It returns true only for an ACTIVE subscription.
        /// Example: ACTIVE with 10 days before expiration gives true with the indicator; ACTIVE
        /// with 20 days gives true without it; EXPIRED gives false with the renew text.
        /// </summary>
        public bool IsSubscriptionVisible
        {
            get
            {
                if(FeatureService.IsRideCommandPlusSubscriptionsEnabled() && IsConnected)
                {
                    if((SelectedGarageMember as Vehicle) is Vehicle vehicle)
                    {
                        RCPlusHeaderTappable = true;
                        HasSubscriptionExpiringIndicator = false;
                        SubscriptionStatus = string.Empty;

                        // Only the first subscription in the list is considered; a null list or
                        // null connected data is handled like having no subscription.
                        var subscription = vehicle.ConnectedVehicleData?.RideCommandPlusSubscriptions?.FirstOrDefault();
                        
                        if(subscription != null)
                        {
                            // The number of days before the subscription ends; the expiring
                            // indicator applies only within the inclusive range 0 to 14.
                            var timeStampAnnuallyIn30Days = vehicle.ConnectedVehicleData.RideCommandPlusSubscriptionDaysBeforeExpiration;

                            // A null end date formats as an empty slot in the text. The '/' in the
                            // custom format is the current culture's date separator.
                            SubscriptionExpirationDetails = string.Format(StringResources.SubscriptionValidThruText, subscription.CurrentPeriodEndDate?.Date.ToString("MM/dd/yyyy"));

                            // A trial subscription that is neither ACTIVE nor EXPIRED gets the
                            // activate text and makes the property return false.
                            if (!subscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.ACTIVE, StringComparison.InvariantCultureIgnoreCase) &&
                                !subscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.EXPIRED, StringComparison.InvariantCultureIgnoreCase) &&
                                subscription.IsTrialPeriod)
                            {
                                SubscriptionStatus = StringResources.ActivateRideCommandPlusButton; 
                            }
                            else if (subscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.ACTIVE, StringComparison.InvariantCultureIgnoreCase) && timeStampAnnuallyIn30Days >= 0 && timeStampAnnuallyIn30Days <= 14)
                            {
                                // Active and ending within 0 to 14 days: the header becomes
                                // non-tappable and shows the expiring indicator.
                                RCPlusHeaderTappable = false;
                                HasSubscriptionExpiringIndicator = true;
                                return true;
                            }
                            else if (subscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.ACTIVE, StringComparison.InvariantCultureIgnoreCase))
                            {
                                RCPlusHeaderTappable = false;
                                return true;
                            }
                            else
                            {
                                // Every remaining status, EXPIRED included, gets the renew text
                                // and returns false.
                                SubscriptionStatus = StringResources.RenewText;
                            }
                        }
                        else
                        {
                            SubscriptionStatus = StringResources.ActivateRideCommandPlusButton;
                            // Makes the activation command send the user to the external manage
                            // URL instead of the in-app claim flow.
                            noSubs = true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Empty for no dealers, the singular title for exactly one, and the plural title for more
        /// than one.
        /// </summary>
        public string NearbyDealersHeaderText => GetNearbyDealersHeaderText();

        public bool HasNearbyDealers => NearbyDealers != null && NearbyDealers.Any();

        /// <summary>
        /// The getter always returns null, so the early return fires only for a null value. Any
        /// non-null selection shows that dealer, and the raised notification makes the bound list
        /// read null back, which clears the selection.
        /// </summary>
        public Dealer SelectedDealer
        {
            get { return null; }
            set
            {
                if(Equals(SelectedDealer, value))
                { return; }

                ShowDealerCommand.Execute(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Uses the lowercase bike wording for the IND SKU and the generic lowercase vehicle
        /// wording for every other SKU.
        /// </summary>
        public string VehicleType
        {
            get
            {
                return AppConfig.AppSku == AppSku.IND ? StringResources.Bike.ToLower() : StringResources.VehicleLowercase;
            }
        }

        private IList<VehicleNotification> vehicleNotificationsCollection = new List<VehicleNotification>();

        /// <summary>
        /// Placeholder visibility, the active list, the combined count and its flag all derive from
        /// this collection, so each of them is raised on assignment.
        /// </summary>
        public IList<VehicleNotification> VehicleNotificationsCollection
        {
            get
            {
                return vehicleNotificationsCollection;
            }

            set
            {
                if(Equals(VehicleNotificationsCollection, value))
                { return; }

                vehicleNotificationsCollection = value;
                RaisePropertyChanged(nameof(ShowServiceNotificationsPlaceholder));
                RaisePropertyChanged(nameof(ActiveVehicleNotificationsCollection));
                RaisePropertyChanged(nameof(ActiveBulletinAndNotDismissedDiagnosticCodesCount));
                RaisePropertyChanged(nameof(HasBulletinOrDiagnosticCodes));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only safety notifications whose service is not completed; null items are skipped, and a
        /// null collection gives an empty sequence.
        /// </summary>
        public IEnumerable<VehicleNotification> ActiveVehicleNotificationsCollection
        {
            get
            {
                return VehicleNotificationsCollection?.Where(vn => vn != null && vn.Type == VehicleNotificationType.Safety && !vn.IsServiceCompleted) ?? Enumerable.Empty<VehicleNotification>();
            }
        }

        private IList<VehicleDiagnosticTroubleCodes> diagnosticCodesCollection = new List<VehicleDiagnosticTroubleCodes>();

        public IList<VehicleDiagnosticTroubleCodes> DiagnosticCodesCollection
        {
            get
            {
                return diagnosticCodesCollection;
            }

            set
            {
                if(Equals(DiagnosticCodesCollection, value))
                { return; }

                diagnosticCodesCollection = value;
                RaisePropertyChanged(nameof(UnreadDiagnosticCodesCollection));
                RaisePropertyChanged(nameof(HasDiagnosticCodes));
                RaisePropertyChanged(nameof(NotDismissedDiagnosticCodesCollection));
                RaisePropertyChanged(nameof(ActiveBulletinAndNotDismissedDiagnosticCodesCount));
                RaisePropertyChanged(nameof(HasBulletinOrDiagnosticCodes));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Codes that have neither a read date nor a dismissed date;
        /// NavigateToDiagnosticCodesPageAsync uses them to decide between opening the details page
        /// and the list page.
        /// </summary>
        public IEnumerable<VehicleDiagnosticTroubleCodes> UnreadDiagnosticCodesCollection
        {
            get
            {
                return DiagnosticCodesCollection?.Where(vdtc => vdtc != null && !vdtc.ReadDate.HasValue && !vdtc.DismissedDate.HasValue) ?? Enumerable.Empty<VehicleDiagnosticTroubleCodes>();
            }
        }

        /// <summary>
        /// True when any code exists, including dismissed ones, and DisplayDTC allows diagnostics;
        /// a null collection gives false.
        /// </summary>
        public bool HasDiagnosticCodes
        {
            get
            {
                var activediagnosticCodes = DiagnosticCodesCollection?.Any();
                
                return activediagnosticCodes.HasValue && activediagnosticCodes.Value && DisplayDTC;
            }
        }
        
        /// <summary>
        /// Asks the first FCS platform item whether "IssueDiagnosis" is available. When any link in
        /// that chain is missing it defaults to true.
        /// </summary>
        public bool DisplayDTC
        {
            get
            {
                return SelectedGarageMember?.FCSModelPlatform?.Items?.FirstOrDefault()?.IsFeatureAvailable("IssueDiagnosis") ?? true;
            }
        }

        public IEnumerable<VehicleDiagnosticTroubleCodes> NotDismissedDiagnosticCodesCollection
        {
            get
            {
                return DiagnosticCodesCollection?.Where(vdtc => vdtc != null && !vdtc.DismissedDate.HasValue) ?? Enumerable.Empty<VehicleDiagnosticTroubleCodes>();
            }
        }

        private IUpcomingServiceWidgetViewModel upcomingService;

        public IUpcomingServiceWidgetViewModel UpcomingService
        {
            get
            {
                return upcomingService;
            }
            set
            {
                if (Equals(upcomingService, value))
                { return; }

                upcomingService = value;
                RaisePropertyChanged(nameof(HasMaintenanceSchedule));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Requires both at least one service in the widget and the maintenance-reminders FCS flag
        /// that BuildMaintWidgetAsync stores.
        /// </summary>
        public bool HasMaintenanceSchedule => UpcomingService?.Services?.Any() == true && MRFCSEnabled;

        private bool mrFcsEnabled;
        public bool MRFCSEnabled
        {
            get { return mrFcsEnabled; }

            set
            {
                if (mrFcsEnabled == value)
                { return; }

                mrFcsEnabled = value;
                RaisePropertyChanged(nameof(HasMaintenanceSchedule));
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Counts active safety notifications plus codes that are not dismissed. Example: 2 open
        /// safety bulletins and 3 undismissed codes give 5.
        /// </summary>
        public int ActiveBulletinAndNotDismissedDiagnosticCodesCount => ActiveVehicleNotificationsCollection.Count() + NotDismissedDiagnosticCodesCollection.Count();

        public bool HasBulletinOrDiagnosticCodes => ActiveBulletinAndNotDismissedDiagnosticCodesCount > 0;

        private Color maintenanceScheduleColor = ColorPalette.Black;
        public Color MaintenanceScheduleColor
        {
            get { return maintenanceScheduleColor; }
            private set
            {
                if(maintenanceScheduleColor == value)
                { return; }

                maintenanceScheduleColor = value;
                RaisePropertyChanged();
            }
        }

        private string maintenanceScheduleText;
        public string MaintenanceScheduleText
        {
            get { return maintenanceScheduleText; }
            private set
            {
                if(string.Equals(maintenanceScheduleText, value, StringComparison.Ordinal))
                { return; }

                maintenanceScheduleText = value;
                RaisePropertyChanged();
            }
        }

        private string maintenanceScheduleImage;
        public string MaintenanceScheduleImage
        {
            get { return maintenanceScheduleImage; }
            private set
            {
                if(string.Equals(maintenanceScheduleImage, value, StringComparison.Ordinal))
                { return; }

                maintenanceScheduleImage = value;
                RaisePropertyChanged();
            }
        }

        private Color upcomingServiceTitleColor = ColorPalette.Black;
        public Color UpcomingServiceTitleColor
        {
            get { return upcomingServiceTitleColor; }
            private set
            {
                if(upcomingServiceTitleColor == value)
                { return; }

                upcomingServiceTitleColor = value;
                RaisePropertyChanged();
            }
        }

        private string upcomingServiceTitleText;
        public string UpcomingServiceTitleText
        {
            get { return upcomingServiceTitleText; }
            private set
            {
                if(string.Equals(upcomingServiceTitleText, value, StringComparison.Ordinal))
                { return; }

                upcomingServiceTitleText = value;
                RaisePropertyChanged();
            }
        }

        private string upcomingServiceTitleImage;
        public string UpcomingServiceTitleImage
        {
            get { return upcomingServiceTitleImage; }
            private set
            {
                if(string.Equals(upcomingServiceTitleImage, value, StringComparison.Ordinal))
                { return; }

                upcomingServiceTitleImage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set by both permission paths. OnAppearing copies the cached service list only when this
        /// is true, and diagnostic navigation clears the codes when it is false.
        /// </summary>
        private bool shouldShowDTC;
        public bool ShouldShowDTC
        {
            get { return shouldShowDTC; }
            set
            {
                if(shouldShowDTC == value)
                { return; }

                shouldShowDTC = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reads the alert service's list of other vehicles on each access, so the UI refreshes it
        /// only when RaisePropertyChanges runs.
        /// </summary>
        public bool OtherVehiclesHaveActiveAlerts => activeAlertStateService.OtherVehiclesWithActiveAlerts.Any();

        /// <summary>
        /// Requires the owner-controls feature, a connected-eligible member and ownership by the
        /// current rider.
        /// </summary>
        public bool IsOwnersControlsOptionVisible
        {
            get
            {
                if(!FeatureService.IsOwnerControlsEnabled())
                { return false; }

                return IsConnected && UserIsOwner ;
            }
        }

        /// <summary>
        /// Applies the same rule as check-in contacts, but behind the owner-controls feature:
        /// connected, owned by the rider, and not explicitly missing a valid subscription when
        /// subscriptions are enabled.
        /// </summary>
        public bool IsVehicleSettingsVisible
        {
            get
            {
                if(FeatureService.IsOwnerControlsEnabled())
                {
                    if((SelectedGarageMember as Vehicle) is Vehicle selectedVehicle && IsConnected && UserIsOwner)
                    {
                        if (FeatureService.IsRideCommandPlusSubscriptionsEnabled())
                        {
                            return selectedVehicle.ConnectedVehicleData?.HasValidRideCommandPlusSubscription != false;
                        }

                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Written by CheckAndUpdatePermissions and by the poller callback; false whenever the
        /// vehicle is not connected equipment or lacks a valid subscription.
        /// </summary>
        private bool isVehicleHealthVisible;
        public bool IsVehicleHealthVisible
        {
            get { return isVehicleHealthVisible; }
            set
            {
                if (isVehicleHealthVisible == value)
                { return; }

                isVehicleHealthVisible = value;
                RaisePropertyChanged(nameof(IsVehicleHealthVisible));
            }
        }

        /// <summary>
        /// Shown when someone else owns a connected member and the owner-controls option for the
        /// current user is hidden.
        /// </summary>
        public bool IsVehicleDataAndLocationOptionVisible
        {
            get { return OtherOwner && IsConnected && !IsOwnersControlsOptionVisible; }
        }

        public bool ShowDebugBG => (FeatureService.IsVehicleImageBackgroundEnabled());

        /// <summary>
        /// Changing the tab raises the placeholder and list notifications, tags an analytics event
        /// for that tab, and then reloads.
        /// </summary>
        public GaragePageSegment CurrentTab
        {
            get
            {
                return currentTab;
            }

            set
            {
                if(currentTab == value)
                { return; }

                currentTab = value;
                RaisePropertyChanged(nameof(ShowServiceNotificationsPlaceholder));
                RaisePropertyChanged(nameof(ShowMaintenanceRecordsPlaceholder));
                RaisePropertyChanged(nameof(ServiceRecords));
                RaisePropertyChanged(nameof(HasServiceRecords));
                RaisePropertyChanged();

                // Selecting the Maintenance tab tags two events: the tab tap and the
                // maintenance-reminders selection.
                if(value == GaragePageSegment.Info)
                { App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.TapInfoTab); }
                else if(value == GaragePageSegment.Maintenance)
                {
                    App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.TapMaintenanceTab);
                    App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.GarageMaintTabSelected);
                }

                // Fire-and-forget. The setter returns before any data loads, and faults are logged
                // and swallowed so they never reach the binding that set the tab.
                UpdateListForCurrentTabAsync().AwaitAndLogFaulted("async exception caught: GarageHomePageModel.CurrentTab", this).SwallowException().Forget();
            }
        }

        /// <summary>
        /// Holds reminders converted to ModelBase, sorted newest first by
        /// UpdateMaintenanceCollectionsTask; an empty list when the tab is not Maintenance.
        /// </summary>
        public ObservableCollectionEx<ModelBase> ServiceRecords
        {
            get { return listItems ?? (listItems = new ObservableCollectionEx<ModelBase>()); }

            set
            {
                if(Equals(ServiceRecords, value))
                { return; }

                listItems = value;
                RaisePropertyChanged(nameof(HasServiceRecords));
                RaisePropertyChanged();
            }
        }

        private ObservableCollectionEx<ModelBase> maintenanceRecords = new ObservableCollectionEx<ModelBase>();
        public ObservableCollectionEx<ModelBase> MaintenanceRecords
        {
            get { return maintenanceRecords; }

            set
            {
                if(Equals(MaintenanceRecords, value))
                { return; }

                maintenanceRecords = value;
                RaisePropertyChanged(nameof(HasMaintenanceRecords));
                RaisePropertyChanged();
            }
        }

        private bool loadingMaintenanceRecords;
        public bool LoadingMaintenanceRecords
        {
            get { return loadingMaintenanceRecords; }
            set
            {
                if(loadingMaintenanceRecords == value)
                { return; }

                loadingMaintenanceRecords = value;
                RaisePropertyChanged();
            }
        }

        private bool loadingServiceRecords;
        public bool LoadingServiceRecords
        {
            get { return loadingServiceRecords; }
            set
            {
                if(loadingServiceRecords == value)
                { return; }

                loadingServiceRecords = value;
                RaisePropertyChanged();
            }
        }

        public bool HasMaintenanceRecords => MaintenanceRecords.Any();

        public bool HasServiceRecords => ServiceRecords.Any();

        /// <summary>
        /// The garage service's members for this app SKU. The resource commands use it to decide
        /// between opening a link and prompting the user to add a vehicle.
        /// </summary>
        public IEnumerable<IGarageable> SkuVehicles => garageService.SkuGarageMembers;

        private IEnumerable<Vehicle> offBrandVehicles = new List<Vehicle>();

        public IEnumerable<Vehicle> OffBrandVehicles
        {
            get { return offBrandVehicles; }
            set
            {
                if(Equals(OffBrandVehicles, value))
                { return; }

                offBrandVehicles = value;
                RaisePropertyChanged(nameof(ShouldShowOffBrandVehicleOption));
                RaisePropertyChanged();
            }
        }


        #region urls
        /// <summary>
        /// Chooses the on-road recall page when the motorcycle feature is on, and the off-road page
        /// otherwise or when FeatureService is null.
        /// </summary>
        public string RecallUrl
        {
            get
            {
                if(FeatureService == null)
                    return "https://www.vendor.example/en-us/off-road-recalls/";

                if(FeatureService.IsMotorcycleEnabled())
                {
                    return "https://www.vendor.example/en-us/on-road-recalls/";
                }

                return "https://www.vendor.example/en-us/off-road-recalls/";
            }
        }

        public string OwnerConnectionUrl
        {
            get
            {
                return "https://www.vendor.example/en-us/contact/";
            }
        }
        #endregion

        /// <summary>
        /// Each read of these properties builds a new command object.
        /// </summary>
        public CommandEx OwnerConnectionsUrlCommand => new CommandEx(() => NavigateToExternalUri(OwnerConnectionUrl));

        public CommandEx RecallUrlCommand => new CommandEx(() => NavigateToExternalUri(RecallUrl));

        /// <summary>
        /// Flow: a signed-out user is sent to login; a signed-in user without a selected Vehicle is
        /// sent to AddVehicleCommand; otherwise the record editor opens modally with arguments
        /// built for that vehicle. A new command is created on every read.
        /// </summary>
        public CommandEx AddMaintenanceRecordCommand
        {
            get
            {
                return new CommandEx(async arg =>
                {
                    if(AuthenticationService.IsUserAuthenticated)
                    {
                        if(SelectedGarageMember != null&& SelectedGarageMember is Vehicle vehicle)
                        {
                            var maintenanceRecordParameters = new MaintenanceRecordEditPageModelArguments(vehicle);
                            await this.navigationService.NavigateToModal<MaintenanceRecordEditPageModel>(new NavigationParameters
                            {
                                { NavParamKeys.MaintenanceRecordParameters, maintenanceRecordParameters },
                                { NavParamKeys.MaintenanceRecordParameters, maintenanceRecordParameters }
                            });

                        }
                        else
                        {
                            await AddVehicleCommand.ExecuteAsync();
                        }
                    }
                    else
                    {
                        await LoginCommand.ExecuteAsync();
                    }
                }, "Add Maintenance Record");
            }
        }

        public CommandEx AddVehicleCommand
        {
            get
            {
                // Cached after the first read. The analytics tap is tagged before the
                // authentication check, so taps by signed-out users are counted as well.
                return addVehicleCommand ?? (addVehicleCommand = new CommandEx(async arg =>
                {
                    App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.TapAddVehicle);

                    if(AuthenticationService.IsUserAuthenticated)
                    {
                        var parameters = new NavigationParameters
                        {
                            { "FromPageModelType", nameof(GarageHomePageModel) }
                        };

                        // Inside an already modal page it pushes; otherwise it opens a new modal.
                        // FromPageModelType tells the add flow where it was launched from.
                        if(IsPagePresentedModally)
                            await this.navigationService.NavigateTo<AddVehicleStartPageModel>(parameters);
                        else
                            await this.navigationService.NavigateToModal<AddVehicleStartPageModel>(parameters);
                    }
                    else
                    {
                        await LoginCommand.ExecuteAsync();
                    }
                }, null, "Add Vehicle"));
            }
        }

        /// <summary>
        /// Follows the same sign-in and modal rules as AddVehicleCommand, but starts the searching
        /// page with the B1 gauge navigation parameter.
        /// </summary>
        public CommandEx AddSpeedLimitAccessoryCommand =>
            addSpeedLimitAccessoryCommand ?? (addSpeedLimitAccessoryCommand = new CommandEx(async () =>
            {
                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.TapAddSpeedLimitAccessory);

                if(AuthenticationService.IsUserAuthenticated)
                {
                    if(IsPagePresentedModally)
                    {
                        await this.NavigateTo<AddVehicleSearchingPageModel>(AddVehicleSearchingPageModel.AddB1GaugeNavParam);
                    }
                    else
                    {
                        await this.NavigateToModal<AddVehicleSearchingPageModel>(AddVehicleSearchingPageModel.AddB1GaugeNavParam);
                    }
                }
                else
                {
                    await LoginCommand.ExecuteAsync();
                }
            }, "Add Speed Limit Accessory"));

        public CommandEx ShowVehicleSettingsPageCommand
        {
            get
            {
                // Passes the selected member's Guid, so a member must be selected whenever the
                // user is signed in, or the command throws.
                return showYouthCommand ?? (showYouthCommand = new CommandEx(async () =>
                {
                    App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.TapYouth);

                    if(AuthenticationService.IsUserAuthenticated)
                    {
                        if(FeatureService.IsAreaFeatureEnabled())
                            await this.NavigateToModal<VehicleSettingsPageModel>(SelectedGarageMember.Guid);
                        else
                            await this.NavigateToModal<VehicleSettingsPageModel>(SelectedGarageMember.Guid);
                    }
                    else
                    {
                        await LoginCommand.ExecuteAsync();
                    }
                }, null, "Youth"));
            }
        }

        public CommandEx EditVehicleCommand
        {
            get { return editVehicleCommand ?? (editVehicleCommand = new CommandEx(arg => EditVehicle())); }
        }

        public CommandEx NavigateToVehicleHealthCommand
        {
            get { return navigateToVehicleHealthCommand ?? (navigateToVehicleHealthCommand = new CommandEx(async () => await NavigateToVehicleHealth())); }
        }

        /// <summary>
        /// Pops the modal when this page was presented modally, and otherwise goes back in the
        /// regular stack.
        /// </summary>
        public CommandEx BackButtonCommand => new CommandEx(async () =>
        {
            if(IsPagePresentedModally)
                await navigationService.PopModal();
            else
                await navigationService.GoBack();
        });

        public CommandEx RefreshCommand
        {
            get
            {
                // LoadData runs on the main thread because it replaces bound collections and
                // properties; the command is cached after the first read.
                return refreshCommand ?? (refreshCommand = new CommandEx(() => uiThreadInvocation.InvokeOnMainThreadAsync(LoadData)));
            }
        }

        /// <summary>
        /// Always opens the garage list as a modal, telling it that it is modal; the second
        /// argument is the negation of IsPagePresentedModally.
        /// </summary>
        public CommandEx NavigateToGarageList => new CommandEx(async () =>
        {
            await navigationService.NavigateToModal<GarageListPageModel>(new NavigationParameters
            {
                { "IsPresentedModally", true },
            }, !IsPagePresentedModally);
        });

        /// <summary>
        /// Routes through NavigateToResourceCommand so the URL is tagged in analytics like every
        /// other resource link.
        /// </summary>
        public CommandEx NavigateToOwnersManual => new CommandEx(() =>
        {
            NavigateToResourceCommand.Execute(OwnersManualUrl);
        }, "Navigate To Owners Manual");

        public CommandEx NavigateToVehicleHelp => new CommandEx(() =>
        {
            // Example: with 0 SKU vehicles, tapping a resource starts the add-vehicle flow instead
            // of opening the URL. The same fallback applies to the next three commands.
            if(SkuVehicles.Count() > 0)
                NavigateToResourceCommand.Execute(VehicleHelpUrl);
            else
                AddVehicleCommand.Execute();
        }, "Navigate To Vehicle Help");

        public CommandEx NavigateToRecommendedMaintenance => new CommandEx(() =>
        {
            if(SkuVehicles.Count() > 0)
                NavigateToResourceCommand.Execute(RecommendedMaintenanceUrl);
            else
                AddVehicleCommand.Execute();
        }, "Navigate To Recommended Maintenance");

        public CommandEx NavigateToMaintenanceSupplies => new CommandEx(() =>
        {
            if(SkuVehicles.Count() > 0)
                NavigateToResourceCommand.Execute(MaintenanceSuppliesUrl);
            else
                AddVehicleCommand.Execute();
        }, "Navigate To Maintenance Supplies");

        public CommandEx NavigateToPartsCatalog => new CommandEx(() =>
        {
            if(SkuVehicles.Count() > 0)
                NavigateToResourceCommand.Execute(PartsCatalogUrl);
            else
                AddVehicleCommand.Execute();
        }, "Navigate To Parts Catalog");

        /// <summary>
        /// Starts the navigation, tags the analytics event while it runs, then awaits it, so the
        /// tap is recorded even if opening the URI later faults.
        /// </summary>
        public CommandEx NavigateToResourceCommand =>
            navigateToResourceCommand ?? (navigateToResourceCommand = new CommandEx(async obj =>
            {
                // A non-string argument throws InvalidCastException here; null passes through as a
                // null URL.
                string url = (string)obj;

                var task = NavigateToExternalUri(url);
                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.NavigateToVehicleResource, new Dictionary<string, string>
                {
                    { "URL", url }
                });
                await task;
            }));

        /// <summary>
        /// Does nothing unless both a notification and a selected member are present; the detail
        /// page receives them as a two-element array, member first.
        /// </summary>
        public CommandEx ShowServiceBulletinCommand => showServiceBulletinCommand ??
                                                       (showServiceBulletinCommand = new CommandEx(async notification =>
                                                       {
                                                           if(notification != null && SelectedGarageMember != null)
                                                           {
                                                               object[] arguments = { SelectedGarageMember, notification };
                                                               var task = this.NavigateTo<ServiceAlertPageModel>(arguments);
                                                               App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.OpenResource, new Dictionary<string, string>
                                                               {
                                                                   { "Resource Name", "Service Bulletin" }
                                                               });

                                                               await task;
                                                           }
                                                       }, "Show Service Bulletin"));

        public CommandEx ShowVehicleErrorCodeLookupPageCommand =>
            showVehicleErrorCodeLookupPageCommand ?? (showVehicleErrorCodeLookupPageCommand = new CommandEx(async obj =>
            {
                // Same pattern as the following menu commands: start navigating, tag the menu
                // item, then await.
                var task = this.NavigateTo<VehicleErrorCodeLookupPageModel>();
                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.OpenMenuItem, new Dictionary<string, string>
                {
                    { "Item Name", StringResources.GarageHomePageErrorCodeLookupListViewItem } 
                });

                await task;
            }, "Show Error Code Lookup"));

        public CommandEx ShowVehicleExtendedWarrantyPageCommand =>
            showVehicleExtendedWarrantyPageCommand ?? (showVehicleExtendedWarrantyPageCommand = new CommandEx(async obj =>
            {
                var task = this.NavigateTo<VehicleExtendedWarrantyPageModel>();
                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.OpenMenuItem, new Dictionary<string, string>
                {
                    { "Item Name", StringResources.GarageHomePageWarrantyListViewItem }
                });

                await task;
            }, "Show Extended Warranty Information"));

        public CommandEx ShowOffBrandVehicleListPageCommand =>
            showOffBrandVehicleListPageCommand ?? (showOffBrandVehicleListPageCommand = new CommandEx(async () =>
            {
                if(IsPagePresentedModally)
                {
                    await navigationService.NavigateToModal<GarageListPageModel>(new NavigationParameters
                    {
                        { "ShowOffBrandVehicles", true }
                    }, true);
                }
                else
                {
                    await GoBackToList(true);
                }
            }, "Show Off Brand Vehicle List"));

        public CommandEx ShowVehicleSpecsPageCommand =>
            showVehicleSpecsPageCommand ?? (showVehicleSpecsPageCommand = new CommandEx(NavigateToVehicleSpecsPageAsync, null, "Show Vehicle Specs"));

        public CommandEx ShowVehicleWarrantyPageCommand =>
            showVehicleWarrantyPageCommand ?? (showVehicleWarrantyPageCommand = new CommandEx(async obj =>
            {
                var task = this.NavigateTo<VehicleWarrantyPageModel>();

                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.OpenMenuItem, new Dictionary<string, string>
                {
                    { "Item Name", StringResources.GarageHomePageWarrantyListViewItem }
                });

                await task;
            }, "Show Warranty"));

        public CommandEx ViewAllDealersCommand =>
            viewAllDealersCommand ?? (viewAllDealersCommand = new CommandEx(async () =>
            {
                // Passes the member's ClassCode, which is null when nothing is selected or no code
                // is present, to filter the dealer list.
                var task = this.NavigateTo<DealersListPageModel>(SelectedGarageMember?.ClassCode);

                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.OpenMenuItem, new Dictionary<string, string>
                {
                    { "Item Name", StringResources.GarageHomePageDealerListViewTitle }
                });

                await task;
            }, "View All Dealers"));

        /// <summary>
        /// Returns the navigation task directly, with no analytics tag.
        /// </summary>
        public CommandEx ViewAllVehicleNotificationsCommand =>
            viewAllVehicleNotificationsCommand ?? (viewAllVehicleNotificationsCommand = new CommandEx(() =>
            {
                return this.NavigateTo<VehicleNotificationListPageModel>();
            }, null, "View All Service Notifications"));

        /// <summary>
        /// Builds a new command on every read. Non-Dealer arguments are ignored.
        /// </summary>
        public CommandEx ShowDealerCommand
        {
            get
            {
                return new CommandEx(async arg =>
                {
                    // Only when no preferred dealer cells exist is the tapped dealer added as one;
                    // its ShowInfoCommand is yet another new instance of this command. The dealer
                    // is then selected on the map.
                    if(arg is Dealer dealer)
                    {
                        // Create wrapper around dealer object for displaying in xaml
                        if (PreferredDealerCellViewModels.IsNullOrEmpty())
                        {
                            DealerCellViewModel dealercellModel = new DealerCellViewModel() { Dealer = dealer, ShowInfoCommand = ShowDealerCommand };
                            PreferredDealerCellViewModels = PreferredDealerCellViewModels.Append(dealercellModel);
                        }

                        // Show on markers and select on map
                        await mapController.SelectOnMap(dealer, false);
                    }
                });
            }
        }

        /// <summary>
        /// These expose the private navigation methods below; each read creates a new command.
        /// </summary>
        public ICommand ShowOwnerControlsPageCommand => new CommandEx(NavigateToOwnerControlsPageAsync);
        public ICommand NavigateToVehicleDataLocationPageCommand => new CommandEx(NavigateToVehicleDataLocationPageAsync);
        public ICommand ShowRideCommandPlusActivationPageCommand => new CommandEx(NavigateToRideCommandPlusActivationPageAsync);
        public ICommand ShowSubscriptionPageCommand => new CommandEx(NavigateToSubscriptionPageAsync);
        public ICommand RideCommandPlusSubscriptionCommand => new CommandEx(RideCommandPlusSubscriptionCommandAsync);
        public ICommand ShowBulletinsPageCommand => new CommandEx(NavigateToBulletinsPageAsync);
        public ICommand ShowDiagnosticCodesPageCommand => new CommandEx(NavigateToDiagnosticCodesPageAsync);
        public ICommand ShowMaintenanceSchedulePageCommand => new CommandEx(NavigateToMaintenanceSchedulePageAsync);
        public ICommand ShowUpcomingMaintenancePageCommand => new CommandEx(NavigateToUpcomingMaintenancePageAsync);
        public ICommand ShowMaintenanceLogPageCommand => new CommandEx(NavigateToMaintenanceLogPageAsync);
        public ICommand ShowCheckInContactsCommand => new CommandEx(NavigateToCheckInContactsPageAsync);

        /// <summary>
        /// Shows the loading dialog, then navigates with the rider id. On failure it hides the
        /// dialog before handing the exception to HandleNavigationError. Exceptions are logged at
        /// Info level, and finally hides the dialog on every path, so HideLoading may run twice.
        /// </summary>
        private async Task NavigateToCheckInContactsPageAsync()
        {
            try
            {
                userDialogs.ShowLoading(StringResources.LoadingWithDots);
                var navigationParameters = new NavigationParameters
                {
                    { "RiderId", RiderId },
                };
                INavigationResult navigationResult = await this.navigationService.NavigateTo<CheckInContactsPageModel>(navigationParameters);

                if (!navigationResult.Success)
                {
                    userDialogs.HideLoading();
                    await HandleNavigationError(null, null, navigationResult.Exception);
                }
            }
            catch(Exception e)
            {
                this.Log().Info(e, "Error navigation to Check-In Contacts");
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Follows the same loading, error-handling and finally pattern as the check-in contacts
        /// navigation, targeting the maintenance log.
        /// </summary>
        private async Task NavigateToMaintenanceLogPageAsync()
        {
            try
            {
                userDialogs.ShowLoading(StringResources.LoadingWithDots);
                INavigationResult navigationResult = await navigationService.NavigateTo<MaintLogPageModel>();
                if(!navigationResult.Success)
                {
                    userDialogs.HideLoading();
                    await HandleNavigationError(null, null, navigationResult.Exception);
                }
            }
            catch(Exception e)
            {
                this.Log().Info(e, "Error navigation to maint log");
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Tags the next-service tap first, then follows the same loading and error pattern for the
        /// upcoming maintenance page.
        /// </summary>
        private async Task NavigateToUpcomingMaintenancePageAsync()
        {
            try
            {
                App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.GarageNextServiceTapped);
                userDialogs.ShowLoading(StringResources.LoadingWithDots);
                INavigationResult navigationResult = await navigationService.NavigateTo<UpcomingMaintPageModel>();
                if(!navigationResult.Success)
                {
                    userDialogs.HideLoading();
                    await HandleNavigationError(null, null, navigationResult.Exception);
                }
            }
            catch(Exception e)
            {
                this.Log().Info(e, "Error navigation to upcoming maint");
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// The analytics tag sits in finally, so the tap is recorded even when navigation throws;
        /// the exception still propagates to the command.
        /// </summary>
        private async Task NavigateToVehicleSpecsPageAsync()
        {
            try
            {
                await navigationService.NavigateTo<VehicleSpecsPageModel>();
            }
            finally
            {
                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.OpenMenuItem, new Dictionary<string, string>
                {
                    { "Item Name", StringResources.GarageHomePageVehicleSpecsListViewItem }
                });
            }
        }

        /// <summary>
        /// With rider access enabled it opens the data and location page; otherwise it falls back
        /// to the subscription activation flow. HideLoading runs on both the success and failure
        /// paths of the first branch.
        /// </summary>
        private async Task NavigateToVehicleDataLocationPageAsync()
        {
            if (FeatureService.IsRiderAccessEnabled())
            {
                userDialogs.ShowLoading(StringResources.LoadingWithDots);
                INavigationResult navigationResult = await navigationService.NavigateTo<VehicleDataLocationPageModel>();
                if (!navigationResult.Success)
                {
                    userDialogs.HideLoading();
                    await HandleNavigationError(null, null, navigationResult.Exception);
                    return;
                }
                userDialogs.HideLoading();
            }
            else
            {
                await NavigateToRideCommandPlusActivationPageAsync();
            }
        }

        /// <summary>
        /// Chooses the external manage URL when noSubs was set by IsSubscriptionVisible, and the
        /// claim-owner page otherwise. Loading is hidden on success and before error handling.
        /// </summary>
        private async Task NavigateToRideCommandPlusActivationPageAsync()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.RideCommandPlus.RideCommandPlusTapped);
            userDialogs.ShowLoading(StringResources.LoadingWithDots);

            if (noSubs)
            {
                var manageUrl = AppConfig.ManageRCPlusSubscriptionUrl;

                await this.navigationService.NavigateToExternalUri(manageUrl);
            }
            else
            {
                INavigationResult navigationResult = await navigationService.NavigateTo<RideCommandPlusActivationClaimOwnerPageModel>();
                if (!navigationResult.Success)
                {
                    userDialogs.HideLoading();
                    await HandleNavigationError(null, null, navigationResult.Exception);
                    return;
                }
            }
            userDialogs.HideLoading();
        }

        /// <summary>
        /// Opens the subscription page behind the loading dialog and hands any navigation failure
        /// to HandleNavigationError.
        /// </summary>
        private async Task NavigateToSubscriptionPageAsync()
        {
            userDialogs.ShowLoading(StringResources.LoadingWithDots);
            INavigationResult navigationResult = await navigationService.NavigateTo<RideCommandPlusSubscriptionPageModel>();
            if (!navigationResult.Success)
            {
                userDialogs.HideLoading();
                await HandleNavigationError(null, null, navigationResult.Exception);
                return;
            }
            userDialogs.HideLoading();
        }

        /// <summary>
        /// Does nothing when the header is not tappable, which IsSubscriptionVisible arranges for
        /// active subscriptions. The subscriptions feature flag chooses between the current and the
        /// older subscription page.
        /// </summary>
        private async Task RideCommandPlusSubscriptionCommandAsync()
        {
            if(RCPlusHeaderTappable)
            {
                userDialogs.ShowLoading(StringResources.LoadingWithDots);
                INavigationResult navigationResult = null;

                if (FeatureService.IsRideCommandPlusSubscriptionsEnabled())
                {
                    navigationResult = await navigationService.NavigateTo<RideCommandPlusSubscriptionPageModel>();
                }
                else
                {
                    navigationResult = await navigationService.NavigateTo<RideCommandPlusSubscriptionPageOldModel>();
                }

                if(!navigationResult.Success)
                {
                    userDialogs.HideLoading();
                    await HandleNavigationError(null, null, navigationResult.Exception);
                    return;
                }
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Uses the full notification list, not only the active safety subset. Example: exactly 1
        /// notification opens its details page, 3 open the list, and 0 do nothing.
        /// </summary>
        private async Task NavigateToBulletinsPageAsync()
        {
            if(VehicleNotificationsCollection.Count == 1)
            {
                await navigationService.NavigateTo<BulletinsOrDtcDetailsPageModel>(VehicleNotificationsCollection[0]);
            }
            else if(VehicleNotificationsCollection.Any())
            {
                await navigationService.NavigateTo<BulletinsListPageModel>(VehicleNotificationsCollection.ToList());
            }
        }

        private async Task NavigateToDiagnosticCodesPageAsync()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.DiagnosticTroubleCodes.DTCDrawerOpened);
            
            // Refreshes ShouldShowDTC first, so a permission revoked since the page loaded is
            // respected.
            await CheckDTCPermissionAsync();

            // Without permission, the codes are replaced with an empty list, which raises every
            // dependent count, and no page opens.
            if(!ShouldShowDTC && DiagnosticCodesCollection != null)
            { 
                DiagnosticCodesCollection = new List<VehicleDiagnosticTroubleCodes>();
                return;
            }

            // Example: of 3 codes, if exactly 1 is unread its details page opens; with 0 or 2
            // unread, the list page receives all 3 codes, including read and dismissed ones.
            if(UnreadDiagnosticCodesCollection?.Count() == 1)
            {
                await navigationService.NavigateTo<BulletinsOrDtcDetailsPageModel>(UnreadDiagnosticCodesCollection.ElementAtOrDefault(0));
            }
            else
            {
                await navigationService.NavigateTo<DiagnosticCodesListPageModel>(DiagnosticCodesCollection.ToList());
            }
        }

        /// <summary>
        /// Tags two events, then opens the reauthentication page. That page carries
        /// OwnerControlsPageModel as its target type, along with the policy, rider, VIN and model
        /// parameters, so owner controls are reached only after reauthentication.
        /// </summary>
        private async Task NavigateToOwnerControlsPageAsync()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.OwnerControls.OwnerControlsTapped);
            var parameters = new Dictionary<string, string> {
                { "Item Name", StringResources.GarageHomePageOwnerControlsListViewItem },
            };
            App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.OpenMenuItem, parameters);

            try
            {
                userDialogs.ShowLoading(StringResources.LoadingWithDots);
                var vehicle = SelectedGarageMember as Vehicle;
                // The page title is the owner-controls text formatted with the title-cased
                // VehicleType.
                var navigationParameters = new NavigationParameters
                {
                    { NavParamKeys.PageTitle, string.Format(StringResources.GarageHomePageOwnerControlsListViewItem, VehicleType.ToTitleCase()) },
                    { NavParamKeys.NavigationType, typeof(OwnerControlsPageModel) },
                    { NavParamKeys.VehicleModelId, vehicle?.ModelId },
                    { NavParamKeys.NavigationTypeParameters, new NavigationParameters
                        {
                            {"VehiclePolicy", vehicle?.ConnectedVehicleData?.VehiclePolicy},
                            {"RiderId", RiderId},
                            {"VehicleVin", vehicle?.Vin},
                            {"VehicleModelId", vehicle?.ModelId},
                        }
                    },
                    { NavParamKeys.ReauthContentType, ReauthContentTypes.CustomControl },
                    { NavParamKeys.ReauthContentTypeContext, ReauthCustomControlTypes.OwnerControls },
                    { NavParamKeys.VehicleModelId, vehicle?.ModelId }
                };
                var navigationResult = await navigationService.NavigateTo<ReauthPageModel>(navigationParameters);
                if(!navigationResult.Success)
                {
                    await HandleNavigationError(null, null, navigationResult.Exception);
                }
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Tags the schedules tap, then follows the same loading, error and finally pattern for the
        /// maintenance schedule page.
        /// </summary>
        private async Task NavigateToMaintenanceSchedulePageAsync()
        {
            try
            {
                App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.GarageMaintSchedulesTapped);
                userDialogs.ShowLoading(StringResources.LoadingWithDots);

                INavigationResult navigationResult = await navigationService.NavigateTo<MaintSchedPageModel>();
                if(!navigationResult.Success)
                {
                    userDialogs.HideLoading();
                    await HandleNavigationError(null, null, navigationResult.Exception);
                }
            }
            catch(Exception e)
            {
                this.Log().Info(e, "Error navigation to maint sched");
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        #endregion


        /// <summary>
        /// Subscribes once per token lifetime: leaving the Authenticated state clears all vehicle
        /// data, and a sync status message about MaintenanceServiceRecord reloads the current tab's
        /// lists.
        /// </summary>
        public override Task OnLoading(object parameter = null)
        {
            if(authenticationStateChangedMessageToken == null)
                authenticationStateChangedMessageToken = eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg => {
                    if(msg.NewAuthenticationState != AuthenticationState.Authenticated)
                    {
                        ClearVehicleInformation();
                    }
                });

            if(maintRecordSyncStatusToken == null)
            {
                // The sync handler awaits the reload and logs and swallows any fault, so a failed
                // refresh never escapes the event hub callback.
                maintRecordSyncStatusToken = eventHub.SubscribeOnUiThread<IndividualSyncStatusMessage>(async msg =>
                {
                    if(msg.Model == typeof(MaintenanceServiceRecord))
                    {
                        await UpdateListForCurrentTabAsync().AwaitAndLogFaulted("async exception caught: [maintRecordSyncStatusToken] GarageHomePageModel.OnLoading ", this).SwallowException();
                    }
                });
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles returning from a child page, then refreshes ownership, maintenance, diagnostic
        /// permission, the iOS widget and notifications.
        /// </summary>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            // Only a present-and-true deleted flag takes the early exit below. A present-but-false
            // flag skips the else branch entirely and goes straight to the common refresh.
            if(parameter is INavigationParameters navigationParameters && navigationParameters.TryGetValue(NavParamKeys.IsSelectedGarageMemberDeleted, out bool isDeleted))
            {
                if(isDeleted)
                {
                    try
                    {
                        userDialogs.ShowLoading();
                        await this.navigationService.PopModal();
                        // After a deletion, if this page is not modal and no SKU members remain,
                        // it also leaves this page, so the user is not left on an empty garage.
                        if(!IsPagePresentedModally && !this.garageService.SkuGarageMembers.Any())
                            await this.navigationService.GoBack();
                    }
                    finally
                    {
                        userDialogs.HideLoading();
                    }
                    return;
                }
            }
            else
            {
                // A returned SelectedVehicle becomes the new selection, which fires
                // OnSelectedGarageMemberChanged while this page is subscribed.
                if(parameter is NavigationParameters parameters && parameters.TryGetValue(NavParamKeys.SelectedVehicle, out Vehicle vehicle))
                {
                    await this.garageService.SetSelectedGarageMember(vehicle);
                }
                else if(parameter is MaintenanceServiceRecord updatedRecord && MaintenanceRecords != null)
                {
                    // An edited record coming back is moved back into its place in
                    // MaintenanceRecords, or added at the top if it is new.
                    UpdateMaintenanceRecordInList(updatedRecord);
                }
                else if(parameter is INavigationParameters parms
                    && parms.TryGetValue(NavParamKeys.FromPageModelType, out Type t)
                    && t == typeof(CheckInContactsPageModel))
                {
                    // Returning from check-in contacts skips the whole refresh below.
                    return;
                }

            }


            // With no garage members left, the selection is cleared, which lets the change handler
            // wipe the displayed vehicle data.
            if(this.garageService?.GarageMembers == null || !this.garageService.GarageMembers.Any())
                await this.garageService.SetSelectedGarageMember(null);

            UpdateOwnerControlVisibility();

            // WhenAll over a single task behaves like awaiting that task directly.
            await Task.WhenAll(UpdateMaintenanceCollectionsTask());

            await CheckDTCPermissionAsync();

            // The maintenance widget is rebuilt on return only on iOS; BuildMaintWidget is not
            // awaited and reports its own failures.
            if(xamarinEssentialsService.DevicePlatform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                BuildMaintWidget();
            }

            RaisePropertyChanges();
        }

        /// <summary>
        /// Returns to the garage list as a modal, optionally asking it to show off-brand vehicles.
        /// </summary>
        public async Task GoBackToList(bool showOffbrand = false)
        {
            await navigationService.GoBack(new NavigationParameters
            {
                { "IsPresentedModally", true },
                { "ShowOffBrandVehicles", showOffbrand },
            });
        }

        /// <summary>
        /// Order matters: register the poller, start LoadData, load the preferred dealer, hook the
        /// service events, then run both handlers once so the UI reflects the current state without
        /// waiting for an event.
        /// </summary>
        public override async Task OnAppearing()
        {
            // The same registration is made in OnNavigatingTo; OnDisappearing removes it by the
            // provider id.
            await this.workPoller.RegisterWorkPollProvider(
                VehicleDataAndLocationWorkPollerProvider,
                PollerFrequencyValue.Active);

            // Starts LoadData through the cached refresh command, which marshals it onto the main
            // thread.
            RefreshCommand.Execute(null);

            Dealer preferredDealer = await this.dealerService.GetPreferredDealer();

            if(preferredDealer != null)
            {
                PreferredDealer = new DealerCellViewModel() { Dealer = preferredDealer, ShowInfoCommand = ShowDealerCommand };
            }

            // These handlers are added on every appearance and removed in OnDisappearing, so the
            // two must stay paired to avoid duplicate handlers.
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
            garageService.OnGarageMembersChanged += GarageService_OnGarageMembersChanged;
            rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;

            GarageService_OnSelectedGarageMemberChanged(this, SelectedGarageMember);
            GarageService_OnGarageMembersChanged(this, garageService.GarageMembers);

            // Refreshes ShouldShowDTC before the cached codes are copied below.
            await CheckDTCPermissionAsync();

            IGarageable garageMember = SelectedGarageMember;
            var selectedVehicle = (garageMember as Vehicle);

            // Only for a Vehicle: telemetry permission, the subscription refresh from the service,
            // and the maintenance widget.
            if(selectedVehicle != null)
            {
                await CheckAndUpdatePermissions(selectedVehicle);
                await this.rcpSubscriptionService.GetAndUpdateAsync(selectedVehicle);
                BuildMaintWidget();
            }

            // Copies the DTC service's cached list when the user may see codes. The
            // permission-denied path clears that cache, so stale codes are not copied back.
            if(ShouldShowDTC && dtcService.DTCList != null)
            {
                DiagnosticCodesCollection = dtcService?.DTCList.ToList() ?? new List<VehicleDiagnosticTroubleCodes>();
            }

            if(maintenanceServiceRecordInView != null)
            {
                if(maintenanceServiceRecordInView.DeletionDate != null)
                {
                    // A record marked deleted is removed from both the member's records and the
                    // bound list, deleted through the garage service, and the lists reloaded, all
                    // on the main thread.
                    await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                    {
                        SelectedGarageMember.MaintenanceRecords.Remove(maintenanceServiceRecordInView);
                        MaintenanceRecords.Remove(maintenanceServiceRecordInView);
                        await this.garageService.DeleteMaintenanceRecord(maintenanceServiceRecordInView);
                        await UpdateMaintenanceCollections();
                        maintenanceServiceRecordInView = null;
                    });
                }
                else
                {
                    // A record that was not deleted is put back in place so edits show without a
                    // reload.
                    UpdateMaintenanceRecordInList(maintenanceServiceRecordInView);
                    maintenanceServiceRecordInView = null;
                }
            }

            // Refreshes the current user's check-in contacts before building the summary text from
            // them.
            if (FeatureService.IsCheckInContactsEnabled())
            {
                await AuthenticationService.UpdateCheckinContacts(this.authStateService.CurrentUser);
                GetCheckInContactDetails();
            }

            await base.OnAppearing();
        }

        /// <summary>
        /// Undoes everything OnLoading and OnAppearing set up. Nulling the tokens lets the next
        /// OnLoading subscribe again.
        /// </summary>
        public override Task OnDisappearing()
        {
            workPoller.UnregisterWorkPollProvider(VehicleDataAndLocationWorkPollerProvider.Id);

            if(authenticationStateChangedMessageToken != null)
            {
                eventHub.Unsubscribe<AuthenticationStateChangedMessage>(authenticationStateChangedMessageToken);
                authenticationStateChangedMessageToken = null;
            }

            if(maintRecordSyncStatusToken != null)
            {
                eventHub.Unsubscribe<IndividualSyncStatusMessage>(maintRecordSyncStatusToken);
                maintRecordSyncStatusToken = null;
            }

            garageService.OnSelectedGarageMemberChanged -= GarageService_OnSelectedGarageMemberChanged;
            garageService.OnGarageMembersChanged -= GarageService_OnGarageMembersChanged;
            rolesService.OnVehiclePolicyUpdated -= RolesService_OnVehiclePolicyUpdated;

            return base.OnDisappearing();
        }

        /// <summary>
        /// Registers the poller and reads the navigation parameters; a MaintenanceServiceRecord
        /// argument is instead placed into the records list.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            await this.workPoller.RegisterWorkPollProvider(
                VehicleDataAndLocationWorkPollerProvider,
                PollerFrequencyValue.Active);

            if(parameter is INavigationParameters navParameters)
            {
                await this.ProcessNavigationParameters(navParameters);
            }
            else if(parameter is MaintenanceServiceRecord model)
            {
                if(MaintenanceRecords != null)
                    UpdateMaintenanceRecordInList(model);
            }
        }

        /// <summary>
        /// Both tabs use the same update. The tab check inside UpdateMaintenanceCollectionsTask
        /// decides whether lists are loaded or cleared.
        /// </summary>
        public Task UpdateListForCurrentTabAsync()
        {
            return UpdateMaintenanceCollectionsTask();
        }

        /// <summary>
        /// Returns true for null or ordinary parameters, and false only after the deleted-member
        /// flow has popped the modal.
        /// </summary>
        private async Task<bool> ProcessNavigationParameters(INavigationParameters navParameters)
        {
            if(navParameters == null)
            {
                return true;
            }

            // A missing key leaves the current flag unchanged rather than resetting it.
            if(navParameters.TryGetValue(NavParamKeys.IsPresentedModally, out bool isPresentedModally))
                IsPagePresentedModally = isPresentedModally;

            if(navParameters.TryGetValue(NavParamKeys.FromPageModelType, out Type t))
                IsHomePageSelection = t == typeof(HomePageModel);

            // The same deleted-member handling as in OnNavigatingBackTo: pop the modal, and leave
            // this page too when no SKU members remain.
            if(navParameters.TryGetValue(NavParamKeys.IsSelectedGarageMemberDeleted, out bool isDeleted) && isDeleted)
            {
                try
                {
                    userDialogs.ShowLoading();
                    await this.navigationService.PopModal();
                    if(!IsPagePresentedModally && !this.garageService.SkuGarageMembers.Any())
                        await this.navigationService.GoBack();
                }
                finally
                {
                    userDialogs.HideLoading();
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps the maintenance update and logs any failure, so LoadData still goes on to load
        /// vehicle information.
        /// </summary>
        private async Task UpdateMaintenanceInformation(bool withSync)
        {
            try
            {
                await UpdateMaintenanceCollections();
            }
            catch(Exception e)
            {
                this.Log().Error(e, "Error loading maintenance data in garage.");
            }

            return;
        }

        /// <summary>
        /// Loads in a fixed order: maintenance, vehicle information, widget, dealers. Example: the
        /// first load passes withSync=false and shows no spinner; later refreshes pass true and
        /// show IsLoading.
        /// </summary>
        async Task LoadData()
        {
            try
            {
                if (!isFirstLoad)
                    IsLoading = true;
                await UpdateMaintenanceInformation(!isFirstLoad);
                await UpdateVehicleInformation(!isFirstLoad);
                BuildMaintWidget();
                await SetupDealers();
            }
            catch(Exception e)
            {
                this.Log().Error(e, "GarageListPageModel - LoadData");
            }
            finally
            {
                // Cleared in finally, so even a failed first load makes later loads use sync and
                // the spinner.
                if(isFirstLoad)
                    isFirstLoad = false;

                IsLoading = false;
            }
        }

        /// <summary>
        /// Uses the map camera centre when no current location is set and the centre is an ILatLon;
        /// otherwise it lets the dealer service choose with a null location. Failures are only
        /// logged as warnings.
        /// </summary>
        async Task SetupDealers()
        {
            try
            {
                IsLocationEnabled = await dealerService.IsCurrentLocationSet();

                if(!IsLocationEnabled && mapPageModel.Mapbox?.CurrentCamera?.Center is ILatLon latLon)
                    await SetDealers(latLon);
                else
                    await SetDealers();
            }
            catch(Exception e)
            {
                this.Log().Warn(e, "Unable to load dealers.");
            }
        }

        /// <summary>
        /// Keeps an edited record at its old position, or puts a record that is not in the list at
        /// the top. Example: in [A,B,C], updating A removes it from index 0 and reinserts it at 0;
        /// updating C removes it from index 2 and reinserts it at 2, the end of the shortened list.
        /// </summary>
        void UpdateMaintenanceRecordInList(MaintenanceServiceRecord maintenanceRecord)
        {
            if(MaintenanceRecords.Contains(maintenanceRecord))
            {
                int index = MaintenanceRecords.IndexOf(maintenanceRecord);
                MaintenanceRecords.RemoveAt(index);
                // The index drops by one only when it equals the last valid index of the shortened
                // list and is not 0.
                if(index != 0 &&
                    index == MaintenanceRecords.Count - 1)
                    index--;

                MaintenanceRecords.Insert(index, maintenanceRecord);
            }
            else
            {
                MaintenanceRecords.Insert(0, maintenanceRecord);
            }
        }

        /// <summary>
        /// Each call cancels and disposes the previous token source, so a caller still waiting on
        /// an earlier update is released. The earlier task itself keeps running; only the wait is
        /// abandoned.
        /// </summary>
        async Task UpdateMaintenanceCollections()
        {
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();

            cancellationTokenSource = new CancellationTokenSource();

            // This completion source is cancelled through the registration below, which lets a
            // newer call end this call's wait.
            var tcs = new TaskCompletionSource<Task>();

            cancellationTokenSource.Token.Register(() =>
            {
                tcs.TrySetCanceled();
            });

            var task = UpdateMaintenanceCollectionsTask();

            // Returns when either the update finishes or a newer call cancels the wait. WhenAny
            // does not rethrow, so a fault in the update does not reach the caller.
            await Task.WhenAny(task, tcs.Task);
        }

        /// <summary>
        /// For a Vehicle, codes and notifications load in parallel. The Maintenance tab then loads
        /// records and reminders, while any other tab clears both lists.
        /// </summary>
        async Task UpdateMaintenanceCollectionsTask()
        {
            if((SelectedGarageMember as Vehicle) is Vehicle)
            {
                await Task.WhenAll(UpdateVehicleDiagnosticTroubleCodesAsync(), UpdateVehicleNotificationsAsync());
            }

            // Only the Maintenance tab fetches records; the Info tab goes to the else branch and
            // empties both lists.
            if(CurrentTab == GaragePageSegment.Maintenance)
            {
                // Records are fetched for whatever member is selected, even a non-Vehicle, before
                // the type check below.
                updatedRecords = await this.garageService.GetMaintenanceRecordsForSelectedVehicle(SelectedGarageMember);

                if(SelectedGarageMember is Vehicle selectedVehicle)
                {
                    LoadingServiceRecords = true;
                    LoadingMaintenanceRecords = true;

                    // A snapshot of the Vin and Guid taken before the awaits below, compared with
                    // the selection afterwards so records from a previously selected vehicle are
                    // not shown.
                    var localSelectedVehicle = new Vehicle()
                    {
                        Vin = selectedVehicle.Vin,
                        Guid = selectedVehicle.Guid,
                    };
                    ((IGarageable)localSelectedVehicle).MaintenanceRecords = updatedRecords == null ? new ObservableCollection<MaintenanceServiceRecord>() : new ObservableCollection<MaintenanceServiceRecord>(updatedRecords);

                    // Reminders are looked up by the vehicle's GuidKey.
                    var reminders = await this.maintenanceReminderService.GetAll(selectedVehicle.GuidKey);
                    vehicleMaintenanceReminderCollection = reminders == null ? new ObservableCollection<MaintenanceReminder>() : new ObservableCollection<MaintenanceReminder>(reminders);
                    vehicleMaintenanceReminderCollection = new ObservableCollection<MaintenanceReminder>();

                    // Convert Observable for Reminders
                    var remindersObservableCollection = new ObservableCollection<ModelBase>();
                    // Reminders are copied into ModelBase items so they can sit in the mixed
                    // ServiceRecords list.
                    remindersObservableCollection.AddRange(new ObservableCollection<MaintenanceReminder>(vehicleMaintenanceReminderCollection));

                    // Sorted newest first by CreationDate.
                    ServiceRecords = new ObservableCollectionEx<ModelBase>(remindersObservableCollection.OrderByDescending(model => model.CreationDate));
                    LoadingServiceRecords = false;

                    // Example: if the user switches vehicles while reminders load, the Guids
                    // differ and these records are dropped. When the fetched list is empty, the
                    // previous MaintenanceRecords stays in place.
                    if(localSelectedVehicle.Guid == SelectedGarageMember.Guid
                        && ((IGarageable)localSelectedVehicle).MaintenanceRecords.Any())
                    {
                        MaintenanceRecords = new ObservableCollectionEx<ModelBase>(((IGarageable)localSelectedVehicle).MaintenanceRecords);
                        RaisePropertyChanged(nameof(ShowServiceNotificationsPlaceholder));
                        RaisePropertyChanged(nameof(ShowMaintenanceRecordsPlaceholder));
                        RaisePropertyChanged(nameof(HasMaintenanceRecords));
                        RaisePropertyChanged(nameof(HasServiceRecords));
                    }

                    LoadingMaintenanceRecords = false;
                }
                else
                {
                    // A non-Vehicle member such as a Generator only logs a warning here and
                    // refreshes IsVehicleSelected.
                    Console.WriteLine(string.Format("WARNING: {0}.UpdateMaintenanceCollectionsTask() only supports Vehicle!", this));
                    RaisePropertyChanged(nameof(IsVehicleSelected));
                }
            }
            else
            {
                // Replacing both lists raises HasServiceRecords and HasMaintenanceRecords.
                ServiceRecords = new ObservableCollectionEx<ModelBase>();
                MaintenanceRecords = new ObservableCollectionEx<ModelBase>();
            }
        }

        /// <summary>
        /// Checks the diagnostic permission, then either loads codes for the VIN or clears both the
        /// local list and the DTC service's cache.
        /// </summary>
        async Task UpdateVehicleDiagnosticTroubleCodesAsync()
        {
            var selectedVehicle = (SelectedGarageMember as Vehicle);
            
            if (selectedVehicle != null)
            {
                var hasPermission = false;

                // When the connected data carries a policy contract, the check runs against that
                // contract; otherwise it runs by VIN.
                if (selectedVehicle.ConnectedVehicleData?.VehiclePolicy is VehiclePolicyContract policyContract)
                {
                    hasPermission = await rolesService.HasPermissionAsync("view_vehicle_diagnostic", policyContract);
                }
                else
                {
                    hasPermission = await rolesService.HasPermissionAsync(selectedVehicle.Vin, "view_vehicle_diagnostic", true);
                }
                if (hasPermission)
                {
                    ShouldShowDTC = true;

                    // A null result from the service becomes an empty list, so the collection is
                    // never null.
                    var diagnosticCollection = await dtcService.GetDtcsAsync(selectedVehicle.Vin);
                    DiagnosticCodesCollection = diagnosticCollection?.ToList() ?? new List<VehicleDiagnosticTroubleCodes>();
                }
                else
                {
                    ShouldShowDTC = false;
                    DiagnosticCodesCollection = new List<VehicleDiagnosticTroubleCodes>();
                    // The cache is cleared so OnAppearing, which copies dtcService.DTCList, cannot
                    // bring back codes the user may no longer see.
                    dtcService?.DTCList.Clear();
                }
            }
        }

        /// <summary>
        /// Only for a Vehicle. An empty VIN or a null result gives an empty list, so bindings never
        /// see null.
        /// </summary>
        async Task UpdateVehicleNotificationsAsync()
        {
            if((SelectedGarageMember as Vehicle) is Vehicle vehicle)
            {
                IList<VehicleNotification> collection = null;

                if(!string.IsNullOrEmpty(vehicle.Vin))
                {
                    var notifications = await this.serviceNotificationService.GetVehicleNotifications(vehicle.Vin);
                    collection = notifications?.ToList();
                }

                VehicleNotificationsCollection = collection ?? new List<VehicleNotification>();
            }
        }

        /// <summary>
        /// Steps run in order: warranty, resources, maintenance lists, owner-control notifications.
        /// The first exception stops the remaining steps and is logged.
        /// </summary>
        async Task UpdateVehicleInformation(bool withSync)
        {
            // With nothing selected there is nothing to fetch; ClearVehicleInformation handles
            // that case elsewhere.
            if(SelectedGarageMember == null)
                return;

            try
            {
                await UpdateWarranty();
                await UpdateResourceCollection(withSync);
                await UpdateMaintenanceCollections();
                UpdateOwnerControlVisibility();
            }
            catch(Exception e)
            {
                this.Log().Error(e, "Error loading selected vehicle information in garage.");
            }
        }

        /// <summary>
        /// The work-poller callback. It fills in the connected status when unknown, and for
        /// connected equipment refreshes telemetry permission and eligibility.
        /// </summary>
        async Task UpdateVehicleDataAndLocationVisibility()
        {
            try
            {
                // No VIN means no selected Vehicle, so polling does no work except the
                // notifications raised in finally.
                if(string.IsNullOrEmpty(SelectedVehicleVIN))
                    return;

                IGarageable garageMember = SelectedGarageMember;

                if (garageMember is Vehicle selectedVehicle)
                {
                    // Connected status is fetched only while it is still unknown (null), and only
                    // with the owner-controls feature on.
                    if (selectedVehicle.IsConnectedEquipment == null && FeatureService.IsOwnerControlsEnabled())
                    {
                        await connectedVehicleDeviceManagementService.GetVehicleConnectedStatus(selectedVehicle);
                    }

                    // False or still-null status both fall through to hiding vehicle health.
                    if (selectedVehicle.IsConnectedEquipment == true)
                    {
                        await CheckAndUpdatePermissions(selectedVehicle);
                        await connectedVehicleDeviceManagementService.GetVehicleEligibilityStatus(selectedVehicle);

                        return;
                    }
                    else
                    {
                        IsVehicleHealthVisible = false;
                    }
                }
            }
            finally
            {
                // Runs on every path, including the early returns, so ownership-based rows are
                // always re-read.
                UpdateOwnerControlVisibility();
            }
        }

        /// <summary>
        /// The telemetry permission is checked only for a vehicle with a valid subscription;
        /// missing subscription data counts as invalid and hides vehicle health.
        /// </summary>
        async Task CheckAndUpdatePermissions(Vehicle vehicle)
        {
            if (vehicle.ConnectedVehicleData?.HasValidRideCommandPlusSubscription ?? false)
            {
                IsVehicleHealthVisible = await rolesService.HasPermissionAsync(vehicle.Vin, PermissionKeys.ViewTelemetryKey, true);
                return;
            }
            IsVehicleHealthVisible = false;
        }

        /// <summary>
        /// Raises every ownership-derived flag, because they read the selected member's connected
        /// data, which may have changed.
        /// </summary>
        void UpdateOwnerControlVisibility()
        {
            RaisePropertyChanged(nameof(UserIsOwner));
            RaisePropertyChanged(nameof(HasOwner));
            RaisePropertyChanged(nameof(OtherOwner));
            RaisePropertyChanged(nameof(IsRideCommandPlusVisible));
            RaisePropertyChanged(nameof(IsCheckInContactsVisible));
            RaisePropertyChanged(nameof(IsOwnersControlsOptionVisible));
        }

        /// <summary>
        /// Fetches the warranty, then raises the expiration text and the extended-warranty option.
        /// </summary>
        async Task UpdateWarranty()
        {
            Warranty tempWarranty = null;

            try
            {
                tempWarranty = await this.garageService.GetVehicleWarranty(SelectedGarageMember);
            }
            catch(Exception e)
            {
                // Network failures are not logged; other failures are logged with the member's
                // GuidKey.
                if(!e.IsNetworkException())
                    this.Log().Warn(e, string.Format("Unable to get warranty information for vehicle with guid {0}", SelectedGarageMember.GuidKey));
            }

            // A null result or a failure leaves the previously stored warranty in place.
            if(tempWarranty != null)
                selectedVehicleWarranty = tempWarranty;

            RaisePropertyChanged(nameof(WarrantyExpiration));
            RaisePropertyChanged(nameof(ShouldShowExtendedWarrantyOption));
        }

        /// <summary>
        /// Sets the five resource URLs for a Vehicle. The manual comes from the VIN's first
        /// resource, and the others are SKU defaults adjusted by brand.
        /// </summary>
        async Task UpdateResourceCollection(bool withSync)
        {
            // The fallback when there is no VIN or no resources come back.
            string ownersManualUrl = AppConfig.DefaultOwnersManualUrl;

            if((SelectedGarageMember as Vehicle) is Vehicle vehicle)
            {
                if(vehicle.Vin != null)
                {
                    // withSync is forwarded to the VIN service; LoadData passes false on the first
                    // load.
                    var resources = await this.vinService.GetResources(vehicle.Vin, withSync);

                    // Only the first resource's URL is used as the owner's manual.
                    if(!resources.IsNullOrEmpty())
                        ownersManualUrl = resources.ToList()[0].Url;
                }

                var maintSuppliesUrl = AppConfig.GetMaintenanceItemsUrl();
                var partsCatalogUrl = AppConfig.GetPartsCatalogUrl();
                var vehicleHelpUrl = AppConfig.GetVehicleHelpUrl();
                var recommendedMaintUrl = AppConfig.GetRecommendedMaintenanceUrl();

                // An empty or blank brand keeps the SKU defaults unchanged.
                var brandForWeb = vehicle.GetBrandForURL();

                if(!string.IsNullOrWhiteSpace(brandForWeb))
                {
                    // One specific brand value switches all four links to the VIC SKU URLs.
                    if(brandForWeb == "victory")
                    {
                        maintSuppliesUrl = AppConfig.GetMaintenanceItemsUrl(AppSku.VIC);
                        partsCatalogUrl = AppConfig.GetPartsCatalogUrl(AppSku.VIC);
                        vehicleHelpUrl = AppConfig.GetVehicleHelpUrl(AppSku.VIC);
                        recommendedMaintUrl = AppConfig.GetRecommendedMaintenanceUrl(AppSku.VIC);
                    }
                    else if(AppConfig.AppSku == AppSku.ORV)
                    {
                        // For the ORV SKU the default URLs are format templates, and the brand
                        // fills their placeholder. The recommended-maintenance link uses the short
                        // brand form instead.
                        maintSuppliesUrl = string.Format(maintSuppliesUrl, brandForWeb);
                        partsCatalogUrl = string.Format(partsCatalogUrl, brandForWeb);
                        vehicleHelpUrl = string.Format(vehicleHelpUrl, brandForWeb);
                        var shortBrand = vehicle.GetShortBrandForURL();
                        recommendedMaintUrl = string.Format(recommendedMaintUrl, shortBrand);
                    }
                }

                // Each setter raises its Has* flag and its navigate command, so the rows update as
                // each one is set.
                OwnersManualUrl = ownersManualUrl;
                VehicleHelpUrl = vehicleHelpUrl;
                RecommendedMaintenanceUrl = recommendedMaintUrl;
                MaintenanceSuppliesUrl = maintSuppliesUrl;
                PartsCatalogUrl = partsCatalogUrl;
            }
            else
            {
                // Non-Vehicle members keep whatever URLs were set before.
                Console.WriteLine(string.Format("WARNING: {0}.UpdateResourceCollection() only supports Vehicle!", this));
            }
        }

        /// <summary>
        /// Resets URLs, warranty, notifications, reminders and both record lists, then raises the
        /// dependent flags. It runs on sign-out and when the selection becomes null.
        /// </summary>
        void ClearVehicleInformation()
        {
            try
            {
                OwnersManualUrl = string.Empty;
                VehicleHelpUrl = string.Empty;
                RecommendedMaintenanceUrl = string.Empty;
                MaintenanceSuppliesUrl = string.Empty;
                PartsCatalogUrl = string.Empty;
                selectedVehicleWarranty = null;
                // Assigning new empty collections rather than clearing the old ones makes the
                // setters raise their notifications.
                VehicleNotificationsCollection = new ObservableCollection<VehicleNotification>();
                vehicleMaintenanceReminderCollection = new ObservableCollection<MaintenanceReminder>();
                ServiceRecords = new ObservableCollectionEx<ModelBase>();
                MaintenanceRecords = new ObservableCollectionEx<ModelBase>();
                RaisePropertyChanged(nameof(WarrantyExpiration));
                RaisePropertyChanged(nameof(ShowServiceNotificationsPlaceholder));
                RaisePropertyChanged(nameof(ShowMaintenanceRecordsPlaceholder));
                RaisePropertyChanged(nameof(HasMaintenanceRecords));
                RaisePropertyChanged(nameof(HasServiceRecords));
                RaisePropertyChanged(nameof(HasMaintenanceSchedule));
            }
            catch(Exception e)
            {
                this.Log().Warn(e, "Error clearing vehicle information in garage.");
            }
        }

        async Task NavigateToVehicleHealth()
        {
            await navigationService.NavigateTo<AdditionalVehicleHealthPageModel>();
        }

        /// <summary>
        /// Opens the editor that matches the member type, or starts the add-vehicle flow when
        /// nothing is selected.
        /// </summary>
        async Task EditVehicle()
        {
            // Ignores calls while a previous edit is still navigating, so double taps do not open
            // two editors.
            if(isBusy)
                return;
            try
            {
                isBusy = true;
                if(SelectedGarageMember != null && SelectedGarageMember is Vehicle vehicle)
                {
                    App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.TapEditVehicle);
                    await navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(new AddVehiclePageModelArguments() { Vehicle = vehicle });
                }
                else if(SelectedGarageMember != null && SelectedGarageMember is Generator generator)
                {
                    App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.TapEditGenerator);

                    // Generators follow the modal rule: push inside an existing modal, otherwise
                    // open a new one.
                    if(IsPagePresentedModally)
                        await navigationService.NavigateTo<AddOrEditGeneratorDetailsPageModel>(new AddGeneratorPageModelArguments() { Generator = generator, PageMode = AddOrEditGeneratorDetailsPageModeValue.Edit });
                    else
                        await navigationService.NavigateToModal<AddOrEditGeneratorDetailsPageModel>(new AddGeneratorPageModelArguments() { Generator = generator, PageMode = AddOrEditGeneratorDetailsPageModeValue.Edit });
                }
                else if(SelectedGarageMember != null)
                {
                    // Other member types only log a warning.
                    Console.WriteLine(string.Format("WARNING: Edit/AddVehicle() does not support type of '{0}'!", SelectedGarageMember.GetType()));
                }
                else
                {
                    // With no selection, editing turns into adding a vehicle.
                    await AddVehicleCommand.ExecuteAsync();
                }
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Sets ShouldShowDTC from the diagnostics permission. For non-Vehicle members, or with no
        /// selection, the previous value stays as it is.
        /// </summary>
        async Task CheckDTCPermissionAsync()
        {
            var selectedVehicle = (SelectedGarageMember as Vehicle);

            var hasPermission = false;

            if (selectedVehicle != null)
            {
                if(selectedVehicle.ConnectedVehicleData?.VehiclePolicy is VehiclePolicyContract policyContract)
                {
                    hasPermission = await rolesService.HasPermissionAsync(PermissionKeys.ViewDiagnosticsKey, policyContract);
                }
                else
                {
                    // Without a policy contract, the permission is checked by VIN, with false as
                    // the third argument.
                    hasPermission = await rolesService.HasPermissionAsync(selectedVehicle.Vin, PermissionKeys.ViewDiagnosticsKey, false);
                }
                if (hasPermission)
                {
                    ShouldShowDTC = true;
                }
                else
                {
                    ShouldShowDTC = false;
                }
            }
        }

        /// <summary>
        /// The service returns preferred and nearby dealers together for the given location, or for
        /// a null location.
        /// </summary>
        async Task SetDealers(ILatLon location = null)
        {
            (IEnumerable<Dealer> preferredDealers, IEnumerable<Dealer> nearbyDealers) = await dealerService.GetPreferredAndNearbyDealers(location);
            NearbyDealers = nearbyDealers;

            // The Select is lazy: each enumeration of PreferredDealerCellViewModels creates new
            // cell view models. A null preferred list throws here.
            PreferredDealerCellViewModels = preferredDealers.Select((dealer) =>
            {
                                      return new DealerCellViewModel() { Dealer = dealer, ShowInfoCommand = ShowDealerCommand };
                                  });
        }

        /// <summary>
        /// Example: 0 dealers gives an empty string, 1 the singular title, 3 the plural title.
        /// </summary>
        string GetNearbyDealersHeaderText()
        {
            if(NearbyDealers.IsNullOrEmpty())
                return string.Empty;
            else if(NearbyDealers.Count() == 1)
                return StringResources.DealersListPageNearbyDealerTitle;
            else
                return StringResources.DealersListPageNearbyDealersTitle;
        }

        /// <summary>
        /// Builds the check-in summary text and indicators from the current user's contacts. Any
        /// failure is logged and leaves the Add text.
        /// </summary>
        private void GetCheckInContactDetails()
        {
            var user = this.authStateService.CurrentUser;

            // Starts with the Add text, so every early return leaves the row inviting the user to
            // add a contact.
            CheckInContactDetails = StringResources.DialogAdd;

            // This returns only for an empty list. A null user or list compares as not false, so
            // it falls through to the try block.
            if(user?.CheckInContacts?.Any() == false)
            {
                return;
            }

            try
            {
                // Keeps the rider's own contacts that have not opted out; with a null user the
                // Count below throws, and the catch logs the failure.
                var checkInContacts = user?.CheckInContacts.Where((c) => c.RiderId == RiderId && !c.ContactOptedOut);
                var userContactCount = checkInContacts.Count();
                if(userContactCount == 0)
                {
                    return;
                }

                // The earliest-created contact names the row.
                var contact = checkInContacts.OrderBy(c => c.CreationDate).FirstOrDefault();
                // Example: 3 matching contacts, the earliest named "Contact A", gives "Contact A
                // +2"; a single contact shows the name alone.
                var additionalContactsText = userContactCount > 1 ? $" +{ userContactCount - 1}" : string.Empty;
                CheckInContactDetails = $"{contact.FullName}{additionalContactsText}";

                // Updated Check In Contacts Title based on status
                if(checkInContacts.Any((c) => c.VerificationStatus.Contains(StringResources.CheckInContactNotVerifiedText)))
                {
                    // Triggered when any status contains the not-verified text; the counts below
                    // use exact equality, so a status that only contains that text is counted as
                    // not set.
                    HasTitleIndicator = true;
                    var verifiedCount = checkInContacts.Count(c => c.VerificationStatus == StringResources.CheckInContactVerifiedText);
                    var unVerifiedCount = checkInContacts.Count(c => c.VerificationStatus == StringResources.CheckInContactNotVerifiedText);
                    // Statuses that are neither exactly verified nor exactly not verified.
                    var statusNotSetCount = checkInContacts.Count(c => c.VerificationStatus != StringResources.CheckInContactVerifiedText && c.VerificationStatus != StringResources.CheckInContactNotVerifiedText);
                    HasUnverifiedCheckInContact = unVerifiedCount > 0;
                    if(unVerifiedCount > 0)
                    {
                        CheckInContactDetails = $"{unVerifiedCount} {StringResources.OfText} {userContactCount} {StringResources.CheckInContactNotVerifiedText.ToLower()}";
                    }
                    // Example: 1 of 3 not verified shows "1 of 3 not verified" in the localized
                    // words. When every contact is exactly not verified, it shows only that text
                    // with its first letter in upper case.
                    if(verifiedCount == 0 && statusNotSetCount == 0 && unVerifiedCount > 0)
                    {
                        var notVerifiedText = StringResources.CheckInContactNotVerifiedText.ToLower();
                        CheckInContactDetails = char.ToUpper(notVerifiedText[0]) + notVerifiedText.Substring(1);
                    }
                }
                else
                {
                    HasUnverifiedCheckInContact = false;
                    HasTitleIndicator = false;
                }
            }
            catch(Exception e)
            {
                this.Log().Warn(e, $"Failed to get checkin contact details for the user.");
            }
        }

        /// <summary>
        /// An async void wrapper, so callers cannot await it and continue before the widget is
        /// ready. It catches and logs exceptions, because an exception escaping an async void
        /// method is not observed by any caller.
        /// </summary>
        private async void BuildMaintWidget()
        {
            try
            {
                await BuildMaintWidgetAsync();
            }
            catch(Exception ex)
            {
                this.Log().Warn(ex, $"Maintenance Schedule build failed");
            }
        }

        /// <summary>
        /// Only for a Vehicle. It checks the FCS flag, then builds a fresh widget from the user,
        /// the VIN's policy and the schedule, and swaps it in.
        /// </summary>
        private async Task BuildMaintWidgetAsync()
        {
            if((SelectedGarageMember as Vehicle) is Vehicle vehicle)
            {
                // Storing the flag raises HasMaintenanceSchedule. When it is off the method stops
                // here, and the old widget stays with HasMaintenanceSchedule false.
                MRFCSEnabled = await this.fcsService.IsFeatureEnabledForVehicle(vehicle.Vin, "MaintenanceReminders");

                if(!MRFCSEnabled)
                    return;
                
                // Update Maintenance Schedule widget
                var upcomingService = upcomingServiceWidgetViewModelFactory();
                // Loads the user so the profile can be passed into the widget.
                var user = await authStateService.Get();

                var maintSchedule = new MaintenanceSchedule();
                if(vehicle != null)
                {
                    vehiclePolicy = await rolesService.GetVehiclePolicy(vehicle.Vin);
                    maintSchedule = await maintService.GetMaintenanceScheduleAsync(vehicle, true);
                }
                // The widget is filled before it is assigned, so bindings never see a half-built
                // widget. The assignment raises HasMaintenanceSchedule.
                upcomingService.SetItem((vehicle, vehiclePolicy, user?.Profile, maintSchedule));
                UpcomingService = upcomingService;
            }
        }

        /// <summary>
        /// Refills the existing widget in place, taking the policy from the vehicle's connected
        /// data instead of fetching it by VIN.
        /// </summary>
        async Task LoadUpcomingServiceAsync()
        {
            MaintenanceSchedule maintSchedule = null;

            if(UpcomingService == null)
                return;

            var vehicle = SelectedGarageMember as Vehicle;
            var user = authStateService.CurrentAuthenticatedUser;
            var userProfile = user?.Profile;

            if(vehicle != null)
            {
                maintSchedule = await maintService.GetMaintenanceScheduleAsync(vehicle, true);
            }

            // The vehicle, policy and schedule may each be null when no Vehicle is selected.
            UpcomingService.SetItem((vehicle, vehicle?.ConnectedVehicleData?.VehiclePolicy, userProfile, maintSchedule));
        }

        /// <summary>
        /// Reloads the widget, then reselects the service with the same interval key so the user's
        /// choice survives the refresh.
        /// </summary>
        async Task RefreshUpcomingServiceAsync()
        {
            if(UpcomingService == null)
                return;

            await LoadUpcomingServiceAsync();

            // If nothing was selected, or the key is empty, the widget keeps whatever selection
            // the reload produced.
            var currentIntervalKey = UpcomingService.SelectedService?.IntervalKey;

            if(!string.IsNullOrEmpty(currentIntervalKey))
            {
                var newService = UpcomingService.Services?.FirstOrDefault(s => s.IntervalKey == currentIntervalKey);

                if(newService != null)
                {
                    UpcomingService.SelectedService = newService;
                }
            }
        }

        /// <summary>
        /// Raises every selection-derived property, then wipes the displayed data when the
        /// selection becomes null.
        /// </summary>
        private void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            RaisePropertyChanges();

            if(SelectedGarageMember == null)
            {
                ClearVehicleInformation();
            }
        }

        private void GarageService_OnGarageMembersChanged(object sender, IEnumerable<IGarageable> e)
        {
            RaisePropertyChanges();
        }

        /// <summary>
        /// Raising IsSubscriptionVisible makes bound views call its getter again, which also
        /// recomputes the subscription text, indicator and tappable flag.
        /// </summary>
        private void RaisePropertyChanges()
        {
            RaisePropertyChanged(nameof(SkuVehicles));
            RaisePropertyChanged(nameof(SelectedGarageMember));
            RaisePropertyChanged(nameof(ShouldShowAddVehicle));
            RaisePropertyChanged(nameof(SelectedVehicleVIN));
            RaisePropertyChanged(nameof(HasMaintenanceSchedule));
            RaisePropertyChanged(nameof(OtherVehiclesHaveActiveAlerts));
            RaisePropertyChanged("CurrentServiceInterval");
            RaisePropertyChanged(nameof(ShowDebugBG));
            RaisePropertyChanged(nameof(DisplayDTC));
            RaisePropertyChanged(nameof(IsSubscriptionVisible));
            RaisePropertyChanged(nameof(IsVehicleSettingsVisible));
        }


        /// <summary>
        /// Runs only when the updated policy belongs to the selected Vehicle's VIN. It is async
        /// void, so each awaited step logs and swallows its own faults.
        /// </summary>
        private async void RolesService_OnVehiclePolicyUpdated(object sender, VehiclePolicyContract e)
        {
            var selectedVehicle = (SelectedGarageMember as Vehicle);

            if(selectedVehicle != null && selectedVehicle.Vin == e.Vin)
            {
                UpdateOwnerControlVisibility();
                // The maintenance refresh runs before the permission check, so the codes reload
                // under the new policy before ShouldShowDTC is updated.
                await Task.WhenAll(UpdateMaintenanceCollectionsTask()).AwaitAndLogFaulted("async exception caught: GarageHomePageModel.RolesService_OnVehiclePolicyUpdated WhenAll", this).SwallowException();
                await CheckDTCPermissionAsync().AwaitAndLogFaulted("async exception caught: GarageHomePageModel.RolesService_OnVehiclePolicyUpdated CheckDTCPermissionAsync", this).SwallowException();
            }
        }
    }
}
