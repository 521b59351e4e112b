/*
 * Routes to the platform effect registered under this id and holds no logic itself.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class AdjustViewMarginForKeyboardEffect : RoutingEffect
    {
        public AdjustViewMarginForKeyboardEffect() : base("RideCommand.AdjustViewMarginForKeyboardEffect")
        {
        }
    }
}
