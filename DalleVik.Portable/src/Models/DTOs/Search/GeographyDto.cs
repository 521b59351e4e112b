/*
 * Maps a geography search result straight into a new GeographySearch, with no base class
 * conversion. ToModel ignores the geometry and copies the JSON fields and suggest data. It also
 * builds a display name that may carry the region code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.Portable.Models.DTOs.Search;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class GeographyDto : ISearchPropertiesDto
    {
        [JsonProperty("matchingName", NullValueHandling = NullValueHandling.Ignore)]
        public string MatchingName { get; set; }

        [JsonProperty("placeType", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> PlaceType { get; set; }

        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public Address Address { get; set; }

        [JsonProperty("suggest", NullValueHandling = NullValueHandling.Ignore)]
        public SuggestDto SuggestDto { get; set; }
        public SearchTypeEnum SearchType { get; set; }
        public string Name { get; set; }
        public IDictionary<string, object> ExtendedData { get; set; }

        public ISearchProperties ToModel(SearchGeometry searchGeometry)
        {
            var nameStateOrRegion = Name;
            // The region is appended only to non-numeric names. "Springfield" with RegionCode "IL"
            // becomes "Springfield, IL", while "98101" parses as an int and stays unchanged. A
            // blank region code also leaves the name alone.
            if (!int.TryParse(Name, out _) && !string.IsNullOrWhiteSpace(Address?.RegionCode))
            {
                nameStateOrRegion = Name + ", " + Address?.RegionCode;
            }

            return new GeographySearch
            {
                MatchingName = MatchingName,
                Name = nameStateOrRegion,
                PlaceType = PlaceType,
                SearchType = SearchType,
                Address = Address,
                SearchSuggest = SuggestDto.ToSuggest(),
                ExtendedData = ExtendedData
            };
        }
    }
}
