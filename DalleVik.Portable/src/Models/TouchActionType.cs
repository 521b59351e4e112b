/*
 * Stages of a touch: enter, press, move, release, exit or cancel.
 */
namespace DalleVik.Portable.Models
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
