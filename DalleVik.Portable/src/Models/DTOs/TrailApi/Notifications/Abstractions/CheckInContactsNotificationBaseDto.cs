/*
 * Abstract base for check-in contact notifications. After the base class populates the model, it
 * copies the untyped Parameter value from Properties onto a CheckInContactsNotificationBase model.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions
{
    public abstract class CheckInContactsNotificationBaseDto<T> : NotificationBaseDto<T> where T : CheckInContactsNotificationPropertiesDto, new()
    {
        protected CheckInContactsNotificationBaseDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateModel(Models.Notifications.Abstractions.NotificationBase notification)
        {
            // Runs first, so the base's fields are in place before Parameter is added.
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.Abstractions.CheckInContactsNotificationBase abstractNotification))
            {
                return;
            }

            // A null Properties leaves Parameter untouched. A null Parameter inside Properties is
            // copied as null.
            if (Properties != null)
            {
                abstractNotification.Parameter = Properties.Parameter;
            }
        }
    }
}
