/*
 * Event categories, converted through TolerantEnumConverter in JSON; Unknown is the zero default.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum EventType
    {
        Unknown,
        Default,
        Club,
        Corporate,
        IMRG
    }
}
