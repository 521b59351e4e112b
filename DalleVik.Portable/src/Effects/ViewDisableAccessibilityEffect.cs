using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class ViewDisableAccessibilityEffect : RoutingEffect
    {
        public ViewDisableAccessibilityEffect() : base("RideCommand.ViewDisableAccessibilityEffect")
        {
        }
    }
}
