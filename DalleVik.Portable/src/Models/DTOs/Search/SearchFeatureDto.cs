/*
 * One GeoJSON feature from the search API. ToFeature copies type and geometry and converts the
 * properties.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.Search;

namespace DalleVik.Portable.Models.DTOs.Search
{
    public class SearchFeatureDto
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("geometry", NullValueHandling = NullValueHandling.Ignore)]
        public SearchGeometry Geometry { get; set; }

        [JsonProperty("properties")]
        public ISearchPropertiesDto Properties { get; set; }

        public SearchFeature ToFeature()
        {
            // The geometry is passed to ToModel so that point results can take their position from
            // it.
            return new SearchFeature
            {
                Type = Type,
                Geometry = Geometry,
                Properties = Properties.ToModel(Geometry)
            };
        }
    }
}
