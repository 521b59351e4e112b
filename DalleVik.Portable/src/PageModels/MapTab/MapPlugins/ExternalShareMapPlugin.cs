/*
 * Moves the map camera to whatever entities a ShowEntitiesMessage carries. Initialize subscribes
 * to that message, the handler is ignored while messages are disabled, and CleanUp unsubscribes. A
 * single Waypoint is centred at zoom 12; any other set is fitted to the combined bounds of all its
 * models. The plugin draws nothing itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins {
    public class ExternalShareMapPlugin : MapPlugin, ISharableContentMapPlugin<Waypoint>
    {
        private readonly IEventHub eventHub;
        private object showEntitiesMessageToken;

        /// <summary>
        /// Reading this property always throws. The plugin keeps no model collection of its own.
        /// </summary>
        public MultiSourceObservableCollection<Waypoint> Models => throw new NotSupportedException();

        public ExternalShareMapPlugin(IEventHub eventHub)
        {
            this.eventHub = eventHub;
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            SubscribeToShareEvents();
        }

        public async Task ShowSharedContent(IEnumerable<IShareableModel> models)
        {
            // Task.Delay(0) is already complete, so awaiting it does not yield and the rest of the
            // method runs at once.
            await Task.Delay(0);

            // Null or empty input leaves the camera where it is.
            if (models == null || !models.Any())
            {
                return;
            }

            var update = GetCameraUpdate(models);
            if (update != null)
            {
                Mapbox.KeyTargetCamera = update;
            }
        }

        public async Task HideSharedContent()
        {
            await Task.Delay(0);
        }

        public override void CleanUp()
        {
            eventHub.Unsubscribe<ShowEntitiesMessage>(showEntitiesMessageToken);
        }

        private void SubscribeToShareEvents()
        {
            // The handler is async and awaits ShowSharedContent, which finishes without yielding.
            showEntitiesMessageToken = eventHub.Subscribe<ShowEntitiesMessage>(async obj =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }

                await ShowSharedContent(obj.Entities);
            });
        }

        private CameraUpdate GetCameraUpdate(IEnumerable<IShareableModel> models)
        {
            if (models != null)
            {
                var bounds = models.ToBounds();

                // For example, a list holding only one Waypoint gets LookAt on the centre of its
                // bounds. Two waypoints, or one entity that is not a Waypoint, get FitBounds over
                // everything.
                if (models != null && models.Count() == 1 && models.FirstOrDefault() != null && (models.FirstOrDefault() is Waypoint))
                {
                    return CameraUpdate.LookAt(bounds.Center, 12f, 0f, 0f);
                }
                else
                {
                    return CameraUpdate.FitBounds(bounds, 0.4, 0.2, 0d, 0d);
                }
            }

            return null;
        }
    }
}
