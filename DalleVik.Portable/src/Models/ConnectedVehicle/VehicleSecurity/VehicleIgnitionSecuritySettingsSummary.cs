/*
 * A settings snapshot with no change notification. HasPendingStatusChange reports whether Status
 * matches either pending value, whatever the letter case.
 */
using System;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;

namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity
{
    public class VehicleIgnitionSecuritySettingsSummary
    {
        public bool IsPasscodeSet { get;  set; }
        public string Status { get; set; }
        public RemoteOperation LastRemoteOperation { get; set; }
        /// <summary>
        /// InvariantCultureIgnoreCase means any casing of PendingOn or PendingOff counts as
        /// pending.
        /// </summary>
        public bool HasPendingStatusChange => Status.IsEqualTo(IgnitionSecurityStatus.PendingOn, StringComparison.InvariantCultureIgnoreCase) || Status.IsEqualTo(IgnitionSecurityStatus.PendingOff, StringComparison.InvariantCultureIgnoreCase);
    }
}
