#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    /// <summary>
    /// Battery notification for the LowBattery type under the Maintenance campaign.
    /// BatteryNotificationBaseDto copies the voltage, and this class only chooses the model, a
    /// LowBatteryNotification.
    /// </summary>
    public class LowBatteryNotificationDto : BatteryNotificationBaseDto<BatteryNotificationPropertiesDto>
    {
        public LowBatteryNotificationDto() : base(NotificationTypeEnum.LowBattery, NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.LowBatteryNotification();
        }
    }
}
