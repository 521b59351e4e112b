/*
 * Rider profile colors as hexadecimal RGB values, converted through TolerantEnumConverter. Unknown
 * is 0xFD8B72, one above Salmon's 0xFD8B71, and no member is zero.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum RiderProfileColor
    {
        Blue = 0x009FFF,
        DarkBlue = 0x1500FF,
        Brown = 0x89470B,
        Gold = 0xEFC310,
        Green = 0x1DC71B,
        DarkGreen = 0x026B05,
        Orange = 0xFF7300,
        Purple = 0x8400FF,
        Red = 0xFF0000,
        Salmon = 0xFD8B71,
        Unknown = 0xFD8B72,
    }
}
