/*
 * Models a post-ride report notification in the new tracked ride campaign, adding a trip id to the
 * vehicle-location base. The setter skips an equal value; otherwise it stores the value, sets
 * IsChanged and raises a change event. PopulateDto writes the trip id and the inherited VIN onto
 * RideRecordingNotificationPropertiesDto after the base fields.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class PostRideReportNotification : DalleVik.Portable.Models.Notifications.Abstractions.VehicleLocationNotificationBase
    {
        private string tripId;

        public string TripId
        {
            get => tripId;
            set
            {
                if (tripId == value)
                {
                    return;
                }

                tripId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(TripId));
            }
        }

        public PostRideReportNotification() : base(NotificationTypeEnum.PostRideReport,
            NotificationCampaignType.NewTrackedRide)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new PostRideReportNotificationDto();
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);

            // A null DTO or null properties stops here, leaving only the base fields.
            if (notificationDto?.Properties == null)
            {
                return;
            }

            // Properties of any other type are left as the base wrote them.
            if (notificationDto.Properties is not RideRecordingNotificationPropertiesDto propertiesDto)
            {
                return;
            }

            propertiesDto.TripId = TripId;
            // VIN comes from the base class and is written alongside the trip id.
            propertiesDto.VIN = VIN;
        }
    }
}
