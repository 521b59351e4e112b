/*
 * Request body for retrieving results by type and ids within a search session. The constructor
 * sets all three fields.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchRetriveDto
    {
        public SearchRetriveDto(string type, string sessionId, string[] id)
        {
            Type = type;
            SessionId = sessionId;
            Id = id;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("id")]
        public string[] Id { get; set; }
    }
}
