/*
 * Routes to the platform effect registered under this id and holds no logic of its own.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class EntryBorderAndPlaceholderStyleEffect : RoutingEffect
    {
        public EntryBorderAndPlaceholderStyleEffect() : base("RideCommand.EntryBorderAndPlaceholderStyleEffect")
        {
        }
    }
}
