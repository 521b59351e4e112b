/*
 * The JSON form of search properties, read through SearchPropertiesDtoConverter. ToModel turns it
 * into the model form using the result's geometry.
 */
using DalleVik.Portable.Converters;
using DalleVik.Portable.Models.DTOs.Search;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(SearchPropertiesDtoConverter))]
    public interface ISearchPropertiesDto
    {
        /// <summary>
        /// Bound to the resultType field; nulls are ignored, so the property keeps its default.
        /// </summary>
        [JsonProperty("resultType", NullValueHandling = NullValueHandling.Ignore)]
        SearchTypeEnum SearchType { get; set; }

        /// <summary>
        /// Collects JSON fields that have no matching property.
        /// </summary>
        [JsonExtensionData]
        IDictionary<string, object> ExtendedData { get; set; }

        ISearchProperties ToModel(SearchGeometry searchGeometry);
    }
}
