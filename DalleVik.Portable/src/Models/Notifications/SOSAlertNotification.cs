/*
 * Defines the SOS alert, a vehicle-location notification in the SOS alert campaign; beyond fixing
 * its type and campaign, it only supplies an SOSAlertNotificationDto for the base to populate.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class SOSAlertNotification : VehicleLocationNotificationBase
    {
        public SOSAlertNotification() : base(NotificationTypeEnum.SosAlert, NotificationCampaignType.SOSAlert)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new SOSAlertNotificationDto();
        }
    }
}
