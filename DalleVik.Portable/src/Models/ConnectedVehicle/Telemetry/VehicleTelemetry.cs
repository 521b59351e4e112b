/*
 * Holds a vehicle's telemetry as one typed property per signal, rather than the name-keyed reading
 * list of the generator model. UpdateTelemetryValue writes a property chosen at runtime by
 * reflection. TelemetryDictionary reads every telemetry-typed property back the same way, and
 * ToDto copies the properties into the contract object. Values with no property of their own live
 * in AdditionalProperties and are read through GetProperty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polaris.ConnectedVehicle.Contracts;
using Polaris.ConnectedVehicle.Contracts.Telemetry;
using DalleVik.Portable.Utilities;
using Splat;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    public class VehicleTelemetry : IConnectedTelemetry, IEnableLogger
    {
        #region Public Constants
        /// <summary>
        /// Each constant except HOURS equals the upper-cased name of a property below, e.g. EVEFF
        /// for EvVehicleEfficiencySinceLastCharge, so they work as keys into TelemetryDictionary.
        /// </summary>
        public const string EVCHARGINGRATEPOWER = "EVCHARGINGRATEPOWER";
        public const string EVCHARGESTATUS = "EVCHARGESTATUS";
        public const string ENGINEHOURS = "ENGINEHOURS";
        public const string HOURS = "HOURS";
        public const string EVEFF = "EVVEHICLEEFFICIENCYSINCELASTCHARGE";
        public const string EVCHARGETIMEREMAINING = "EVCHARGETIMEREMAINING";
        public const string EVRANGE = "EVRANGE";
        public const string EVSOC = "EVSOC";
        public const string NEXTSERVICE = "NEXTSERVICE";
        #endregion

        #region Public Properties
        /// <summary>
        /// Property names are matched at runtime by UpdateTelemetryValue and TelemetryDictionary,
        /// so renaming one changes the keys that reach it.
        /// </summary>
        public string Vin { get; set; }

        public string DeviceId { get; set; }

        public ValueTelemetry<string> TypeOfFuel { get; set; }

        public ValueTelemetry<double> FuelLevel { get; set; }

        public ValueTelemetry<double> FuelRange { get; set; }

        public ValueTelemetry<double> TotalEngineRuntime { get; set; }

        public ValueTelemetry<double> EngineOilLevel { get; set; }

        public ValueTelemetry<double> TimeSinceEngineStart { get; set; }

        /// <summary>
        /// Not a ValueTelemetry, so UpdateTelemetryValue never replaces it; it still appears in
        /// TelemetryDictionary because it derives from TelemetryBase.
        /// </summary>
        public TirePressureValueTelemetry TirePressure { get; set; }

        public ValueTelemetry<double> EngineRpm { get; set; }

        public ValueTelemetry<double> GyroScopeinfo { get; set; }

        public ValueTelemetry<double> IdleStatus { get; set; }

        public ValueTelemetry<double> WasherFluidLevel { get; set; }

        public ValueTelemetry<string> DongleConnectionStatus { get; set; }

        public ValueTelemetry<double> DistanceSinceDTCsCleared { get; set; }

        public ValueTelemetry<string> IgnitionStatus { get; set; }

        public DoubleSampleValueTelemetry FuelEconomy { get; set; }

        public ValueTelemetry<double> HybridBatteryLife { get; set; }

        public ValueTelemetry<double> EngineLoad { get; set; }

        public ValueTelemetry<double> DistanceTravelledWhileMILisActivated { get; set; }

        public ValueTelemetry<string> FirmwareVersion { get; set; }

        public ValueTelemetry<double> AmbientAirTemperature { get; set; }

        public ValueTelemetry<double> PmSensorMassConcentration { get; set; }

        public ValueTelemetry<double> EngineOilTemp { get; set; }

        public ValueTelemetry<double> FuelEconomyPercentDrop { get; set; }

        public ValueTelemetry<double> AccelerometerInfo { get; set; }

        public ValueTelemetry<double> Odometer { get; set; }

        public ValueTelemetry<double> CarBatteryVoltage { get; set; }

        public ValueTelemetry<double> Speed { get; set; }

        public ValueTelemetry<string> MilStatus { get; set; }

        public ValueTelemetry<double> EngineFuelRate { get; set; }

        public ValueTelemetry<double> IntakeAirTemp { get; set; }

        public ValueTelemetry<double> TimeSinceDTCsCleared { get; set; }

        public ValueTelemetry<double> EngineReferenceTorque { get; set; }

        public ValueTelemetry<double> EngineCoolantTemp { get; set; }

        public ValueTelemetry<double> EvChargeStatus { get; set; }

        public ValueTelemetry<double> EvChargeTimeRemaining { get; set; }

        public ValueTelemetry<double> EvVehicleEfficiencySinceLastCharge { get; set; }

        public ValueTelemetry<double> EvChargingRatePower { get; set; }

        public ValueTelemetry<double> EvChargingRateCurrent { get; set; }

        public ValueTelemetry<double> EvSOC { get; set; }

        public ValueTelemetry<double> EvRange { get; set; }

        /// <summary>
        /// May be null; GetProperty checks for that before reading.
        /// </summary>
        public IDictionary<string, object> AdditionalProperties { get; set; }

        public ValueTelemetry<double> EngineHours { get; set; }
        public ValueTelemetry<double> NextService { get; set; }
        /// <summary>
        /// Read-only aliases for DeviceId and Vin, serialized under the same JSON names the
        /// generator model uses.
        /// </summary>
        [JsonProperty("equipmentId")]
        public string EquipmentId => DeviceId;

        [JsonProperty("serialNumber")]
        public string SerialNumber => Vin;
        #endregion

        /// <summary>
        /// Finds the property whose name matches the threshold's HealthValueKey ignoring case, e.g.
        /// "enginerpm" reaches EngineRpm. An existing ValueTelemetry&lt;T&gt; changes only if its
        /// value differs, and an empty property gets a new one. A property of another type,
        /// including ValueTelemetry&lt;double&gt; when T is int, is left alone. Returns true only
        /// when something was written; any exception is printed to the console and gives false.
        /// </summary>
        public bool UpdateTelemetryValue<T>(VehicleHealthValue vehicleHealth, T telemetryValue, DateTime? timestampUTCDateTime)
        {
            bool updated = false;

            try
            {
                string vehicleHealthKey = vehicleHealth.Thresholds?.HealthValueKey;
                // A null key matches no name, so a missing threshold gives false.
                var propInfo = GetType().GetProperties().ToList().FirstOrDefault(a => a.Name.Equals(vehicleHealthKey, StringComparison.InvariantCultureIgnoreCase));

                if (propInfo != null)
                {
                    ValueTelemetry<T> updateTelV = null;
                    var updObj = propInfo.GetValue(this);
                    if (updObj is ValueTelemetry<T> prevVT)
                    {
                        if (!(prevVT.Value.Equals(telemetryValue)))
                        {
                            // Updated in place. TimestampSeconds is cleared, as in the newly built
                            // branch below, so ToDto does not send the old timestamp with the new value.
                            updateTelV = prevVT;
                            updateTelV.Value = telemetryValue;
                            updateTelV.TimestampSeconds = null;
                            updateTelV.TimestampUTCDateTime = timestampUTCDateTime;
                        }
                    }
                    else if (updObj == null)
                    {
                        updateTelV = new ValueTelemetry<T>
                        {
                            Value = telemetryValue,
                            TimestampUTCDateTime = timestampUTCDateTime
                        };
                    }

                    // Trace: EngineRpm holds 900 and 1200 arrives, so it is updated in place and
                    // true is returned; 1200 arriving again changes nothing and returns false.
                    if (updateTelV != null)
                    {
                        propInfo.SetValue(this, updateTelV);

                        updated = true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return updated;
        }

        /// <summary>
        /// Keys are the telemetry property names upper-cased, as in GeneratorTelemetry; values are the
        /// readings, null where unset.
        /// </summary>
        public IDictionary<string, object> TelemetryDictionary()
        {
            // Only properties typed as TelemetryBase or a subclass are taken, so Vin, DeviceId,
            // AdditionalProperties and Values are left out.
            return GetType().GetProperties().Where(p => typeof(TelemetryBase).IsAssignableFrom(p.PropertyType)).ToDictionary(p => p.Name.ToUpper(), p => p.GetValue(this));
        }

        public DateTime? MostRecentTelemetryTimestamp()
        {
            return Extensions.VehicleTelemetryExtensions.LatestTimeStamp(this);
        }


        public VehicleTelemetryContract ToDto()
        {
            // Each property converts through its own ToDto, and a null property stays null in the
            // contract. AdditionalProperties is assigned by reference, so the contract shares this
            // dictionary.
            return new VehicleTelemetryContract
            {
                Vin = Vin,
                DeviceId = DeviceId,
                TypeOfFuel = TypeOfFuel?.ToDto(),
                FuelLevel = FuelLevel?.ToDto(),
                FuelRange = FuelRange?.ToDto(),
                TotalEngineRuntime = TotalEngineRuntime?.ToDto(),
                EngineOilLevel = EngineOilLevel?.ToDto(),
                TimeSinceEngineStart = TimeSinceEngineStart?.ToDto(),
                TirePressure = TirePressure?.ToDto(),
                EngineRpm = EngineRpm?.ToDto(),
                GyroScopeinfo = GyroScopeinfo?.ToDto(),
                IdleStatus = IdleStatus?.ToDto(),
                WasherFluidLevel = WasherFluidLevel?.ToDto(),
                DongleConnectionStatus = DongleConnectionStatus?.ToDto(),
                DistanceSinceDTCsCleared = DistanceSinceDTCsCleared?.ToDto(),
                IgnitionStatus = IgnitionStatus?.ToDto(),
                FuelEconomy = FuelEconomy?.ToDto(),
                HybridBatteryLife = HybridBatteryLife?.ToDto(),
                EngineLoad = EngineLoad?.ToDto(),
                DistanceTravelledWhileMILisActivated = DistanceTravelledWhileMILisActivated?.ToDto(),
                FirmwareVersion = FirmwareVersion?.ToDto(),
                AmbientAirTemperature = AmbientAirTemperature?.ToDto(),
                PmSensorMassConcentration = PmSensorMassConcentration?.ToDto(),
                EngineOilTemp = EngineOilTemp?.ToDto(),
                FuelEconomyPercentDrop = FuelEconomyPercentDrop?.ToDto(),
                AccelerometerInfo = AccelerometerInfo?.ToDto(),
                Odometer = Odometer?.ToDto(),
                CarBatteryVoltage = CarBatteryVoltage?.ToDto(),
                Speed = Speed?.ToDto(),
                MilStatus = MilStatus?.ToDto(),
                EngineFuelRate = EngineFuelRate?.ToDto(),
                IntakeAirTemp = IntakeAirTemp?.ToDto(),
                TimeSinceDTCsCleared = TimeSinceDTCsCleared?.ToDto(),
                EngineReferenceTorque = EngineReferenceTorque?.ToDto(),
                EngineCoolantTemp = EngineCoolantTemp?.ToDto(),
                EvChargeTimeRemaining = EvChargeTimeRemaining?.ToDto(),
                EvChargeStatus = EvChargeStatus?.ToDto(),
                EvVehicleEfficiencySinceLastCharge = EvVehicleEfficiencySinceLastCharge?.ToDto(),
                EvChargingRatePower = EvChargingRatePower?.ToDto(),
                EvSOC = EvSOC?.ToDto(),
                EvRange = EvRange?.ToDto(),
                AdditionalProperties = AdditionalProperties,
                NextService = NextService?.ToDto()
            };
        }

        public object GetProperty(string key, object defVal = null)
        {
            // Returns the stored entry even when it is null; defVal is used only when the
            // dictionary is missing or lacks the key.
            if (AdditionalProperties != null && AdditionalProperties.TryGetValue(key, out var val))
            {
                return val;
            }

            return defVal;
        }

        public T GetProperty<T>(string key, T defVal = default(T))
        {
            object val = GetProperty(key, defVal);

            // No conversion is tried: a stored boxed int 3 read with T = double yields defVal, as
            // does a stored null.
            if (val != null && val is T tVal)
            {
                return tVal;
            }

            return defVal;
        }

        /// <summary>
        /// Always an empty list with no setter; this model keeps its telemetry in the typed
        /// properties instead.
        /// </summary>
        public IEnumerable<TelemetryReading> Values { get; } = new List<TelemetryReading>();

        /// <summary>
        /// readonly fixes only the reference; the list's contents can still change and are shared
        /// by every instance.
        /// </summary>
        public static readonly List<double> EVChargeStatusShowCodes = new List<double>
        {
            1,
            2,
            13,
            14
        };

        /// <summary>
        /// Defaults to ORV unless another value is assigned or deserialized.
        /// </summary>
        [JsonProperty("appSku")]
        public AppSku AppSku { get; set; } = AppSku.ORV;
    }
}
