namespace DalleVik.Portable.Map
{
    /// <summary>
    /// Defines the way to display raster (image) map layer
    /// </summary>
    public class RasterLayerStyle
    {
        /// <summary>
        /// Opacity in range [0, 1]
        /// </summary>
        public float Opacity { get; set; } = 0.5f;
    }
}
