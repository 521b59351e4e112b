/*
 * One entry of an eligibility message: a command code as text, whether it may run, and, when it
 * may not, the reasons with their threshold dates.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.RemoteOperations.Contracts
{
    public class CodeEligibilityContract
    {
        [JsonProperty("isEligible")]
        public bool IsEligible { get; set; }
        
        [JsonProperty("code")]
        public string Code { get; set; }
        
        [JsonProperty("ineligibleReasons")]
        public List<CodeIneligibleReasonContract> IneligibleReasons { get; set; } = new List<CodeIneligibleReasonContract>();
    }
}
