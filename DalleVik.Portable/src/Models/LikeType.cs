/*
 * Reaction kinds; None is an alias of Unknown, and both are zero.
 */
namespace DalleVik.Portable.Models
{
    public enum LikeType
    {
        Unknown,
        None = Unknown,
        Like,
        Dislike,
        Love
    }
}
