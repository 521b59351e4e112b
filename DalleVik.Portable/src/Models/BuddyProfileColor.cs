/*
 * Six colour choices for a buddy profile, red through brown.
 */
namespace DalleVik.Portable.Models
{
    public enum BuddyProfileColor
    {
        Red,
        Orange,
        Green,
        Blue,
        Purple,
        Brown
    }
}
