/*
 * Client device kinds, converted through TolerantEnumConverter in JSON. The zero default is
 * AndroidPhone, while Unknown is 7.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum DeviceType
    {
        AndroidPhone,
        AndroidTablet,
        IPhone,
        IPad,
        IPod,
        Vehicle,
        Simulator,
        Unknown,
    }
}
