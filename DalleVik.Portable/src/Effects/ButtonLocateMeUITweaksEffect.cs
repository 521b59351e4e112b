/*
 * Routes to the platform effect registered under this id; no logic here.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class ButtonLocateMeUITweaksEffect : RoutingEffect
    {
        public ButtonLocateMeUITweaksEffect() : base("RideCommand.ButtonLocateMeUITweaksEffect")
        {
        }
    }
}
