namespace DalleVik.Portable
{
    /// <summary>
    /// FillColor is a PortableColor, so its channels are already clamped to the 0..1 range.
    /// </summary>
    public class PolygonStyle
    {
        /// <summary>
        /// Optionally supply a border, which is just a line drawn around the polygon perimeter
        /// </summary>
        public LineStyle Border { get; set; }

        /// <summary>
        /// The fill color for the polygon
        /// </summary>
        public PortableColor FillColor { get; set; }
    }
}
