/*
 * Describes one vehicle health value for display: name, icon, thresholds, flags, units and event
 * id, plus display-only fields left out of JSON.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class VehicleHealthValue
    {
        public string DisplayName { get; set; }
        public string IconUrl { get; set; }
        public VehicleHealthThreshold Thresholds { get; set; }
        public bool? IsDefault { get; set; }
        public bool? DisplaySolidCircle { get; set; }
        public string Units { get; set; }
        public string LogicalEventId { get; set; }
        [JsonIgnore]
        public string DisplayUnits
        {
            get
            {
                // A non-empty DisplayUnitsOverride wins; otherwise empty or null Units give an
                // empty string, and other Units pass through GetUnits.
                return string.IsNullOrEmpty(DisplayUnitsOverride) ? string.IsNullOrEmpty(Units) ? string.Empty : Units.GetUnits() : DisplayUnitsOverride;
            }
        }

        [JsonIgnore]
        public string DisplayUnitsOverride { get; set; }
        [JsonIgnore]
        public FormattedString DisplayFormattedText { get; set; }
        [JsonIgnore]
        public FormattedString FormattedTime { get; set; }
    }
}
