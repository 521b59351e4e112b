/*
 * Gives a geofence breach the GeofenceBreach type and the Security campaign and produces a
 * GeofenceBreachNotification. It adds no fields of its own, so all population is left to the
 * vehicle-location base.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class GeofenceBreachNotificationDto : VehicleLocationNotificationBaseDto<VehicleLocationNotificationPropertiesDto>
    {
        public GeofenceBreachNotificationDto() : base(NotificationTypeEnum.GeofenceBreach, NotificationCampaignType.Security)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.GeofenceBreachNotification();
        }
    }
}
