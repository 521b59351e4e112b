/*
 * Defines the device-removed notification in the information campaign on top of
 * AccessoriesNotificationBase; beyond fixing its type and campaign, it only supplies its matching
 * DTO for the base to populate.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class TalvitraDeviceRemovedNotification : AccessoriesNotificationBase
    {
        public TalvitraDeviceRemovedNotification() : base(NotificationTypeEnum.TalvitraDeviceRemoved,
            NotificationCampaignType.Information)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new TalvitraDeviceRemovedNotificationDto();
        }
    }
}
