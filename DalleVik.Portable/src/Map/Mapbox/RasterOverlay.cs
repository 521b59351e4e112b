namespace DalleVik.Portable.Map.Mapbox
{
    /// <summary>
    /// An overlay of image tiles fetched from TileUrls and drawn with Style.
    /// </summary>
    public class RasterOverlay : MapOverlay
    {
        public string[] TileUrls { get; set; }

        public RasterLayerStyle Style { get; set; }
    }
}
