/*
 * Shows riding condition reports as point features on a selectable overlay, and refetches them for
 * the visible map area whenever the camera comes to rest. Camera changes from the map view model
 * pass through a debouncer, then through checks on overlay visibility, minimum zoom and a refresh
 * regulator, before UpdateConditions asks the conditions service for reports and replaces the
 * observable collection. Event hub messages trigger refetches, keep the time-window slider value
 * in step with the service, and switch the layer on after a successful report. CleanUp removes
 * every subscription and handler that Initialize registered, so it only has effect after
 * Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
 
namespace DalleVik.Portable.PageModels {
    public class RidingConditionsMapPlugin : SwitchableSelectableMapPlugin<RidingConditionReport>, IMapPluginWithMapLayersSwitch, IMapPluginWithShowOnMapSwitch, IMapPluginWithDetailOption<double> {
        /// <summary>
        /// Layer name passed to EnableSelection, so taps on features in this layer resolve to
        /// entries of the conditions collection.
        /// </summary>
        public const string RootLayerName = "rideConditions";

        /// <summary>
        /// Reports currently drawn on the map; each fetch replaces the whole contents with Set, and
        /// zooming out below the minimum replaces them with an empty array.
        /// </summary>
        protected readonly ObservableCollectionEx<RidingConditionReport> conditions;

        private readonly IRidingConditionsService conditionsService;
        private readonly IRideTypeService rideTypeService;
        private readonly IConfigurationService configurationService;
        private readonly ISingletonRepository<User> userRepository;
        private readonly IFeatureService featureService;
        private readonly IUserDialogs dialogService;
        private readonly ITimeService timeService;

        /// <summary>
        /// Wraps OnCameraMoved so a burst of camera updates results in a single call carrying the
        /// latest CameraState.
        /// </summary>
        private readonly Debouncer<CameraState> debounceMapUpdate;
        /// <summary>
        /// Given the camera center and zoom, it answers false when a refetch can be skipped.
        /// </summary>
        private readonly MapRefreshRegulator mapRefreshRegulator;

        /// <summary>
        /// Tokens returned by the event hub subscriptions in Initialize; CleanUp needs them to
        /// unsubscribe.
        /// </summary>
        private object visibleConditionLifetimeChangedMessageToken;
        private object snowConditionChangedMessageToken;
        private object conditionReportSubmittedMessageToken;
        private object ridingConditionsFeedbackMessageToken;

        /// <summary>
        /// Kept only so CleanUp can detach MapViewModel_PropertyChanged from the same instance it
        /// was attached to.
        /// </summary>
        private MapViewModel savedMapViewModelForEventUnsubscription;

        public RidingConditionsMapPlugin(
            IConfigurationService configurationService,
            IRidingConditionsService ridingConditionsService,
            IFeatureService featureService,
            IUserDialogs dialogService,
            ISingletonRepository<User> userRepository,
            IRideTypeService rideTypeService,
            ITimeService timeService,
            IThreadInvocationHelper threadHelper,
            IEventHub eventHub,
            Func<IRepository<RidingConditionReport>> repositoryGetter,
            IRidePlanningService ridePlanningService) : base(eventHub, repositoryGetter, ridePlanningService, threadHelper) {
            this.configurationService = configurationService;
            this.userRepository = userRepository;
            this.conditionsService = ridingConditionsService;
            this.featureService = featureService;
            this.dialogService = dialogService;
            this.timeService = timeService;
            this.rideTypeService = rideTypeService;

            // The debouncer is given a delay argument of 500 and calls back through the thread
            // helper.
            this.debounceMapUpdate = new Debouncer<CameraState>(OnCameraMoved, 500, threadHelper);
            this.mapRefreshRegulator = new MapRefreshRegulator();
            
            conditions = new ObservableCollectionEx<RidingConditionReport>();
        }
    
        public string MenuItemID => "btnRidingConditionsToggle";

        public bool IsMenuItemWithNavigation => false;
        
        /// <summary>
        /// The layers switch appears only for the AppSku.SNO ride type; the same check gates
        /// auto-prompting and the report popup.
        /// </summary>
        public bool MapLayerSwitchVisible => this.rideTypeService.CurrentRideType == AppSku.SNO;
        
        public string MenuItemDescription => StringResources.SnowConditionsText;

        public string MenuItemIcon => "IconConditions.png";

        /// <summary>
        /// The switch toggles the same overlay that selection uses, so switching it off also hides
        /// the selectable features.
        /// </summary>
        public MapOverlay SwitchableOverlay => this.SelectableOverlay;

        public override bool IsEnabled => this.featureService.IsRideConditionsEnabled();

        public CommandEx ShowRidingConditionsPopupCommand {
            get { return this.showRidingConditionsPopupCommand; }
            set { SetProperty(ref this.showRidingConditionsPopupCommand, value, nameof(ShowRidingConditionsPopupCommand)); }
        }

        private CommandEx showRidingConditionsPopupCommand;

        /// <summary>
        /// True only when the feature is enabled, the ride type is SNO and the service requests
        /// auto-prompting.
        /// </summary>
        public bool AutoPromptConditionsReport => (IsEnabled && MapLayerSwitchVisible && this.conditionsService.AutoPrompt);

        public double MenuItemExtraValue {
            get { return this.menuItemExtraValue; }
            set { SetProperty(ref this.menuItemExtraValue, value); }
        }

        private double menuItemExtraValue;

        /// <summary>
        /// Each read of this property builds a new CommandEx; running it sends the current slider
        /// value (MenuItemExtraValue) to the service as the selected time window.
        /// </summary>
        public ICommand SnowConditionValueChangedCommand {
            get {
                return new CommandEx(async () => {
                    await this.conditionsService.SetSelectedTimeWindow(MenuItemExtraValue);
                });
            }
        }

        public int GroupSection => 1;

        public override async Task Initialize(MapViewModel map) {
            await base.Initialize(map);

            // Selection must be enabled before the persisted switch state is restored, because
            // that state acts on the overlay that selection sets up.
            await this.EnableSelection(this.conditions, new string[] { RootLayerName });
            await this.EnablePersistedShowOnMap(this.configurationService, "IsRidingConditionsLayerEnabled");
            // The slider starts at the service's report lifespan in hours.
            this.MenuItemExtraValue = this.conditionsService.ReportLifespanInHours;

            map.PropertyChanged += this.MapViewModel_PropertyChanged;
            // Save reference to our view model so we can unsubscribe when we clean up.
            savedMapViewModelForEventUnsubscription = map;

            // Every handler below returns early while AreMessagesEnabled is false.
            this.visibleConditionLifetimeChangedMessageToken = EventHub.Subscribe<VisibleConditionLifetimeChangedMessage>(msg => {
                if (AreMessagesEnabled == false) {
                    return;
                }

                // The fetch is started without awaiting it; UpdateConditions catches its own
                // exceptions.
                UpdateConditions().Forget();
            });
            this.snowConditionChangedMessageToken = EventHub.Subscribe<SnowConditionChangedMessage>(msg => {
                if (AreMessagesEnabled == false) {
                    return;
                }
                    
                this.MenuItemExtraValue = this.conditionsService.ReportLifespanInHours;
            });
            
            this.conditionReportSubmittedMessageToken = EventHub.Subscribe<ConditionReportSubmittedMessage>(msg => {
                if (AreMessagesEnabled == false) {
                    return;
                }
                
                // A refetch is started only once the map has visible bounds to query.
                if (Mapbox.CurrentCamera?.VisibleBounds != null) {
                    UpdateConditions().Forget();
                }
            });

            // This handler is subscribed on the UI thread because it sets SwitchOn, which changes
            // bound state.
            this.ridingConditionsFeedbackMessageToken = EventHub.SubscribeOnUiThread<RidingConditionsFeedbackMessage>(msg => {
                if (AreMessagesEnabled == false) {
                    return;
                }
                
                TurnOnRidingConditionsLayerOnSubmission(msg);
            });
            
            this.conditionsService.ShowRidingConditionsPopupEvent += this.RidingConditionsService_ShowRidingConditionsPopupEvent;
        }

        /// <summary>
        /// Reverses Initialize: it removes all four hub subscriptions, the map PropertyChanged
        /// handler and the service popup event handler.
        /// </summary>
        public override void CleanUp() {
            base.CleanUp();

            EventHub.Unsubscribe<VisibleConditionLifetimeChangedMessage>(this.visibleConditionLifetimeChangedMessageToken);
            EventHub.Unsubscribe<SnowConditionChangedMessage>(this.snowConditionChangedMessageToken);
            EventHub.Unsubscribe<ConditionReportSubmittedMessage>(this.conditionReportSubmittedMessageToken);
            EventHub.Unsubscribe<RidingConditionsFeedbackMessage>(this.ridingConditionsFeedbackMessageToken);
            
            // The reference is null when Initialize never ran.
            if (this.savedMapViewModelForEventUnsubscription != null) {
                this.savedMapViewModelForEventUnsubscription.PropertyChanged -= this.MapViewModel_PropertyChanged;
            }
            
            this.conditionsService.ShowRidingConditionsPopupEvent -= this.RidingConditionsService_ShowRidingConditionsPopupEvent;
        }

        public override Task ShowDrawer(object parameter) {
            ShowDrawer<RidingConditionsDrawerViewModel>(parameter);
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true when the service allows a report and the ride type is SNO. Otherwise it
        /// shows a location-not-found alert (when a dialog service exists), logs the message and
        /// returns false.
        /// </summary>
        public async Task<bool> CanShowRidingConditionsPopup() {
            if (this.conditionsService.CanReportCondition && MapLayerSwitchVisible) {
                return true;
            }

            var errorMessage = StringResources.LocationNotFoundMessage;
            
            if (this.dialogService != null) {
                await this.dialogService.AlertAsync(errorMessage, StringResources.LocationNotFoundTitle);
            }
            this.Log().Debug(errorMessage);
            
            return false;
        }

        /// <summary>
        /// Selecting one of this plugin's own entities needs no extra action here.
        /// </summary>
        protected override void OnMyEntitySelected(RidingConditionReport entity) {}

        /// <summary>
        /// Each report becomes exactly one point feature keyed by its GuidKey. The condition enum
        /// is stored as the numeric attribute "condition", so map styling can read it as a number.
        /// </summary>
        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(RidingConditionReport entity) {
            var feature = new PointFeature(entity.GuidKey) {
                Coordinate = entity.GeoCoordinate,
            };

            feature.NumberAttributes["condition"] = (double)entity.Condition;

            return Task.FromResult(new MapFeature[] { feature }.AsEnumerable());
        }

        /// <summary>
        /// Returns null when no user repository was injected; otherwise it fetches the stored user
        /// with the false flag.
        /// </summary>
        private async Task<User> GetUser() {
            if (this.userRepository == null) {
                return null;
            }
            return await this.userRepository.Get(false);
        }
            
        private void MapViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only settled camera changes are forwarded; updates while the camera is animating are
            // ignored, so intermediate frames trigger no fetches.
            if (string.Equals(e.PropertyName, nameof(MapViewModel.CurrentCamera)) && Mapbox.CurrentCamera.IsAnimating == false) {
                this.debounceMapUpdate.Invoke(Mapbox.CurrentCamera);
            }
        }

        /// <summary>
        /// Runs after the debounce delay. It does nothing while the overlay is hidden or the camera
        /// is null.
        /// </summary>
        private async Task OnCameraMoved(CameraState camera) {
            if (this.SelectableOverlay.IsVisible == false) {
                return;
            }

            if (camera == null) {
                return;
            }
            var zoom = camera.Zoom;
            var visibleBounds = camera.VisibleBounds;
                
            // The comparison is strict: with a minimum of 10, a zoom of exactly 10 clears the
            // reports instead of fetching.
            if (zoom > this.conditionsService.MinimumVisibleZoom && visibleBounds != null) {
                if (this.mapRefreshRegulator.ShouldUpdateMap(visibleBounds.Center, zoom) == false) {
                    return;
                }

                await UpdateConditions();
            } else {
                this.conditions.Set(new RidingConditionReport[0]);
            }
        }

        /// <summary>
        /// Reads the bounds from the live map camera at call time, not from the debounced state, so
        /// message-triggered refetches use the current view.
        /// </summary>
        private async Task UpdateConditions() {
            if (Mapbox?.CurrentCamera?.VisibleBounds == null) {
                return;
            }
                
            try {
                var visibleBounds = Mapbox.CurrentCamera.VisibleBounds;
                var newConditions = await conditionsService.GetConditions(visibleBounds);
                conditions.Set(newConditions.ToList());
            } catch (NetworkUnreachableException) {} catch (Exception ex) {
                this.Log().Warn("Unable to get Riding Conditions -- RidingConditionsMapPlugin.OnCameraMoved", ex);
            }
        }

        /// <summary>
        /// The local named user holds true when the popup must be skipped, that is, when the ride
        /// type is not SNO or no user is stored.
        /// </summary>
        private async void RidingConditionsService_ShowRidingConditionsPopupEvent(object sender, EventArgs e) {
            var user = MapLayerSwitchVisible == false 
                       || await GetUser() == null;
            if (user) {
                return;
            }

            if (await CanShowRidingConditionsPopup()) {
                // The command is set from outside; while it is null, nothing is shown.
                this.ShowRidingConditionsPopupCommand?.Execute(null);
            }
        }
        
        /// <summary>
        /// Only a ReportSubmitSuccess feedback turns the layer on; other feedback types leave the
        /// switch unchanged.
        /// </summary>
        private void TurnOnRidingConditionsLayerOnSubmission(RidingConditionsFeedbackMessage msg) {
            if (msg.FeedbackType == RidingConditonsFeedbackPopupType.ReportSubmitSuccess) {
                this.SwitchOn = true;
            }
        }
    }
}
