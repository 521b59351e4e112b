/*
 * Chooses the map's first camera position. It reads the last center and zoom from persisted
 * configuration and, if they are usable, looks at them with the zoom capped. Otherwise it
 * subscribes to location updates, centers on the first accurate enough GPS fix at zoom 12, and
 * then unsubscribes. It also listens to the map's property changes and writes each settled camera
 * center and zoom back to the persisted properties, which the next Initialize reads.
 */
using System;
using System.ComponentModel;
using System.Linq;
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
/// A Map Plugin that sets the initial map view from the last stored camera or the first good GPS position
/// </summary>
namespace DalleVik.Portable.PageModels
{
    public class FirstViewMapPlugin : MapPlugin, IEnableLogger
    {
        /// <summary>
        /// On restore, a stored zoom above 14 is lowered to 14; a GPS fix opens at 12; a zoom of 1
        /// or below counts as no stored view.
        /// </summary>
        const float MaxInitialZoom = 14f;
        const float BestInitialZoom = 12f;
        const float MinInitialZoom = 1f;
        /// <summary>
        /// A fix whose reported error is 200 m or more never sets the initial view.
        /// </summary>
        static readonly Distance MaximumGpsErrorToSetInitialView = Distance.InMeters(200);

        readonly IConfigurationService configService;
        /// <summary>
        /// Loaded in Initialize, written by Map_PropertyChanged and read by
        /// SetMapCenterAndZoomFromConfigRepo.
        /// </summary>
        IPersisted<GeoCoordinate> lastMapCenterCoordinate;
        IPersisted<float> lastMapZoomLevel;

        IEventHub eventHub;
        object locationSubscriptionToken;

        /// <summary>
        /// Set by the first accepted fix so that any later fix is ignored.
        /// </summary>
        bool hasReceivedGoodGpsPosition;

        #region Initialization

        public FirstViewMapPlugin( IConfigurationService configService, IEventHub eventHub)
        {
            this.configService = configService;
            this.eventHub = eventHub;
        }

        /// <summary>
        /// The properties must finish loading before the stored view is tried. The camera listener
        /// is attached in both cases, but location is subscribed only when no stored view applied.
        /// </summary>
        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            
            lastMapCenterCoordinate = await configService.GetPersistedProperty<GeoCoordinate>("LastMapCenterCoordinate");
            lastMapZoomLevel = await configService.GetPersistedProperty<float>("LastMapZoomLevel");

            var hasMapFocus = SetMapCenterAndZoomFromConfigRepo();

            map.PropertyChanged += new PropertyChangedEventHandler(Map_PropertyChanged);

            if (!hasMapFocus)
                locationSubscriptionToken = eventHub.SubscribeOnUiThread<LocationUpdateMessage>(OnLocationUpdated);
        }

        /// <summary>
        /// Requires a zoom above 1 and a nonzero, valid center. The clamp then only limits the top:
        /// a stored 16.5 becomes 14, while 9 stays 9.
        /// </summary>
        bool SetMapCenterAndZoomFromConfigRepo()
        {
            if (lastMapZoomLevel.Value > MinInitialZoom && !lastMapCenterCoordinate.Value.IsZero() && lastMapCenterCoordinate.Value.IsValid())
            {
                var initialZoom = Math.Max(Math.Min(lastMapZoomLevel.Value, MaxInitialZoom), MinInitialZoom);
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(lastMapCenterCoordinate.Value, initialZoom);
                this.Log().Info("SetKeyTargetCamera1: " + Mapbox.KeyTargetCamera);
                return true;
            }

            this.Log().Info("COULD NOT SET INITIAL VIEW FROM CONFIGURATION - POSITION WAS ZERO");
            return false;
        }

        /// <summary>
        /// Drops every message while AreMessagesEnabled is false. Only the first fix with a
        /// position, an error under 200 m and a valid coordinate is used; a 250 m error is skipped
        /// and the subscription stays open.
        /// </summary>
        void OnLocationUpdated(LocationUpdateMessage msg)
        {
            if (AreMessagesEnabled == false)
                return;

            if (msg.HasPosition && msg.Error.Meters < MaximumGpsErrorToSetInitialView.Meters && msg.GeoCoordinate.Value.IsValid() && !hasReceivedGoodGpsPosition)
            {
                hasReceivedGoodGpsPosition = true;
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(msg.GeoCoordinate.Value, BestInitialZoom);
                eventHub.Unsubscribe<LocationUpdateMessage>(locationSubscriptionToken);
            }
        }
        #endregion

        #region Manage initial zoom and center
        /// <summary>
        /// Saves only once the camera has stopped animating, so in-between frames are not stored.
        /// It also requires a nonzero center and a zoom above 1, the same conditions the restore
        /// path checks.
        /// </summary>
        void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MapboxView.CurrentCamera) && Mapbox.CurrentCamera.IsAnimating == false)
            {
                var currentCamera = Mapbox.CurrentCamera;

                var cameraCenter = currentCamera.Center;
                var cameraZoom = currentCamera.Zoom;


                // cache the current zoom level and center coordinate in the persisted configuration
                if (currentCamera.Center != null && !currentCamera.Center.IsZero() && cameraZoom > MinInitialZoom)
                {
                    // A new GeoCoordinate is built from the camera center instead of storing the
                    // camera's own object.
                    lastMapCenterCoordinate.Value = new GeoCoordinate(cameraCenter);
                    lastMapZoomLevel.Value = cameraZoom;
                }
            }
        }

        #endregion
    }
}
