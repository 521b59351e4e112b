/*
 * Defines a notification of type ContactDeclined in the information campaign, derived directly
 * from NotificationBase with no fields of its own; it only supplies a StopMessageNotificationDto
 * for the base to fill.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class StopMessageNotification : DalleVik.Portable.Models.Notifications.Abstractions.NotificationBase
    {
        public StopMessageNotification() : base(NotificationTypeEnum.ContactDeclined,
            NotificationCampaignType.Information)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new StopMessageNotificationDto();
        }
    }
}
