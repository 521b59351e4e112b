using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class ViewEnableAccessibilityEffect : RoutingEffect
    {
        public ViewEnableAccessibilityEffect() : base("RideCommand.ViewEnableAccessibilityEffect")
        {
        }
    }
}
