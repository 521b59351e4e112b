/*
 * Abstract base for payloads that carry a code. After the base class has populated the model,
 * PopulateModel copies the "code" string from Properties onto a CodeNotificationBase model.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions
{
    public abstract class CodeNotificationBaseDto<T> : NotificationBaseDto<T> where T : CodeNotificationPropertiesDto, new()
    {
        protected CodeNotificationBaseDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateModel(Models.Notifications.Abstractions.NotificationBase notification)
        {
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.Abstractions.CodeNotificationBase abstractNotification))
            {
                return;
            }

            // Properties is read without a null check, so it must be set whenever the model is a
            // CodeNotificationBase.
            abstractNotification.Code = Properties.Code;
        }
    }
}
