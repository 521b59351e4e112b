/*
 * Maps a legacy tracked-ride payload, with the Legacy type and the NewTrackedRide campaign, to a
 * LegacyNewTrackedRideNotification. After the base has populated the model, the ride id is copied
 * onto it.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class LegacyNewTrackedRideNotificationDto : NotificationBaseDto<LegacyNewTrackedRideNotificationPropertiesDto>
    {
        public LegacyNewTrackedRideNotificationDto() : base(NotificationTypeEnum.Legacy, NotificationCampaignType.NewTrackedRide)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.LegacyNewTrackedRideNotification();
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);

            // A null notification also fails this pattern and returns, so no explicit null check
            // is needed.
            if (!(notification is Models.Notifications.LegacyNewTrackedRideNotification newTrackedRideNotification))
            {
                return;
            }

            // Requires Properties to be set, since it is dereferenced without a check.
            newTrackedRideNotification.RideId = Properties.RideId;
        }
    }
}
