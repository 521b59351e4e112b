/*
 * Holds one vehicle's telemetry as plain settable properties. Vin and DeviceId identify the
 * source. Each signal is wrapped in a value contract typed by its reading: string for states such
 * as ignition or dongle connection, and double for measurements. No property has an initializer,
 * so a newly constructed instance has every property null, AdditionalProperties included, until a
 * serializer or caller fills it.
 */
using System.Collections.Generic;

namespace Polaris.ConnectedVehicle.Contracts.Telemetry
{
    /// <summary>The vehicle's telemetry as the connected vehicle service sends it, one reading per signal.</summary>
    public class VehicleTelemetryContract
    {
        public string Vin { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// This is one of five string-typed readings, with DongleConnectionStatus, IgnitionStatus,
        /// FirmwareVersion and MilStatus. Every other single-value signal here is a double.
        /// </summary>
        public TelemetryValueContract<string> TypeOfFuel { get; set; }
        public TelemetryValueContract<double> FuelLevel { get; set; }
        public TelemetryValueContract<double> FuelRange { get; set; }
        public TelemetryValueContract<double> TotalEngineRuntime { get; set; }
        public TelemetryValueContract<double> EngineOilLevel { get; set; }
        public TelemetryValueContract<double> TimeSinceEngineStart { get; set; }
        /// <summary>
        /// Tire pressure uses its own contract type instead of the generic wrapper, as FuelEconomy
        /// does with a double-sample contract, so these two are read through their own types'
        /// members.
        /// </summary>
        public TirePressureTelemetryValueContract TirePressure { get; set; }
        public TelemetryValueContract<double> EngineRpm { get; set; }
        public TelemetryValueContract<double> GyroScopeinfo { get; set; }
        /// <summary>
        /// Unlike IgnitionStatus and MilStatus, this status and the EV charge status are typed
        /// double, so they hold a number rather than text.
        /// </summary>
        public TelemetryValueContract<double> IdleStatus { get; set; }
        public TelemetryValueContract<double> WasherFluidLevel { get; set; }
        public TelemetryValueContract<string> DongleConnectionStatus { get; set; }
        public TelemetryValueContract<double> DistanceSinceDTCsCleared { get; set; }
        public TelemetryValueContract<string> IgnitionStatus { get; set; }
        public DoubleSampleTelemetryValueContract FuelEconomy { get; set; }
        public TelemetryValueContract<double> HybridBatteryLife { get; set; }
        public TelemetryValueContract<double> EngineLoad { get; set; }
        public TelemetryValueContract<double> DistanceTravelledWhileMILisActivated { get; set; }
        public TelemetryValueContract<string> FirmwareVersion { get; set; }
        public TelemetryValueContract<double> AmbientAirTemperature { get; set; }
        public TelemetryValueContract<double> PmSensorMassConcentration { get; set; }
        public TelemetryValueContract<double> EngineOilTemp { get; set; }
        public TelemetryValueContract<double> FuelEconomyPercentDrop { get; set; }
        public TelemetryValueContract<double> AccelerometerInfo { get; set; }
        public TelemetryValueContract<double> Odometer { get; set; }
        public TelemetryValueContract<double> CarBatteryVoltage { get; set; }
        public TelemetryValueContract<double> Speed { get; set; }
        public TelemetryValueContract<string> MilStatus { get; set; }
        public TelemetryValueContract<double> EngineFuelRate { get; set; }
        public TelemetryValueContract<double> IntakeAirTemp { get; set; }
        public TelemetryValueContract<double> TimeSinceDTCsCleared { get; set; }
        public TelemetryValueContract<double> EngineReferenceTorque { get; set; }
        public TelemetryValueContract<double> EngineCoolantTemp { get; set; }
        public TelemetryValueContract<double> EvChargeStatus { get; set; }
        public TelemetryValueContract<double> EvChargeTimeRemaining { get; set; }
        public TelemetryValueContract<double> EvVehicleEfficiencySinceLastCharge { get; set; }
        public TelemetryValueContract<double> EvChargingRatePower { get; set; }
        public TelemetryValueContract<double> EvChargingRateCurrent { get; set; }
        public TelemetryValueContract<double> EvSOC { get; set; }
        public TelemetryValueContract<double> EvRange { get; set; }
        public TelemetryValueContract<double> EngineHours { get; set; }
        public TelemetryValueContract<double> NextService { get; set; }
        /// <summary>
        /// A name-keyed bag of untyped values beside the typed signals. Readers must check each
        /// value's runtime type before using it, and the dictionary stays null unless it is
        /// assigned.
        /// </summary>
        public IDictionary<string, object> AdditionalProperties { get; set; }
    }
}
