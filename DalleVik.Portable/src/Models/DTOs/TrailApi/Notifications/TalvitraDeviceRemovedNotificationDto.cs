using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    /// <summary>
    /// Same payload as the installed notification; only the TalvitraDeviceRemoved type and the
    /// model class tell the two apart.
    /// </summary>
    public class TalvitraDeviceRemovedNotificationDto : AccessoriesNotificationBaseDto<AccessoriesNotificationPropertiesDto>
    {
        public TalvitraDeviceRemovedNotificationDto() : base(NotificationTypeEnum.TalvitraDeviceRemoved, NotificationCampaignType.Information)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.TalvitraDeviceRemovedNotification();
        }
    }
}
