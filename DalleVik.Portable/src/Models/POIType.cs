/*
 * Point-of-interest categories; Unknown is 0, the value an unset field holds.
 */
namespace DalleVik.Portable.Models
{
    public enum POIType
    {
        Unknown,
        Generic,
        Food,
        Fuel,
        Lodging,
        Medical,
        Other
    }
}
