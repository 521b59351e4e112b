/*
 * Routes to the platform effect registered under this id and carries shadow radius, X and Y
 * offsets, opacity and color as plain settable values. No validation or defaults are applied.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class LabelDropShadowEffect : RoutingEffect
    {
        public LabelDropShadowEffect() : base("RideCommand.LabelDropShadowEffect")
        {
        }

        public float ShadowRadius { get; set; }
        public float ShadowOffsetX { get; set; }
        public float ShadowOffsetY { get; set; }
        public float ShadowOpacity { get; set; }
        public Color Color { get; set; }
    }
}
