/*
 * Stores an immutable RGBA color, with each channel kept as a float between 0 and 1. Every
 * constructor and factory ends up in the four-argument constructor, which clamps the channels.
 * Out-of-range input is therefore saturated, not rejected. The integer factories divide by 255
 * first. Channels are read back as doubles.
 */
using Newtonsoft.Json;
using System;

namespace DalleVik.Portable
{
    public class PortableColor
    {
        readonly float a;
        readonly float r;
        readonly float g;
        readonly float b;

        /// <summary>
        /// Json.NET builds instances through this constructor, so deserialized colors are clamped
        /// too.
        /// </summary>
        [JsonConstructor]
        public PortableColor(double r, double g, double b, double a)
        {
            this.r = (float)Clamp(r, 0, 1);
            this.g = (float)Clamp(g, 0, 1);
            this.b = (float)Clamp(b, 0, 1);
            this.a = (float)Clamp(a, 0, 1);
        }

        public PortableColor(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        public static PortableColor FromRgba(double r, double g, double b, double a)
        {
            return new PortableColor(r, g, b, a);
        }

        /// <summary>
        /// Each integer channel is scaled by 255 before clamping. For example, 128 becomes about
        /// 0.502, and 300 becomes about 1.18, which is then clamped to 1.
        /// </summary>
        public static PortableColor FromRgba(int r, int g, int b, int a)
        {
            double _r = r / 255d;
            double _g = g / 255d;
            double _b = b / 255d;
            double _a = a / 255d;
            return new PortableColor(_r, _g, _b, _a);
        }

        public static PortableColor FromRgb(double r, double g, double b)
        {
            return new PortableColor(r, g, b, 1);
        }
        public static PortableColor FromRgb(int r, int g, int b)
        {
            return FromRgba(r, g, b, 255);
        }

        /// <summary>
        /// Raises anything below min to min, then caps it at max. For example, -0.2 gives 0 and 1.4
        /// gives 1.
        /// </summary>
        static double Clamp(double original, double min, double max)
        {
            return Math.Min(max, Math.Max(original, min));
        }

        public double R
        {
            get { return r; }
        }

        public double G
        {
            get { return g; }
        }

        public double B
        {
            get { return b; }
        }

        public double A
        {
            get { return a; }
        }
    }
}
