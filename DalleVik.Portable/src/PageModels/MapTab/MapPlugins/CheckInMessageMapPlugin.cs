/*
 * Shows one check-in message as a selectable point on the map and opens its drawer. Initialize
 * passes Models to EnableSelection together with the groupRideCheckIn layer name, and
 * EntityToFeatures turns each entry into a point feature keyed by GuidKey.
 * ShowCheckInMessageDrawer replaces the collection with a single message, then opens the drawer,
 * moves the camera and selects it. A later tap on any other feature, or on empty map, clears the
 * collection again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins
{
    /// <summary>
    /// Displays polylines and points on a map for CheckInMessages
    /// </summary>
    public class CheckInMessageMapPlugin : SwitchableSelectableMapPlugin<CheckInMessage>
    {
        public const string RootLayerName = "groupRideCheckIn";
        private ObservableCollectionEx<CheckInMessage> models = new ObservableCollectionEx<CheckInMessage>();

        public CheckInMessageMapPlugin(
            IEventHub eventHub,
            Func<IRepository<CheckInMessage>> repositoryGetter,
            IRidePlanningService ridePlanningService,
            IThreadInvocationHelper threadHelper) : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
        }

        public ObservableCollectionEx<CheckInMessage> Models
        {
            get
            {
                return models;
            }

            private set
            {
                if (Equals(Models, value))
                {
                    return;
                }

                models = value;
                RaisePropertyChanged(nameof(Models));
            }
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            // Must follow the base initialization, because it registers this plugin's Models under
            // RootLayerName for selection.
            await EnableSelection(Models, RootLayerName);
        }

        public override Task ShowDrawer(object parameter)
        {
            if (parameter is CheckInMessage checkIn)
            {
                ShowDrawer<CheckInMessageDrawerViewModel>(checkIn);
            }

            return Task.CompletedTask;
        }

        public void ShowCheckInMessageDrawer(CheckInMessage message)
        {
            // Clearing first keeps at most one check-in in the collection, which is why MapTapped
            // only compares the tap against the first entry.
            Models.Clear();
            Models.Add(message);

            ShowDrawer<CheckInMessageDrawerViewModel>(message);
            LocateMyEntity(message);
            SelectEntity(message);
        }

        public override Task<bool> MapTapped(ILatLon position, MapFeature tappedFeature)
        {
            if (Models.Count > 0)
            {
                // A tap on empty map leaves tappedFeature null, which never equals the GuidKey.
                // That tap clears the shown check-in and returns false without reaching the base
                // handler.
                bool areEqual = Models.FirstOrDefault().GuidKey == tappedFeature?.FeatureId;

                if (!areEqual)
                {
                    Models.Clear();

                    return Task.FromResult(false);
                }
            }

            // With no check-in shown, or a tap on the shown one, handling falls through to the
            // base plugin.
            return base.MapTapped(position, tappedFeature);
        }

        protected override void OnMyEntitySelected(CheckInMessage entity)
        {
            LocateMyEntity(entity);
        }

        protected override void LocateMyEntity(CheckInMessage entity)
        {
            // Without coordinates there is nothing to frame, so the camera is left unchanged.
            if (entity?.Location?.Coordinates == null)
            {
                return;
            }

            // 0.001deg about 111m, 0.001deg cca 77m in Slovakia
            var offset = 0.001;
            // Despite its name this value is added to the longitude, so a check-in at latitude
            // 48.1000, longitude 17.1000 is framed around 48.1010, 17.1011.
            var latitudeRange = 0.0011;
            var path = new GeoCoordinate(entity.Location.Coordinates.Latitude + offset, entity.Location.Coordinates.Longitude + latitudeRange);
            // The single-point bounds are wrapped in a second Bounds with 200 as its extra
            // argument. The camera is then set north-up with no tilt.
            var bounds = new Bounds(new Bounds(new List<Position> { new Position(path) }), 200);

            if (path.IsValid())
            {
                var cameraUpdateParameters = new CameraUpdate { VisibleBounds = bounds, Bearing = 0, Tilt = 0 };
                var mapbox = this.Mapbox;

                mapbox.KeyTargetCamera = cameraUpdateParameters;
            }
        }

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(CheckInMessage entity)
        {
            // The feature id is the entity's GuidKey, the same value MapTapped compares with the
            // tapped FeatureId.
            var feature = new PointFeature(entity.GuidKey, null);

            // An entity without coordinates yields an empty feature list instead of a point with
            // no position.
            if (entity?.Location?.Coordinates == null)
            {
                return Task.FromResult(new MapFeature[0].AsEnumerable());
            }
            else
            {
                var coordinates = new GeoCoordinate(entity.Location.Coordinates.Latitude, entity.Location.Coordinates.Longitude);
                feature.Coordinate = coordinates;

                if (entity.TriggerDate.HasValue)
                {
                    // The pattern writes month, two-digit day, two-digit year and 12-hour time
                    // with AM/PM, followed by the literal text UTC. The value is formatted as
                    // stored, with no conversion here.
                    feature.StringAttributes.Add("timestamp", entity.TriggerDate.Value.ToString("M/dd/yy h:mm tt 'UTC'"));
                }

                // Only the exact string Help marks the point as a help alert; any other type gets
                // no helpAlert attribute.
                if(entity.Type == "Help")
                {
                    feature.StringAttributes.Add("helpAlert", "true");
                }
            }

            return Task.FromResult(new MapFeature[] { feature }.AsEnumerable());
        }
    }
}
