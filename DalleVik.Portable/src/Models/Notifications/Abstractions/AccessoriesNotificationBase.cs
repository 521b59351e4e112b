/*
 * Adds an untyped parameter and an IMEI string to vehicle location notifications. Each setter
 * ignores an equal value and otherwise stores it, sets IsChanged and raises a property
 * notification. When a DTO is built, the base chain first writes the common, code and location
 * fields. Only if the DTO's properties are the accessories kind does this class then copy the
 * parameter, IMEI and VIN into them.
 */
using System;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public abstract class AccessoriesNotificationBase : VehicleLocationNotificationBase
    {
        private object _parameter;
        public object Parameter
        {
            get => _parameter;
            set
            {
                // Static object.Equals compares by the stored object's own equality, so an equal
                // boxed value, such as 5 after 5, raises nothing.
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Parameter));
            }
        }

        private string _imei;
        /// <summary>
        /// The imei related to the object
        /// </summary>
        public string Imei
        {
            get => _imei;
            set
            {
                // Ordinal comparison, so a change of letter case counts as a new value.
                if (string.Equals(_imei, value, StringComparison.Ordinal))
                {
                    return;
                }

                _imei = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Imei));
            }
        }
        
        protected AccessoriesNotificationBase(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);
            // With no DTO or no properties object there is nothing further to write.
            if (notificationDto?.Properties == null)
            {
                return;
            }

            // Properties of any other kind keep only what the base chain wrote.
            if (notificationDto.Properties is not AccessoriesNotificationPropertiesDto accessoriesNotificationPropertiesDto)
            {
                return;
            }

            accessoriesNotificationPropertiesDto.Parameter = Parameter;
            accessoriesNotificationPropertiesDto.Imei = Imei;
            accessoriesNotificationPropertiesDto.VIN = VIN;
        }
    }
}
