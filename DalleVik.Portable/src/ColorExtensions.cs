using Xamarin.Forms;

namespace DalleVik.Portable
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Converts a color to an integer representation in the order ARGB.
        /// </summary>
        /// <param name="color">Color to convert, may be Empty.</param>
        /// <returns>ARGB in the lowest 32 bits</returns>
        public static int ToInt(this Color color)
        {
            // Each channel is scaled from 0..1 to 0..255 and truncated, e.g. R 0.5 gives 127.
            // Alpha sits in the top byte, so an alpha of 128 or more makes the int negative, e.g.
            // opaque white is -1.
            var a = (int)(color.A * 255);
            var r = (int)(color.R * 255);
            var g = (int)(color.G * 255);
            var b = (int)(color.B * 255);

            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        /// <summary>
        /// Converts a color to a portable color.
        /// </summary>
        /// <param name="color">Color to convert, may be Empty.</param>
        /// <returns>This RGBA color as a portable color.</returns>
        public static PortableColor ToPortableColor(this Color color)
        {
            // The arguments go in R, G, B, A order, even though ToInt packs alpha first.
            return PortableColor.FromRgba(color.R, color.G, color.B, color.A);
        }
    }
}
