/*
 * Maps an ignition security payload to an IgnitionSecurityNotification. It derives from the plain
 * vehicle-location base rather than the ignition security base. After the base runs, PopulateModel
 * sets VIN, timestamp and location on the model directly, and it stores the lock state on this DTO
 * rather than on the model.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class IgnitionSecurityNotificationDto : VehicleLocationNotificationBaseDto<IgnitionSecurityNotificationPropertiesDto>
    {
        /// <summary>
        /// Filled from Properties.LockState during PopulateModel and kept on the DTO; the model
        /// never receives it.
        /// </summary>
        public string LockState { get; set; }

        public IgnitionSecurityNotificationDto() : base(NotificationTypeEnum.IgnitionSecurityUpdated, NotificationCampaignType.Security)
        {
        }

        protected override void PopulateModel(Models.Notifications.Abstractions.NotificationBase notification)
        {
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.Abstractions.VehicleLocationNotificationBase vehicleLocationNotificationBase))
            {
                return;
            }

            // VIN, timestamp and lock state are read without a null check, so Properties must be
            // set at this point.
            vehicleLocationNotificationBase.VIN = Properties.VIN;
            vehicleLocationNotificationBase.TimeStamp = Properties.TimeStamp;
            LockState = Properties.LockState;

            // Coordinates arrive as longitude, latitude and an optional elevation, and are swapped
            // because GeoCoordinate takes latitude first. For example, [10.5, 59.9, 120] becomes
            // GeoCoordinate(59.9, 10.5, 120). Fewer than two values leave Location as it was.
            if (Properties?.Location?.Coordinates?.Length >= 2)
            {
                var longitude = Properties.Location.Coordinates[0];
                var latitude = Properties.Location.Coordinates[1];

                if (Properties.Location.Coordinates.Length >= 3)
                {
                    var elevation = Properties.Location.Coordinates[2];
                    
                    vehicleLocationNotificationBase.Location = new GeoCoordinate(latitude, longitude, elevation);
                }
                else
                {
                    vehicleLocationNotificationBase.Location = new GeoCoordinate(latitude, longitude);
                }
            }
        }
        
        protected override Models.Notifications.Abstractions.NotificationBase CreateModel()
        {
            return new Models.Notifications.IgnitionSecurityNotification();
        }
    }
}
