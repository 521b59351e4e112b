/*
 * Routes to the platform effect registered under this id only.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class EntryCapitalizeEffect : RoutingEffect
    {
        public EntryCapitalizeEffect() : base("RideCommand.EntryCapitalizeEffect")
        {
        }
    }
}
