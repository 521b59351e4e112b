/*
 * Adds VIN, timestamp and an optional geographic point to code notifications. Each setter ignores
 * an equal value and otherwise stores it, sets IsChanged and raises a property notification.
 * PopulateDto lets the code and common base write first. Then, only for vehicle location
 * properties, it copies the VIN and timestamp. It also builds a point geometry, but only when a
 * location is set.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public abstract class VehicleLocationNotificationBase : CodeNotificationBase
    {
        private string _vin;
        private DateTime? _timeStamp;
        private GeoCoordinate? _location;

        public string VIN
        {
            get => _vin;
            set
            {
                if (string.Equals(_vin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vin = value;
                IsChanged = true;
                OnPropertyChanged(nameof(VIN));
            }
        }

        public DateTime? TimeStamp
        {
            get => _timeStamp;
            set
            {
                // DateTime equality compares ticks only, so the same tick count with a different
                // Kind raises no change.
                if (TimeStamp.Equals(value))
                {
                    return;
                }

                _timeStamp = value;
                IsChanged = true;
                OnPropertyChanged(nameof(TimeStamp));
            }
        }

        public GeoCoordinate? Location
        {
            get => _location;
            set
            {
                if (Location.Equals(value))
                {
                    return;
                }

                _location = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Location));
            }
        }

        public VehicleLocationNotificationBase(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) 
            : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateDto(NotificationBaseDto notificationDto)
        {
            base.PopulateDto(notificationDto);
            if (notificationDto?.Properties == null)
            {
                return;
            }

            // Other properties kinds get no VIN, time or location from this class.
            if (!(notificationDto.Properties is VehicleLocationNotificationPropertiesDto btNotificationPropertiesDto))
            {
                return;
            }

            btNotificationPropertiesDto.VIN = VIN;
            btNotificationPropertiesDto.TimeStamp = TimeStamp;

            // With no location, any existing Location on the DTO is left as it was.
            if (Location.HasValue)
            {
                // Longitude comes before latitude, as GeoJSON orders them. For example, latitude
                // 59.3 and longitude 18.1 give [18.1, 59.3].
                var locationCoordinates = new List<double>{Location.Value.Longitude, Location.Value.Latitude};
                // An elevation of 25 yields [18.1, 59.3, 25], while an elevation of exactly zero
                // is omitted and cannot be told apart from no elevation.
                if (Location.Value.Elevation != 0d)
                {
                    locationCoordinates.Add(Location.Value.Elevation);
                }

                btNotificationPropertiesDto.Location = new PointGeometryDto
                {
                    Coordinates = locationCoordinates.ToArray()
                };
            }
        }
    }
}
