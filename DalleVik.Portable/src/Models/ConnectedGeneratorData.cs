/*
 * Holds the connected data for a generator: a telemetry snapshot plus location, address and model
 * health values, each raising PropertyChanged only when its value actually changes. Telemetry
 * enters through ApplyConnectedTelemetryValues or the GeneratorTelemetryProperties setter, and
 * both end in the protected ConnectedTelemetryProperties setter. The derived
 * GeneratorTelemetryProperties, TelemetryTimeStamp and TimeStamp are computed on each read rather
 * than stored, so that setter notifies for them too. Location history is not kept here: the last
 * location is always null and the recorded list is always a new empty list.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System;

namespace DalleVik.Portable.Models
{
    public class ConnectedGeneratorData : IConnectedData, INotifyPropertyChanged
    {
        /// <summary>
        /// Single backing store for all telemetry; GeneratorTelemetryProperties reads it back
        /// through a cast.
        /// </summary>
        IConnectedTelemetry _connectedTelemetry;

        [JsonIgnore]
        public IConnectedLocation LastRecordedLocation => null;

        /// <summary>
        /// Returns a fresh empty list on every read, so callers can enumerate it but anything added
        /// to it is not kept.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IConnectedLocation> RecordedLocations => new List<IConnectedLocation>();


        /// <summary>
        /// Default Constructor.
        /// </summary>
        public ConnectedGeneratorData()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [JsonIgnore]
        public IConnectedTelemetry ConnectedTelemetryProperties
        {
            get => _connectedTelemetry;

            protected set
            {
                // The equality check keeps a repeated assignment of the same snapshot from raising
                // four notifications.
                if (Equals(_connectedTelemetry, value))
                    return;

                _connectedTelemetry = value;

                // The three derived properties have no backing fields, so bindings learn of their
                // new values only through these notifications.
                OnPropertyChanged(nameof(GeneratorTelemetryProperties));
                OnPropertyChanged(nameof(TelemetryTimeStamp));
                OnPropertyChanged(nameof(TimeStamp));
                OnPropertyChanged(nameof(ConnectedTelemetryProperties));
            }
        }

        /// <summary>
        /// Public entry point for telemetry, since the setter it forwards to is protected.
        /// </summary>
        public void ApplyConnectedTelemetryValues(IConnectedTelemetry connectedTelemetry) => ConnectedTelemetryProperties = connectedTelemetry;

        private string privLocationSnapshotPath = string.Empty;
        public string LocationSnapshotPath 
        {
            get => privLocationSnapshotPath;
            set
            {
                if (string.Equals(privLocationSnapshotPath, value, StringComparison.Ordinal))
                    return;

                privLocationSnapshotPath = value;
                OnPropertyChanged(nameof(LocationSnapshotPath));
            }
        }

        Address _address;
        public Address Address
        {
            get => _address;
            set
            {
                if (Equals(_address, value))
                    return;
                _address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        ModelHealthSet _modelHealthSet;
        public ModelHealthSet ModelHealthSet
        {
            get => _modelHealthSet;
            set
            {
                if (Equals(_modelHealthSet, value))
                    return;
                _modelHealthSet = value;
                OnPropertyChanged(nameof(ModelHealthSet));
            }
        }

        public DateTime? TimeStamp => TelemetryTimeStamp;

        DateTime? _locationTimeStamp;
        public DateTime? LocationTimeStamp
        {
            get => _locationTimeStamp;
            set
            {
                // Nullable equality treats null and null as equal, so clearing an already empty
                // value raises nothing.
                if (Equals(LocationTimeStamp, value))
                    return;

                _locationTimeStamp = value;

                OnPropertyChanged(nameof(LocationTimeStamp));
            }
        }

        /// <summary>
        /// Scans every value in the generator telemetry's dictionary and returns the newest
        /// TimestampUTCDateTime among entries that are TelemetryBase; values of other types and
        /// entries without a stamp are skipped. For example, entries stamped 10:00 and 10:05 plus
        /// one with no stamp give 10:05. Returns null when no generator telemetry is set or no
        /// entry has a stamp.
        /// </summary>
        public DateTime? TelemetryTimeStamp
        {
            get
            {
                DateTime? timestamp = null;
                if(GeneratorTelemetryProperties != null)
                {
                    var telemetryValues = GeneratorTelemetryProperties.TelemetryDictionary();
                    foreach (var dicValue in telemetryValues)
                    {
                        if(dicValue.Value is TelemetryBase)
                        {
                            var telemetryBase = dicValue.Value as TelemetryBase;
                            if(telemetryBase.TimestampUTCDateTime != null)
                            {
                                // The first stamp found seeds the result, and later ones replace
                                // it only when they are strictly later.
                                if(timestamp != null)
                                {
                                    if(telemetryBase.TimestampUTCDateTime > timestamp)
                                    {
                                        timestamp = telemetryBase.TimestampUTCDateTime;
                                    }
                                }
                                else
                                {
                                    timestamp = telemetryBase.TimestampUTCDateTime;
                                }
                            }
                        }
                    }
                }

                return timestamp;
            }
        }

        private bool privIsPluginDeviceDisconnected;
        [JsonIgnore]
        public bool IsPluginDeviceDisconnected
        {
            get => privIsPluginDeviceDisconnected;
            set
            {
                if (privIsPluginDeviceDisconnected == value)
                    return;
                privIsPluginDeviceDisconnected = value;

                OnPropertyChanged(nameof(IsPluginDeviceDisconnected));
            }
        }

        public DalleVik.Portable.Models.ConnectedVehicle.Telemetry.GeneratorTelemetry GeneratorTelemetryProperties
        {
            // The as cast yields null when the stored telemetry is another IConnectedTelemetry
            // type, so reading this does not throw.
            get => ConnectedTelemetryProperties as DalleVik.Portable.Models.ConnectedVehicle.Telemetry.GeneratorTelemetry;
            set
            {
                if (Equals(GeneratorTelemetryProperties, value))
                    return;

                // Goes through the protected setter so the value lands in the shared field and its
                // notifications fire; the calls below then raise the same three names again.
                ConnectedTelemetryProperties = value;

                OnPropertyChanged(nameof(TelemetryTimeStamp));
                OnPropertyChanged(nameof(TimeStamp));
                OnPropertyChanged(nameof(GeneratorTelemetryProperties));
            }
        }

        /// <summary>
        /// Fixed values: the subscription always reads as valid, and the days count is always -1.
        /// </summary>
        public bool HasValidRideCommandPlusSubscription => true;

        public double RideCommandPlusSubscriptionDaysBeforeExpiration => -1;
    }
}
