/*
 * Maps a post-ride report, with the PostRideReport type and the NewTrackedRide campaign, to a
 * PostRideReportNotification. It copies the trip id and VIN once the base has populated the model.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class PostRideReportNotificationDto : NotificationBaseDto<RideRecordingNotificationPropertiesDto>
    {
        public PostRideReportNotificationDto() : base(NotificationTypeEnum.PostRideReport, NotificationCampaignType.NewTrackedRide)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.PostRideReportNotification();
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            if (!(notification is Models.Notifications.PostRideReportNotification postRideReportNotification))
            {
                return;
            }

            if (Properties != null)
            {
                // Properties is a RideRecordingNotificationPropertiesDto, so VIN comes from the
                // lowercase "vin" key it inherits, and tripId comes from its own key.
                postRideReportNotification.TripId = Properties.TripId;
                postRideReportNotification.VIN = Properties.VIN;
            }
        }
    }
}
