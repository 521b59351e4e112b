// Stand-in for Naxam.Controls.Forms.MapStyle: a Mapbox style named by id and owner, or by its URL.
namespace Naxam.Controls.Forms
{
    public class MapStyle
    {
        public MapStyle(string styleId, string username) : this(styleId, null, null, username)
        {
        }

        public MapStyle(string styleId, string name = null, double[] center = null, string ownerId = null)
        {
            UrlString = $"mapbox://styles/{ownerId}/{styleId}";
        }

        MapStyle(string urlString, bool _) => UrlString = urlString;

        public string UrlString { get; }

        public static implicit operator MapStyle(string urlString) => urlString == null ? null : new MapStyle(urlString, true);
    }
}
