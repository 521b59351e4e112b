/*
 * Copies accessory fields (Parameter, Imei and VIN) from the deserialized Properties onto an
 * AccessoriesNotificationBase model. PopulateModel calls the base implementation first, then adds
 * these fields on top of whatever that base has set.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions
{
    public abstract class AccessoriesNotificationBaseDto<T> : NotificationBaseDto<T> where T : AccessoriesNotificationPropertiesDto, new()
    {
        protected AccessoriesNotificationBaseDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateModel(Models.Notifications.Abstractions.NotificationBase notification)
        {
            // The base runs before the type check, so a model of another type still gets what the
            // base sets. Only an accessories model gets the three fields below.
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.Abstractions.AccessoriesNotificationBase abstractNotification))
            {
                return;
            }

            // When Properties is null, all three fields are left as they were rather than cleared.
            if (Properties != null)
            {
                abstractNotification.Parameter = Properties.Parameter;
                abstractNotification.Imei = Properties.Imei;
                abstractNotification.VIN = Properties.VIN;
            }
        }
    }
}
