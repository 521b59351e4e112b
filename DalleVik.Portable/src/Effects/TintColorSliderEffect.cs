/*
 * Routing effect with no settings, found through the ID RideCommand.TintColorSliderEffect.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class TintColorSliderEffect : RoutingEffect
    {
        public TintColorSliderEffect() : base("RideCommand.TintColorSliderEffect")
        {
        }
    }
}
