/*
 * Maps a legacy maintenance payload, tagged with the Legacy type and the Maintenance campaign, to
 * a LegacyMaintenanceNotification. After the base populates the model, it copies the reminder id
 * onto it.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class LegacyMaintenanceNotificationDto : NotificationBaseDto<LegacyMaintenanceNotificationPropertiesDto>
    {
        public LegacyMaintenanceNotificationDto() : base(NotificationTypeEnum.Legacy, NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.LegacyMaintenanceNotification();
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);

            // No separate null check is needed, because a null notification fails the is pattern
            // and returns here.
            if (!(notification is Models.Notifications.LegacyMaintenanceNotification maintenanceNotification))
            {
                return;
            }

            // Properties is read unchecked, so it must be present whenever the model matches.
            maintenanceNotification.MaintenanceReminderId = Properties.MaintenanceReminderId;
        }
    }
}
