/*
 * Binds the shared vehicle-location notification behaviour to ignition security entities; the
 * class adds no logic of its own, so what it shows and does on tap comes entirely from
 * VehicleLocationNotificationViewModelBase.
 */
using LocalyticsXamarin.Forms;

using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class IgnitionSecurityNotificationViewModel : VehicleLocationNotificationViewModelBase<IgnitionSecurityNotification>
    {
        /// <summary>
        /// Every dependency goes straight to the base constructor; the handler's type argument must
        /// match IgnitionSecurityNotification, so a handler for another notification kind cannot be
        /// injected here.
        /// </summary>
        public IgnitionSecurityNotificationViewModel(IPushNotificationHandler<IgnitionSecurityNotification> pushNotificationHandler,
                                                     IGarageService garageService,
                                                     IVehicleDataService vehicleDataService,
                                                     INavigationService navigationService,
                                                     ILocalyticsXamarinForms localyticsXamarinForms,
                                                     INotificationService notificationService,
                                                     IgnitionSecurityNotification entity)
            : base(pushNotificationHandler, garageService, vehicleDataService, navigationService, localyticsXamarinForms, notificationService, entity)
        {
        }
    }
}
