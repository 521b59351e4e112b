/*
 * Keeps the map's ride pins and ride lines in step with stored ride recordings and with the live
 * recording service. The constructor sets up three main-thread subscriptions. Drawer navigation
 * either selects a ride, then draws and frames its track, or clears the selection for a
 * NoDrawerViewModel. Repository create, delete and update messages refresh the pins and clean up
 * the tracked line. Recovery messages draw their polyline directly. RefreshAnnotations reloads
 * every ride into the pin set and then marks the ride being recorded as active. Selection shows
 * only through the pin image, and the delete handler later reads that image back to find the
 * active pin.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class RideAnnotationManager
        : AnnotationManagerBase<RideRecording, RideAnnotation>, IEnableLogger, IMessenger
    {
        const string RidePinImage = "PinRide.png";
        const string ActiveRidePinImage = "PinRideActive.png";

        RideRecordingRepository rideRepository;
        RideRecordingServiceBase rideRecordingService;

        public RideAnnotationManager(RideRecordingRepository rideRepository,
                                     RideRecordingServiceBase rideRecordingService)
        {
            this.rideRepository = rideRepository;
            this.rideRecordingService = rideRecordingService;

            this.SubscribeOnMainThread<NavigateToMapItemDetailMessage>(async (msg) => await HandleNavigateToRide(msg));
            this.SubscribeOnMainThread<RepositoryUpdatedMessage<RideRecording>>(async (msg) => await HandleRideRepoUpdates(msg));

            // from ride recovery service
            this.SubscribeOnMainThread<RenderRideRecoveryLineMessage>(
                (msg => this.MapOperations.AddPolyLine(msg.PolyLine)));
        }

        protected override async Task RefreshAnnotations()
        {
            this.Log().Info("RefreshAnnotations");
            // Loads all rides and hands the full list to MergeAnnotations to reconcile the pin
            // set.
            var rides = await rideRepository.GetAll(false);
            MergeAnnotations(rides);

            // Re-applied after each merge so the ride being recorded keeps the active pin.
            if (rideRecordingService.IsRecording)
            {
                MakeAnnotationActive(rideRecordingService.ActiveRide.Guid);
            }
        }

        protected override void DecorateAnnotation(RideAnnotation annotation, RideRecording entity, bool isSelected)
        {
            // The active image doubles as the selection marker: HandleRideRepoUpdates finds the
            // selected pin by comparing against ActiveRidePinImage, so changing one without the
            // other breaks delete cleanup.
            annotation.PinImageName = isSelected ? ActiveRidePinImage : RidePinImage;
            // Offsets are the same for selected and unselected pins.
            annotation.PinImageOffsetX = 0;
            annotation.PinImageOffsetY = 12;
        }

        async Task HandleNavigateToRide(NavigateToMapItemDetailMessage msg)
        {
            // Only ride drawers carry a ride; their Parameter must be a boxed Guid or the cast
            // throws.
            var viewModel = msg.ViewModel as RideDrawerViewModel;
            if (viewModel != null)
            {
                var guid = (Guid)viewModel.Parameter;
                this.MakeAnnotationActive(guid);

                var polyLine = await this.rideRepository.GetRidePolyline(guid);
                // Clears any tracked-ride line already drawn before drawing this ride's polyline.
                this.MapOperations.RemoveLineType(LineType.TrackedRide);
                this.MapOperations.AddPolyLine(polyLine);
                // Frames the map on the polyline's bounds; both bounds are nullable and .Value
                // throws if either is missing.
                this.MapOperations.SetVisibleBounds(polyLine.NorthWestBound.Value, polyLine.SouthEastBound.Value);

            }
            else if (msg.ViewModel is NoDrawerViewModel)
            {
                // A NoDrawerViewModel means the drawer closed, so the selected pin returns to its
                // normal image.
                this.DeactivateAnnotations();
            }
        }

        async Task HandleRideRepoUpdates(RepositoryUpdatedMessage<RideRecording> msg)
        {
            if (msg.RepositoryOperation == RepositoryOperation.Delete)
            {
                // if removed ride was visible, remove the tracked polyline and other annotations/polylines
                // polylines overlay anyway and since they have a guid 
                // map manager needs to handle the situation or we'll just call remove at any rate
                this.Log().Debug("RideAnnotationManager handling ride delete - removing pins/lines/drawers");

                // The selected pin is found by the image DecorateAnnotation gave it.
                var activeAnnotation = this.Annotations.FirstOrDefault(r => r.PinImageName == ActiveRidePinImage);
                if (activeAnnotation != null)
                {
                    // The tracked line is removed only when the deleted ride is the selected one.
                    if (activeAnnotation.ModelGuid == msg.Guid)
                    {
                        MapOperations.RemoveLineType(LineType.TrackedRide);
                    }
                }

                await this.RefreshAnnotations();
            }
            else if (msg.RepositoryOperation == RepositoryOperation.Create)
            {
                // When the new ride is the one being recorded, navigation to the empty drawer is
                // requested before the pins refresh.
                if (rideRecordingService.IsRecording && rideRecordingService.ActiveRide.Guid == msg.Guid)
                {
                    this.NavigateToMapDrawer<NoDrawerViewModel>();
                }

                await this.RefreshAnnotations();
            }
            else if (msg.RepositoryOperation == RepositoryOperation.Update)
            {
                // Updates to the ride being recorded are skipped, so a running recording does not
                // trigger a refresh on each update.
                if (!(rideRecordingService.IsRecording && rideRecordingService.ActiveRide.Guid == msg.Guid))
                {
                    var annotation = this.Annotations.FirstOrDefault(a => a.ModelGuid == msg.Guid);
                    if (annotation != null)
                    {
                        var entity = await this.rideRepository.Get(msg.Guid.ToString());
                        // Refreshes only when the stored coordinate differs from the pin's; the
                        // pin is moved first, then all annotations reload.
                        if (!annotation.GeoCoordinate.Equals(entity.GeoCoordinate))
                        {
                            annotation.GeoCoordinate = entity.GeoCoordinate;
                            await this.RefreshAnnotations();
                        }
                    }
                }
            }

            // Runs after every operation type, matching breadcrumb drawing to whether a recording
            // is active.
            if (rideRecordingService.IsRecording)
            {
                this.MapOperations.StartBreadcrumb();
            }
            else
            {
                this.MapOperations.StopBreadcrumb();
            }
        }
    }
}
