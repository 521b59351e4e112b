/*
 * Handles an ignition security push by making the vehicle with the notified VIN the selected
 * garage member and then returning the app to the home tab. Nothing happens if the VIN is null or
 * empty, or if no vehicle in the garage has that VIN.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class IgnitionSecurityPushNotificationHandler : IIgnitionSecurityPushNotificationHandler
    {
        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;
        private readonly IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService;
        private readonly IEventHub eventHub;

        public IgnitionSecurityPushNotificationHandler(
            INavigationService navigationService,
            IGarageService garageService,
            IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService,
            IEventHub eventHub)
        {
            this.navigationService = navigationService;
            this.garageService = garageService;
            this.connectedVehicleIgnitionSecurityService = connectedVehicleIgnitionSecurityService;
            this.eventHub = eventHub;

        }
        public async Task HandleAsync(IgnitionSecurityNotification notification)
        {
            if (string.IsNullOrEmpty(notification.VIN))
            {
                return;
            }

            // The match is an exact string comparison over the in-memory garage members, limited
            // to Vehicle entries.
            var garageMember = garageService.GarageMembers.OfType<Vehicle>().FirstOrDefault(v => v.Vin == notification.VIN);
            if (garageMember != null)
            {
                await garageService.SetSelectedGarageMember(garageMember);
                await GoHome();
            }
        }

        /// <summary>
        /// Closes the current modal, publishes a request to switch to the home tab, then pops the
        /// navigation stack to its root. It is called only after the selected garage member has
        /// been changed.
        /// </summary>
        private async Task GoHome()
        {
            await navigationService.PopModal();
            eventHub.Publish(new NavigateToTabMessage(TabType.Home));
            await navigationService.PopToRootAsync();
        }
    }
}
