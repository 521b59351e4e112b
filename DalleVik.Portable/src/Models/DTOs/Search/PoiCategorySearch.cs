/*
 * POI search categories. StringEnumConverter makes Json.NET write and read them by name, not by
 * number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalleVik.Portable.Models.DTOs.Search
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PoiCategorySearch
    {
        Unknown,
        Lodging,
        Fuel,
        Food,
        Medical,
        Poi
    }
}
