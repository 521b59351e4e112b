/*
 * Routes to the platform effect registered under this id and carries shadow opacity, radius,
 * offsets, corner radius and elevation as plain settable floats. Nothing here checks their ranges;
 * every value starts at 0.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class LayoutDropShadowEffect : RoutingEffect
    {
        public LayoutDropShadowEffect() : base("RideCommand.LayoutDropShadowEffect")
        {
        }

        public float ShadowOpacity { get; set; }

        public float ShadowRadius { get; set; }

        public float ShadowOffsetX { get; set; }

        public float ShadowOffsetY { get; set; }

        public float CornerRadius { get; set; }

        public float Elevation { get; set; }
    }
}
