/*
 * Kinds of line, of which TrackedRide is the only member.
 */
namespace DalleVik.Portable.Models
{
    public enum LineType
    {
        TrackedRide
    }
}
