using Xamarin.Forms;

namespace DalleVik.Portable.Controls.Common
{
    /// <summary>
    /// Round badge: a frame without shadow or padding whose corners the round-corner behavior sets.
    /// </summary>
    public class EncircledTextBadgeControl : Frame
    {
        public EncircledTextBadgeControl()
        {
            HasShadow = false;
            Padding = 0;
        }
    }
}
