using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IIgnitionSecurityPushNotificationHandler : IPushNotificationHandler<IgnitionSecurityNotification> { }
}
