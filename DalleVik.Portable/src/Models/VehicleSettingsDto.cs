/*
 * Pairs a vehicle's ride-tracking and map settings with its VIN and converts them back to
 * VehicleSettings.
 */
using Splat;

namespace DalleVik.Portable.Models
{
    public class VehicleSettingsDto : IEnableLogger
    {
        public VehicleSettingsDto() { }
        public string Vin { get; set; }
        public bool AutomaticRideTracking { get; set; }
        public bool ShowCurrentRideOnMap { get; set; }

        public VehicleSettingsDto(VehicleSettings settings, string vin)
        {
            Vin = vin;
            // Null settings give a DTO with just the VIN and both flags false, which
            // ConvertToVehicleSettings turns into settings with both options off.
            if (settings is null ) { return; }
            AutomaticRideTracking = settings.AutomaticRideTracking;
            ShowCurrentRideOnMap = settings.ShowCurrentRideOnMap;
        }


        public VehicleSettings ConvertToVehicleSettings()
        {
            return new VehicleSettings
            {
                Vin= Vin,
                AutomaticRideTracking = AutomaticRideTracking,
                ShowCurrentRideOnMap = ShowCurrentRideOnMap
            };
        }

    }
}
