/*
 * Routes to the platform effect registered under this id, carrying MaxLines (default 1).
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class MaxLinesEffect : RoutingEffect
    {
        public int MaxLines { get; set; } = 1;

        public MaxLinesEffect() : base("RideCommand.MaxLinesEffect")
        {
        }
    }
}
