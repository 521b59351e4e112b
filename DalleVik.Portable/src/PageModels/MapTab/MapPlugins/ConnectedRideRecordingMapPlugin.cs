/*
 * Draws the rides currently active in connected vehicles as coloured polylines and follows a
 * selected ride with the camera. The constructor fills Models from the service's ActiveRides and
 * rebuilds it whenever ActiveRidesChanged fires. Initialize hands that same collection to
 * EnableSelection under the connectedTrackedRidesActive layer. EntityToFeatures turns each ride
 * into one polyline of its position details. Selecting a ride centres the fine target camera on
 * its latest known position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins
{
    /// <summary>
    /// Displays polylines and points on a map for a given ConnectedRideRecording
    /// </summary>
    public class ConnectedRideRecordingMapPlugin : SwitchableSelectableMapPlugin<ConnectedRideRecording>
    {
        /// <summary>
        /// Attribute key under which a ride's colour string is stored on its polyline.
        /// </summary>
        private const string EntityColorField = "color";

        public const string RootLayerName = "connectedTrackedRidesActive";

        private readonly IConnectedVehicleCurrentRidesService connectedVehicleCurrentRidesService;
        private ObservableCollectionEx<ConnectedRideRecording> models = new ObservableCollectionEx<ConnectedRideRecording>();

        public ConnectedRideRecordingMapPlugin(
            IEventHub eventHub,
            Func<IRepository<ConnectedRideRecording>> repositoryGetter,
            IRidePlanningService ridePlanningService,
            IConnectedVehicleCurrentRidesService connectedVehicleCurrentRidesService,
            IThreadInvocationHelper threadHelper) : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.connectedVehicleCurrentRidesService = connectedVehicleCurrentRidesService;

            // Seeding here shows rides that were already active before this plugin was built,
            // without waiting for a change event.
            foreach (var active in connectedVehicleCurrentRidesService.ActiveRides)
            {
                Models.Add(active);
            }

            // Later changes replace the whole collection through the handler at the end of this
            // class.
            connectedVehicleCurrentRidesService.ActiveRidesChanged += ConnectedVehicleCurrentRidesService_ActiveRidesChanged;
        }

        public ObservableCollectionEx<ConnectedRideRecording> Models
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
            // The collection passed here is the instance the constructor filled, and the change
            // handler keeps editing that same instance.
            await EnableSelection(this.Models, RootLayerName);
        }

        public override Task ShowDrawer(object parameter)
        {
            if (parameter is ConnectedRideRecording ride)
            {
                ShowDrawer<ActiveRideDrawerViewModel>(ride);
            }

            return Task.CompletedTask;
        }

        protected override void OnMyEntitySelected(ConnectedRideRecording entity)
        {
            LocateMyEntity(entity);
        }

        protected override void LocateMyEntity(ConnectedRideRecording entity)
        {
            // The last entry in PositionDetails is preferred; the ride's own GeoCoordinate is used
            // only when there are no details. With details A, B, C the camera centres on C.
            GeoCoordinate? path = null;

            if (entity.PositionDetails.Any())
            {
                var lastPositionDetailItem = entity.PositionDetails.Last();
                path = new GeoCoordinate(lastPositionDetailItem);
            }
            else if (entity.GeoCoordinate.IsValid())
            {
                path = entity.GeoCoordinate;
            }

            // If neither source gives a valid position, the camera is left where it is.
            if (path.HasValue && path.IsValid())
            {
                // Only the centre is set, with tilt 0 and animation time 500, and it goes to
                // FineTargetCamera rather than KeyTargetCamera.
                var cameraUpdateParameters = new CameraUpdate { Center = path, Tilt = 0, AnimationTime = 500 };
                var mapbox = this.Mapbox;

                mapbox.FineTargetCamera = cameraUpdateParameters;
            }
        }

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(ConnectedRideRecording entity)
        {
            var res = new List<MapFeature>();

            if (entity == null)
            {
                return Task.FromResult(res.AsEnumerable());
            }

            // The polyline shares the ride's GuidKey, and its path is cleared and refilled from
            // PositionDetails in their stored order.
            var polyline = new PolylineFeature(entity.GuidKey, "b");
            polyline.Coordinates.Clear();
            polyline.Coordinates.AddRange(entity.PositionDetails);
            res.Add(polyline);

            if (entity.Color.HasValue)
            {
                // The colour attribute is written only when the ride has a colour.
                polyline.StringAttributes[EntityColorField] = entity.Color.Value.ToColorString();
            }

            return Task.FromResult(res.AsEnumerable());
        }

        private void ConnectedVehicleCurrentRidesService_ActiveRidesChanged(object sender, List<ConnectedRideRecording> e)
        {
            // Each event clears the list and re-adds every ride in the order the event supplies
            // them, so rides missing from the event disappear from the map collection.
            Models.Clear();
            foreach (var active in e)
            {
                Models.Add(active);
            }
        }
    }
}
