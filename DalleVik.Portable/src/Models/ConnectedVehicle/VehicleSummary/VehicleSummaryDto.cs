/*
 * Request and response shapes for connected vehicle summaries. A VehicleSummaryRequestDto names a
 * VIN and sets flags for which sections to return; it also carries a history size, a since time
 * and remote operation codes. A VehicleSummaryDto carries the returned sections, and ToModel
 * passes them into a ConnectedVehicleSummary.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.RemoteOperations.Contracts;

namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary
{
    /// <summary>
    /// One vehicle's entry in a summaries request: the VIN and which parts of its summary to send back.
    /// </summary>
    public class VehicleSummaryRequestDto
    {
        public string Vin { get; set; }
        public int LocationHistorySize { get; set; }
        /// <summary>
        /// Nullable, so a request can leave the since time unset.
        /// </summary>
        public DateTime? Since { get; set; }
        public bool ActiveAlert { get; set; }
        public bool LocationSecuritySettings { get; set; }
        public bool IgnitionSecurity { get; set; }
        public bool PrivacySettings { get; set; }
        public bool RideSettings { get; set; }
        public bool Status { get; set; }
        public bool Telemetry { get; set; }
        public bool LocationHistory { get; set; }
        public bool LatestLocation { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so codes can be added directly.
        /// </summary>
        public List<string> RemoteOperationsCodes { get; set; } = new List<string>();
    }

    /// <summary>
    /// One vehicle's summary as the connected vehicle API sends it.
    /// </summary>
    public class VehicleSummaryDto
    {
        public string Vin { get; set; }
        /// <summary>
        /// Nullable, so an unreported connection state stays distinct from false.
        /// </summary>
        public bool? IsConnected { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// A single alert here; ToModel widens it to an array.
        /// </summary>
        public ConnectedVehicleActiveAlert ActiveAlert { get; set; }
        public IgnitionSecuritySummary IgnitionSecurity { get; set; }
        public VehicleSecuritySettings LocationSecuritySettings { get; set; }
        public VehicleTelemetry Telemetry { get; set; }
        public VehiclePrivacySettings PrivacySettings { get; set; }
        public IEnumerable<ConnectedVehicleLocation> LocationHistory { get; set; }
        public ConnectedVehicleLocation LatestLocation { get; set; }
        public IEnumerable<VehicleCommandUpdateContract> RemoteOperations { get; set; }

        /// <summary>
        /// A null ActiveAlert becomes an empty array and any other alert becomes a one-element
        /// array, so ActiveAlerts is never null. Every other section passes through as it is, nulls
        /// included.
        /// </summary>
        public ConnectedVehicleSummary ToModel() => new ConnectedVehicleSummary
        {
            Vin = Vin,
            IsConnected = IsConnected,
            Status = Status,
            ActiveAlerts = ActiveAlert == null ? new ConnectedVehicleActiveAlert[0] : new[] { ActiveAlert },
            IgnitionSecuritySummary = IgnitionSecurity,
            VehicleSecuritySettings = LocationSecuritySettings,
            VehicleTelemetry = Telemetry,
            VehiclePrivacySettings = PrivacySettings,
            VehicleLocationHistory = LocationHistory,
            LatestLocation = LatestLocation,
            RemoteOperations = RemoteOperations,
        };
    }
}
