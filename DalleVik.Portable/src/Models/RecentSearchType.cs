/*
 * Kinds of recent search entry, converted through TolerantEnumConverter in JSON.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum RecentSearchType
    {
        Atomic,
        SearchSuggestion
    }
}
