/*
 * Models a geofence alert in the security campaign: a breach type plus the geofence's name, type
 * and id, all strings. It derives directly from NotificationBase instead of the vehicle-location
 * base. Each setter skips an equal value; otherwise it stores the value, sets IsChanged and raises
 * a change event. PopulateDto writes the breach type onto the DTO properties and the three
 * geofence fields into a nested geofence information object.
 */
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications
{
    public class GeofenceAlertNotification : DalleVik.Portable.Models.Notifications.Abstractions.NotificationBase
    {
        private string breachType;
        private string geofenceName;
        private string geofenceType;
        private string geofenceId;

        public string BreachType
        {
            get => breachType;
            set
            {
                // The same guard appears in all four setters here: equal strings, including null
                // to null, change nothing and raise no event.
                if (breachType == value)
                {
                    return;
                }

                breachType = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(BreachType));
            }
        }
        
        public string GeofenceName
        {
            get => geofenceName;
            set
            {
                if (geofenceName == value)
                {
                    return;
                }

                geofenceName = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(GeofenceName));
            }
        }
        
        public string GeofenceType
        {
            get => geofenceType;
            set
            {
                if (geofenceType == value)
                {
                    return;
                }

                geofenceType = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(GeofenceType));
            }
        }
        
        public string GeofenceId
        {
            get => geofenceId;
            set
            {
                if (geofenceId == value)
                {
                    return;
                }

                geofenceId = value;
                IsChanged = true;
                RaisePropertyChanged(nameof(GeofenceId));
            }
        }

        public GeofenceAlertNotification() : base(NotificationTypeEnum.Geofence, NotificationCampaignType.Security)
        {
        }

        protected override NotificationBaseDto CreateDto()
        {
            return new GeofenceAlertNotificationDto();
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);

            // A null DTO stops here, after the base call has already run.
            if (notificationDto == null)
            {
                return;
            }

            // The as cast gives null for any other DTO type, and the next check then treats that
            // like missing properties.
            var geofenceAlertDto = notificationDto as GeofenceAlertNotificationDto;

            // Without a properties object there is nowhere to put the breach type or the geofence
            // details, so nothing more is written.
            if (geofenceAlertDto?.Properties == null)
            {
                return;
            }

            geofenceAlertDto.Properties.BreachType = BreachType;

            // A new DTO has no GeofenceInformation yet, so it is created to carry name, type and id.
            var info = geofenceAlertDto.Properties.GeofenceInformation ?? (geofenceAlertDto.Properties.GeofenceInformation = new GeofenceInformationDto());
            // Name, type and id are always assigned, including nulls, so an existing info object
            // keeps none of its earlier values.
            info.Name = GeofenceName;
            info.Type = GeofenceType;
            info.Id = GeofenceId;
        }
    }
}
