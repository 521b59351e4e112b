/*
 * Gives an SOS alert the SosAlert type and the SOSAlert campaign and returns an
 * SOSAlertNotification. Every field is filled by the vehicle-location base.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class SOSAlertNotificationDto : VehicleLocationNotificationBaseDto<VehicleLocationNotificationPropertiesDto>
    {
        public SOSAlertNotificationDto() : base(NotificationTypeEnum.SosAlert, NotificationCampaignType.SOSAlert)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.SOSAlertNotification();
        }
    }
}
