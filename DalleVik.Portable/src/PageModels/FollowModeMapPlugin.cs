/*
 * Keeps the map camera tied to the user's location and heading according to two persisted flags,
 * one for following location and one for following heading. Initialize loads both flags,
 * subscribes to location, ride recording, location-marker and snap-off messages on the UI thread,
 * and watches the map for key camera changes; CleanUp releases the message subscriptions. Location
 * messages update the cached user position and heading and, depending on the flags, push a camera
 * update. User actions such as panning, rotating, the compass and the locate button change the
 * flags and issue one-off camera updates, with zoom kept in a range suited to the mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Permissions;
using Splat;

/// <summary>
/// Handles map camera interactions that follow the user's position and heading.
/// It governs the modes:
///  - 2dNorthUp: no tilt, bearing fixed to north, heading is not followed
///  - CourseUp: bearing follows the user's heading, tilted in 3D when selected with the Locate button
///  The compass and Locate buttons switch between the modes; panning or rotating the map stops following,
///  starting a ride recording snaps to the user's location in CourseUp mode and stopping it returns to 2dNorthUp.
/// </summary>
namespace DalleVik.Portable.PageModels
{
    public class FollowModeMapPlugin : MapPlugin, IEnableLogger
    {
        /// <summary>
        /// Animation times for camera moves driven by location messages: 200 ms for magnetometer
        /// messages and 3000 ms for all others.
        /// </summary>
        static readonly TimeSpan SmoothPosition = TimeSpan.FromSeconds(3f);
        static readonly TimeSpan SmoothHeading = TimeSpan.FromSeconds(0.2f);

        /// <summary>
        /// A followed position more than 1 km from the camera center jumps there without animation
        /// instead of sliding.
        /// </summary>
        static readonly Distance MaxAnimatedCenterAdjust = Distance.InMeters(1000);
        /// <summary>
        /// In LocateMeTapped, a camera center more than 500 m from the user counts as strayed, so
        /// the tap snaps back instead of cycling modes.
        /// </summary>
        static readonly Distance MaxStrayDistanceToBeConsideredInFollowMode = Distance.InMeters(500);

        const float TiltAngle3D = 60f;

        /// <summary>
        /// Snapping keeps the current zoom when it lies from 12 to 17 and otherwise resets it to
        /// 16.
        /// </summary>
        const float MaxZoomForFollowingPosition = 17f;
        const float BestZoomForFollowingPosition = 16f;
        const float MinZoomForFollowingPosition = 12f;

        /// <summary>
        /// Heading modes clamp the zoom into the range 2 to 17 instead of resetting it.
        /// </summary>
        const float MaxZoomForFollowingHeading = 17f;
        const float MinZoomForFollowingHeading = 2f;

        /// <summary>
        /// Loaded in Initialize and null until then, which is why the pan, rotate and snap-off
        /// handlers check for null.
        /// </summary>
        protected IPersisted<bool> followUserHeading;
        protected IPersisted<bool> followUserLocation;

        readonly IConfigurationService configService;
        readonly ILocationService locationService;
        private readonly IPermissionService permissionService;

        object locationUpdateMessageToken;
        object rideRecordingStartMessageToken;
        object rideRecordingStopMessageToken;
        object setLocationMarkerMessageToken;
        object turnOffSnapToUserLocationMessageToken;

        IEventHub eventHub;

        /// <summary>
        /// Last valid position and heading from location messages; used when a mode switch must
        /// snap or set a bearing without waiting for a new message.
        /// </summary>
        ILatLon currentUserPosition;
        float currentUserHeading = 0f;


        /// <summary>
        /// Both read the live camera together with the heading flag. They are not complements: a 2D
        /// camera that follows heading is neither.
        /// </summary>
        bool Is3dCourseUp { get { return Mapbox.CurrentCamera.Is3D && followUserHeading.Value; } }
        bool Is2dNorthUp { get { return !Mapbox.CurrentCamera.Is3D && Mapbox.CurrentCamera.IsNorthUp && !followUserHeading.Value; } }

        #region Initialization
        public FollowModeMapPlugin(
            IConfigurationService configService,
            ILocationService locationService,
            IEventHub eventHub, 
            IPermissionService permissionService)
        {
            this.configService = configService;
            this.locationService = locationService;
            this.eventHub = eventHub;
            this.permissionService = permissionService;
        }

        /// <summary>
        /// The persisted flags are loaded before any subscription is made, so message handlers
        /// never run with them unset.
        /// </summary>
        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            followUserHeading = await configService.GetPersistedProperty<bool>("LastCourseUpMode");
            followUserLocation = await configService.GetPersistedProperty<bool>("LastFollowMode");

            locationUpdateMessageToken = eventHub.SubscribeOnUiThread<LocationUpdateMessage>(OnLocationUpdated);
            rideRecordingStartMessageToken = eventHub.SubscribeOnUiThread<RideRecordingStartMessage>(obj => OnRideRecordingStarted());
            rideRecordingStopMessageToken = eventHub.SubscribeOnUiThread<RideRecordingStopMessage>(obj => OnRideRecordingStopped());
            setLocationMarkerMessageToken = eventHub.SubscribeOnUiThread<SetLocationMarkerMessage>(obj => OnMapFocusedElsewhere());
            turnOffSnapToUserLocationMessageToken = eventHub.SubscribeOnUiThread<TurnOffSnapToUserLocationMessage>(obj => TurnOffSnapToUserLocation());

            map.PropertyChanged += HandleMapPropertyChanged;
        }
        public override void CleanUp()
        {
            eventHub.Unsubscribe<LocationUpdateMessage>(locationUpdateMessageToken);
            eventHub.Unsubscribe<RideRecordingStartMessage>(rideRecordingStartMessageToken);
            eventHub.Unsubscribe<RideRecordingStopMessage>(rideRecordingStopMessageToken);
            eventHub.Unsubscribe<SetLocationMarkerMessage>(setLocationMarkerMessageToken);
            eventHub.Unsubscribe<TurnOffSnapToUserLocationMessage>(turnOffSnapToUserLocationMessageToken);
        }
        #endregion
        #region Map camera actions
        /// <summary>
        /// From any state other than 2D north-up, it returns to 2D north-up. From 2D north-up, it
        /// starts following heading flat, turning at once to the cached heading with tilt 0. Always
        /// reports the tap as handled.
        /// </summary>
        public override bool CompassTapped()
        {
            if (!Is2dNorthUp)
            {
                Set2DNorthUpMode();
            }
            else
            {
                followUserHeading.Value = true;
                var cam = new CameraUpdate();
                cam.AnimationTime = 0;
                cam.Tilt = 0f;
                cam.Bearing = currentUserHeading;
                ConstrainZoomToFollowHeading(cam);
                Mapbox.FineTargetCamera = cam;
            }
            return true;
        }

        /// <summary>
        /// A user pan stops following location but leaves heading following unchanged.
        /// </summary>
        public override void MapPanned()
        {
            if (followUserLocation != null)
            {
                TurnOffSnapToUserLocation();
            }
        }

        /// <summary>
        /// A user rotation stops following heading but keeps location following.
        /// </summary>
        public override void MapRotated()
        {
            if (followUserHeading != null)
            {
                followUserHeading.Value = false;
            }
        }
        /// <summary>
        /// Repeated taps cycle the modes after permission and GPS checks, which throw user-facing
        /// exceptions. If not following location, or if the camera has strayed, it starts following
        /// and snaps; if already following but not in 3D course-up, it switches to tilted
        /// course-up; otherwise it returns to 2D north-up.
        /// </summary>
        public async Task LocateMeTapped()
        {
            // Ask permissions
            var status = await permissionService.RequestLocationPermissions();

            if (!status.IsGranted())
                throw new PermissionDeniedException();

            if(!locationService.HasGpsModuleEnabled())
                throw new UserReadyException(StringResources.LocationServicesDisabledTitle, StringResources.LocationServicesDisabledMessage);

            // Seeds the position from the location service when no location message has supplied
            // one yet.
            if (currentUserPosition == null && locationService != null && locationService.HasValidCurrentLocation())
                currentUserPosition = locationService.GetCurrentLocation();

            // If the permission was granted wait until the GPS is ready (at most 3 seconds).
            if( status == PermissionStatus.Granted )
            {
                // Polling ends early once a location message stores a position in
                // currentUserPosition; it runs only when the status is exactly Granted.
                for (var retryCount = 0; currentUserPosition == null && retryCount < 6; retryCount++)
                    await Task.Delay(500);
            }

            if (currentUserPosition == null)
                throw new UserReadyException(StringResources.LocationNotFoundTitle, StringResources.LocationNotFoundMessage);


            // Example: a camera centered 800 m from the user exceeds 500 m, so the tap snaps back
            // rather than switching to course-up.
            bool isStrayFromUserLocation = currentUserPosition.DistanceTo(Mapbox.CurrentCamera.Center).Meters > MaxStrayDistanceToBeConsideredInFollowMode.Meters;

            if (!followUserLocation.Value || isStrayFromUserLocation)
            {
                followUserLocation.Value = true;
                SnapToUserLocation();
            }
            else if (!Is3dCourseUp)
            {
                SetCourseUpMode(true);
            }
            else
            {
                followUserHeading.Value = false; // hence 2d NorthUp
                Set2DNorthUpMode();
            }
        }
        public void TurnOffSnapToUserLocation()
        {
            if (followUserLocation != null)
            {
                followUserLocation.Value = false;
            }
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Only key camera changes that updated the visible bounds count as the map being focused
        /// elsewhere, which stops both kinds of following.
        /// </summary>
        void HandleMapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // panned?
            if (e.PropertyName == MapboxView.KeyTargetCameraProperty.PropertyName)
            {
                if (Mapbox.KeyTargetCamera.VisibleBoundsUpdated)
                {
                    OnMapFocusedElsewhere();
                }
            }

        }

        /// <summary>
        /// Starts following location, snaps to the user, then enters course-up without tilt.
        /// </summary>
        void OnRideRecordingStarted()
        {
            if (AreMessagesEnabled == false)
                return;

            followUserLocation.Value = true;
            SnapToUserLocation();
            SetCourseUpMode(false);
        }

        /// <summary>
        /// Does nothing until a valid position is known. The jump is instant, and the zoom changes
        /// only when it is outside the range 12 to 17.
        /// </summary>
        void SnapToUserLocation()
        {
            if (currentUserPosition != null && currentUserPosition.IsValid())
            {
                var cam = new CameraUpdate();
                cam.Center = currentUserPosition;
                cam.AnimationTime = 0;
                ConstrainZoomToFollowPosition(cam);
                Mapbox.KeyTargetCamera = cam;
            }
        }

        /// <summary>
        /// Example: at zoom 18 or 10 the update sets 16; at 14 the update leaves the zoom unset.
        /// </summary>
        void ConstrainZoomToFollowPosition(CameraUpdate cam)
        {
            var currentZoom = Mapbox.CurrentCamera.Zoom;
            if (currentZoom > MaxZoomForFollowingPosition || currentZoom < MinZoomForFollowingPosition)
            {
                cam.Zoom = BestZoomForFollowingPosition;
            }
        }

        /// <summary>
        /// Example: 18 becomes 17 and 1.5 becomes 2, while a zoom in between is left unset in the
        /// update.
        /// </summary>
        void ConstrainZoomToFollowHeading(CameraUpdate cam)
        {
            var currentZoom = Mapbox.CurrentCamera.Zoom;
            if (currentZoom > MaxZoomForFollowingHeading)
            {
                cam.Zoom = MaxZoomForFollowingHeading;
            }
            if (currentZoom < MinZoomForFollowingHeading)
            {
                cam.Zoom = MinZoomForFollowingHeading;
            }
        }

        /// <summary>
        /// Returns to 2D north-up, which also stops heading following; location following is left
        /// as it is.
        /// </summary>
        void OnRideRecordingStopped()
        {
            if (AreMessagesEnabled == false)
                return;

            Set2DNorthUpMode();
        }

        /// <summary>
        /// Reached from location-marker messages and from key camera changes that updated the
        /// visible bounds.
        /// </summary>
        void OnMapFocusedElsewhere()
        {
            if (AreMessagesEnabled == false)
                return;

            TurnOffSnapToUserLocation();
            followUserHeading.Value = false;
        }

        /// <summary>
        /// Flat, facing north and immediate. Heading following is cleared first, so incoming
        /// headings no longer rotate the map. Tags an analytics event with mode 2D.
        /// </summary>
        void Set2DNorthUpMode()
        {
            followUserHeading.Value = false;
            var cam = new CameraUpdate();
            cam.Tilt = 0f;
            cam.Bearing = 0f;
            cam.AnimationTime = 0;
            ConstrainZoomToFollowHeading(cam);
            Mapbox.FineTargetCamera = cam;


            Dictionary<string, string> ev = new Dictionary<string, string>
            {
                {"Mode", "2D" },
            };
            App.Localytics.TagEvent(AnalyticsEventTags.MapPage.Select2d3dMode, ev);
        }
        /// <summary>
        /// Follows heading and turns immediately to the cached heading. When shouldUse3D is false,
        /// the update sets no tilt. The analytics event is tagged 3D in both cases.
        /// </summary>
        void SetCourseUpMode(bool shouldUse3D)
        {
            followUserHeading.Value = true;
            var cam = new CameraUpdate();
            if (shouldUse3D)
            {
                cam.Tilt = TiltAngle3D;
            }
            cam.Bearing = currentUserHeading;
            cam.AnimationTime = 0;
            ConstrainZoomToFollowHeading(cam);
            Mapbox.FineTargetCamera = cam;
            Dictionary<string, string> ev = new Dictionary<string, string>
            {
                {"Mode", "3D" },
            };
            App.Localytics.TagEvent(AnalyticsEventTags.MapPage.Select2d3dMode, ev);
        }

        /// <summary>
        /// Builds one camera update per message. A valid position is always cached but centers the
        /// camera only while following location; a heading is always cached but sets the bearing
        /// only while following heading.
        /// </summary>
        void OnLocationUpdated(LocationUpdateMessage msg)
        {
            if (AreMessagesEnabled == false)
                return;

            var cam = new CameraUpdate();
            cam.AnimationTime = msg.Source == LocationSensor.Magnetometer ? (int)SmoothHeading.TotalMilliseconds : (int)SmoothPosition.TotalMilliseconds;

            if (msg.HasPosition && msg.Position.IsValid())
            {
                currentUserPosition = msg.Position;

                if (followUserLocation.Value)
                {
                    cam.Center = currentUserPosition;
                    var distance = msg.Position.DistanceTo(Mapbox.CurrentCamera.Center);
                    if (distance.Meters > MaxAnimatedCenterAdjust.Meters)
                    {
                        cam.AnimationTime = 0;
                    }
                }
            }

            if (msg.HasHeading)
            {
                currentUserHeading = (float)msg.Heading.Value.Degrees;

                if (followUserHeading.Value)
                {
                    cam.Bearing = (float)msg.Heading.Value.Degrees;
                }
            }


            // Nothing is sent when neither a center nor a bearing was set.
            if (cam.AnyUpdated)
            {
                // A center change goes to the key target and the fine target is reset to an empty
                // update; a bearing-only change goes to the fine target alone.
                if (cam.CenterUpdated)
				{
                    Mapbox.KeyTargetCamera = cam;
                    Mapbox.FineTargetCamera = new Map.Mapbox.CameraUpdate();
                }
                else
				{
                    Mapbox.FineTargetCamera = cam;
                }
            }
        }
        #endregion
    }
}
