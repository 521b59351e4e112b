/*
 * A reason key for an ineligible command, with an optional date bound.
 */
using System;
using Newtonsoft.Json;

namespace DalleVik.RemoteOperations.Contracts
{
    public class CodeIneligibleReasonContract
    {
        [JsonProperty("key")]
        public string Key { get; set; }
        
        [JsonProperty("thresholdDate")]
        public DateTime? ThresholdDate { get; set; }
    }
}
