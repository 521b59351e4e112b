/*
 * Check-in contact notification with the ContactDeclined type under the Information campaign.
 * CheckInContactsNotificationBaseDto copies Parameter, and this class only picks
 * StopMessageNotification as the model.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class StopMessageNotificationDto : CheckInContactsNotificationBaseDto<CheckInContactsNotificationPropertiesDto>
    {
        public StopMessageNotificationDto() : base(NotificationTypeEnum.ContactDeclined, NotificationCampaignType.Information)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.StopMessageNotification();
        }
    }
}
