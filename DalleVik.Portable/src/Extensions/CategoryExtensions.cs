/*
 * Translates a category's display name into a VehicleType by exact, case-sensitive string match.
 * Synonyms are grouped: both auto-cycle spellings map to SS, and Snow, Snowmobile and Timbersled
 * map to Snow. Any other name gives Unknown, and a null category throws on member access.
 */
using DalleVik.Portable.Models.NADA;

namespace DalleVik.Portable.Extensions
{
    public static class CategoryExtensions
    {
        public static VehicleType GetVehicleType(this Category category)
        {
            switch (category.CategoryDisplayName)
            {
                case "ATV":
                    return VehicleType.ATV;
                case "Auto Cycle":
                case "Auto-Cycle":
                    return VehicleType.SS;
                case "GEM":
                    return VehicleType.GEM;
                case "Motorcycle":
                    return VehicleType.Motorcycle;
                case "Side by Side":
                    return VehicleType.ORV;
                case "Snow":
                case "Snowmobile":
                case "Timbersled":
                    return VehicleType.Snow;
            }

            return VehicleType.Unknown;
        }
    }
}
