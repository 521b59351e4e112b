/*
 * Routes to the platform effect registered under this id; no logic here.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class BorderlessPickerEffect : RoutingEffect
    {
        public BorderlessPickerEffect() : base("RideCommand.BorderlessPickerEffect")
        {
        }
    }
}
