// Stand-in for the Naxam.Mapbox data types (coordinates, sources, layers, expressions) that shared code hands to the map.
using Xamarin.Forms;

namespace Naxam.Mapbox
{
    public struct LatLng
    {
        public LatLng(double lat, double lng)
        {
            Lat = lat;
            Long = lng;
        }

        public double Lat { get; set; }
        public double Long { get; set; }
    }

    public struct LatLngBounds
    {
        public LatLng SouthWest { get; set; }
        public LatLng NorthEast { get; set; }
    }
}

namespace Naxam.Mapbox.Expressions
{
    public class Expression
    {
        Expression(string op, object value)
        {
            Operator = op;
            Value = value;
        }

        public string Operator { get; }
        public object Value { get; }

        public static Expression Color(Color color) => new Expression("to-color", color);

        public static Expression Literal(object value) => new Expression("literal", value);
    }
}

namespace Naxam.Mapbox.Sources
{
    public abstract class Source
    {
        protected Source(string id) => Id = id;

        public string Id { get; }
    }

    public class GeoJsonSource : Source
    {
        public GeoJsonSource(string id, object data) : base(id) => Data = data;

        public object Data { get; }
    }
}

namespace Naxam.Mapbox.Layers
{
    using Naxam.Mapbox.Expressions;

    public abstract class Layer
    {
        protected Layer(string id, string sourceId)
        {
            Id = id;
            SourceId = sourceId;
        }

        public string Id { get; }
        public string SourceId { get; }
    }

    public class LineLayer : Layer
    {
        public LineLayer(string id, string sourceId) : base(id, sourceId)
        {
        }

        public Expression LineColor { get; set; }
        public Expression LineWidth { get; set; }
    }
}
