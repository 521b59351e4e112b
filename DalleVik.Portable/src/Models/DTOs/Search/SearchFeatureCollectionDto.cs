/*
 * Converts a GeoJSON feature collection from the search API into a SearchFeatureCollection. Each
 * feature is converted on its own, and ToString gives the JSON of the dto.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    /// <summary>
    /// Represents a GeoJSON FeatureCollection object
    /// </summary>
    public class SearchFeatureCollectionDto
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("features")]
        public List<SearchFeatureDto> Features { get; set; }

        public SearchFeatureCollection ToSearchFeatureCollection()
        {
            var searchFeatureCollection = new SearchFeatureCollection();
            // Null or empty Features return a new collection whose Type is not set.
            if (Features == null || !Features.Any()) return searchFeatureCollection;

            searchFeatureCollection.Type = Type;

            // Features whose properties convert to null, such as after a failed subtype cast in
            // ToModel, are left out.
            searchFeatureCollection.Features = Features
                .Select(dto => dto.ToFeature())
                .Where(feature => feature.Properties != null)
                .ToList();
            return searchFeatureCollection;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
