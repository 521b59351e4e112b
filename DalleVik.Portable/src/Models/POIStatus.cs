/*
 * Whether a point of interest is active or inactive.
 */
namespace DalleVik.Portable.Models
{
    public enum POIStatus
    {
        Active,
        Inactive
    }
}
