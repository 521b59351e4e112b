/*
 * Json.NET shape of an alert notification, read into AlertNotification. The free-form string map
 * under "properties" carries extra values, such as a threshold and a logical event id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.RemoteOperations.Contracts
{
    public class AlertNotificationContract
    {
        /// <summary>
        /// These keys are looked up in AdditionalProperties, and they match names that
        /// GetForAlertNotificationForVin writes under "properties".
        /// </summary>
        public const string AdditionalProperty_Threshold = "threshold";
        public const string AdditionalProperty_LogicalEventId = "logicalEventId";
        
        [JsonProperty("vin")]
        public string Vin { get; set; }
        [JsonProperty("notificationType")]
        public string NotificationType { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("eventDate")]
        public DateTime EventDate { get; set; }
        [JsonProperty("properties", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> AdditionalProperties { get; set; } = new Dictionary<string, string>();
    }
}
