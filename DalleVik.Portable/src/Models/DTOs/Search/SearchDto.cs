/*
 * Search request body that adds an optional bounding box to the shared search options. The other
 * arguments go to SearchOptionsDto, where a limit of zero or less becomes DefaultSearchLimit (5).
 * A null box is left out of the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchDto : SearchOptionsDto
    {
        public SearchDto(string searchText, List<string> types, int limit = 0, List<string> dealerLines = null, List<string> vehicleClasses = null, bool includeNearby = false, LatLonDto proximity = null, BoundingBoxDto boundingBox = null) : 
            base(searchText, types, limit, dealerLines, vehicleClasses, includeNearby, proximity)
        {
            BoundingBox = boundingBox;
        }

        [JsonProperty("boundingBox", NullValueHandling = NullValueHandling.Ignore)]
        public BoundingBoxDto BoundingBox { get; set; }
    }
}
