/*
 * Defines the Legacy-type service bulletins notification; it has no fields of its own and supplies
 * a LegacyServiceBulletinsNotificationDto for the base class to fill.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class LegacyServiceBulletinsNotification : DalleVik.Portable.Models.Notifications.Abstractions.NotificationBase
    {
        public LegacyServiceBulletinsNotification() : base(NotificationTypeEnum.Legacy,
            NotificationCampaignType.ServiceBulletins)
        {
            // Runs after the base constructor, so CampaignType ends as ServiceBulletins whatever
            // the base assigned.
            CampaignType = NotificationCampaignType.ServiceBulletins;
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new LegacyServiceBulletinsNotificationDto();
        }
    }
}
