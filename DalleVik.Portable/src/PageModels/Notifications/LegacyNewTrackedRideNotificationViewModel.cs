/*
 * Turns a tap on a new tracked ride notification into showing that ride on the map and opening an
 * image picker for it. The flow stops early, without error, when the ride id is missing, camera
 * roll access is not granted, or the ride cannot be loaded. Otherwise it publishes three messages
 * through the event hub, closes the current modal and opens the multi-image selection modal with
 * the ride. The base tap behaviour runs afterwards in every case.
 */
using System.Threading.Tasks;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Permissions;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class LegacyNewTrackedRideNotificationViewModel : NotificationViewModelBase<DalleVik.Portable.Models.Notifications.LegacyNewTrackedRideNotification>
    {
        private readonly IEventHub eventHub;
        private readonly IRideService rideService;
        private readonly IPermissionService permissionService;
        private readonly INavigationService navigationService;

        public LegacyNewTrackedRideNotificationViewModel(IEventHub eventHub,
                                                         IRideService rideService,
                                                         IPermissionService permissionService,
                                                         INavigationService navigationService,
                                                         ILocalyticsXamarinForms localyticsXamarinForms,
                                                         INotificationService notificationService,
                                                         DalleVik.Portable.Models.Notifications.LegacyNewTrackedRideNotification entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
            this.eventHub = eventHub;
            this.rideService = rideService;
            this.permissionService = permissionService;
            this.navigationService = navigationService;
        }

        protected override async Task OnTappedAsync()
        {
            await this.OnNewTrackedRideNotificationTappedAsync();
            await base.OnTappedAsync();
        }

        private async Task OnNewTrackedRideNotificationTappedAsync()
        {
            if (string.IsNullOrEmpty(this.Entity?.RideId))
            {
                return;
            }

            // Permission is requested before the ride is fetched, so a refusal skips the ride
            // lookup entirely.
            if (!await this.IsCameraRollPermissionGranted())
            {
                return;
            }

            var ride = await this.rideService.GetRide(this.Entity.RideId, true, true);
            if (ride == null)
            {
                return;
            }

            // Published in this order: entity selection carrying the ride and its GuidKey, a
            // drawer request for RideDrawerViewModel, then a switch to the map tab; all three go
            // out before the modal is popped.
            this.eventHub.Publish(new EntitySelectedMessage(ride, ride.GuidKey, true));
            this.eventHub.Publish(new ShowMapDrawerMessage(typeof(RideDrawerViewModel), ride, false));
            this.eventHub.Publish(new NavigateToTabMessage(TabType.Map));

            await this.navigationService.PopModal(null, true);

            await this.navigationService.NavigateToModal<MultiImageSelectPageModel>(ride, true);
        }

        private async Task<bool> IsCameraRollPermissionGranted()
        {
            // The returned status decides the outcome through IsGranted; any status for which it
            // is false counts as refused.
            var permissionStatus = await this.permissionService.RequestCameraRollPermissions();

            return permissionStatus.IsGranted();
        }
    }
}
