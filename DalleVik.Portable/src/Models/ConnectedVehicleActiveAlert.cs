/*
 * Holds one vehicle alert: the plain properties carry its serialized data, and the JsonIgnore
 * members derive rank, dismissability, tap behaviour, setting-change effect and a parsed enum from
 * the NotificationType string at each read. None of those derived values are stored, so changing
 * NotificationType changes them all at once. Equals and GetHashCode use the same three fields with
 * the same case rule, so two instances with different Ids can still compare and hash alike.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// An active alert for a vehicle. Equality uses Vin, NotificationType and CreationDate, never
    /// Id.
    /// </summary>
    public class ConnectedVehicleActiveAlert
    {
        /// <summary>
        /// Only this class or a subclass can assign it; the constructor gives each new instance its
        /// own Guid, and equality ignores it.
        /// </summary>
        public Guid Id { get; protected set; }
        public string Vin { get; set; }
        public string NotificationType { get; set; }

        public DateTime? EventDate { get; set; }
        /// <summary>
        /// CreationDate is the only date that takes part in Equals and GetHashCode; the other dates
        /// may change without changing the alert's identity.
        /// </summary>
        public DateTime? CreationDate { get; set; }
        public DateTime? ModificationDate { get; set; }
        public DateTime? DeletionDate { get; set; }
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Kept out of JSON, so after deserializing it stays null until code assigns it.
        /// </summary>
        [JsonIgnore]
        public Address LastKnownAddress { get; set; }
        [JsonIgnore]
        public object LastKnownTelemetryValue { get; set; }

        /// <summary>
        /// EV battery alerts rank 0. Geofence, bump and pending security change rank 1.
        /// IgnitionSecurityUpdated ranks 2. Every other type ranks int.MaxValue. Matching ignores
        /// case.
        /// </summary>
        [JsonIgnore]
        public int Priority =>
            NotificationType.IsEqualTo(NotificationTypeEnum.EvLowBattery, StringComparison.InvariantCultureIgnoreCase)
                || NotificationType.IsEqualTo(NotificationTypeEnum.EvVeryLowBattery, StringComparison.InvariantCultureIgnoreCase)
                || NotificationType.IsEqualTo(NotificationTypeEnum.EvCriticalLowBattery, StringComparison.InvariantCultureIgnoreCase) ? 0
            : NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach, StringComparison.InvariantCultureIgnoreCase)
                || NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert, StringComparison.InvariantCultureIgnoreCase)
                || NotificationType.IsEqualTo(NotificationTypeEnum.SecuritySettingChangePending, StringComparison.InvariantCultureIgnoreCase) ? 1 :
            NotificationType.IsEqualTo(NotificationTypeEnum.IgnitionSecurityUpdated, StringComparison.InvariantCultureIgnoreCase) ? 2 :
            int.MaxValue;

        /// <summary>
        /// Only the three in-progress types block dismissal. A type that does not parse stays
        /// dismissable. This parse is case-sensitive, unlike the IsEqualTo checks.
        /// </summary>
        [JsonIgnore]
        public bool IsDismissable
        {
            get
            {
                bool retVal = true;
                // Without the ignore-case flag, "remotewakeisprocessing" fails to parse, so an
                // alert with that spelling stays dismissable while CalculatedNotificationType
                // still reads it as RemoteWakeIsProcessing.
                if (Enum.TryParse(NotificationType, out NotificationTypeEnum notificationTypeEnum))
                {
                    if (notificationTypeEnum == NotificationTypeEnum.IgnitionSecyrityUpdateInProgress ||
                        notificationTypeEnum == NotificationTypeEnum.SecuritySettingChangeInProgress ||
                        notificationTypeEnum == NotificationTypeEnum.RemoteWakeIsProcessing)
                    {
                        retVal = false;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Is false only for RemoteWakeIsProcessing with no OnAlertTappedExecution assigned.
        /// </summary>
        [JsonIgnore]
        public bool HasTappedExecution
        {
            get
            {
                bool retVal = true;
                // The same case-sensitive parse applies here, so a type spelled in other casing
                // keeps the result true.
                if (Enum.TryParse(NotificationType, out NotificationTypeEnum notificationTypeEnum))
                {
                    if (notificationTypeEnum == NotificationTypeEnum.RemoteWakeIsProcessing)
                    {
                        retVal = false;
                    }

                    // Example: RemoteWakeIsProcessing sets false at the line above, then an
                    // assigned OnAlertTappedExecution turns it back to true.
                    if (!retVal && OnAlertTappedExecution != null)
                    {
                        retVal = true;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Is true for every type outside these five, including unknown ones.
        /// </summary>
        [JsonIgnore]
        public bool WillDismissalTriggerSettingChange =>
            !NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert, StringComparison.InvariantCultureIgnoreCase)
                && !NotificationType.IsEqualTo(NotificationTypeEnum.SecuritySettingChangePending, StringComparison.InvariantCultureIgnoreCase)
                && !NotificationType.IsEqualTo(NotificationTypeEnum.EvLowBattery, StringComparison.InvariantCultureIgnoreCase)
                && !NotificationType.IsEqualTo(NotificationTypeEnum.EvVeryLowBattery, StringComparison.InvariantCultureIgnoreCase)
                && !NotificationType.IsEqualTo(NotificationTypeEnum.EvCriticalLowBattery, StringComparison.InvariantCultureIgnoreCase);

        public DateTime? LastFullLocationUpdateRequestDate { get; set; }
        public double? DistanceSinceAlert { get; set; }
        public string CustomBannerText { get; set; }
        public string OwnerAlias { get; set; }
        /// <summary>
        /// Reads CustomBannerText directly and is null whenever no custom text was set.
        /// </summary>
        [JsonIgnore]
        public string AlertText => CustomBannerText;
        /// <summary>
        /// NotificationType parsed ignoring case; Unknown when it names no type.
        /// </summary>
        [JsonIgnore]
        public NotificationTypeEnum CalculatedNotificationType =>
            Enum.TryParse<NotificationTypeEnum>(NotificationType, true, out var type) ? type : NotificationTypeEnum.Unknown;
        /// <summary>
        /// Starts as an empty list, so a new alert can have locations added without a null check.
        /// </summary>
        public List<ConnectedVehicleLocation> Locations { get; set; } = new List<ConnectedVehicleLocation>();
        [JsonIgnore]
        public Func<System.Threading.Tasks.Task> OnAlertTappedExecution { get; set; }


        public ConnectedVehicleActiveAlert()
        {
            // Each instance gets a fresh Id.
            Id = Guid.NewGuid();
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a ConnectedVehicleActiveAlert, null included, fails this
            // pattern and yields false.
            if (obj is ConnectedVehicleActiveAlert input)
            {
                // Vin and type match case-insensitively. CreationDate must match exactly, and two
                // nulls count as equal.
                return
                    input.Vin.Equals(Vin, StringComparison.InvariantCultureIgnoreCase) &&
                    input.NotificationType.Equals(NotificationType, StringComparison.InvariantCultureIgnoreCase) &&
                    input.CreationDate.Equals(CreationDate);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow int, and unchecked lets it wrap instead of throwing.
            unchecked
            {
                // The case-insensitive comparer makes "abc1" and "ABC1" hash the same, which the
                // case-insensitive Equals requires; a null Vin contributes 0.
                int hash = Vin == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Vin);
                hash = (hash * 397) ^ (NotificationType == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(NotificationType));
                // A null CreationDate hashes to 0, matching Equals, where two nulls count as
                // equal.
                return (hash * 397) ^ CreationDate.GetHashCode();
            }
        }
    }
}
