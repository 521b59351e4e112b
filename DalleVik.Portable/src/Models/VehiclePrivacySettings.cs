/*
 * Plain per-VIN privacy flags, with a factory for the default settings, a field-by-field copy, and
 * equality over the four flags.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class VehiclePrivacySettings : ICloneable<VehiclePrivacySettings>
    {
        public bool LocationServicesDisabled { get; set; }

        public bool TelemetryDisabled { get; set; }

        public bool NavigationServicesDisabled { get; set; }

        public bool OwnerInformationHidden { get; set; }

        public string Vin { get; set; }

        /// <summary>
        /// The default settings have all four privacy flags set to true for the given vin.
        /// </summary>
        public static VehiclePrivacySettings Default(string vin)
        {
            return new VehiclePrivacySettings
            {
                Vin = vin,
                LocationServicesDisabled = true,
                TelemetryDisabled = true,
                NavigationServicesDisabled = true,
                OwnerInformationHidden = true
            };
        }

        public VehiclePrivacySettings Clone()
        {
            var clone = new VehiclePrivacySettings();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Copies every property, Vin included, onto an existing instance.
        /// </summary>
        public void PopulateClone(VehiclePrivacySettings clone)
        {
            clone.Vin = Vin;
            clone.LocationServicesDisabled = LocationServicesDisabled;
            clone.TelemetryDisabled = TelemetryDisabled;
            clone.NavigationServicesDisabled = NavigationServicesDisabled;
            clone.OwnerInformationHidden = OwnerInformationHidden;
        }

        /// <summary>
        /// Only the four flags are compared. Vin is not part of the comparison, so Default("A")
        /// equals Default("B"). A null argument, or an object that is not a VehiclePrivacySettings,
        /// yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            var model = obj as VehiclePrivacySettings;
            if (model != null &&
                model.LocationServicesDisabled == LocationServicesDisabled &&
                model.TelemetryDisabled == TelemetryDisabled &&
                model.NavigationServicesDisabled == NavigationServicesDisabled &&
                model.OwnerInformationHidden == OwnerInformationHidden)
            {
                result = true;
            }

            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
