/*
 * Maps a geofence alert payload to a GeofenceAlertNotification, tagged with the Geofence type and
 * the Security campaign. CreateModel supplies the model. PopulateModel first lets the
 * vehicle-location base run, then copies the breach type and the nested geofence name, type and
 * id.
 */
#region

using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications
{
    public class GeofenceAlertNotificationDto : VehicleLocationNotificationBaseDto<GeofenceAlertNotificationPropertiesDto>
    {
        public GeofenceAlertNotificationDto() : base(NotificationTypeEnum.Geofence, NotificationCampaignType.Security)
        {
        }

        protected override NotificationBase CreateModel()
        {
            return new Models.Notifications.GeofenceAlertNotification();
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);

            if (notification == null)
            {
                return;
            }

            // A null notification fails this pattern too, so the earlier null check only returns
            // sooner.
            if (!(notification is Models.Notifications.GeofenceAlertNotification geofenceAlert))
            {
                return;
            }

            if (Properties != null)
            {
                geofenceAlert.BreachType = Properties.BreachType;

                // GeofenceInformation is optional. When it is null, BreachType is still copied but
                // name, type and id stay unset.
                if (Properties.GeofenceInformation != null)
                {
                    geofenceAlert.GeofenceName = Properties.GeofenceInformation.Name;
                    geofenceAlert.GeofenceType = Properties.GeofenceInformation.Type;
                    geofenceAlert.GeofenceId = Properties.GeofenceInformation.Id;
                }
            }
        }
    }
}
