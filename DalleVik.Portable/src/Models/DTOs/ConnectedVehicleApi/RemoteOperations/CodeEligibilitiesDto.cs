/*
 * Carries one code's eligibility flag, read from the JSON keys "code" and "isEligible", and turns
 * it into a CodeEligibilities model. EligibilityDto calls that conversion for each item in its
 * list.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.RemoteOperations
{
    public class CodeEligibilitiesDto
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "isEligible")]
        public bool IsEligible { get; set; }

        public CodeEligibilities ConvertToEligibilities()
        {
            return new CodeEligibilities
            {
                Code = Code,
                IsEligible = IsEligible
            };
        }
    }
}
