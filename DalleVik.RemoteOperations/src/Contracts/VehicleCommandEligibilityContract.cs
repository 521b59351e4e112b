/*
 * Eligibility message for one vehicle, holding one CodeEligibilityContract per command code;
 * CommandEligibilityUpdate is built from a single entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.RemoteOperations.Contracts
{
    public class VehicleCommandEligibilityContract : IVehicleRemoteOpsContract
    {
        [JsonProperty("vin")]
        public string Vin { get; set; }
        
        [JsonProperty("codeEligibilities")]
        public List<CodeEligibilityContract> CodeEligibilities { get; set; } = new List<CodeEligibilityContract>();
        
    }
}
