/*
 * Response shape with a session id and two result sets, held as FeatureCollectionDto rather than
 * the search-specific collection type.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchResultResponseDto
    {
        public SearchResultResponseDto()
        {
        }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("results")]
        public FeatureCollectionDto Results { get; set; }

        [JsonProperty("nearbyResults")]
        public FeatureCollectionDto NearbyResults { get; set; }
    }
}
