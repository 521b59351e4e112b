/*
 * Shows premium points of interest on the map as selectable sponsor points, but only while the
 * sponsor feature is turned on. Initialize first waits for the base setup, then fetches the
 * premium list, wraps each entry in a Sponsor and loads them into one collection that this plugin
 * owns. It then enables selection on that collection under the "sponsors" layer. Each sponsor
 * becomes a single point feature. A tap opens the ride-planning drawer or the point-of-interest
 * drawer, depending on the current ride-planning mode.
 */
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Search;
using DalleVik.Portable.Storage;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class SponsorMapPlugin : SelectableMapPlugin<Sponsor>
    {
        private readonly IPOIService placeServiceClient;
        private readonly IFeatureService featureService;
        /// <summary>
        /// Created once in the constructor and refilled with Set, so the instance handed to
        /// EnableSelection stays the same one.
        /// </summary>
        private readonly ObservableCollectionEx<Sponsor> sponsors;

        public SponsorMapPlugin(
            IPOIService placeServiceClient,
            IFeatureService featureService,
            Common.Events.IEventHub eventHub,
            Func<IRepository<Sponsor>> repositoryGetter,
            Services.IRidePlanningService ridePlanningService,
            Extensions.IThreadInvocationHelper threadHelper)
                : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.placeServiceClient = placeServiceClient;
            this.featureService = featureService;
            this.sponsors = new ObservableCollectionEx<Sponsor>();
        }

        /// <summary>
        /// Whether this plugin is active is decided by the feature service each time it is read,
        /// not cached.
        /// </summary>
        public override bool IsEnabled => this.featureService.IsSponsorPOIEnabled();

        public const string RootLayerName = "sponsors";

        public override async Task Initialize(Map.Mapbox.MapViewModel map)
        {
            await base.Initialize(map);

            // Population starts only after base initialization has finished.
            await this.PopulateSponsorCollection();
        }

        public override Task ShowDrawer(object parameter)
        {
            // need to ensure that POI is of correct type
            if (parameter.GetType() == typeof(Sponsor) || parameter.GetType() == typeof(SponsorSearch))
            {
                parameter = (PointOfInterest)parameter;
            }

            // In ride-planning mode the tapped item is wrapped as the Model of
            // PlannedRideDrawerArguments, not passed to the drawer directly.
            if (this.RidePlanningService.IsInRidePlanningMode)
            {
                var args = new PlannedRideDrawerArguments { Model = parameter };
                this.ShowDrawer<RidePlanningDrawerViewModel>(args);
            }
            else
            {
                this.ShowDrawer<PointOfInterestDrawerViewModel>(parameter);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Also claims overlays named after SponsorSearch, so taps on sponsor search results are
        /// handled by this plugin.
        /// </summary>
        protected override bool IsThisPluginOverlay(string overlayName) => base.IsThisPluginOverlay(overlayName) || overlayName == nameof(SponsorSearch);

        protected override Task<IEnumerable<Map.Mapbox.MapFeature>> EntityToFeatures(Sponsor entity)
        {
            var point = new Map.Mapbox.PointFeature(entity.GuidKey, null)
            {
                Coordinate = entity.GeoCoordinate,
            };
            // The type is lower-cased, so stored values "Shop" and "shop" both produce the
            // attribute "shop".
            point.StringAttributes["type"] = entity.POITypeString.ToLower();
            // No asynchronous work is needed, so the single-feature array is returned as an
            // already completed task.
            return Task.FromResult(new Map.Mapbox.MapFeature[] { point }.AsEnumerable());
        }

        protected override void OnMyEntitySelected(Sponsor entity)
        {
            // no op
        }

        protected override void LocateMyEntity(Sponsor entity)
        {
            // An invalid coordinate leaves the camera where it is.
            if (entity.GeoCoordinate.IsValid())
            {
                this.Mapbox.KeyTargetCamera = Map.Mapbox.CameraUpdate.LookAt(entity.GeoCoordinate, 12, 0, 0);
            }
        }

        async Task PopulateSponsorCollection()
        {
            // The whole premium list is fetched on every call; an empty result clears the
            // collection through Set.
            var sponsors = (await this.placeServiceClient.GetPremiumPOIList()).Select(poi => new Sponsor(poi)).ToList();
            this.sponsors.Set(sponsors);
            await this.EnableSelection(this.sponsors, new string[] { RootLayerName });
        }
    }
}
