/*
 * Decides whether a home-page card for the selected vehicle's next maintenance service is shown,
 * and keeps its upcoming-service widget up to date. The garage selection handler runs on selection
 * changes, on metric-unit change messages, and once from InitializeAsync. It checks that the
 * member is a connected vehicle whose policy owner grant matches the signed-in profile, and that
 * it is not an IND app SKU vehicle whose model id contains the Carbide code. It then posts the
 * visibility decision through the thread helper. A card that passes is rebuilt by
 * UpdateWidgetData, which fetches the maintenance schedule and vehicle policy into a new widget.
 * The card stays only when the current service is at least 90 percent along, not dismissed, and
 * enabled for the vehicle. selectedVehicle and UpcomingService are shared by the handler, the
 * widget build and the dismissal key.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MongoDB.Bson;
using DalleVik.Portable.Common.Events;
using RoleService.Contracts;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.PageModels.Maintenance;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.Models
{
    public class NextServiceCardModel : BindableBase, IHomePageCard, IInitializeAsync, IEnableLogger, IPageLifecycleAware
    {
        public const int OrderIndexDefault = 1;
        /// <summary>
        /// This is the prefix of the preferences key. The full key appends "+", the VIN, "+" and
        /// the selected service's interval key, so a dismissal applies to one vehicle and one
        /// interval only. A null VIN or interval key adds an empty segment, e.g. VIN V1 with no
        /// interval gives IsNextServiceCardDismissedKey+V1+.
        /// </summary>
        public const string IsNextServiceCardDismissedKey = "IsNextServiceCardDismissedKey";
        /// <summary>
        /// Substring looked for in the model id of IND app SKU vehicles; a match hides the card.
        /// </summary>
        private const string Carbide = "N25S";
        private readonly IRolesService rolesService;
        private readonly IGarageService garageService;
        private readonly Func<IUpcomingServiceWidgetViewModel> upcomingServiceWidgetViewModelFactory;
        private readonly INavigationService navigationService;
        private readonly IMaintenanceService maintService;
        private readonly IFeatureService featureService;
        private readonly IEventHub eventHub;
        private readonly IAuthStateService authStateService;
        private readonly IFCSService fcsService;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IXamarinEssentialsService xamarinEssentialsService;
        private ICommand detailButtonCommand;
        private ICommand tappedCommand;
        private ICommand dismissCardCommand;
        private bool isInitialized;
        private Vehicle selectedVehicle;
        private UserProfileDetail selectedProfile;
        private VehiclePolicyContract vehiclePolicy;
        private bool showDebugInfo;
        /// <summary>
        /// Policy carried on the connected vehicle data, used by the ownership check; it is null if
        /// any link in the chain is null. It is distinct from the vehiclePolicy field, which
        /// BuildMaintWidgetAsync fetches from the roles service.
        /// </summary>
        private VehiclePolicyContract SelectedVehiclePolicy => selectedVehicle?.ConnectedVehicleData?.VehiclePolicy;
        private bool isVisible;

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                if (isVisible == value)
                {
                    return;
                }

                isVisible = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsLoading { get; }
        private int orderIndex = OrderIndexDefault;

        public int OrderIndex
        {
            get => orderIndex;
            set
            {
                if (orderIndex == value)
                {
                    return;
                }

                orderIndex = value;
                this.RaisePropertyChanged();
            }
        }

        public ICommand DetailButtonCommand
        {
            // Created on first read and reused. The command argument is ignored, and execution
            // navigates to the upcoming-maintenance page.
            get => detailButtonCommand ?? (detailButtonCommand = new CommandEx(async arg =>
                { await NavigateToNextServiceAsync(); }));
        }

        public ICommand TappedCommand => tappedCommand ?? (tappedCommand = new CommandEx(() => { }));
        public ICommand DismissCardCommand => dismissCardCommand ?? (dismissCardCommand = new CommandEx(DismissCard));

        private IUpcomingServiceWidgetViewModel upcomingService;

        public IUpcomingServiceWidgetViewModel UpcomingService
        {
            get
            {
                return upcomingService;
            }
            set
            {
                // IsCardDismissed depends on the widget's selected interval key, so it is
                // re-raised whenever the widget instance is replaced, including when it is set to
                // null after a failed build.
                if (Equals(upcomingService, value))
                {
                    return;
                }

                upcomingService = value;
                this.RaisePropertyChanged(nameof(DismissCardCommand));
                this.RaisePropertyChanged(nameof(IsCardDismissed));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read from preferences on every access, defaulting to false. The key is built from the
        /// vehicle and widget current at read time, so it only matches a stored dismissal while
        /// both are the same as when DismissCard ran.
        /// </summary>
        public bool IsCardDismissed => xamarinEssentialsService.PreferencesGet(IsNextServiceCardDismissedKey + "+" + selectedVehicle?.Vin + "+" + UpcomingService?.SelectedService?.IntervalKey, false);

        public NextServiceCardModel(IRolesService rolesService,
                                    IGarageService garageService,
                                    Func<IUpcomingServiceWidgetViewModel> upcomingServiceWidgetViewModelFactory,
                                    INavigationService navigationService,
                                    IXamarinEssentialsService xamarinEssentialsService,
                                    IMaintenanceService maintService,
                                    IFeatureService featureService,
                                    IEventHub eventHub,
                                    IAuthStateService authStateService,
                                    IFCSService fcsService,
                                    IThreadInvocationHelper threadHelper)
        {
            this.rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.upcomingServiceWidgetViewModelFactory = upcomingServiceWidgetViewModelFactory ?? throw new ArgumentNullException(nameof(upcomingServiceWidgetViewModelFactory));
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.maintService = maintService ?? throw new ArgumentNullException(nameof(maintService));
            this.featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
            this.eventHub = eventHub ?? throw new ArgumentNullException(nameof(eventHub));
            this.authStateService = authStateService ?? throw new ArgumentNullException(nameof(authStateService));
            this.fcsService = fcsService ?? throw new ArgumentNullException(nameof(fcsService));
            this.threadHelper = threadHelper ?? throw new ArgumentNullException(nameof(threadHelper));
            this.xamarinEssentialsService = xamarinEssentialsService;
            // Subscribed in the constructor, so selection changes are handled even before
            // InitializeAsync.
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
            // Gives the card a widget before any vehicle data exists; BuildMaintWidgetAsync
            // replaces it later.
            UpcomingService = upcomingServiceWidgetViewModelFactory();

            // A unit change reruns the whole selection handler for the current member, so a card
            // that stays visible rebuilds its widget.
            eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(msg =>
            {
                GarageService_OnSelectedGarageMemberChanged(this, garageService.SelectedGarageMember);
            });
        }

        public Task InitializeAsync()
        {
            // Only the first call runs the handler; later calls return a completed task.
            if (isInitialized)
            {
                return Task.CompletedTask;
            }

            // Covers the member selected before construction, which no selection event will
            // report.
            GarageService_OnSelectedGarageMemberChanged(this, garageService.SelectedGarageMember);

            isInitialized = true;
            return Task.CompletedTask;
        }

        public Task OnAppearing()
        {
            return Task.CompletedTask;
        }

        public Task OnDisappearing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Computes defaultVisible from the member. Each failed check clears it and returns early,
        /// but the finally block still posts the result, so every run ends with IsVisible being
        /// set. selectedVehicle and selectedProfile are only replaced when the member is a Vehicle;
        /// any other member leaves the previous vehicle in place and hides the card.
        /// </summary>
        private void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            bool defaultVisible = true;

            try
            {
                if (e is Vehicle vehicle)
                {
                    selectedVehicle = vehicle;
                    var authState = authStateService.CurrentAuthenticatedUser;
                    selectedProfile = authState?.Profile;

                    // A null IsConnectedEquipment counts as not connected.
                    if (!vehicle.IsConnectedEquipment.HasValue || !vehicle.IsConnectedEquipment.Value)
                    {
                        defaultVisible = false;
                        return;
                    }

                    // Without an owner-grant rider id on the policy, the card is hidden through
                    // the else branch.
                    if (SelectedVehiclePolicy?.OwnerGrant?.RiderId != null)
                    {
                        // A null or malformed profile rider id makes the ObjectId constructor
                        // throw, which the catch below turns into a hidden card.
                        if (!SelectedVehiclePolicy.IsVehicleOwner(new ObjectId(selectedProfile?.RiderId)))
                        {
                            defaultVisible = false;
                            return;
                        }
                        if (vehicle.AppSku == AppSku.IND && vehicle.ModelId.Contains(Carbide))
                        {
                            defaultVisible = false;
                            return;
                        }
                    }
                    else
                    {
                        defaultVisible = false;
                    }
                }
                else
                {
                    defaultVisible = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the checks is logged as a warning and hides the card.
                this.Log().Warn(ex, nameof(NextServiceCardModel) + " " + nameof(GarageService_OnSelectedGarageMemberChanged));
                defaultVisible = false;
            }
            finally
            {
                // Visibility and the widget update are posted through BeginInvoke and run after
                // the handler returns.
                threadHelper.BeginInvoke(() =>
                {
                    // Only a vehicle that passed every check and is connected-eligible, with the
                    // subscriptions feature on, is judged by its RideCommand Plus subscription.
                    // Otherwise defaultVisible is used as is.
                    if (defaultVisible && featureService.IsRideCommandPlusSubscriptionsEnabled() && selectedVehicle?.IsConnectedEligible == true)
                    {
                        IsVisible = selectedVehicle?.ConnectedVehicleData?.HasValidRideCommandPlusSubscription == true;
                    }
                    else
                    {
                        IsVisible = defaultVisible;
                    }

                    // Hidden cards skip the rebuild and keep their previous widget.
                    if (IsVisible)
                    {
                        UpdateWidgetData();
                    }
                });
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. The try catches failures of the build
        /// and the feature lookup and hides the card. The visibility set here overrides the value
        /// chosen by the selection handler.
        /// </summary>
        private async void UpdateWidgetData()
        {
            if (selectedVehicle == null)
            {
                IsVisible = false;
                return;
            }

            try
            {
                // Built first so that IsCardDismissed and the progress check below read the new
                // widget's interval.
                await BuildMaintWidgetAsync();
                bool isFeatureEnabled = await fcsService.IsFeatureEnabledForVehicle(selectedVehicle.Vin, "MaintenanceReminders");
                // The comparison is false when the widget or selected service is null, so a failed
                // build hides the card. For example, progress 89 hides it, while 90 shows it if
                // the card is not dismissed and the MaintenanceReminders feature is on.
                IsVisible = UpcomingService?.SelectedService?.ProgressPercent >= 90 && !IsCardDismissed && isFeatureEnabled;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to update widget data. Hiding control.");
                IsVisible = false;
            }
        }

        /// <summary>
        /// Builds a new widget instance instead of changing the current one, then assigns it so
        /// property-change notifications fire. The schedule comes from the maintenance service and
        /// is also stored on the vehicle. On any error the widget becomes null.
        /// </summary>
        private async Task BuildMaintWidgetAsync()
        {
            if (selectedVehicle == null)
            {
                return;
            }

            try
            {
                var item = upcomingServiceWidgetViewModelFactory();

                var authState = await authStateService.Get().ConfigureAwait(true);
                var maintSchedule = new MaintenanceSchedule();
                vehiclePolicy = await rolesService.GetVehiclePolicy(selectedVehicle.Vin);
                maintSchedule = await maintService.GetMaintenanceScheduleAsync(selectedVehicle, true).ConfigureAwait(true);

                selectedVehicle.MaintenanceSchedule = maintSchedule;

                var currentServiceIntervalKey = maintService.GetCurrentIntervalKey(maintSchedule);

                // Null when the schedule or its intervals are null, or when no interval matches
                // the current key; the null is still passed on to the gauge configuration.
                var current = maintSchedule?.Intervals?.FirstOrDefault(x => x.IntervalKey == currentServiceIntervalKey);

                if (selectedVehicle.GaugeConfiguration != null)
                {
                    selectedVehicle.GaugeConfiguration.SetMaintenanceValues(current);
                }

                // The widget receives the vehicle, the roles-service policy, the profile and the
                // schedule as one tuple.
                item.SetItem((selectedVehicle, vehiclePolicy, authState?.Profile, maintSchedule));

                UpcomingService = item;
            }
            catch (Exception ex)
            {
                // A null widget makes UpdateWidgetData's progress check fail, which hides the card
                // there.
                this.Log().Error(ex, "Failed to build maintenance widget.");
                UpcomingService = null;
            }
        }

        private async Task NavigateToNextServiceAsync()
        {
            // The analytics event is tagged before navigation, so it is recorded even if
            // navigation throws.
            App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.HomeCardTapped);
            await navigationService.NavigateTo<UpcomingMaintPageModel>();
        }

        /// <summary>
        /// The key uses the VIN and interval key current at tap time. This instance keeps
        /// reacting to garage selection changes.
        /// </summary>
        private void DismissCard()
        {
            // The card is hidden at once, then the flag is stored under the key IsCardDismissed
            // reads. Later rebuilds for the same vehicle and interval therefore stay hidden, while
            // a new interval key lets the card show again.
            IsVisible = false;
            xamarinEssentialsService.PreferencesSet(IsNextServiceCardDismissedKey + "+" + selectedVehicle?.Vin + "+" + UpcomingService?.SelectedService?.IntervalKey, true);
        }
    }
}
