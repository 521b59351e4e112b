/*
 * Defines the geofence breach notification, a vehicle-location notification in the security
 * campaign; beyond fixing its type and campaign, it only supplies a GeofenceBreachNotificationDto
 * for the base class to populate.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class GeofenceBreachNotification : VehicleLocationNotificationBase
    {
        public GeofenceBreachNotification() : base(NotificationTypeEnum.GeofenceBreach,
            NotificationCampaignType.Security)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new GeofenceBreachNotificationDto();
        }
    }
}
