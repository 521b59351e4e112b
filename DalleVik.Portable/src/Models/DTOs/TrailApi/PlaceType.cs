/*
 * Place categories for the trail API DTOs, read through TolerantEnumConverter. Unknown is zero, so
 * it is the default for an unset field.
 */
using DalleVik.Portable.Converters;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.TrailApi
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum PlaceType
    {
        Unknown,
        Lodging,
        Fuel,
        Food,
        Medical,
        Other
    }
}
