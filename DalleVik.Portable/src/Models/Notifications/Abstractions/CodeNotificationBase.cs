/*
 * Adds a code string to notifications. The setter compares ordinally and, on a real change, stores
 * the value, sets IsChanged and raises a property notification. PopulateDto writes the common
 * fields through the base first, then copies the code only when the properties object is the code
 * kind, so other property kinds carry no code.
 */
using System;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public abstract class CodeNotificationBase : NotificationBase
    {
        private string _code;

        public string Code
        {
            get => _code;
            set
            {
                // Ordinal comparison: "a" and "A" differ, so a case change marks the model
                // changed.
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Code));
            }
        }

        public CodeNotificationBase(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);
            if (notificationDto?.Properties == null)
            {
                return;
            }

            // Any other properties kind leaves the code unwritten.
            if (!(notificationDto.Properties is CodeNotificationPropertiesDto codeNotificationPropertiesDto))
            {
                return;
            }

            codeNotificationPropertiesDto.Code = Code;
        }
    }
}
