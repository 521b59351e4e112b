/*
 * A bindable aggregate of everything the app holds about one connected vehicle: connection state,
 * alerts, ignition and security settings, telemetry, privacy settings, locations and remote
 * operations. Each setter returns early when the new value equals the current one, otherwise
 * stores it and raises a notification for that property alone; no setter updates or announces any
 * other property. The three collection properties start as empty lists, so consumers can enumerate
 * them before data arrives, unless null is later assigned. Clone copies the graph through a JSON
 * round trip, so it inherits every JsonIgnore rule on the nested types.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.RemoteOperations.Contracts;

namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary
{
    public class ConnectedVehicleSummary : BindableBase, ICloneable<ConnectedVehicleSummary>
    {

        private string _vin;
        private bool? _isConnected;
        private string _status;
        /// <summary>
        /// These initializers are why ActiveAlerts, VehicleLocationHistory and RemoteOperations are
        /// non-null on a fresh instance. Deserialization in Clone also starts from these lists.
        /// </summary>
        private IEnumerable<ConnectedVehicleActiveAlert> _activeAlerts = new List<ConnectedVehicleActiveAlert>();
        private IgnitionSecuritySummary _ignitionSecuritySummary;
        private VehicleIgnitionSecurityStatus _vehicleIgnitionSecurityStatus;
        private VehicleSecuritySettings _vehicleSecuritySettings;
        private VehicleTelemetry _vehicleTelemetry;
        private VehiclePrivacySettings _vehiclePrivacySettings;
        private IEnumerable<ConnectedVehicleLocation> _vehicleLocationHistory = new List<ConnectedVehicleLocation>();
        private ConnectedVehicleLocation _latestLocation;
        private IEnumerable<VehicleCommandUpdateContract> _remoteOperations = new List<VehicleCommandUpdateContract>();

        public string Vin
        {
            get { return _vin; }
            set
            {
                if (string.Equals(_vin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vin = value;
                RaisePropertyChanged(nameof(Vin));
            }
        }

        public bool? IsConnected
        {
            get { return _isConnected; }
            set
            {
                // object.Equals on boxed nullable bools compares values. Assigning null over null,
                // or true over true, does nothing, while null to false raises a notification.
                if (Equals(IsConnected, value))
                {
                    return;
                }

                _isConnected = value;
                RaisePropertyChanged(nameof(IsConnected));
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                {
                    return;
                }

                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        public IEnumerable<ConnectedVehicleActiveAlert> ActiveAlerts
        {
            get { return _activeAlerts; }
            set
            {
                // For List instances Equals means reference equality. Assigning a new list with
                // the same items still raises a notification, while Add or Remove on the current
                // list raises nothing.
                if (Equals(ActiveAlerts, value))
                {
                    return;
                }

                _activeAlerts = value;
                RaisePropertyChanged(nameof(ActiveAlerts));
            }
        }

        public IgnitionSecuritySummary IgnitionSecuritySummary
        {
            get { return _ignitionSecuritySummary; }
            set
            {
                if (Equals(_ignitionSecuritySummary, value))
                {
                    return;
                }

                _ignitionSecuritySummary = value;
                RaisePropertyChanged(nameof(IgnitionSecuritySummary));
            }
        }
        
        /// <summary>
        /// Held separately from IgnitionSecuritySummary; setting either one leaves the other
        /// unchanged.
        /// </summary>
        public VehicleIgnitionSecurityStatus VehicleIgnitionSecurityStatus
        {
            get { return _vehicleIgnitionSecurityStatus; }
            set
            {
                if (Equals(_vehicleIgnitionSecurityStatus, value))
                {
                    return;
                }

                _vehicleIgnitionSecurityStatus = value;
                RaisePropertyChanged(nameof(VehicleIgnitionSecurityStatus));
            }
        }

        public VehicleSecuritySettings VehicleSecuritySettings
        {
            get { return _vehicleSecuritySettings; }
            set
            {
                if (Equals(_vehicleSecuritySettings, value))
                {
                    return;
                }

                _vehicleSecuritySettings = value;
                RaisePropertyChanged(nameof(VehicleSecuritySettings));
            }
        }

        public VehicleTelemetry VehicleTelemetry
        {
            get { return _vehicleTelemetry; }
            set
            {
                if (Equals(_vehicleTelemetry, value))
                {
                    return;
                }

                _vehicleTelemetry = value;
                RaisePropertyChanged(nameof(VehicleTelemetry));
            }
        }

        public VehiclePrivacySettings VehiclePrivacySettings
        {
            get { return _vehiclePrivacySettings; }
            set
            {
                if (Equals(_vehiclePrivacySettings, value))
                {
                    return;
                }

                _vehiclePrivacySettings = value;
                RaisePropertyChanged(nameof(VehiclePrivacySettings));
            }
        }

        public IEnumerable<ConnectedVehicleLocation> VehicleLocationHistory
        {
            get { return _vehicleLocationHistory; }
            set
            {
                // The same reference-based check as ActiveAlerts; changing the stored list in
                // place is not announced.
                if (Equals(VehicleLocationHistory, value))
                {
                    return;
                }

                _vehicleLocationHistory = value;
                RaisePropertyChanged(nameof(VehicleLocationHistory));
            }
        }

        public ConnectedVehicleLocation LatestLocation
        {
            get { return _latestLocation; }
            set
            {
                if (Equals(_latestLocation, value))
                {
                    return;
                }

                _latestLocation = value;
                RaisePropertyChanged(nameof(LatestLocation));
            }
        }
        public IEnumerable<VehicleCommandUpdateContract> RemoteOperations
        {
            get { return _remoteOperations; }
            set
            {
                // The same reference-based check as ActiveAlerts.
                if (Equals(this.RemoteOperations, value))
                {
                    return;
                }
                _remoteOperations = value;
                RaisePropertyChanged(nameof(RemoteOperations));
            }
        }

        /// <summary>
        /// The JSON round trip gives a copy whose nested objects and lists are separate from the
        /// original's, so editing the copy leaves this instance alone. Members marked JsonIgnore on
        /// nested types come back at their defaults. For example,
        /// VehicleIgnitionSecurityStatus.Summary and LastRemoteOperation become null, and
        /// IgnitionSecuritySummary.IsLoading becomes false.
        /// </summary>
        public ConnectedVehicleSummary Clone()
        {
            return JsonConvert.DeserializeObject<ConnectedVehicleSummary>(JsonConvert.SerializeObject(this));
        }

    }
}
