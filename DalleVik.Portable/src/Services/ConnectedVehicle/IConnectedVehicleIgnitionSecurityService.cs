/*
 * Declares the asynchronous calls for reading, changing and verifying a vehicle's ignition
 * security by VIN, fetching its passcode and sending a remote ignition lock command, and also
 * inherits the summary-data handler contract.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleIgnitionSecurityService : IConnectedVehicleSummaryDataHandler
    {
        Task<IgnitionSecuritySummary> GetIgnitionSecurityAsync(String vin, CancellationToken cancellationToken = default(CancellationToken));

        Task<String> GetSecurityPasscodeAsync(String vin, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Named without the Async suffix but still returns a Task, so callers need to await it.
        /// </summary>
        Task UpdateIgnitionSecurity(string vin, string status, string passcode, CancellationToken cancellationToken = default(CancellationToken));

        Task<bool> VerifyPasscodeAsync(string vin, string passcode, CancellationToken cancellationToken = default(CancellationToken));

        Task SendRemoteIgnitionLockCommandAsync(String vin, Boolean isOn, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Unlike the other members, takes no cancellation token.
        /// </summary>
        Task<bool> IsVehicleRemoteEligible(string vin, string code);
    }
}
