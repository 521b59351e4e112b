/*
 * Holds a generator's telemetry as a flat list of named TelemetryReading entries, read with
 * Newtonsoft.Json from the values, createdDate, equipmentId, serialNumber and appSku fields. The
 * typed accessors such as FuelLevel are not stored. Each one searches Values for the first reading
 * whose Name equals one of the name constants and converts it to a ValueTelemetry of a fixed type.
 * Every setter ignores an equal value; otherwise it sets IsChanged and raises OnPropertyChanged,
 * and the Values setter also raises it for every derived accessor. TelemetryDictionary and
 * MostRecentTelemetryTimestamp read the same list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    [JsonObject]
    public class GeneratorTelemetry : ModelBase, IConnectedTelemetry
    {
        #region Constants

        // Telemetry Names
        public const string TelemetryNameFuelLevel = "fuelLevel";
        /// <summary>
        /// These names, like the fuel level one above, are compared to TelemetryReading.Name with
        /// ordinal, case-sensitive equality, so a reading named "FuelLevel" does not feed
        /// FuelLevel.
        /// </summary>
        public const string TelemetryNamePowerOutput = "powerOutput";
        public const string TelemetryNameRuntimeRemaining = "runtimeRemaining";
        public const string TelemetryNameTotalRuntime = "totalRuntime";
        public const string TelemetryNameACWattage = "acWattage";
        public const string TelemetryNameDCWattage = "dcWattage";
        public const string TelemetryNameACVoltage = "acVoltage";
        public const string TelemetryNameBattery12v = "battery12v";
        public const string TelemetryNameFrequency = "frequency";
        public const string TelemetryNameEngineRpm = "engineRpm";
        public const string TelemetryNameEngineTemperature = "engineTemperature";
        public const string TelemetryNameOilLife = "oilLife";
        public const string TelemetryNameNextService = "nextService";

        #endregion

        #region Private Properties

        /// <summary>
        /// Starts as an empty list so the accessors and TelemetryDictionary can enumerate before
        /// any data arrives.
        /// </summary>
        private IEnumerable<TelemetryReading> values = new List<TelemetryReading>();
        private DateTime? createdDateTime;
        private string equipmentId;
        private string serialNumber;
        private AppSku appSku;

        #endregion

        #region Public Properties

        [JsonProperty("values")]
        public IEnumerable<TelemetryReading> Values
        {
            get => values;
            set
            {
                // For list and array instances Equals falls back to reference equality, so
                // assigning a new list holding the same readings still counts as a change.
                if (Equals(Values, value))
                {
                    return;
                }
                values = value;
                IsChanged = true;
                // Each derived accessor is computed from Values on every read, so its listeners
                // are notified here; Values itself is notified last.
                OnPropertyChanged(nameof(FuelLevel));
                OnPropertyChanged(nameof(PowerOutput));
                OnPropertyChanged(nameof(RuntimeRemaining));
                OnPropertyChanged(nameof(TotalRuntime));
                OnPropertyChanged(nameof(ACWattage));
                OnPropertyChanged(nameof(DCWattage));
                OnPropertyChanged(nameof(ACVoltage));
                OnPropertyChanged(nameof(Battery12Volt));
                OnPropertyChanged(nameof(Frequency));
                OnPropertyChanged(nameof(EngineRpm));
                OnPropertyChanged(nameof(EngineTemperature));
                OnPropertyChanged(nameof(OilLife));
                OnPropertyChanged(nameof(NextService));
                OnPropertyChanged(nameof(Values));
            }
        }

        [JsonProperty("createdDate")]
        public DateTime? CreatedDateTime
        {
            get => createdDateTime;
            set
            {
                if (CreatedDateTime == value)
                {
                    return;
                }
                createdDateTime = value;
                IsChanged = true;
                OnPropertyChanged(nameof(CreatedDateTime));
            }
        }

        /// <summary>
        /// Returns null when no reading has this name or the reading holds no value.
        /// GetValueTelemetry&lt;double&gt; unboxes with a cast, so the reading must carry a double:
        /// a reading with only intValue 5 throws InvalidCastException instead of giving 5.0.
        /// </summary>
        [JsonIgnore]
        public ValueTelemetry<double> FuelLevel => Values.FirstOrDefault(a => a.Name == TelemetryNameFuelLevel)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> PowerOutput => Values.FirstOrDefault(a => a.Name == TelemetryNamePowerOutput)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> RuntimeRemaining => Values.FirstOrDefault(a => a.Name == TelemetryNameRuntimeRemaining)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> TotalRuntime => Values.FirstOrDefault(a => a.Name == TelemetryNameTotalRuntime)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> ACWattage => Values.FirstOrDefault(a => a.Name == TelemetryNameACWattage)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> DCWattage => Values.FirstOrDefault(a => a.Name == TelemetryNameDCWattage)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> ACVoltage => Values.FirstOrDefault(a => a.Name == TelemetryNameACVoltage)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> Battery12Volt => Values.FirstOrDefault(a => a.Name == TelemetryNameBattery12v)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> Frequency => Values.FirstOrDefault(a => a.Name == TelemetryNameFrequency)?.GetValueTelemetry<double>();

        [JsonIgnore]
        public ValueTelemetry<double> EngineRpm => Values.FirstOrDefault(a => a.Name == TelemetryNameEngineRpm)?.GetValueTelemetry<double>();

        /// <summary>
        /// Read as bool, unlike the numeric accessors around it, so this reading must arrive as
        /// boolValue.
        /// </summary>
        [JsonIgnore]
        public ValueTelemetry<bool> EngineTemperature => Values.FirstOrDefault(a => a.Name == TelemetryNameEngineTemperature)?.GetValueTelemetry<bool>();

        [JsonIgnore]
        public ValueTelemetry<double> OilLife => Values.FirstOrDefault(a => a.Name == TelemetryNameOilLife)?.GetValueTelemetry<double>();

        /// <summary>
        /// Read as string, so the reading must use stringValue; an empty string counts as no value
        /// and gives null.
        /// </summary>
        [JsonIgnore]
        public ValueTelemetry<string> NextService => Values.FirstOrDefault(a => a.Name == TelemetryNameNextService)?.GetValueTelemetry<string>();

        [JsonProperty("equipmentId")]
        public string EquipmentId
        {
            get => equipmentId;
            set
            {
                if (string.Equals(equipmentId, value, StringComparison.Ordinal))
                {
                    return;
                }
                equipmentId = value;
                IsChanged = true;
                // Guid is computed from EquipmentId, so its listeners are notified as well.
                OnPropertyChanged(nameof(Guid));
                OnPropertyChanged(nameof(EquipmentId));
            }
        }

        [JsonProperty("serialNumber")]
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                if (string.Equals(serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                serialNumber = value;
                IsChanged = true;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        [JsonProperty("appSku")]
        public AppSku AppSku
        {
            get => appSku;
            set
            {
                if (appSku == value)
                {
                    return;
                }
                appSku = value;
                IsChanged = true;
                OnPropertyChanged(nameof(AppSku));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Keys are reading names upper-cased, e.g. "fuelLevel" becomes "FUELLEVEL". Values are the
        /// untyped ValueTelemetry from GetValueTelemetry, or null when the reading holds nothing.
        /// Dictionary.Add throws ArgumentException if two readings share a name after upper-casing.
        /// </summary>
        public IDictionary<string, object> TelemetryDictionary()
        {
            var dictionary = new Dictionary<string, object>();

            foreach (var value in Values)
            {
                var key = value.Name.ToUpper();
                var val = value.GetValueTelemetry();
                dictionary.Add(key, val);
            }

            return dictionary;
        }

        /// <summary>
        /// Descending order puts readings with a null timestamp last, so null comes back only when
        /// the list is empty or every reading lacks a timestamp. E.g. stamps 10:00, null and 10:05
        /// give 10:05.
        /// </summary>
        public DateTime? MostRecentTelemetryTimestamp()
        {
            if (Values == null || !Values.Any())
                return null;

            return Values
                .OrderByDescending(a => a.TimestampUTCDateTime)
                .First()
                .TimestampUTCDateTime;
        }

        #endregion

        #region Constructors

        public GeneratorTelemetry()
        {
        }

        #endregion

        public Guid Guid
        {
            get
            {
                if (string.IsNullOrEmpty(EquipmentId))
                {
                    return Guid.Empty;
                }
                // Empty or null EquipmentId maps to Guid.Empty; any other text must be a parseable
                // GUID, or Guid.Parse throws FormatException.
                return Guid.Parse(EquipmentId);
            }
        }
    }
}
