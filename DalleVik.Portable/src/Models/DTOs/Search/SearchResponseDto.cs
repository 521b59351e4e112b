/*
 * Search response holding a session id, main results and nearby results, which ConvertToModel
 * turns into a SearchResponse. Each result set is converted only when it has features. ToString
 * gives the dto's JSON.
 */
using System.Linq;
using Newtonsoft.Json;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchResponseDto
    {
        [JsonProperty("sessionId", NullValueHandling = NullValueHandling.Ignore)]
        public string SessionId { get; set; }

        [JsonProperty("results", NullValueHandling = NullValueHandling.Ignore)]
        public SearchFeatureCollectionDto Results { get; set; }

        [JsonProperty("nearbyResults", NullValueHandling = NullValueHandling.Ignore)]
        public SearchFeatureCollectionDto NearbyResults { get; set; }

        public SearchResponse ConvertToModel()
        {
            var model = new SearchResponse
            {
                SessionId = SessionId
            };
            // A missing or empty result set becomes null in the model, not the empty collection
            // that ToSearchFeatureCollection alone would return.
            if (Results != null && Results.Features.Any())
            {
                model.Results = Results.ToSearchFeatureCollection();
            }
            else
            {
                model.Results = null;
            }

            // Nearby results follow the same rule.
            if (NearbyResults != null && NearbyResults.Features.Any())
            {
                model.NearbyResults = NearbyResults.ToSearchFeatureCollection();
            }
            else
            {
                model.NearbyResults = null;
            }

            return model;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
