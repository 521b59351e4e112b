#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    /// <summary>
    /// Same battery payload and campaign as the low-battery alert; the PreHibernationAlert type and
    /// the model class are the only difference.
    /// </summary>
    public class PreHibernationAlertNotificationDto : BatteryNotificationBaseDto<BatteryNotificationPropertiesDto>
    {
        public PreHibernationAlertNotificationDto() : base(NotificationTypeEnum.PreHibernationAlert, NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.PreHibernationAlertNotification();
        }
    }
}
