/*
 * Gives a location status alert the LocationStatusAlert type and the Security campaign and returns
 * a LocationAlertStatusNotification model. Every field comes from the vehicle-location base's
 * population.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class LocationAlertStatusNotificationDto : VehicleLocationNotificationBaseDto<VehicleLocationNotificationPropertiesDto>
    {
        public LocationAlertStatusNotificationDto() : base(NotificationTypeEnum.LocationStatusAlert, NotificationCampaignType.Security)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.LocationAlertStatusNotification();
        }
    }
}
