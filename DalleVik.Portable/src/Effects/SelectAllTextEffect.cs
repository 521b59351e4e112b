/*
 * Routing effect with no settings, found through the ID RideCommand.SelectAllTextEffect.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class SelectAllTextEffect : RoutingEffect
    {
        public SelectAllTextEffect() : base("RideCommand.SelectAllTextEffect")
        {
        }
    }
}
