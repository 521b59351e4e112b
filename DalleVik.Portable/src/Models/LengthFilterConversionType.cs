/*
 * Chooses whether a length filter converts to a minimum or to ranges.
 */
namespace DalleVik.Portable.Models
{
    public enum LengthFilterConversionType
    {
        Min,
        Ranges,
    }
}
