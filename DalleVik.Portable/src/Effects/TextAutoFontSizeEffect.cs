/*
 * Routing effect carrying a line count and a minimum font size, both 1 unless set.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class TextAutoFontSizeEffect : RoutingEffect
    {
        public int NumberOfLines { get; set; } = 1;

        public int MinimumFontSize { get; set; } = 1;

        public TextAutoFontSizeEffect() : base("RideCommand.TextAutoFontSizeEffect")
        {
        }
    }
}
