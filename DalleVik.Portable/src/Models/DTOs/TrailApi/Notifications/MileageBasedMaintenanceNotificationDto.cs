/*
 * Maps a mileage-based maintenance payload, with the MileageBasedMaintenance type and the
 * Maintenance campaign, to a MileageBasedMaintenanceNotification. After the vehicle-location base
 * has run, PopulateModel copies the mileage threshold and VIN from Properties onto that model.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class MileageBasedMaintenanceNotificationDto : VehicleLocationNotificationBaseDto<MaintenanceNotificationPropertiesDto>
    {
        public MileageBasedMaintenanceNotificationDto() : base(NotificationTypeEnum.MileageBasedMaintenance,
            NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.MileageBasedMaintenanceNotification();
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.MileageBasedMaintenanceNotification maintenanceNotification))
            {
                return;
            }

            // The threshold is a string passed through as received, with no parsing. A null
            // Properties leaves both the threshold and VIN as they were.
            if (Properties != null)
            {
                maintenanceNotification.MileageThreshold = Properties.MileageThreshold;
                maintenanceNotification.VIN = Properties.VIN;
            }
        }
    }
}
