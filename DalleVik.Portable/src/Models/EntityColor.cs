/*
 * Entity colors stored as hexadecimal RGB values, for example Red is 0xCC0000. JSON conversion
 * passes "Blue" to TolerantEnumConverter, and no member has the value zero.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter), "Blue")]
    public enum EntityColor
    {
        Salmon = 0xFF6666,
        Red = 0xCC0000,
        Orange = 0xFF7E00,
        Gold = 0xFFCC00,
        Brown = 0x7F4F04,
        Blue = 0x0099CC,
        DarkBlue = 0x0055FF,
        Green = 0x26C407,
        DarkGreen = 0x009900,
        Purple = 0x9900cc,
        Gray = 0x777B82,
        DarkWhite = 0xDDDDDD,
        Cyan = 0x00FFFF,
    }
}
