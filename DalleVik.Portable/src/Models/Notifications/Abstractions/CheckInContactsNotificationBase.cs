/*
 * Adds one untyped parameter to vehicle location notifications. The setter ignores values equal by
 * object.Equals, and otherwise stores the value, sets IsChanged and raises a property
 * notification. PopulateDto lets the base chain write the common, code and location fields first.
 * It then copies the parameter only when the properties are the check-in contacts kind.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public abstract class CheckInContactsNotificationBase : VehicleLocationNotificationBase
    {
        private object _parameter;
        public object Parameter
        {
            get => _parameter;
            set
            {
                // Two nulls count as equal, so clearing an already null parameter raises nothing.
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Parameter));
            }
        }
        
        protected CheckInContactsNotificationBase(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);
            if (notificationDto?.Properties == null)
            {
                return;
            }

            // Properties of any other kind leave the parameter unwritten.
            if (notificationDto.Properties is not CheckInContactsNotificationPropertiesDto btNotificationPropertiesDto)
            {
                return;
            }

            btNotificationPropertiesDto.Parameter = Parameter;
        }
    }
}
