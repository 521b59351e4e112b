/*
 * A JSON data object for a provider's title and address parts, plus three provider-kind constant
 * strings.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    public class MaintenanceServiceProvider
    {
        /// <summary>
        /// Constants are static, so Newtonsoft never writes them into a serialized provider. Only
        /// the five properties travel.
        /// </summary>
        public const string Other = "Other";
        public const string Myself = "Myself";
        public const string Dealer = "Dealer";
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("region")]
        public string Region { get; set; }
        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }
    }
}
