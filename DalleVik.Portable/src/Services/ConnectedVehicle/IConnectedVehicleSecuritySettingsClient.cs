/*
 * Declares the client calls behind vehicle security: reading and writing general security
 * settings, and reading, patching and verifying ignition security and its passcode by VIN.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleSecuritySettingsClient
    {
        Task<VehicleSecuritySettings> Get(string vin);
        /// <summary>
        /// Takes no separate VIN, unlike every other member here.
        /// </summary>
        Task Put(VehicleSecuritySettingsDto dto);
        Task<IgnitionSecuritySummary> GetIgnitionSecurityAsync(string vin, CancellationToken cancellationToken = default(CancellationToken));

        Task PatchIgnitionSecurityAsync(string vin, string status, string passcode, CancellationToken cancellationToken = default(CancellationToken));

        Task<String> GetIgnitionSecurityPasscodeAsync(string vin, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns no value, unlike VerifyPasscodeAsync on the ignition security service, which
        /// returns a bool.
        /// </summary>
        Task PostVerifyIgnitionSecurityPasscode(string vin, string passcode, CancellationToken cancellationToken = default(CancellationToken));
    }
}
