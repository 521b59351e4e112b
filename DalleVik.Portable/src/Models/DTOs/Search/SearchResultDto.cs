/*
 * Builds a SearchResult from the raw result. The type and id are parsed without throwing, and a
 * coordinate is read from the open properties dictionary only when it holds both latitude and
 * longitude.
 */
using System;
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

        public SearchResult ConvertToSearchResult()
        {
            // A null or unrecognised ResultType leaves type at the enum's default value; the name
            // match ignores case.
            Enum.TryParse(ResultType, true, out SearchTypeEnum type);
            // A null or malformed Id leaves id as Guid.Empty.
            Guid.TryParse(Id, out var id);
            object lat = null, lon = null;
            // Values are parsed with the invariant culture, so "45.5" reads the same on any device
            // locale; a non-numeric value throws, and a missing key gives the default coordinate.
            var coordinate = AdditionalProperties != null && AdditionalProperties.TryGetValue("latitude", out lat) && AdditionalProperties.TryGetValue("longitude", out lon)
                ? new GeoCoordinate(Convert.ToDouble(lat, System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(lon, System.Globalization.CultureInfo.InvariantCulture))
                : default(GeoCoordinate);
            // The matching name is preferred as the label, falling back to Name, which is also set
            // on its own.
            return new SearchResult(type, MacthingName ?? Name, coordinate) { Name = Name, Address = Address, Id = id };
        }
    }
}
