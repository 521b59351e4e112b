/*
 * Gives server notifications a shared shape and a template for turning them into models. ToModel
 * calls the abstract CreateModel for the concrete model and then PopulateModel, which subclasses
 * extend by calling the base first and then adding their own fields. The generic layer adds a
 * typed Properties object, created empty by default and serialized as "properties". The
 * non-generic Properties hands back that same object as the base properties type and is not
 * serialized itself. The vehicle location layer reads a coordinate array from the properties into
 * a GeoCoordinate.
 */
using System;
using System.Linq;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties;
using DalleVik.Portable.Models.Notifications.Abstractions;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions
{
    /// <summary>
    /// A notification as the server sends and takes it. ToModel builds the matching model through
    /// CreateModel and PopulateModel, the reverse of NotificationBase.ToDto.
    /// </summary>
    public abstract class NotificationBaseDto
    {
        /// <summary>
        /// Each subclass fixes its type and campaign here; both properties keep public setters, so
        /// a deserializer can still assign them afterwards.
        /// </summary>
        protected NotificationBaseDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType)
        {
            Type = notificationType;
            CampaignType = notificationCampaignType;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("type")]
        public NotificationTypeEnum Type { get; set; }

        [JsonProperty("campaignType")]
        public NotificationCampaignType CampaignType { get; set; }

        [JsonProperty("riderId")]
        public string RiderId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("notificationStatus")]
        public NotificationStatus NotificationStatus { get; set; }

        [JsonProperty("createDate")]
        public DateTime? CreateDate { get; set; }

        [JsonProperty("lastModifiedDate")]
        public DateTime? LastModifiedDate { get; set; }

        [JsonProperty("appSku")]
        public AppSku AppSku { get; set; }

        /// <summary>
        /// Ignored for JSON because the generic subclass serializes its typed Properties under
        /// "properties"; on a class that does not override PropertiesBase this returns null.
        /// </summary>
        [JsonIgnore]
        public NotificationPropertiesDto Properties => PropertiesBase;

        protected virtual NotificationPropertiesDto PropertiesBase => null;

        public NotificationBase ToModel()
        {
            // CreateModel must run before PopulateModel; if it returns null, PopulateModel returns
            // at once and ToModel returns null.
            var notification = CreateModel();
            PopulateModel(notification);
            return notification;
        }

        protected abstract NotificationBase CreateModel();

        protected virtual void PopulateModel(NotificationBase notification)
        {
            if (notification == null)
            {
                return;
            }

            notification.Guid = Id;
            // The server id is written to both Guid and NotificationId.
            notification.NotificationId = Id;
            notification.RiderId = RiderId;
            notification.Title = Title;
            notification.Body = Body;
            notification.NotificationStatus = NotificationStatus;
            notification.AppSku = AppSku;
            // A missing date leaves the model's own value in place instead of overwriting it with
            // a default.
            if (CreateDate.HasValue)
            {
                notification.CreationDate = CreateDate.Value;
            }

            if (LastModifiedDate.HasValue)
            {
                notification.LastModifiedDate = LastModifiedDate.Value;
            }
        }
    }

    public abstract class NotificationBaseDto<T> : NotificationBaseDto where T : NotificationPropertiesDto, new()
    {
        protected NotificationBaseDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        [JsonProperty("properties")]
        public new T Properties { get; set; } = new T();

        protected override NotificationPropertiesDto PropertiesBase => Properties;
    }

    /// <summary>
    /// Copies the vehicle, time and location of the properties onto a VehicleLocationNotificationBase.
    /// </summary>
    public abstract class VehicleLocationNotificationBaseDto<T> : CodeNotificationBaseDto<T> where T : VehicleLocationNotificationPropertiesDto, new()
    {
        protected VehicleLocationNotificationBaseDto(NotificationTypeEnum notificationType, NotificationCampaignType notificationCampaignType) : base(notificationType, notificationCampaignType)
        {
        }

        protected override void PopulateModel(NotificationBase notification)
        {
            base.PopulateModel(notification);

            // Only vehicle location models take these fields; any other model, or null properties,
            // keeps just what the base copied.
            if (!(notification is VehicleLocationNotificationBase vehicleNotification) || Properties == null)
            {
                return;
            }

            vehicleNotification.VIN = Properties.VIN;
            vehicleNotification.TimeStamp = Properties.TimeStamp;

            // Coordinates come longitude first, then latitude, then an optional elevation: [10.5,
            // 59.9, 120] gives latitude 59.9, longitude 10.5, elevation 120, and [10.5, 59.9]
            // gives elevation 0. Fewer than two values leaves Location untouched.
            var coordinates = Properties.Location?.Coordinates;
            if (coordinates != null && coordinates.Length >= 2)
            {
                vehicleNotification.Location = new GeoCoordinate(coordinates[1], coordinates[0])
                {
                    Elevation = coordinates.Length > 2 ? coordinates[2] : 0d
                };
            }
        }
    }
}
