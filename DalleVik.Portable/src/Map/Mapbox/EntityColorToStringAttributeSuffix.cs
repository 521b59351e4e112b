/*
 * Maps each EntityColor value to the lowercase word used as a map style attribute suffix, with a
 * fixed string returned for each listed case.
 */
using System;
using DalleVik.Portable.Models;
namespace DalleVik.Portable.Map.Mapbox
{
    public static class EntityColorToStringAttributeSuffix
    {
        public static string Convert(EntityColor color)
        {
            switch (color)
            {
                case EntityColor.Blue:
                    return "blue";
                case EntityColor.Brown:
                    return "brown";
                case EntityColor.DarkBlue:
                    return "darkblue";
                case EntityColor.DarkGreen:
                    return "darkgreen";
                case EntityColor.Gold:
                    return "gold";
                case EntityColor.Gray:
                    return "blue";
                case EntityColor.Green:
                    return "green";
                case EntityColor.Orange:
                    return "orange";
                case EntityColor.Purple:
                    return "purple";
                case EntityColor.Red:
                    return "red";
                case EntityColor.Salmon:
                    return "salmon";
                // Any value without its own case falls back to "blue", including an integer cast
                // to EntityColor outside the defined members, so the method never returns null or
                // throws.
                default:
                    return "blue";
            }
        }
    }
}
