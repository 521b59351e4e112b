/*
 * Keeps the camera framing the group ride's riders while follow mode is on. StartZoomToGroup turns
 * the mode on and frames once. Each TrackerUpdateMessage frames again. Panning, rotating, a
 * SetLocationMarkerMessage, or a camera change made elsewhere turns it off. isUpdatingMap marks
 * this class's own camera changes so the property handler does not mistake them for outside ones.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.GroupRide;
using Splat;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins {
    public class GroupRideZoomToGroupMapPlugin : MapPlugin, IEnableLogger
    {
        /// <summary>
        /// Zoom used when only one position is known, so the camera never fits a lone point.
        /// </summary>
        const float ConnectedVehicleMaxZoom = 15;

        private readonly IEventHub eventHub;
        private readonly IGroupRideService groupRideService;

        private object trackerUpdatedMessageToken;
        private object setLocationMarkerMessageToken;

        private bool zoomToGroupEnabled;
        private bool isUpdatingMap;

        public GroupRideZoomToGroupMapPlugin(IEventHub eventHub, IGroupRideService groupRideService)
        {
            this.eventHub = eventHub;
            this.groupRideService = groupRideService;
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            trackerUpdatedMessageToken = eventHub.SubscribeOnUiThread<TrackerUpdateMessage>(OnTrackerUpdated);
            setLocationMarkerMessageToken = eventHub.SubscribeOnUiThread<SetLocationMarkerMessage>(obj =>
            {
                OnMapFocusedElsewhere();
            });

            // Camera changes raised through the map's PropertyChanged are how changes from other
            // code stop follow mode.
            map.PropertyChanged += HandleMapPropertyChanged;
        }

        public override void CleanUp()
        {
            eventHub.Unsubscribe<TrackerUpdateMessage>(trackerUpdatedMessageToken);
            eventHub.Unsubscribe<SetLocationMarkerMessage>(setLocationMarkerMessageToken);
        }

        public override void MapPanned()
        {
            StopZoomToGroup();
        }

        public override void MapRotated()
        {
            StopZoomToGroup();
        }

        public void StartZoomToGroup()
        {
            zoomToGroupEnabled = true;
            ZoomToGroup();
        }

        public void StopZoomToGroup()
        {
            zoomToGroupEnabled = false;
        }

        private void HandleMapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new target camera with updated visible bounds, set while this class is not
            // moving the camera itself, counts as focusing elsewhere.
            if (e.PropertyName == MapboxView.KeyTargetCameraProperty.PropertyName
                && Mapbox.KeyTargetCamera.VisibleBoundsUpdated
                && !isUpdatingMap)
            {
                OnMapFocusedElsewhere();
            }
        }

        private void OnMapFocusedElsewhere()
        {
            if (!AreMessagesEnabled)
            {
                return;
            }

            StopZoomToGroup();
        }

        private void OnTrackerUpdated(TrackerUpdateMessage msg)
        {
            if (!AreMessagesEnabled)
            {
                return;
            }

            ZoomToGroup(msg.Tracker);
        }

        private void ZoomToGroup(GroupRideStatus activeUpdate = null)
        {
            // Nothing happens unless follow mode is on and the service has an active update, even
            // when a tracker update was passed in.
            if (!zoomToGroupEnabled || groupRideService.ActiveUpdate == null)
            {
                return;
            }

            activeUpdate = activeUpdate ?? groupRideService.ActiveUpdate;

            var positions = activeUpdate.NearbyRiders
                .Select(a => a.GeoCoordinate)
                .Cast<ILatLon>()
                .ToList();

            // An own coordinate of exactly (0, 0) is treated as unknown and left out. A real one
            // goes first in the list.
            if (!activeUpdate.GeoCoordinate.Equals(new GeoCoordinate(0, 0)))
            {
                positions.Insert(0, activeUpdate.GeoCoordinate);
            }

            // Set around the camera assignments below, so a PropertyChanged raised during them is
            // ignored by HandleMapPropertyChanged.
            isUpdatingMap = true;
            // For example, own position plus two riders gives three points and FitBounds. Only the
            // own position gives LookAt at zoom 15. No positions leaves the camera unchanged.
            if (positions.Count() > 1)
            {
                var region = new Bounds(positions);
                Mapbox.KeyTargetCamera = CameraUpdate.FitBounds(region, 0.1, 0.1, 0.1, 0.1);
            }
            else if (positions.Count() == 1)
            {
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(positions.First(), ConnectedVehicleMaxZoom, 0, 0);
            }

            isUpdatingMap = false;
        }
    }
}
