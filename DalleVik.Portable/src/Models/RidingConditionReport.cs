/*
 * A located report of riding conditions, with the reporting rider, time, ride type and SKU, plus
 * the ids of riders who flagged it. Each setter skips equal values, sets IsChanged and raises
 * PropertyChanged. ReportedTimeUTC and IsFlagged are computed from other properties, left out of
 * JSON, and notified from their source setters.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    [DoNotNotify]
    [DoNotCheckEquality]
    public class RidingConditionReport : ModelWithLocation
    {
        private int condition;
        private string description;
        private DateTime reportedTime;
        private AppSku rideType;
        private string reportedByRider;
        private string reportedByRiderId;
        private AppSku appSku;
        private List<string> flaggedByRiderIds;

        /// <summary>
        /// This goes through the setter, so a new report already has IsChanged set unless the
        /// configured SKU equals the enum's default value.
        /// </summary>
        public RidingConditionReport() : base()
        {
            AppSku = AppConfig.AppSku;
        }

        public int Condition
        {
            get => condition;
            set
            {
                if (condition == value)
                    return;
                condition = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Condition));
            }
        }

        public string Description
        {
            get => description;
            set
            {
                // Ordinal comparison is case-sensitive, so changing only the letter case counts as
                // a change; two nulls are equal.
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Computed on each read. ToUniversalTime treats a Kind of Unspecified as local time, and a
        /// Utc value comes back unchanged.
        /// </summary>
        [JsonIgnore]
        public DateTime ReportedTimeUTC => ReportedTime.ToUniversalTime();

        public DateTime ReportedTime
        {
            get => reportedTime;
            set
            {
                // DateTime equality compares ticks only, so assigning the same instant with a
                // different Kind is ignored.
                if (DateTime.Equals(reportedTime, value))
                    return;
                reportedTime = value;
                IsChanged = true;
                // ReportedTimeUTC has no setter, so its change event is raised here.
                OnPropertyChanged(nameof(ReportedTimeUTC));
                OnPropertyChanged(nameof(ReportedTime));
            }
        }

        public AppSku RideType
        {
            get => rideType;
            set
            {
                if (rideType == value)
                    return;
                rideType = value;
                IsChanged = true;
                OnPropertyChanged(nameof(RideType));
            }
        }

        public string ReportedByRider
        {
            get => reportedByRider;
            set
            {
                if (string.Equals(reportedByRider, value, StringComparison.Ordinal))
                    return;
                reportedByRider = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ReportedByRider));
            }
        }

        public string ReportedByRiderId
        {
            get => reportedByRiderId;
            set
            {
                if (string.Equals(reportedByRiderId, value, StringComparison.Ordinal))
                    return;
                reportedByRiderId = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ReportedByRiderId));
            }
        }

        public AppSku AppSku
        {
            get => appSku;
            set
            {
                if (appSku == value)
                    return;
                appSku = value;
                IsChanged = true;
                OnPropertyChanged(nameof(AppSku));
            }
        }

        /// <summary>
        /// Only changes made through the FlaggedByRiderIds setter raise an IsFlagged event; adding
        /// to the existing list does not.
        /// </summary>
        [JsonIgnore]
        public bool IsFlagged => FlaggedByRiderIds != null && FlaggedByRiderIds.Count > 0;
        public List<string> FlaggedByRiderIds
        {
            get
            {
                // Created on first read, so callers can add ids without a null check.
                if (flaggedByRiderIds == null)
                {
                    flaggedByRiderIds = new List<string>();
                }

                return flaggedByRiderIds;
            }

            set
            {
                // Comparison is by list reference, so a new list with the same ids still counts as
                // a change. Assigning null always counts as a change too, because the getter has
                // already put an empty list in place.
                if (Equals(FlaggedByRiderIds, value))
                    return;
                flaggedByRiderIds = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsFlagged));
                OnPropertyChanged(nameof(FlaggedByRiderIds));
            }
        }
    }
}
