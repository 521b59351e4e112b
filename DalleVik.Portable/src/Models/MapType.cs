/*
 * Map styles, converted through TolerantEnumConverter in JSON. After Unknown at zero, each style
 * is followed by its satellite variant, for example OffRoadOrv 3 and then OffRoadOrvSatellite 4.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum MapType
    {
        Unknown,
        OnRoadIndian,
        OnRoadIndianSatellite,
        OffRoadOrv,
        OffRoadOrvSatellite,
        OnRoadSlingshot,
        OnRoadSlingshotSatellite,
        OffRoadSnow,
        OffRoadSnowSatellite,
    }
}
