/*
 * Reads a vehicle's VIN and its per-code eligibility list from JSON. It maps both into an
 * Eligibility model, converting each entry through CodeEligibilitiesDto.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.RemoteOperations
{
    public class EligibilityDto
    {
        [JsonProperty("vin")]
        public string Vin { get; set; }

        [JsonProperty(PropertyName = "codeEligibilities")]
        public IEnumerable<CodeEligibilitiesDto> CodeEligibilities { get; set; }

        public Eligibility ConvertToEligibility()
        {
            return new Eligibility
            {
                Vin = Vin,
                CodeEligibilities = CodeEligibilities.Select(x => x.ConvertToEligibilities())
            };
        }
    }
}
