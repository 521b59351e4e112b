/*
 * Binds the shared vehicle-location notification behaviour to bump alert entities; the class adds
 * no logic of its own, so what it shows and does on tap comes entirely from
 * VehicleLocationNotificationViewModelBase.
 */
using LocalyticsXamarin.Forms;

using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class BumpAlertNotificationViewModel : VehicleLocationNotificationViewModelBase<BumpAlertNotification>
    {
        /// <summary>
        /// Every dependency goes straight to the base constructor; the handler's type argument must
        /// match the entity type, so a handler for a different notification kind cannot be injected
        /// here.
        /// </summary>
        public BumpAlertNotificationViewModel(IPushNotificationHandler<BumpAlertNotification> pushNotificationHandler,
                                              IGarageService garageService,
                                              IVehicleDataService vehicleDataService,
                                              INavigationService navigationService,
                                              ILocalyticsXamarinForms localyticsXamarinForms,
                                              INotificationService notificationService,
                                              BumpAlertNotification entity)
            : base(pushNotificationHandler, garageService, vehicleDataService, navigationService, localyticsXamarinForms, notificationService, entity)
        {
        }
    }
}
