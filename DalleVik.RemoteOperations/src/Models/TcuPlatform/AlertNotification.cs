/*
 * Turns an AlertNotificationContract into a model with a typed notification type and status,
 * keeping the contract's extra properties map for lookup by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.RemoteOperations.Contracts;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public class AlertNotification: IRemoteOpsAdditionalProp
    {
        public string Vin { get; protected set; }
        public AlertNotificationTypes NotificationType { get; protected set; } = AlertNotificationTypes.Undefined;
        public AlertNotificationStatuses Status { get; protected set; } = AlertNotificationStatuses.Undefined;
        public DateTime EventDate { get; protected set; }
        public Dictionary<string, string> AdditionalProperties { get; protected set; } = new Dictionary<string, string>();

        /// <summary>
        /// The contract must not be null, since its fields are read before the try block.
        /// </summary>
        public AlertNotification(AlertNotificationContract alertNotificationContract)
        {
            Vin = alertNotificationContract.Vin;
            EventDate = alertNotificationContract.EventDate;
            // The model keeps the contract's own dictionary instance, so a change through either
            // object shows in both.
            AdditionalProperties = alertNotificationContract.AdditionalProperties;

            // Type is parsed before status, each by exact case-sensitive name or numeric text; an
            // unknown name throws and is written to the console, and any field not yet parsed
            // keeps Undefined, so a bad type also leaves a good status unread.
            try
            {
                if (!string.IsNullOrEmpty(alertNotificationContract.NotificationType))
                    NotificationType =
                        (AlertNotificationTypes) Enum.Parse(typeof(AlertNotificationTypes),
                            alertNotificationContract.NotificationType);
                if (!string.IsNullOrEmpty(alertNotificationContract.Status))
                    Status = (AlertNotificationStatuses) Enum.Parse(typeof(AlertNotificationStatuses),
                        alertNotificationContract.Status);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        
        /// <summary>
        /// Returns the value for a key, or an empty string when the map is null, empty or lacks the
        /// key; a null key throws from TryGetValue once the map has entries.
        /// </summary>
        public string GetAdditionalProperty(string propertyName)
        {
            string ret = string.Empty;
            if (AdditionalProperties == null || !AdditionalProperties.Any())
                return ret;

            string val = string.Empty;
            if (AdditionalProperties.TryGetValue(propertyName, out val))
                ret = val;

            return ret;
        }
    }
}
