/*
 * Abstract base for battery notifications. It extends the vehicle-location base and, once that
 * base has populated the model, copies BatteryVoltage onto a BatteryNotificationBase model.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions
{
    public abstract class BatteryNotificationBaseDto<T> : VehicleLocationNotificationBaseDto<T> where T : BatteryNotificationPropertiesDto, new()
    {
        protected BatteryNotificationBaseDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateModel(Models.Notifications.Abstractions.NotificationBase notification)
        {
            // Called before the type check, so a non-battery model still receives whatever the
            // vehicle-location base sets.
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.Abstractions.BatteryNotificationBase abstractNotification))
            {
                return;
            }

            // A null Properties skips the copy and leaves BatteryVoltage unset.
            if (Properties != null)
            {
                abstractNotification.BatteryVoltage = Properties.BatteryVoltage;
            }
        }
    }
}
