/*
 * Drives the trail layers menu item: a main switch for showing trail lines on the map and, in ride
 * planning, a sub-switch for snapping routes to trails. Initialize subscribes to
 * TrailsVisibilityMessage and hooks the ride type event. It then hands off restoring saved
 * preferences and adding an overlay of three layer selectors. Restoring preferences sets the
 * switches and publishes TrailOpacityMessage events, which TrailOpacityMapPlugin turns into line
 * opacity. Toggling SwitchOn calls the visibility service, while incoming visibility messages
 * update the switch field and every selector in the overlay without calling that service.
 */
using System;
using static DalleVik.Portable.TrailSystem;
using DalleVik.Portable.Common.Events;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Splat;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Map;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.PageModels
{
    public class TrailVisibilityMapPlugin : MapPlugin, IEnableLogger, IMapPluginWithSideOptionAndAction, IMapMenuItemPlugin, IMapPluginWithDetailOptionAndAction
    {
        public const string TrailLinesName = "TrailLines";
        /// <summary>
        /// The three patterns feed separate selectors for snow trails, off-road trails and
        /// designated paved and unpaved lines. This TrailLinesAllORV lacks the Unmaintained
        /// alternative that the constant of the same name in TrailOpacityMapPlugin has.
        /// </summary>
        public const string TrailLinesSNO = "trailsSno.+Line";
        public const string TrailLinesAllORV = "trails(?!Sno|Non-).+Line";
        public const string TrailLinesDesignated = "trailsNon-Designated(P|Unp)avedLine";

        public static bool ShowVisibilityDebugOutput;

        private readonly IEventHub eventHub;
        private readonly ITrailVisibilityService trailVisibilityService;
        private readonly IRidePlanningService ridePlanningService;
        private readonly IRideTypeService rideTypeService;
        private readonly IFeatureService featureService;
        private readonly IConfigurationService configService;
        private readonly IThreadInvocationHelper threadHelper;

        private object trailsVisibilityMessageToken;

        private ICommand sideOptionCommand;

        private LayerSelector allTrailsSNO;
        private LayerSelector allOffRoadTrailLayers;
        private LayerSelector designatedTrailLayers;

        private bool switchOn;
        /// <summary>
        /// Starts true so that the first SubSwitchOn value restored from configuration skips
        /// analytics and the ride planning call. FetchAndSetPersistedTrailPreferences clears it
        /// right after that assignment.
        /// </summary>
        private bool isFirstInitialize = true;
        private bool shouldShowSideOption = true;
        private bool subSwitchOn;

        public string MenuItemID => "btnTrailVisibilityMapToggle";

        public string MenuItemDescription => StringResources.TrailsText;

        public string MenuItemIcon => "iconSnapTrail.png";

        public bool IsMenuItemWithNavigation => false;
        public AppSku CurrentRideType => rideTypeService.CurrentRideType;
        public string MenuItemTitle => string.Format(StringResources.SnapToGenericFormat, StringResources.TrailsText);
        public bool IsTrailsRequired => featureService.IsTrailsLayerEnabled();

        public bool IsFirstInitialize
        {
            get => isFirstInitialize;
            set
            {
                if (isFirstInitialize == value) { return; }

                isFirstInitialize = value;
                RaisePropertyChanged();
            }
        }

        public bool SwitchOn
        {
            get => switchOn;
            set
            {
                if (switchOn == value) { return; }

                switchOn = value;

                // ShouldShowSubView depends on SwitchOn, so it is announced here. Its other
                // inputs, the feature flag and ride planning mode, raise no notification from this
                // class.
                RaisePropertyChanged(nameof(ShouldShowSubView));

                // Runs only on a real change because of the equality check above, so assigning the
                // same value never calls the visibility service.
                OnSwitchOnChanged();

                RaisePropertyChanged();
            }
        }

        public bool ShouldShowSideOption
        {
            get => shouldShowSideOption;
            set
            {
                if (shouldShowSideOption == value) { return; }

                shouldShowSideOption = value;
                RaisePropertyChanged();
            }
        }

        public bool ShouldShowSubView
        {
            get
            {
                // All three must hold. For example, with trails enabled and SwitchOn true but
                // outside ride planning mode, the sub view stays hidden.
                return featureService.IsTrailsLayerEnabled() && ridePlanningService.IsInRidePlanningMode && SwitchOn;
            }
        }

        public bool SubSwitchOn
        {
            get => subSwitchOn;
            set
            {
                if (subSwitchOn == value) { return; }

                subSwitchOn = value;

                OnSubSwitchOnChanged();

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Created lazily and cached. The command moves to a background thread and publishes a
        /// DismissToolsPageMessage carrying the Trails page type.
        /// </summary>
        public ICommand SideOptionCommand => sideOptionCommand ?? (sideOptionCommand = new CommandEx(async () =>
        await threadHelper.InvokeOnBackgroundThread(() => NavigateToTrails())));

        public int GroupSection => 1;

        public TrailVisibilityMapPlugin(IEventHub eventHub, ITrailVisibilityService trailVisibilityService,
                                        IRidePlanningService ridePlanningService, 
                                        IRideTypeService rideTypeService,
                                        IFeatureService featureService,
                                        IConfigurationService configService,
                                        IThreadInvocationHelper threadHelper)
        {
            this.eventHub = eventHub;
            this.trailVisibilityService = trailVisibilityService;
            this.ridePlanningService = ridePlanningService;
            this.rideTypeService = rideTypeService;
            this.featureService = featureService;
            this.configService = configService;
            this.threadHelper = threadHelper;
        }

        /// <summary>
        /// Order matters here. On the first run, SubSwitchOn is assigned while IsFirstInitialize is
        /// still true, so OnSubSwitchOnChanged ignores it. Only afterwards is the flag cleared, so
        /// later user toggles are tagged and forwarded. Outside ride planning, or with ride
        /// planning disabled, the sub-switch and the flag are left as they are.
        /// </summary>
        public virtual void FetchAndSetPersistedTrailPreferences()
        {
            var config = GetConfiguration();

            SwitchOn = config.TrailsAreVisible;

            if (featureService.IsRidePlanningEnabled() && ridePlanningService.IsInRidePlanningMode)
            {
                SubSwitchOn = config.SnappingToTrailsEnabled;
                IsFirstInitialize = false;
            }

            var configTrailClassCode = config.SelectedTrailVehicleClass;

            // The saved class is published as opaque. Unless it is a designated, unmaintained or
            // closed class, TrailOpacityMapPlugin routes it to the all-off-road selector, with ORV
            // meaning full opacity on all off-road lines.
            eventHub.Publish(new TrailOpacityMessage
            {
                VehicleClassCode = configTrailClassCode.ToString(),
                IsOpaque = true
            });

            // The three class-specific flags follow. TrailOpacityMapPlugin maps each one to
            // partial opacity when its saved value is false.
            var desPaved = config.DesignatedPavedVisible;
            eventHub.Publish(new TrailOpacityMessage
            {
                VehicleClassCode = TrailSystemVehicleClass.DesignatedPaved.ToString(),
                IsOpaque = desPaved
            });

            var desUnpaved = config.DesignatedUnpavedVisible;
            eventHub.Publish(new TrailOpacityMessage
            {
                VehicleClassCode = TrailSystemVehicleClass.DesignatedUnpaved.ToString(),
                IsOpaque = desUnpaved
            });

            var unmaintained = config.UnmaintainedVisible;
            eventHub.Publish(new TrailOpacityMessage
            {
                VehicleClassCode = TrailSystemVehicleClass.UnmaintainedORV.ToString(),
                IsOpaque = unmaintained
            });
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            SubscribeToMessages();

            rideTypeService.RideTypeChanged += RideTypeService_RideTypeChanged;

            // Preference restore and overlay creation are handed to threadHelper.BeginInvoke
            // instead of being run inline. The message subscription and ride type handler are set
            // up before that.
            threadHelper.BeginInvoke(() =>
            {
                // Preferences are applied before the overlay exists. The overlay still starts at
                // the saved visibility because CreateTrailLinesOverlay reads TrailsAreVisible from
                // the same configuration.
                FetchAndSetPersistedTrailPreferences();

                CreateTrailLinesOverlay();
            });
        }

        public override void CleanUp()
        {
            eventHub.Unsubscribe<TrailsVisibilityMessage>(trailsVisibilityMessageToken);
        }

        protected virtual void OnSwitchOnChanged()
        {
            trailVisibilityService.SetVisiblityForTrails(SwitchOn);
        }

        protected virtual void OnSubSwitchOnChanged()
        {
            // Skipped while the first restored value is being applied. After that, each change is
            // tagged as ON or OFF and passed to ride planning.
            if (!IsFirstInitialize)
            {
                var dictionary = new Dictionary<string, string>
                {
                    { "value", SubSwitchOn ? "ON" : "OFF" },
                };

                App.Localytics.TagEvent(AnalyticsEventTags.RidePlanning.TapSnapToTrailsItem, dictionary);

                ridePlanningService.SetSnapToTrails(SubSwitchOn);
            }
        }

        private void CreateTrailLinesOverlay()
        {
            // Every selector starts with the saved TrailsAreVisible value, so a hidden preference
            // produces an overlay whose lines are all hidden.
            var config = GetConfiguration();

            allTrailsSNO = LayerSelector.IdStartsWith(TrailLinesSNO);
            allTrailsSNO.LayerVisibility = config.TrailsAreVisible;

            allOffRoadTrailLayers = LayerSelector.IdStartsWith(TrailLinesAllORV);
            allOffRoadTrailLayers.LayerVisibility = config.TrailsAreVisible;

            designatedTrailLayers = LayerSelector.IdStartsWith(TrailLinesDesignated);
            designatedTrailLayers.LayerVisibility = config.TrailsAreVisible;

            var newOverlay = new VectorMapOverlay
            {
                IsBaked = true,
                IsVisible = true,
                Name = TrailLinesName,
                Layers = new ObservableCollection<LayerSelector>
                {
                    allTrailsSNO,
                    allOffRoadTrailLayers,
                    designatedTrailLayers
                },
            };

            Mapbox.Overlays.Add(newOverlay);
        }

        private void SubscribeToMessages()
        {
            trailsVisibilityMessageToken = eventHub.SubscribeOnUiThread<TrailsVisibilityMessage>(
                message =>
                {
                    if (!AreMessagesEnabled) { return; }

                    SetTrailsVisibility(message);
                });
        }

        private void SetTrailsVisibility(object trailsVisibilityMessage)
        {
            // Writes the backing field and raises SwitchOn by hand, bypassing the setter. This
            // keeps OnSwitchOnChanged from calling the visibility service again for a change that
            // arrived as a message. ShouldShowSubView is not raised on this path.
            switchOn = ((TrailsVisibilityMessage)trailsVisibilityMessage).TrailsAreVisible;
            RaisePropertyChanged(nameof(SwitchOn));

            // Expects the TrailLines overlay added by CreateTrailLinesOverlay to be in
            // Mapbox.Overlays. Every selector in it, snow trails included, gets the same
            // visibility.
            var overlay = Mapbox.Overlays.Where(x => x.Name == TrailLinesName).FirstOrDefault() as VectorMapOverlay;

            foreach (var layer in overlay.Layers)
            {
                layer.LayerVisibility = ((TrailsVisibilityMessage)trailsVisibilityMessage).TrailsAreVisible;
            }
        }

        private void RideTypeService_RideTypeChanged(object sender, AppSku newRideType)
        {
            // Only re-announces CurrentRideType, which reads straight from the ride type service.
            RaisePropertyChanged(nameof(CurrentRideType));
        }

        private void NavigateToTrails()
        {
            eventHub.Publish(new DismissToolsPageMessage(NavigateToPageType.Trails));
        }

        private Configuration GetConfiguration()
        {
            // Reads the current configuration on each call instead of caching it, so each caller
            // sees the values held at that moment.
            return configService.CurrentConfiguration;
        }
    }
}
