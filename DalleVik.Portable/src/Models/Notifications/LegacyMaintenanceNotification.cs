/*
 * Models a maintenance notification of the Legacy type that carries one maintenance reminder id.
 * The setter skips an equal value; otherwise it stores the value, sets IsChanged and raises a
 * change event. PopulateDto copies the id onto a LegacyMaintenanceNotificationDto after the base
 * fields are written.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class LegacyMaintenanceNotification : DalleVik.Portable.Models.Notifications.Abstractions.NotificationBase
    {
        private string maintenanceReminderId;

        public string MaintenanceReminderId
        {
            get => maintenanceReminderId;
            set
            {
                if (maintenanceReminderId == value)
                {
                    return;
                }

                maintenanceReminderId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MaintenanceReminderId));
            }
        }

        public LegacyMaintenanceNotification() : base(NotificationTypeEnum.Legacy, NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new LegacyMaintenanceNotificationDto();
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);

            // A null DTO or any other DTO type gets only the base fields.
            if (notificationDto is not LegacyMaintenanceNotificationDto legacyMaintenanceNotificationDto)
            {
                return;
            }

            // The id is written even when it is null, so the DTO always carries the current value.
            legacyMaintenanceNotificationDto.Properties.MaintenanceReminderId = MaintenanceReminderId;
        }
    }
}
