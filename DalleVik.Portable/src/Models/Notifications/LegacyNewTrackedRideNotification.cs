/*
 * Models a Legacy-type notification in the new tracked ride campaign that carries one ride id. The
 * setter skips an equal value; otherwise it stores the value, sets IsChanged and raises a change
 * event. PopulateDto copies the id onto a LegacyNewTrackedRideNotificationDto after the base
 * fields.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class LegacyNewTrackedRideNotification : DalleVik.Portable.Models.Notifications.Abstractions.NotificationBase
    {
        private string rideId;

        public string RideId
        {
            get => rideId;
            set
            {
                if (rideId == value)
                {
                    return;
                }

                rideId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(RideId));
            }
        }

        public LegacyNewTrackedRideNotification() : base(NotificationTypeEnum.Legacy,
            NotificationCampaignType.NewTrackedRide)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new LegacyNewTrackedRideNotificationDto();
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);

            // A null DTO or any other DTO type gets only the base fields.
            if (notificationDto is not LegacyNewTrackedRideNotificationDto legacyNewTrackedRideNotificationDto)
            {
                return;
            }

            // The id is written even when it is null, so the DTO mirrors the current value.
            legacyNewTrackedRideNotificationDto.Properties.RideId = RideId;
        }
    }
}
