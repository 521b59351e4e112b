/*
 * Shows a single tracked ride on a preview map and previews color changes for it. LoadTrackedRide
 * fetches the ride by id, puts it in a one-element collection and enables selection on it. It then
 * forces the overlay visible and selects the ride. The constructor subscribes to
 * PreviewColorChangeMessage, which sets the matching ride's color and refreshes the collection;
 * the base EntityToFeatures reads entity.Color, so the redrawn features take the new color. Until
 * a ride is loaded, color messages are ignored.
 */
using Splat;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Storage;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class TrackedRidePreviewMapPlugin : TrackedRideMapPluginBase, IEnableLogger, IMapPluginWithColorPreview
    {
        /// <summary>
        /// Null until LoadTrackedRide finds a ride; each successful load replaces it with a new
        /// collection.
        /// </summary>
        private ObservableCollectionEx<RideRecording> rides;

        public TrackedRidePreviewMapPlugin(
            Func<IRideRecordingRepository> repositoryGetter,
            Common.Events.IEventHub eventHub,
            Services.IRidePlanningService ridePlanningService,
            Extensions.IThreadInvocationHelper threadHelper)
                : base(repositoryGetter, eventHub, ridePlanningService, threadHelper)
        {
            // The subscription token is not kept.
            this.EventHub.SubscribeOnUiThread<PreviewColorChangeMessage>(message =>
            {
                this.PreviewColorChange(message.GuidKey, message.Color);
            });
        }

        public override async Task Initialize(Map.Mapbox.MapViewModel map)
        {
            await base.Initialize(map);
        }

        public async Task LoadTrackedRide(string trackedRideId)
        {
            // A blank id or an unknown ride leaves the current preview as it is.
            if (!string.IsNullOrWhiteSpace(trackedRideId))
            {
                var trackedRide = await this.Repository.Get(trackedRideId, false);
                if (trackedRide != null)
                {
                    this.rides = new ObservableCollectionEx<RideRecording>(new List<RideRecording> { trackedRide });
                    await this.EnableSelection(this.rides, new string[] { RootLayerName });
                    // Made visible directly, whatever the switch state was.
                    this.SelectableOverlay.IsVisible = true;
                    this.OnEntitySelected(typeof(RideRecording).Name, true, trackedRideId);
                }
            }
        }

        /// <summary>
        /// Perform preview of the color change event.
        /// </summary>
        /// <param name="guid">The entity id.</param>
        /// <param name="color">The color to preview.</param>
        public void PreviewColorChange(string guid, EntityColor color)
        {
            if (string.IsNullOrWhiteSpace(guid) || this.rides == null)
            {
                return;
            }

            // Matched by GuidKey, the same string the message carries.
            var matchingRide = this.rides.FirstOrDefault(ride => ride.GuidKey == guid);

            if (matchingRide != null)
            {
                matchingRide.Color = color;
            }

            // Refresh is given the ride, so its features are rebuilt with the new color.
            this.rides.Refresh(new List<RideRecording> { matchingRide });
        }
    }

}
