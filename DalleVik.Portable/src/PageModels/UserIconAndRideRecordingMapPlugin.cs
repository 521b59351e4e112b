/*
 * Keeps the rider's own map icon and the ride being recorded in step with location, tracker and
 * ride messages from the event hub. Initialize builds two vector overlays whose features are bound
 * to observable collections. One is a single-item collection of user properties that maps onto the
 * one shared userIconFeature; the other holds active rides, each drawn as a point and a polyline.
 * While a ride is recording and not paused, the icon follows the ride's latest recorded point
 * instead of raw location updates. The tracker color kept in trackerColor is the fallback color
 * for ride features, and ride start and stop messages switch a battery monitor on and off.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable.Common;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;

namespace DalleVik.Portable.PageModels
{
    public class UserIconAndRideRecordingMapPlugin : MapPlugin, IEnableLogger
    {
        /// <summary>
        /// Battery level in percent passed as the threshold when the battery monitor is started at
        /// recording start.
        /// </summary>
        public const int LowBatteryThresholdPercent = 25;
        /// <summary>
        /// Interval passed to the battery monitor: 20000 ms, which is 20 seconds.
        /// </summary>
        public const int BatteryMonitoringIntervalMilliseconds = 20000;
        
        private readonly DeviceInformationServiceBase deviceInformationService;
        private readonly IRideService rideService;
        private readonly ILocationService locationService;
        private readonly IGroupRideStateService groupRideStateService;

        /// <summary>
        /// Last known tracker color, seeded from the group ride device and changed by tracker
        /// updates; rides without their own color are drawn in it.
        /// </summary>
        private EntityColor trackerColor;
        
        private LayerSelector? userIconLayer;
        private VectorMapOverlay? userIconOverlay;
        /// <summary>
        /// One feature instance is reused for every update; handlers change its coordinate and
        /// attributes in place rather than building new features.
        /// </summary>
        private PointFeature userIconFeature;
        
        /// <summary>
        /// Holds at most one item, the user's current properties; handlers read and replace index
        /// 0.
        /// </summary>
        private readonly ObservableCollectionEx<UserMapProperties> userMapPropertiesCollection = new();
        
        /// <summary>
        /// Guid key last written into the ride layer's filter, so the filter is rebuilt only when a
        /// different ride arrives.
        /// </summary>
        private string? activeId;
        private VectorMapOverlay? rideRecordingOverlay;
        private LayerSelector? rideRecordingLayer;
        private IEventHub? eventHub;
        /// <summary>
        /// Rides drawn on the recording overlay; UpdateRideRecording keeps it to the one ride being
        /// recorded and SelectSavedRide empties it.
        /// </summary>
        private readonly ObservableCollectionEx<RideRecording> activeRides = new();

        public UserIconAndRideRecordingMapPlugin(DeviceInformationServiceBase deviceInformationService, IRideService rideService, ILocationService locationService, IEventHub eventHub, IGroupRideStateService groupRideStateService)
        {
            this.deviceInformationService = deviceInformationService;
            this.rideService = rideService;
            this.locationService = locationService;
            this.eventHub = eventHub;
            this.groupRideStateService = groupRideStateService;
        }
        
        /// <summary>
        /// Must complete before the handlers matter, since they use the layers, overlays and
        /// userIconFeature created here; each overlay is added to the map before its Features are
        /// bound.
        /// </summary>
        public override async Task Initialize(MapViewModel map)
        {
            // update overall status (this is done once at the beginning)
            await base.Initialize(map);
            
            // create user icon
            userIconLayer = LayerSelector.IdStartsWith("userLocationArrow");
            userIconLayer.LayerVisibility = true;
            
            userIconFeature = new PointFeature("userLocation", null);
            userIconOverlay = new VectorMapOverlay
            {
                IsBaked = false,
                Name = "UserLocation",
                Layers = new ObservableCollection<LayerSelector>
                {
                    userIconLayer
                }
            };
            map.Overlays.Add(userIconOverlay);

            // create feature dropper for user location
            userIconOverlay.Features = await BoundCollection<MapFeature>.Create(userMapPropertiesCollection,
                (userMapProperties) => "userMapProperties",
                UserLocationFeature
            );

            // set initial user location
            var initialLocation = locationService.GetCurrentLocation();
            // A zero location means no fix yet, so the collection stays empty and the first valid
            // location message creates the item.
            if (!initialLocation.IsZero())
            {
                // An existing item is reused; only a brand new builder takes the current group
                // ride device's color, which also seeds trackerColor.
                UserMapProperties.Builder? newPropBuilder = userMapPropertiesCollection.FirstOrDefault()?.ToBuilder();
                if (newPropBuilder == null) {
                    newPropBuilder = new UserMapProperties.Builder();
                    var groupRideDeviceWithProfile = groupRideStateService.CurrentGroupRideDeviceProfile;
                    if (groupRideDeviceWithProfile != null) {
                        if (groupRideDeviceWithProfile.Device.Color.HasValue) {
                            trackerColor = groupRideDeviceWithProfile.Device.Color.Value;
                            newPropBuilder = newPropBuilder.WithColor(groupRideDeviceWithProfile.Device.Color.Value);
                        }
                    }
                }
                newPropBuilder.WithPosition(initialLocation);
                var newProp = newPropBuilder.Build();
                // Set replaces the whole collection, and the binding then produces the icon
                // through UserLocationFeature.
                userMapPropertiesCollection.Set(new[] { newProp });
            }

            // listen for user location updated
            eventHub!.SubscribeOnUiThread<LocationUpdateMessage>(OnLocationUpdated);
            // Unlike the other subscriptions, tracker updates are not marshalled to the UI thread.
            eventHub.Subscribe<TrackerUpdateMessage>(OnTrackerUpdate);

            // create ride recording feature for the active ride
            rideRecordingLayer = LayerSelector.IdStartsWith("trackedRidesActive");
            rideRecordingLayer.LayerVisibility = true;
            rideRecordingOverlay = new VectorMapOverlay
            {
                IsBaked = false,
                Name = "ActiveTrackedRide",
                Layers = new ObservableCollection<LayerSelector>
                {
                    rideRecordingLayer
                }
            };
            map.Overlays.Add(rideRecordingOverlay);

            // create feature droppers for rides
            rideRecordingOverlay.Features = await BoundCollection<MapFeature>.Create(activeRides, ride => ((RideRecording)ride).GuidKey,
                null,
                RideFeatures
            );

            // grab in-progress ride and update (this will avoid a rare race condition when on another page when ride starts + when user
            // doesn't get location updates)
            var inProgressRecording = await rideService.GetInProgressRecording();
            // UpdateRideRecording needs rideRecordingLayer and the bound activeRides, so this
            // lookup has to stay after the overlay setup above.
            if (inProgressRecording != null)
            {
                UpdateRideRecording(inProgressRecording);
            }

            // listen for ride updated
            eventHub.SubscribeOnUiThread<RidePositionsUpdatedMessage>(msg => { UpdateRideRecording(msg.Ride); });
            eventHub.SubscribeOnUiThread<RideRecordingStartMessage>(OnRideRecordingStarted);
            eventHub.SubscribeOnUiThread<RideRecordingStopMessage>(msg =>
            {
                OnRideRecordingStopped(msg);
            });
            // A saved ride is handed to the drawer and removed from the active overlay.
            eventHub.SubscribeOnUiThread<RideRecordingSavedMessage>(msg => { SelectSavedRide(msg.Guid); });
        }

        /// <summary>
        /// While true, location messages stop moving the icon and ride position updates move it
        /// instead, so the icon stays on the recorded track.
        /// </summary>
        private bool IsRecordingAndNotPaused => rideService.GetIsRecording() && !rideService.GetIsPaused();

        /// <summary>
        /// Used by the user binding: any entity other than UserMapProperties yields null, otherwise
        /// the same userIconFeature is returned after copying position, color suffix and, when
        /// known, bearing onto it.
        /// </summary>
        private Task<MapFeature> UserLocationFeature(object entity)
        {
            if (entity is not UserMapProperties position)
                return null!;
            
            userIconFeature.Coordinate = position.Position;
            userIconFeature.StringAttributes["color"] = GetTrackerColorSuffix(position.Color);
            if (position.Heading != null)
            {
                userIconFeature.NumberAttributes["bearing"] = position.Heading.Value;
            }
            return Task.FromResult<MapFeature>(userIconFeature);
        }

        private void OnLocationUpdated(LocationUpdateMessage msg)
        {
            if (!AreMessagesEnabled || !msg.IsValid)
                return;
            var currentItem = userMapPropertiesCollection.FirstOrDefault();
            UserMapProperties.Builder newPropBuilder = currentItem?.ToBuilder() ?? new UserMapProperties.Builder();
            // Position and error are taken only from a non-zero position with no active, unpaused
            // recording; otherwise the previous position is kept, so while recording only the
            // heading changes.
            if (msg.HasPosition && !msg.Position.IsZero() && !IsRecordingAndNotPaused) {
                newPropBuilder.WithPosition(msg.Position).WithError(msg.Error);
            }
            if (msg.HasHeading) newPropBuilder.WithHeading(msg.Heading!.Value.Degrees);
            UserMapProperties newItem = newPropBuilder.Build();
            
            // For the first item, Set lets the binding build the feature, and the in-place edits
            // below are skipped.
            if (currentItem == null) {
                userMapPropertiesCollection.Set(new[] { newItem });
                return;
            }
            
            // Update at index 0 stores the new properties; the shared feature is then edited
            // directly below.
            userMapPropertiesCollection.Update(0, newItem);
            if (!newItem.Position.IsZero() && !IsRecordingAndNotPaused)
            {
                userIconFeature.Coordinate = newItem.Position;
            }
            
            var trackerColorSuffix = GetTrackerColorSuffix(newItem.Color);
            var shouldRefresh = false;
            // Attributes are rewritten and refreshed only when they differ: an unchanged color
            // plus a stored bearing of 90 and a new heading of 90 lead to no RefreshAttributes
            // call.
            if (!userIconFeature.StringAttributes.TryGetValue("color", out var existingTrackerColorSuffix) || existingTrackerColorSuffix != trackerColorSuffix) {
                userIconFeature.StringAttributes["color"] = trackerColorSuffix;
                shouldRefresh = true;
            }
            if (newItem.Heading != null)
            {
                if (!userIconFeature.NumberAttributes.TryGetValue("bearing", out var heading) || heading.CompareTo(newItem.Heading.Value) != 0)
                {
                    userIconFeature.NumberAttributes["bearing"] = newItem.Heading.Value;
                    shouldRefresh = true;
                }
            }
            
            if (shouldRefresh)
            {
                userIconFeature.RefreshAttributes();
            }
        }

        private void OnTrackerUpdate(TrackerUpdateMessage msg)
        {
            if (!AreMessagesEnabled)
                return;

            if (msg?.Tracker?.Color != null) {
                // Only a color change acts; Set replaces the item so the binding regenerates the
                // icon in the new color, and rides built later fall back to it.
                if (trackerColor != msg.Tracker.Color.Value) {
                    var newPropBuilder = userMapPropertiesCollection.FirstOrDefault()?.ToBuilder() ?? new UserMapProperties.Builder();
                    trackerColor = msg.Tracker.Color.Value;
                    newPropBuilder.WithColor(trackerColor);
                    userMapPropertiesCollection.Set(new[] { newPropBuilder.Build() });
                }
            }
        }

        /// <summary>
        /// Turns a color into the string stored under the features' color attribute.
        /// </summary>
        static string GetTrackerColorSuffix(EntityColor color) {
            return EntityColorToStringAttributeSuffix.Convert(color);
        }

        private void UpdateRideRecording(RideRecording rideUpdate)
        {
            if (!AreMessagesEnabled)
                return;
            
            // update ride, ride recorder on map
            var lastPosition = rideUpdate.PositionDetails.LastOrDefault();
            // A ride with no positions changes nothing, neither the icon nor the active ride.
            if (lastPosition == null)
                return;

            // The icon jumps to the ride's last point; this is what moves it during recording,
            // since OnLocationUpdated ignores positions then.
            userIconFeature.Coordinate = lastPosition;
            var newPropBuilder = userMapPropertiesCollection.FirstOrDefault()?.ToBuilder() ?? new UserMapProperties.Builder();
            newPropBuilder.WithPosition(userIconFeature.Coordinate);
            UserMapProperties newItem = newPropBuilder.Build();
            // Properties are updated only when an item already exists; none is created here.
            if (userMapPropertiesCollection != null && userMapPropertiesCollection.Count > 0)
            {
                userMapPropertiesCollection.Update(0, newItem);
            }

            // Set replaces any previous ride, so the overlay shows only this recording.
            activeRides.Set(new[] { rideUpdate });
            if (activeId != rideUpdate.GuidKey)
            {
                activeId = rideUpdate.GuidKey;
                // The ACTIVE_ID filter variable hands the ride's guid key to the layer and is
                // rebuilt only when the key differs from activeId.
                rideRecordingLayer!.FilterVariables = new FilterProperties(new FilterProperty("ACTIVE_ID",
                    rideUpdate.GuidKey));
            }
        }

        private Task<IEnumerable<MapFeature>> RideFeatures(object entity)
        {
            var item = (RideRecording)entity;
            this.Log().Info("ACTIVE RIDE: " + item.Name);
            // Each ride yields two features sharing its guid key, told apart by "a" for the point
            // and "b" for the line.
            var pointFeature = new PointFeature(item.GuidKey, "a");
            pointFeature.Coordinate = item.GeoCoordinate;
            // A ride without a color of its own is drawn in trackerColor.
            pointFeature.StringAttributes["color"] = GetTrackerColorSuffix(item.Color ?? trackerColor);
            var polylineFeature = new PolylineFeature(item.GuidKey, "b");
            polylineFeature.StringAttributes["color"] = GetTrackerColorSuffix(item.Color ?? trackerColor);
            // The line leaves out the last recorded position: with 5 positions it gets the first
            // 4. With none, the empty list is used as is.
            if (item.PositionDetails.Count > 0)
            {
                polylineFeature.Coordinates = new ObservableCollectionEx<ILatLon>(item.PositionDetails.Take(item.PositionDetails.Count-1));
            }
            else
            {
                polylineFeature.Coordinates = new ObservableCollectionEx<ILatLon>(item.PositionDetails);
            }
            
            return Task.FromResult(new MapFeature[] {pointFeature, polylineFeature}.AsEnumerable());
        }

        /// <summary>
        /// This has to be done because we can't use screen active flag (because we depend on this to report location updates)
        /// </summary>
        private void OnRideRecordingStarted(RideRecordingStartMessage obj)
        {
            // Starts the monitor with the 25 percent threshold and the 20000 ms interval.
            if (AreMessagesEnabled)
            {
                deviceInformationService.StartBatteryStateMonitor(LowBatteryThresholdPercent,
                    BatteryMonitoringIntervalMilliseconds);
            }
        }

        private void OnRideRecordingStopped(RideRecordingStopMessage obj)
        {
            if (AreMessagesEnabled)
            {
                // Stops the monitor started in OnRideRecordingStarted.
                deviceInformationService.StopBatteryStateMonitor();
            }
        }

        private void SelectSavedRide(Guid guid)
        {
            if (AreMessagesEnabled)
            {
                // First mark it as selected
                eventHub!.Publish(new EntitySelectedMessage(guid.ToString(), nameof(RideRecording), true));
                // Then show the drawer
                eventHub.Publish(new ShowMapDrawerMessage(typeof(RideDrawerViewModel), guid, false));
                // Clearing after both messages removes the ride's point and line from the active
                // overlay.
                activeRides.Clear();
            }
        }
    }
}
