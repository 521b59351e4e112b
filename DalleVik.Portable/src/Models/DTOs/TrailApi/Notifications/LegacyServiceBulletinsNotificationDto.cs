/*
 * Produces a LegacyServiceBulletinsNotification under the Legacy type and the ServiceBulletins
 * campaign. It derives from the non-generic NotificationBaseDto, so it declares no typed
 * properties and maps nothing beyond what that base does.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class LegacyServiceBulletinsNotificationDto : NotificationBaseDto
    {
        public LegacyServiceBulletinsNotificationDto() : base(NotificationTypeEnum.Legacy, NotificationCampaignType.ServiceBulletins)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.LegacyServiceBulletinsNotification();
        }
    }
}
