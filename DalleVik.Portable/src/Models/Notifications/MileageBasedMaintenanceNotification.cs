/*
 * Models a mileage-based maintenance notification, adding a mileage threshold string to the
 * vehicle-location base. The setter skips an equal value; otherwise it stores the value, sets
 * IsChanged and raises a change event. PopulateDto writes the threshold and the inherited VIN onto
 * MaintenanceNotificationPropertiesDto after the base fields.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class MileageBasedMaintenanceNotification : DalleVik.Portable.Models.Notifications.Abstractions.VehicleLocationNotificationBase
    {
        private string mileageThreshold;

        public string MileageThreshold
        {
            get => mileageThreshold;
            set
            {
                if (mileageThreshold == value)
                {
                    return;
                }

                mileageThreshold = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(MileageThreshold));
            }
        }

        public MileageBasedMaintenanceNotification() : base(NotificationTypeEnum.MileageBasedMaintenance,
            NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new MileageBasedMaintenanceNotificationDto();
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);

            // A null DTO or null properties stops here, leaving only the base fields.
            if (notificationDto?.Properties == null)
            {
                return;
            }

            // Properties of any other type are left as the base wrote them.
            if (notificationDto.Properties is not MaintenanceNotificationPropertiesDto propertiesDto)
            {
                return;
            }

            propertiesDto.MileageThreshold = MileageThreshold;
            // VIN is inherited from the base class and is set on these properties next to the
            // threshold.
            propertiesDto.VIN = VIN;
        }
    }
}
