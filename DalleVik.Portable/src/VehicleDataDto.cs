/*
 * Maps a VehicleData model to and from a JSON shape with camelCase keys, leaving out null fields.
 * The constructor copies readings through the Gauge extension and coordinates through LatLon.
 * ConvertToVehicleData goes the other way: it casts the distance values back to Distance?, turns
 * the tire DTOs into models, and builds a Position only from a full coordinate pair.
 */
using System;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models.Units;
using Splat;

namespace DalleVik.Portable
{
    public class VehicleDataDto : IEnableLogger
    {
        /// <summary>
        /// Leaves every property null, ready for Json.NET to fill in while deserializing.
        /// </summary>
        public VehicleDataDto()
        {
        }

        /// <summary>
        /// If vehicleData is null, the DTO carries only the VIN, so the JSON holds just the "vin"
        /// key.
        /// </summary>
        public VehicleDataDto(VehicleData vehicleData, string vin)
        {
            Vin = vin;

            if (vehicleData != null)
            {
                BatteryVoltage = vehicleData.BatteryVoltage.Gauge();
                // Distance-typed readings are cast to double? here, mirroring the Distance? casts
                // in ConvertToVehicleData.
                DistanceUntilOilChange = ((double?)vehicleData.DistanceUntilOilChange).Gauge();
                FuelLevel = vehicleData.FuelLevel.Gauge();
                Hours = vehicleData.Hours.Gauge(2);
                Odometer = ((double?) vehicleData.Odometer).Gauge(2);

                // The tire DTOs are created whenever vehicleData is present, whatever the source
                // tire values are.
                TirePressures = new TirePressuresDto(vehicleData.TirePressures);
                TirePressureLowIndicators = new TirePressureLowIndicatorsDto(vehicleData.TirePressureLowIndicators);
                Time = vehicleData.Timestamp;
                MaximumOilLife = ((double?)vehicleData.MaximumOilLife).Gauge(2);
                FuelRange = ((double?)vehicleData.FuelRange).Gauge(2);

                // Assign location
                if(vehicleData.Location != null)
                {
                    // Lat and Lon are set only from an existing location; without one, both stay
                    // null and are left out of the output.
                    Lat = vehicleData.Location.Latitude.LatLon();
                    Lon = vehicleData.Location.Longitude.LatLon();
                }
            }
        }

        /// <summary>
        /// Each property uses NullValueHandling.Ignore, so a null value drops its key from the JSON
        /// rather than writing null.
        /// </summary>
        [JsonProperty(PropertyName = "vin", NullValueHandling = NullValueHandling.Ignore)]
        public string Vin { get; set; }

        [JsonProperty(PropertyName = "lat", NullValueHandling = NullValueHandling.Ignore)]
        public double? Lat { get; set; }

        [JsonProperty(PropertyName = "lon", NullValueHandling = NullValueHandling.Ignore)]
        public double? Lon { get; set; }

        [JsonProperty(PropertyName = "odometer", NullValueHandling = NullValueHandling.Ignore)]
        public double? Odometer { get; set; }

        [JsonProperty(PropertyName = "batteryVoltage", NullValueHandling = NullValueHandling.Ignore)]
        public double? BatteryVoltage { get; set; }

        [JsonProperty(PropertyName = "fuelLevel", NullValueHandling = NullValueHandling.Ignore)]
        public double? FuelLevel { get; set; }

        [JsonProperty(PropertyName = "fuelRange", NullValueHandling = NullValueHandling.Ignore)]
        public double? FuelRange { get; set; }

        [JsonProperty(PropertyName = "hours", NullValueHandling = NullValueHandling.Ignore)]
        public double? Hours { get; set; }

        [JsonProperty(PropertyName = "maximumOilLife", NullValueHandling = NullValueHandling.Ignore)]
        public double? MaximumOilLife { get; set; }

        [JsonProperty(PropertyName = "distanceUntilOilChange", NullValueHandling = NullValueHandling.Ignore)]
        public double? DistanceUntilOilChange { get; set; }

        [JsonProperty(PropertyName = "time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Time { get; set; }

        [JsonProperty(PropertyName = "tirePressures", NullValueHandling = NullValueHandling.Ignore)]
        public TirePressuresDto TirePressures { get; set; }

        [JsonProperty(PropertyName = "tirePressureLowIndicators", NullValueHandling = NullValueHandling.Ignore)]
        public TirePressureLowIndicatorsDto TirePressureLowIndicators { get; set; }

        /// <summary>
        /// Builds a fresh model from the DTO's current values; null DTO fields become null model
        /// fields.
        /// </summary>
        public VehicleData ConvertToVehicleData()
        {
            var vehicle = new VehicleData();

            vehicle.Odometer = (Distance?)Odometer;

            vehicle.BatteryVoltage = BatteryVoltage;
            vehicle.FuelLevel = FuelLevel;
            vehicle.Hours = Hours;
            vehicle.DistanceUntilOilChange = (Distance?)DistanceUntilOilChange;
            // The null-conditional calls keep missing tire data null instead of throwing.
            vehicle.TirePressures = TirePressures?.ToModel();
            vehicle.TirePressureLowIndicators = TirePressureLowIndicators?.ToModel();
            vehicle.Timestamp = Time;
            vehicle.MaximumOilLife = (Distance?)MaximumOilLife;
            vehicle.FuelRange = (Distance?)FuelRange;
            // A location needs both coordinates; if either one is null, Location is left unset.
            if (Lat != null && Lon != null) vehicle.Location = new Position(Lat.Value, Lon.Value);

            return vehicle;
        }
    }
}
