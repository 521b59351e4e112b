/*
 * Defines the pre-hibernation alert in the maintenance campaign on top of BatteryNotificationBase;
 * it only fixes its type and campaign and supplies a PreHibernationAlertNotificationDto.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class PreHibernationAlertNotification : BatteryNotificationBase
    {
        public PreHibernationAlertNotification() : base(NotificationTypeEnum.PreHibernationAlert,
            NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new PreHibernationAlertNotificationDto();
        }
    }
}
