/*
 * Adds a lock state string to vehicle location notifications. Its setter compares ordinally and,
 * on a change, stores the value, sets IsChanged and raises a property notification. PopulateDto
 * runs the base chain first, writing the common, code and location fields. It then copies the lock
 * state only onto ignition security properties.
 */
using System;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public abstract class IgnitionSecurityNotificationBase : VehicleLocationNotificationBase
    {
        private string _lockState;
        public string LockState
        {
            get => _lockState;
            set
            {
                // Ordinal, case-sensitive comparison, so "Locked" and "locked" are different
                // values.
                if (string.Equals(_lockState, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lockState = value;
                IsChanged = true;
                OnPropertyChanged(nameof(LockState));
            }
        }

        protected IgnitionSecurityNotificationBase(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);
            if (notificationDto?.Properties == null)
            {
                return;
            }

            // Properties of any other kind are left without a lock state.
            if (notificationDto.Properties is not IgnitionSecurityNotificationPropertiesDto ignitionSecurityNotificationPropertiesDto)
            {
                return;
            }

            ignitionSecurityNotificationPropertiesDto.LockState = LockState;
        }
    }
}
