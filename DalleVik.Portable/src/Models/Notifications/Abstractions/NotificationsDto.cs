/*
 * Turns the server's raw notification list into app notification models. Each non-null JSON object
 * is matched to a DTO class by its type and campaign, filled from the JSON, and converted with
 * ToModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications;
using DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Abstractions;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    /// <summary>
    /// The notification list the server sends. Each item is read into the DTO class of its type and
    /// campaign (the parameterless NotificationBaseDto classes); any other becomes a GenericNotificationDto.
    /// </summary>
    public class NotificationsDto : List<JObject>
    {
        /// <summary>
        /// Built once, on first use, by scanning this assembly for concrete NotificationBaseDto
        /// classes that have a public parameterless constructor. Each entry creates a new instance
        /// when called.
        /// </summary>
        private static readonly Lazy<List<Func<NotificationBaseDto>>> DtoFactories = new Lazy<List<Func<NotificationBaseDto>>>(() =>
            typeof(NotificationBaseDto).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(NotificationBaseDto).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (Func<NotificationBaseDto>)(() => (NotificationBaseDto)Activator.CreateInstance(t)))
                .ToList());

        public IEnumerable<NotificationBase> ToNotifications()
        {
            return this.Where(item => item != null).Select(item => ToDto(item).ToModel()).ToList();
        }

        private static NotificationBaseDto ToDto(JObject item)
        {
            var type = item["type"]?.ToObject<NotificationTypeEnum>() ?? NotificationTypeEnum.Unknown;
            var campaign = item["campaignType"]?.ToObject<NotificationCampaignType>() ?? NotificationCampaignType.Unknown;
            // Every factory runs for every item, creating one instance per DTO class only to read
            // its Type and CampaignType.
            var candidates = DtoFactories.Value.Select(f => f()).Where(d => d.Type == type).ToList();
            // An exact campaign match wins first, then any DTO of the same type, then a generic
            // DTO. A missing "type" or "campaignType" counts as Unknown.
            var dto = candidates.FirstOrDefault(d => d.CampaignType == campaign) ?? candidates.FirstOrDefault()
                ?? new GenericNotificationDto(type, campaign);
            using (var reader = item.CreateReader())
            {
                Newtonsoft.Json.JsonSerializer.CreateDefault().Populate(reader, dto);
            }

            return dto;
        }
    }
}
