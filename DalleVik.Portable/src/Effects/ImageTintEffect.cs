/*
 * Routes to the platform effect registered under this id and carries a TintColor setting.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class ImageTintEffect : RoutingEffect
    {
        public ImageTintEffect() : base("RideCommand.ImageTintEffect")
        {
        }

        public Color TintColor { get; set; }
    }
}
