/*
 * Immutable message carrying the display orientation a receiver should lock the screen to.
 */
using Xamarin.Essentials;

namespace DalleVik.Portable.Models.Messages
{
    public class LockOrientationMessage
    {
        public DisplayOrientation Orientation { get; }

        public LockOrientationMessage(DisplayOrientation orientation)
        {
            Orientation = orientation;
        }
    }
}
