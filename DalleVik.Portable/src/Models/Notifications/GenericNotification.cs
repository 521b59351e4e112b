/*
 * Models a notification whose type and campaign are chosen by the caller and which carries an
 * arbitrary dictionary of extra properties. The parameterless constructor starts both as Unknown.
 * When the base class builds a DTO, a GenericNotificationDto is created with the current Type and
 * CampaignType, and its additional data is filled from the dictionary.
 */
using System.Collections.Generic;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class GenericNotification : DalleVik.Portable.Models.Notifications.Abstractions.NotificationBase
    {
        private IDictionary<string, object> additionalPropertiesData;
        
        public IDictionary<string, object> AdditionalPropertiesData
        {
            get => additionalPropertiesData;
            set
            {
                // The static Equals falls back to the dictionary's own Equals, which for a plain
                // dictionary compares references, so a different instance with the same entries
                // still counts as a change.
                if (Equals(AdditionalPropertiesData, value))
                {
                    return;
                }

                additionalPropertiesData = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(AdditionalPropertiesData));
            }
        }
        
        public GenericNotification() : this(NotificationTypeEnum.Unknown, NotificationCampaignType.Unknown)
        {
        }

        public GenericNotification(NotificationTypeEnum notificationType,
            NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            // The DTO receives the same type and campaign pair this instance was constructed with.
            return new GenericNotificationDto(Type, CampaignType);
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);

            // A null DTO or any other DTO type keeps only the base fields.
            if (notificationDto is not GenericNotificationDto genericDto)
            {
                return;
            }

            genericDto.Properties.AdditionalData = AdditionalPropertiesData.ToExtensionDataDictionary(true);
        }
    }
}
