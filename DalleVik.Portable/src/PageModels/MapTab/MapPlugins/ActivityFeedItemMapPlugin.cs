/*
 * Moves the map camera to frame the models that arrive with a ShowActivityFeedItemMessage.
 * Initialize must run first: it completes the base initialization and then subscribes to the
 * message on the UI thread. The subscription token it keeps is later passed to Unsubscribe by
 * CleanUp. The handler keeps only the IShareableModel entries, builds a camera update from their
 * combined bounds and assigns it to the Mapbox key target camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins
{
    /// <summary>
    /// Displays polylines and points on a map for ActivityFeedItems when shared.
    /// </summary>
    public class ActivityFeedItemMapPlugin : MapPlugin
    {
        private readonly IEventHub eventHub;
        /// <summary>
        /// Token from the subscription made in Initialize, which CleanUp hands back to the event
        /// hub; it stays null until Initialize has run.
        /// </summary>
        private object showActivityFeedItemMessageToken;

        public ActivityFeedItemMapPlugin(IEventHub eventHub)
        {
            this.eventHub = eventHub;
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            showActivityFeedItemMessageToken = eventHub.SubscribeOnUiThread<ShowActivityFeedItemMessage>(message =>
            {
                ShowActivityFeedItem(message.FeedItem, message.Models);
            });
        }

        /// <summary>
        /// Shows an ActivityFeedItem.
        /// </summary>
        /// <param name="feedItem">item to show.</param>
        /// <param name="models">optional models to show along with the activity feed item.</param>
        public override void ShowActivityFeedItem(ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            // While messages are disabled the request is dropped and the camera stays where it is.
            if (!AreMessagesEnabled)
            {
                return;
            }

            if (models != null)
            {
                var entities = models.OfType<IShareableModel>();

                // Models that don't implement IShareableModel are ignored, and if none remain the
                // camera is not touched.
                if (entities.Any())
                {
                    var cameraUpdateParameters = GetCameraUpdate(entities);

                    if (cameraUpdateParameters != null)
                    {
                        var mapbox = this.Mapbox;

                        mapbox.KeyTargetCamera = cameraUpdateParameters;
                    }
                }
            }
        }

        public override void CleanUp()
        {
            eventHub.Unsubscribe<ShowActivityFeedItemMessage>(showActivityFeedItemMessageToken);
        }

        private CameraUpdate GetCameraUpdate(IEnumerable<IShareableModel> models)
        {
            if (models != null)
            {
                var bounds = models.ToBounds();

                // A lone Waypoint is centred at zoom 12 instead of fitted: one waypoint gives
                // LookAt(its centre, 12), while two waypoints or one non-waypoint model take the
                // FitBounds branch.
                if (models != null && models.Count() == 1 && models.FirstOrDefault() != null && models.FirstOrDefault() is Waypoint)
                {
                    return CameraUpdate.LookAt(bounds.Center, 12);
                }
                else
                {
                    // 40% of screen width and 20% of screen height
                    return CameraUpdate.FitBounds(bounds, 0.4, 0.2);
                }
            }
            // Only reached when models is null, and ShowActivityFeedItem then skips the camera
            // change.
            return null;
        }
    }
}
