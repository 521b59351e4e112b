/*
 * Carries a vehicle's privacy switches in JSON form, paired with its VIN. The constructor takes
 * the VIN separately from the settings, and ConvertToVehiclePrivacySettings copies everything
 * back, VIN included.
 */
using Newtonsoft.Json;
using Splat;

namespace DalleVik.Portable.Models
{
    public class VehiclePrivacySettingsDto : IEnableLogger
    {
        /// <summary>
        /// The VIN is left out of the JSON when null, while the four flags below are always
        /// written.
        /// </summary>
        [JsonProperty(PropertyName = "vin", NullValueHandling = NullValueHandling.Ignore)]
        public string Vin { get; set; }
        [JsonProperty(PropertyName = "locationServicesDisabled")]
        public bool LocationServicesDisabled { get; set; }
        [JsonProperty(PropertyName = "telemetryDisabled")]
        public bool TelemetryDisabled { get; set; }
        [JsonProperty(PropertyName = "navigationServicesDisabled")]
        public bool NavigationServicesDisabled { get; set; }
        [JsonProperty(PropertyName = "ownerInformationHidden")]
        public bool OwnerInformationHidden { get; set; }
        public VehiclePrivacySettingsDto() { }

        public VehiclePrivacySettingsDto(VehiclePrivacySettings settings, string vin)
        {
            Vin = vin;
            // With null settings only the VIN is set and every flag stays false, so the result
            // reads as nothing disabled and owner information not hidden.
            if (settings is null) { return; }
            LocationServicesDisabled = settings.LocationServicesDisabled;
            TelemetryDisabled = settings.TelemetryDisabled;
            NavigationServicesDisabled = settings.NavigationServicesDisabled;
            OwnerInformationHidden = settings.OwnerInformationHidden;
        }


        public VehiclePrivacySettings ConvertToVehiclePrivacySettings()
        {
            return new VehiclePrivacySettings
            {
                Vin = Vin,
                LocationServicesDisabled = LocationServicesDisabled,
                TelemetryDisabled = TelemetryDisabled,
                NavigationServicesDisabled = NavigationServicesDisabled,
                OwnerInformationHidden = OwnerInformationHidden
        };
    }

    }
}
