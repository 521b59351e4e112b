using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.Search
{
    /// <summary>
    /// Shared request body for search and suggest calls. Filters marked to ignore nulls are left
    /// out of the JSON when unset.
    /// </summary>
    public class SearchOptionsDto
    {
        public const int DefaultSearchLimit = 5;

        public SearchOptionsDto(string searchText, List<string> types, int limit = 0, List<string> dealerLines = null, List<string> vehicleClasses = null, bool includeNearby = false, LatLonDto proximity = null)
        {
            SearchText = searchText;
            Types = types;
            // Zero or negative limits fall back to DefaultSearchLimit, e.g. 0 becomes 5 and 10
            // stays 10.
            Limit = limit > 0 ? limit : DefaultSearchLimit;
            DealerProductLines = dealerLines;
            VehicleClasses = vehicleClasses;
            // Always serialized, including false.
            IncludeNearbyResults = includeNearby;
            Proximity = proximity;
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>Gets or sets the searchText.</value>
        [JsonProperty("searchText")]
        public string SearchText { get; set; }

        /// <summary>
        /// No null-handling override, so the serializer's default decides whether a null list is
        /// sent.
        /// </summary>
        [JsonProperty("types")]
        public List<string> Types { get; set; }

        /// <summary>
        /// Gets or sets the proximity.
        /// </summary>
        /// <value>The position lat. e.g. 47.6130758, lon -122.329533.</value>
        [JsonProperty("proximity", NullValueHandling = NullValueHandling.Ignore)]
        public LatLonDto Proximity { get; set; }

        /// <summary>
        /// Gets or sets the language code. Language code known as English (en), esp spanish (es), FRENCH (fr).
        /// </summary>
        /// <value>The language code.</value>
        [JsonProperty("languageCode", NullValueHandling = NullValueHandling.Ignore)]
        public string LanguageCode { get; set; }

        /// <summary>
        /// Gets or sets the country code.
        /// </summary>
        /// <value>The country code. United States (us), Canada(ca), Mexico (mx)
        /// </value>
        [JsonProperty("countryCode", NullValueHandling = NullValueHandling.Ignore)]
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets or sets the limit.
        /// </summary>
        /// <value>The limit.</value>
        public int Limit { get; set; }

        /// <summary>
        /// Gets or sets the dealer product lines.
        /// </summary>
        /// <value>The dealer product lines.</value>
        [JsonProperty("dealerProductLines", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> DealerProductLines { get; set; }

        /// <summary>
        /// Gets or sets the vehicle classes.
        /// </summary>
        /// <value>The vehicle classes.</value>
        [JsonProperty("vehicleClasses", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> VehicleClasses { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether include nearby results.
        /// </summary>
        /// <value><c>true</c> if include nearby results; otherwise, <c>false</c>.</value>
        [JsonProperty("includeNearbyResults")]
        public bool IncludeNearbyResults { get; set; }
    }
}
