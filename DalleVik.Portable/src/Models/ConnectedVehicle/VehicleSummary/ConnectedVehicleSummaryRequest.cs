/*
 * Describes which parts of a vehicle summary a caller wants. The constructor copies each argument
 * onto a same-named property. The Get flags are nullable, so an unset flag (null) stays distinct
 * from an explicit false. GetLatestLocation defaults to true, while every other flag defaults to
 * null or false. LocationHistorySize and LatchRemoteOperationCommands are not constructor
 * parameters and keep their initial values (5 and an empty list) unless set afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary
{
    public class ConnectedVehicleSummaryRequest
    {
        public Vehicle Vehicle { get; set; }
        public bool IsSelectedGarageMember { get; set; }
        /// <summary>
        /// Created here so the constructor can append to it, and so the list is never null even
        /// when no codes are passed.
        /// </summary>
        public List<string> GetRemoteOperationsCodes { get; set; } = new List<string>();
        public DateTime? DateSinceLastRequest { get; set; }
        public bool? GetActiveAlerts { get; set; }
        public bool? GetLocationSecuritySettings { get; set; }
        public bool? GetIgnitionSecurity { get; set; }
        public bool? GetPrivacySettings { get; set; }
        public bool? GetRideSettings { get; set; }
        public bool? GetStatus { get; set; }
        public bool? GetTelemetry { get; set; }
        public bool? GetLocationHistory { get; set; }
        public bool? GetLatestLocation { get; set; }
        /// <summary>
        /// Not a constructor argument, so it stays 5 unless assigned after construction.
        /// </summary>
        public int LocationHistorySize { get; set; } = 5;
        public bool LocationAlertStateIgnored { get; set; }
        public bool IncludeConnectivityTelemetry { get; set; }
        public bool StartProgrammableRegionLatch { get; set; }
        public List<string> LatchRemoteOperationCommands { get; set; } = new List<string>();

        /// <summary>
        /// Only the vehicle is required. For example, new ConnectedVehicleSummaryRequest(v) leaves
        /// every Get flag null except GetLatestLocation, which is true, and every bool switch
        /// false.
        /// </summary>
        public ConnectedVehicleSummaryRequest(
            Vehicle vehicle, 
            bool isSelectedGarageMember = false, 
            DateTime? dateSinceLastRequest = null, 
            bool? getActiveAlerts = null, 
            bool? getLocationSecurity = null, 
            bool? getIgnitionSecurity = null, 
            bool? getPrivacySettings = null, 
            bool? getRideSettings = null,
            bool? getStatus = null, 
            bool? getTelemetry = null, 
            bool? getLocationHistory = null, 
            bool? getLatestLocation = true,
            IEnumerable<string> remoteOperationCodes = null,
            bool locationAlertStateIgnored = false,
            bool includeConnectivityTelemetry = false,
            bool startProgrammableRegionLatch = false)
        {
            LocationAlertStateIgnored = locationAlertStateIgnored;
            IncludeConnectivityTelemetry = includeConnectivityTelemetry;
            StartProgrammableRegionLatch = startProgrammableRegionLatch;
            Vehicle = vehicle;
            IsSelectedGarageMember = isSelectedGarageMember;
            DateSinceLastRequest = dateSinceLastRequest;
            GetActiveAlerts = getActiveAlerts;
            GetLocationSecuritySettings = getLocationSecurity;
            GetIgnitionSecurity = getIgnitionSecurity;
            GetPrivacySettings = getPrivacySettings;
            GetRideSettings = getRideSettings;
            GetStatus = getStatus;
            GetTelemetry = getTelemetry;
            GetLocationHistory = getLocationHistory;
            GetLatestLocation = getLatestLocation;

            // A null or empty sequence leaves the list empty. Otherwise AddRange enumerates the
            // codes now, keeping duplicates, so later changes to the caller's sequence do not
            // reach the request.
            if (remoteOperationCodes != null && remoteOperationCodes.Any())
            {
                GetRemoteOperationsCodes.AddRange(remoteOperationCodes);
            }
        }
    }
}
