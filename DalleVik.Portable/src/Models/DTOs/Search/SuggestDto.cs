/*
 * Suggest data attached to a search result: its id, endpoint, method and multi-retrievable flag.
 * ToSuggest copies the four values unchanged into a SearchSuggest, and MultiRetrievable stays a
 * string.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SuggestDto
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("endpoint", NullValueHandling = NullValueHandling.Ignore)]
        public string Endpoint { get; set; }

        [JsonProperty("method", NullValueHandling = NullValueHandling.Ignore)]
        public string Method { get; set; }

        [JsonProperty("multiRetrievable", NullValueHandling = NullValueHandling.Ignore)]
        public string MultiRetrievable { get; set; }

        /// <summary>
        /// Fields absent from the JSON stay null and are copied as null.
        /// </summary>
        public SearchSuggest ToSuggest()
        {
            return new SearchSuggest
            {
                Id = Id,
                Endpoint = Endpoint,
                Method = Method,
                MultiRetrievable = MultiRetrievable
            };
        }
    }
}
