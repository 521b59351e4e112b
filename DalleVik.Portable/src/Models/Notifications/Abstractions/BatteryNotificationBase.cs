/*
 * Adds an optional battery voltage to vehicle location notifications. Its setter ignores an equal
 * value and otherwise stores it, sets IsChanged and raises a property notification. PopulateDto
 * runs the base chain first, so common, code and location fields are written before the voltage.
 * The voltage is then copied only onto battery-kind properties.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public abstract class BatteryNotificationBase : VehicleLocationNotificationBase
    {
        private double? _batteryVoltage;
        public double? BatteryVoltage
        {
            get => _batteryVoltage;
            set
            {
                // Nullable equality: null to null raises nothing, while null to 12.5 or 12.5 to
                // null each raise one change.
                if (BatteryVoltage.Equals(value))
                {
                    return;
                }

                _batteryVoltage = value;
                IsChanged = true;
                OnPropertyChanged(nameof(BatteryVoltage));
            }
        }

        protected BatteryNotificationBase(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);
            // Without a DTO or properties the base chain's fields are all that get written, and
            // the voltage is dropped.
            if(notificationDto?.Properties == null)
            {
                return;
            }

            // Only a BatteryNotificationPropertiesDto carries a voltage. Any other type leaves
            // the DTO without a voltage.
            if(!(notificationDto.Properties is BatteryNotificationPropertiesDto batteryNotificationPropertiesDto))
            {
                return;
            }

            batteryNotificationPropertiesDto.BatteryVoltage = BatteryVoltage;
        }
    }
}
