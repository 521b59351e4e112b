/*
 * Describes one trail category for display and selection: title, description, product and vehicle
 * class, a search pattern, related larger vehicle classes, and selection and opacity state.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class Trail : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Skipped by Newtonsoft.Json, so the icon is lost on a serialization round trip and must
        /// be set again.
        /// </summary>
        [JsonIgnore]
        public ImageSource Icon { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public AppSku AppSku { get; set; } = AppSku.ORV;
        public TrailSystem.TrailSystemVehicleClass VehicleClassCode { get; set; } = TrailSystem.TrailSystemVehicleClass.ORV;
        public string SearchRegEx { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public IList<TrailSystem.TrailSystemVehicleClass> LargerTrailVehicleClasses { get; set; } = new List<TrailSystem.TrailSystemVehicleClass>();
        public bool IsSelected { get; set; }
        /// <summary>
        /// Defaults to Default, the enum's first member.
        /// </summary>
        public TrailOpacityValue OpacityValue { get; set; }

        public enum TrailOpacityValue
        {
            Default,
            Partial,
            Opaque
        }
    }
}
