/*
 * Defines the low battery notification in the maintenance campaign on top of
 * BatteryNotificationBase; it only fixes its type and campaign and supplies a
 * LowBatteryNotificationDto.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class LowBatteryNotification : BatteryNotificationBase
    {
        public LowBatteryNotification() : base(NotificationTypeEnum.LowBattery, NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new LowBatteryNotificationDto();
        }
    }
}
