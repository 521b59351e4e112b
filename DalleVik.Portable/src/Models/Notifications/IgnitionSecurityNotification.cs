/*
 * Defines the ignition security update notification in the security campaign on top of
 * IgnitionSecurityNotificationBase; it only fixes its type and campaign and supplies an
 * IgnitionSecurityNotificationDto for the base to populate.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class IgnitionSecurityNotification : IgnitionSecurityNotificationBase
    {
        public IgnitionSecurityNotification()
            : base(NotificationTypeEnum.IgnitionSecurityUpdated, NotificationCampaignType.Security)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new IgnitionSecurityNotificationDto();
        }
    }
}
