/*
 * JSON shapes for a vehicle's ignition security. The summary the service reports is converted to
 * IgnitionSecuritySummary. The other types are request bodies that change the status and passcode,
 * or verify a passcode.
 */
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.RemoteOperations;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.VehicleSecurity
{
    /// <summary>A vehicle's ignition security as the connected vehicle service reports it.</summary>
    public class IgnitionSecuritySummaryDto
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("passcodeSet")]
        public bool PasscodeSet { get; set; }

        [JsonProperty("available")]
        public bool Available { get; set; }

        [JsonProperty("lastRemoteOperation")]
        public RemoteOperationDto LastRemoteOperation { get; set; }

        /// <summary>
        /// Available is read but not carried into the model. LastRemoteOperation is converted only
        /// when present and otherwise stays null.
        /// </summary>
        public IgnitionSecuritySummary ToModel()
        {
            return new IgnitionSecuritySummary
            {
                Status = Status,
                IsPasscodeSet = PasscodeSet,
                LastRemoteOperation = LastRemoteOperation?.ToModel()
            };
        }
    }

    public class UpdateVehicleIgnitionSecuritySettingsRequestDto
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("passcode")]
        public string Passcode { get; set; }
    }

    public class VerifyVehicleIgnitionSecuritySettingsRequestDto
    {
        [JsonProperty("passcode")]
        public string Passcode { get; set; }
    }

    /// <summary>
    /// Holds only a passcode, the same shape as the verify request.
    /// </summary>
    public class VehicleIgnitionSecuritySettingsPasscodeDto
    {
        [JsonProperty("passcode")]
        public string Passcode { get; set; }
    }
}
