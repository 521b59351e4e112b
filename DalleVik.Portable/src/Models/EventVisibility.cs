/*
 * Event visibility, public or private, with Unknown as the zero default.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum EventVisibility
    {
        Unknown,
        Public,
        Private,
    }
}
