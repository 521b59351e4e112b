/*
 * Binds post-ride report notifications to the shared vehicle-location behaviour. It inherits that
 * type's VIN lookup, conditional vehicle data refresh and tap handling, which navigates back and
 * then runs the push handler. It adds nothing of its own.
 */
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;
using LocalyticsXamarin.Forms;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class PostRideReportNotificationViewModel : VehicleLocationNotificationViewModelBase<PostRideReportNotification>
    {
        /// <summary>
        /// All dependencies are passed straight to the base, which stores them without null checks.
        /// </summary>
        public PostRideReportNotificationViewModel(IPushNotificationHandler<PostRideReportNotification> pushNotificationHandler, IGarageService garageService, IVehicleDataService vehicleDataService, INavigationService navigationService, ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, PostRideReportNotification entity) : base(pushNotificationHandler, garageService, vehicleDataService, navigationService, localyticsXamarinForms, notificationService, entity)
        {
        }
    }
}
