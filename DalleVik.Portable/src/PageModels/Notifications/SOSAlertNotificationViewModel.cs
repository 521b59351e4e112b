/*
 * Binds SOS alert notifications to the shared vehicle-location behaviour: VIN lookup, conditional
 * vehicle data refresh, and a tap that navigates back and runs the SOS push handler. It adds no
 * logic of its own.
 */
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;
using LocalyticsXamarin.Forms;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class SOSAlertNotificationViewModel : VehicleLocationNotificationViewModelBase<SOSAlertNotification>
    {
        /// <summary>
        /// Every dependency goes straight to the base constructor, which stores them as they are.
        /// </summary>
        public SOSAlertNotificationViewModel(IPushNotificationHandler<SOSAlertNotification> pushNotificationHandler, IGarageService garageService, IVehicleDataService vehicleDataService, INavigationService navigationService, ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, SOSAlertNotification entity) : base(pushNotificationHandler, garageService, vehicleDataService, navigationService, localyticsXamarinForms, notificationService, entity)
        {
        }
    }
}
