/*
 * Shows land parcels as a switchable map layer whose selectable features come from two named map
 * layers rather than from Parcel entities. Initialize enables selection on the private and mixed
 * land layers and restores the switch from a persisted setting; only after that does it start
 * saving later changes. A tapped feature is accepted only when it carries shape length and area
 * numbers, and its string attributes are then parsed into a Parcel. Ride planning mode turns tap
 * handling and the parcel drawer off.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using System;
using DalleVik.Portable.Common.Events;

namespace DalleVik.Portable.PageModels
{
    public class ParcelMapPlugin : SelectableMapPlugin<Parcel>, IMapPluginWithSwitch, IMapMenuItemPlugin
    {
        public const string RootPrivateLandLayerName = "PrivateLand";
        public const string RootMixedLandLayerName = "MixedLand";

        private readonly IConfigurationService configurationService;

        private readonly IRidePlanningService ridePlanningService;

        private IPersisted<bool> persistedSwitchState;

        private bool isInitialSwitchStateSet = true;

        public ParcelMapPlugin(IConfigurationService configurationService,
                               IEventHub eventHub,
                               Func<IRepository<Parcel>> repositoryGetter,
                               IRidePlanningService ridePlanningService,
                               IThreadInvocationHelper threadHelper)
            : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.configurationService = configurationService;
            this.ridePlanningService = ridePlanningService;
        }

        #region Implementation of IMapMenuItemPlugin

        public string MenuItemID => "btnParcelToggle";

        public string MenuItemDescription => StringResources.LandInformationText;

        public string MenuItemIcon => "IconAbout.png";

        public bool IsMenuItemWithNavigation => false;

        #endregion

        #region Implementation of IMapPluginWithSwitch

        public event SwitchChangedEventHandler SwitchOnChanged;

        public bool MapLayerSwitchVisible => true;

        public int GroupSection => 1;

        /// <summary>
        /// The switch is the selectable overlay's visibility itself, with no separate backing
        /// field. The event and the property notice fire only on a real change.
        /// </summary>
        public bool SwitchOn
        {
            get => this.SelectableOverlay.IsVisible;
            set
            {
                if (this.SwitchOn == value)
                    return;

                this.SelectableOverlay.IsVisible = value;

                this.SwitchOnChanged?.Invoke(this, value);

                this.RaisePropertyChanged();
            }
        }

        public bool IsInitialSwitchStateSet
        {
            get => isInitialSwitchStateSet;
            set
            {
                if (isInitialSwitchStateSet != value)
                {
                    isInitialSwitchStateSet = value;
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        #region Overrides of MapPlugin

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            await this.EnableSelection(null, RootPrivateLandLayerName, RootMixedLandLayerName);

            this.persistedSwitchState = await this.configurationService.GetPersistedProperty<bool>("IsParcelLayerEnabled");

            // The saved value is applied before the handler is attached, so restoring it at
            // startup neither writes it back nor sends a toggle analytics event.
            this.SwitchOn = this.persistedSwitchState.Value;

            this.SwitchOnChanged += this.ParcelMapPlugin_SwitchOnChanged;
        }

        private void ParcelMapPlugin_SwitchOnChanged(object sender, bool value)
        {
            // Every later change is persisted and tagged for analytics as ON or OFF.
            this.persistedSwitchState.Value = value;
            Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "switch", value ? "ON" : "OFF" }
                };
            App.Localytics.TagEvent(AnalyticsEventTags.LandAreas.Toggled, attributes);
        }

        public async override Task ShowDrawer(object parameter)
        {
            // The drawer opens only outside ride planning mode and while the layer is shown, and
            // it is opened on the main thread.
            if (!this.RidePlanningService.IsInRidePlanningMode && this.SwitchOn)
            {
                await threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    this.ShowDrawer<ParcelDrawerViewModel>(parameter);
                });
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }

        public override Task<bool> MapTapped(ILatLon position, MapFeature tappedFeature)
        {
            // In ride planning mode, taps are reported as not handled, so the base selection logic
            // is skipped.
            if (this.ridePlanningService.IsInRidePlanningMode)
            {
                return Task.FromResult(false);
            }

            return base.MapTapped(position, tappedFeature);
        }

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(Parcel entity)
        {
            // Parcels contribute no features of their own: an empty list is returned for any
            // entity.
            return Task.FromResult<IEnumerable<MapFeature>>(new List<MapFeature>());
        }

        protected override bool OnBakedFeatureSelectedFromMap(string guidKey, MapFeature feature)
        {
            // Only features carrying both Shape_Length and Shape_Area numbers count as parcels.
            // Anything else, including a feature with no number attributes, is declined.
            if (feature == null ||
                feature.NumberAttributes == null ||
                !feature.NumberAttributes.ContainsKey("Shape_Length") ||
                !feature.NumberAttributes.ContainsKey("Shape_Area"))
            {
                return false;
            }

            return true;
        }

        protected override ModelWithLocation ParseBakedData(MapFeature feature)
        {
            // A non-polygon feature falls through and yields this empty Parcel.
            var parcelInfo = new Parcel();
            // parse feature attribues according to the required Stringification
            if (feature is PolygonFeature polygonFeature)
            {
                parcelInfo = new ParcelInformationStringAttributeParser().ToParcelInformation(polygonFeature);
                
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "type", parcelInfo?.Type }
                };
                // The tap is tagged before the null check, so a failed parse is still recorded,
                // with a null type.
                App.Localytics.TagEvent(AnalyticsEventTags.LandAreas.TapLandAreasItem, attributes);

                if (parcelInfo == null)
                {
                    var log = this.Log();
                    // On parse failure the error is logged and null is returned to the caller.
                    log.Error($"Error parsing StringAttributes for parcel information: {feature?.FeatureId}.");
                }
            }
            return parcelInfo;
        }
        #endregion
    }
}
