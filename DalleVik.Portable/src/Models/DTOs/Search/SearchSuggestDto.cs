using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    /// <summary>
    /// Search suggest to get the related search items.
    /// </summary>
    public class SearchSuggestDto : SearchOptionsDto
    {
        /// <summary>
        /// Limit and filters follow the base constructor, so 0 or less becomes 5.
        /// </summary>
        public SearchSuggestDto(string searchText, List<string> types, int limit = 0, List<string> dealerLines = null, List<string> vehicleClasses = null, bool includeNearby = false, LatLonDto proximity = null) : 
            base(searchText, types, limit, dealerLines, vehicleClasses, includeNearby, proximity)
        {
            // Every new instance gets a fresh random session ID. Two requests share a session only
            // if SessionId is copied across.
            SessionId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets or sets the session ID to use for suggest calls.
        /// </summary>
        /// <value>The session ID specified by a client. This can be useful for tracking for logging if results for sessions match expectations.
        /// </value>
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
    }
}
