/*
 * Edits a recorded ride on a map preview, built on the shared edit flow in EditMapEntityPageModel.
 * Navigation loads the ride's track into the preview plugin and then lets the base store the model
 * and its original values. Saving updates the ride through the ride service and starts
 * synchronisation.
 */
using DalleVik.Portable.Synchronizer2;
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class EditRideRecordingPageModel : EditMapEntityPageModel
    {
        IRideService rideService;
        ISynchronizer synchronizer;
        TrackedRidePreviewMapPlugin trackedRideMapPlugin;


        public EditRideRecordingPageModel(
            IRideService rideService,
            ISynchronizer synchronizer,
            MapStylePlugin mapStylePlugin,
            TrackedRidePreviewMapPlugin trackedRideMapPlugin,
            IUserDialogs userDialogs,
            IThreadInvocationHelper threadHelper)
            : base(mapStylePlugin, userDialogs, threadHelper, trackedRideMapPlugin)
        {
            this.rideService = rideService;
            this.synchronizer = synchronizer;
            this.trackedRideMapPlugin = trackedRideMapPlugin;
        }

        public override async Task SaveModel()
        {
            await rideService.UpdateRide((RideRecording)Model, true);
            // The sync is not awaited, so the page closes without waiting for it. A failure is
            // logged as a warning instead of reaching the save.
            synchronizer.Synchronize<RideRecording>(Model.Guid, SyncType.CVC, false)
                        .LogFaulted("Error syncing after updating ride.", this, Splat.LogLevel.Warn);
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            if (navEventArgs.Parameter is ModelWithLocation entityWithLocation && entityWithLocation is ModelWithLocation modelWithLocation)
            {
                // The track is loaded before the base sets Model, so the preview is ready when the
                // model appears.
                await trackedRideMapPlugin.LoadTrackedRide(modelWithLocation.GuidKey);
            }

            await base.OnNavigatedTo(navEventArgs);
        }
    }
}
