/*
 * Accessory notification with the TalvitraDeviceInstalled type under the Information campaign.
 * AccessoriesNotificationBaseDto copies Parameter, Imei and VIN, and this class supplies the
 * TalvitraDeviceInstalledNotification model.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class TalvitraDeviceInstalledNotificationDto : AccessoriesNotificationBaseDto<AccessoriesNotificationPropertiesDto>
    {
        public TalvitraDeviceInstalledNotificationDto() : base(NotificationTypeEnum.TalvitraDeviceInstalled, NotificationCampaignType.Information)
        {
        }
        
        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.TalvitraDeviceInstalledNotification();
        }
    }
}
