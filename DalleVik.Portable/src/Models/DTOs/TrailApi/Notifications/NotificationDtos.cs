/*
 * Defines the concrete notification DTOs. Each one fixes its notification type and campaign in its
 * constructor and names its model in CreateModel. The generic DTO takes its type and campaign from
 * whoever creates it and copies any extra property members into a dictionary on the model. The
 * bump alert DTO adds nothing beyond the vehicle location fields, and the trouble code DTO also
 * copies the fault code's SPN, FMI and source address.
 */
using System.Linq;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    /// <summary>Any notification type; its properties keep the members as they came.</summary>
    public class GenericNotificationDto : NotificationBaseDto<NotificationPropertiesDto>
    {
        /// <summary>
        /// There is no parameterless constructor, so the creator must supply the type and campaign.
        /// </summary>
        public GenericNotificationDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override NotificationBase CreateModel()
        {
            // The model takes this DTO's current Type and CampaignType, which deserialization may
            // have set after construction.
            return new GenericNotification(Type, CampaignType);
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);
            if (notification is GenericNotification generic && Properties?.AdditionalData != null)
            {
                // Each value is stored as its ToString text, and a null value stays null; the
                // model's dictionary holds strings typed as object.
                generic.AdditionalPropertiesData = Properties.AdditionalData.ToDictionary(p => p.Key, p => (object)p.Value?.ToString());
            }
        }
    }

    public class BumpAlertNotificationDto : VehicleLocationNotificationBaseDto<VehicleLocationNotificationPropertiesDto>
    {
        public BumpAlertNotificationDto() : base(NotificationTypeEnum.BumpAlert, NotificationCampaignType.Security)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new BumpAlertNotification();
        }
    }

    public class DiagnosticTroubleNotificationDto : VehicleLocationNotificationBaseDto<FaultCodeNotificationPropertiesDto>
    {
        public DiagnosticTroubleNotificationDto() : base(NotificationTypeEnum.DiagnosticTroubleCode, NotificationCampaignType.Maintenance)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new DiagnosticTroubleNotification();
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);
            // Without fault code information the model keeps its vehicle fields, but SPN, FMI and
            // SourceAddress stay at their defaults.
            if (notification is DiagnosticTroubleNotification trouble && Properties?.FaultCodeInformation != null)
            {
                trouble.SPN = Properties.FaultCodeInformation.SPN;
                trouble.FMI = Properties.FaultCodeInformation.FMI;
                trouble.SourceAddress = Properties.FaultCodeInformation.SourceAddress;
            }
        }
    }
}
