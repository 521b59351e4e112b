/*
 * Defines the location status alert, a vehicle-location notification in the security campaign;
 * beyond fixing its type and campaign, it only supplies a LocationAlertStatusNotificationDto for
 * the base class to populate.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class LocationAlertStatusNotification : VehicleLocationNotificationBase
    {
        public LocationAlertStatusNotification() : base(NotificationTypeEnum.LocationStatusAlert,
            NotificationCampaignType.Security)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new LocationAlertStatusNotificationDto();
        }
    }
}
