// Stands in for the Mapbox Android SDK's com.mapbox.lorvobex.maps (MapView, MapboxMap, Style): no map engine, objects hold state only.
using System;
using Android.Content;
using Android.Runtime;

namespace Com.Mapbox.Lorvobex.Maps
{
    [Register("com/mapbox/lorvobex/maps/MapView", DoNotGenerateAcw = true)]
    public class MapView : Android.Widget.FrameLayout
    {
        public MapView(Context context) : base(context) { }
        protected MapView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("com/mapbox/lorvobex/maps/MapboxMap", DoNotGenerateAcw = true)]
    public sealed class MapboxMap : Java.Lang.Object
    {
        internal MapboxMap(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("com/mapbox/lorvobex/maps/Style", DoNotGenerateAcw = true)]
    public class Style : Java.Lang.Object
    {
        protected Style(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Com.Mapbox.Lorvobex.Style.Light
{
    [Register("com/mapbox/lorvobex/style/light/Light", DoNotGenerateAcw = true)]
    public class Light : Java.Lang.Object
    {
        protected Light(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Com.Mapbox.Lorvobex.Style.Layers
{
    [Register("com/mapbox/lorvobex/style/layers/Layer", DoNotGenerateAcw = true)]
    public abstract class Layer : Java.Lang.Object
    {
        protected Layer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Com.Mapbox.Lorvobex.Geometry
{
    [Register("com/mapbox/lorvobex/geometry/LatLng", DoNotGenerateAcw = true)]
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
