/*
 * Maps the ignition-security summary JSON, the "status" string and the "passcodeSet" bool, into
 * the app's summary model. ToModel copies the status text as it is.
 */
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.VehicleSecurity
{
    public class VehicleIgnitionSecuritySettingsSummaryDto
    {
        // Translated to model.
        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// If "passcodeSet" is absent from the JSON, this stays at the bool default of false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("passcodeSet")]
        public bool PasscodeSet { get; set; }

        public VehicleIgnitionSecuritySettingsSummary ToModel()
        {
            return new VehicleIgnitionSecuritySettingsSummary
            {
                Status = Status,
                IsPasscodeSet = PasscodeSet,
            };
        }
    }
}
