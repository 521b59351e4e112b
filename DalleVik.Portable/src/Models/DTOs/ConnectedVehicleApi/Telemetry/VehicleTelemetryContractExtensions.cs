/*
 * Converts a telemetry contract from the Polaris.ConnectedVehicle.Contracts library into the app's
 * VehicleTelemetry model. Each reading on the contract is converted by its own ToModel extension
 * and placed on the matching model property. The VIN, device id and additional properties are
 * passed across without conversion. Every read is null-tolerant, so partial telemetry yields a
 * model with gaps rather than an exception.
 */
using DalleVik.Portable.Models.ConnectedVehicle.Contract;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.Telemetry
{
    public static class VehicleTelemetryContractExtensions
    {
        /// <summary>
        /// Because this is an extension method, it can be called on a null reference. Every read
        /// goes through dto?., so a null contract yields a VehicleTelemetry with every property set
        /// here left null.
        /// </summary>
        public static VehicleTelemetry ToModel(this Polaris.ConnectedVehicle.Contracts.Telemetry.VehicleTelemetryContract dto)
        {
            // The second ?. makes each reading's ToModel run only when that reading is present.
            // For example, if FuelLevel is null, the model's FuelLevel is null and no conversion
            // is attempted.
            var telemetry = new VehicleTelemetry
            {
                Vin = dto?.Vin,
                DeviceId = dto?.DeviceId,
                TypeOfFuel = dto?.TypeOfFuel?.ToModel(),
                FuelLevel = dto?.FuelLevel?.ToModel(),
                TotalEngineRuntime = dto?.TotalEngineRuntime?.ToModel(),
                EngineHours = dto?.EngineHours?.ToModel(),
                EngineOilLevel = dto?.EngineOilLevel?.ToModel(),
                TimeSinceEngineStart = dto?.TimeSinceEngineStart?.ToModel(),
                TirePressure = dto?.TirePressure?.ToModel(),
                EngineRpm = dto?.EngineRpm?.ToModel(),
                GyroScopeinfo = dto?.GyroScopeinfo?.ToModel(),
                IdleStatus = dto?.IdleStatus?.ToModel(),
                WasherFluidLevel = dto?.WasherFluidLevel?.ToModel(),
                DongleConnectionStatus = dto?.DongleConnectionStatus?.ToModel(),
                DistanceSinceDTCsCleared = dto?.DistanceSinceDTCsCleared?.ToModel(),
                IgnitionStatus = dto?.IgnitionStatus?.ToModel(),
                FuelEconomy = dto?.FuelEconomy?.ToModel(),
                HybridBatteryLife = dto?.HybridBatteryLife?.ToModel(),
                EngineLoad = dto?.EngineLoad?.ToModel(),
                DistanceTravelledWhileMILisActivated = dto?.DistanceTravelledWhileMILisActivated?.ToModel(),
                FirmwareVersion = dto?.FirmwareVersion?.ToModel(),
                AmbientAirTemperature = dto?.AmbientAirTemperature?.ToModel(),
                PmSensorMassConcentration = dto?.PmSensorMassConcentration?.ToModel(),
                EngineOilTemp = dto?.EngineOilTemp?.ToModel(),
                FuelEconomyPercentDrop = dto?.FuelEconomyPercentDrop?.ToModel(),
                AccelerometerInfo = dto?.AccelerometerInfo?.ToModel(),
                Odometer = dto?.Odometer?.ToModel(),
                CarBatteryVoltage = dto?.CarBatteryVoltage?.ToModel(),
                Speed = dto?.Speed?.ToModel(),
                MilStatus = dto?.MilStatus?.ToModel(),
                EngineFuelRate = dto?.EngineFuelRate?.ToModel(),
                IntakeAirTemp = dto?.IntakeAirTemp?.ToModel(),
                TimeSinceDTCsCleared = dto?.TimeSinceDTCsCleared?.ToModel(),
                EngineReferenceTorque = dto?.EngineReferenceTorque?.ToModel(),
                EngineCoolantTemp = dto?.EngineCoolantTemp?.ToModel(),
                EvChargeTimeRemaining = dto?.EvChargeTimeRemaining?.ToModel(),
                EvChargeStatus = dto?.EvChargeStatus?.ToModel(),
                EvVehicleEfficiencySinceLastCharge = dto?.EvVehicleEfficiencySinceLastCharge?.ToModel(),
                EvChargingRatePower = dto?.EvChargingRatePower?.ToModel(),
                EvSOC = dto?.EvSOC?.ToModel(),
                EvRange = dto?.EvRange?.ToModel(),
                AdditionalProperties = dto?.AdditionalProperties,
                NextService = dto?.NextService?.ToModel(),
                FuelRange = dto?.FuelRange?.ToModel()
            };

            // Each call builds and returns a new instance; nothing is cached between calls.
            return telemetry;
        }
    }
}
