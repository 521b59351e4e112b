/*
 * Abstract base for ignition security notifications. It builds on the vehicle-location base and
 * then copies VIN from Properties onto an IgnitionSecurityNotificationBase model.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions
{
    public abstract class IgnitionSecurityNotificationBaseDto<T> : VehicleLocationNotificationBaseDto<T> where T : IgnitionSecurityNotificationPropertiesDto, new()
    {
        protected IgnitionSecurityNotificationBaseDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateModel(Models.Notifications.Abstractions.NotificationBase notification)
        {
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.Abstractions.IgnitionSecurityNotificationBase abstractNotification))
            {
                return;
            }

            // There is no null check on Properties here, so this line requires it to be present
            // whenever the model type matches.
            abstractNotification.VIN = Properties.VIN;
        }
    }
}
