using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    /// <summary>
    /// Raw result properties. Unmapped data arrives as an open dictionary under "properties".
    /// </summary>
    public class SearchResultDto : FeaturePropertiesDto
    {
        /// <summary>
        /// The member name differs from its JSON key; serialization uses "matchingName".
        /// </summary>
        [JsonProperty("matchingName", NullValueHandling = NullValueHandling.Ignore)]
        public string MacthingName { get; set; }

        [JsonProperty("placeType", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> PlaceType { get; set; }

        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public Address Address { get; set; }

        [JsonProperty("maki", NullValueHandling = NullValueHandling.Ignore)]
        public string Maki { get; set; }

        [JsonProperty("resultType", NullValueHandling = NullValueHandling.Ignore)]
        public string ResultType { get; set; }

        [JsonProperty("properties")]
        public IDictionary<string, object> AdditionalProperties { get; set; }
    }
}
