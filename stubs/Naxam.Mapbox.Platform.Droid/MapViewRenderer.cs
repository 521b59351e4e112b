// Stands in for the Android part of Naxam's Mapbox for Xamarin.Forms (MapViewRenderer, CancelableCallback, conversions to the native SDK types): the renderer hosts a Mapbox MapView stand-in and loads the element's style.
using System;
using System.ComponentModel;
using Android.Content;
using Com.Mapbox.Mapboxsdk.Maps;
using Xamarin.Forms.Platform.Android;
using NxMapView = Naxam.Controls.Forms.MapView;

namespace Naxam.Controls.Mapbox.Platform.Droid
{
    public class MapViewFragment : Java.Lang.Object
    {
        public MapViewFragment(Context context) { MapView = new MapView(context); }
        public MapView MapView { get; }
        public void GetMapAsync(IOnMapReadyCallback callback) => MapView.GetMapAsync(callback);
    }

    public class MapViewRenderer : ViewRenderer<NxMapView, global::Android.Views.View>, IOnMapReadyCallback
    {
        protected MapboxMap map;
        protected MapViewFragment fragment;

        public MapViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<NxMapView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && fragment == null)
            {
                fragment = new MapViewFragment(Context);
                SetNativeControl(fragment.MapView);
                fragment.GetMapAsync(this);
            }
        }

        public virtual void OnMapReady(MapboxMap mapboxMap)
        {
            map = mapboxMap;
            AddMapEvents();
            UpdateMapStyle();
        }

        protected virtual void AddMapEvents() { }

        protected virtual void UpdateMapStyle()
        {
            var url = Element?.MapStyle?.UrlString;
            if (map != null && url != null)
                map.SetStyle(new Style.Builder().FromUri(url));
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == NxMapView.MapStyleProperty.PropertyName)
                UpdateMapStyle();
        }
    }

    public class CancelableCallback : Java.Lang.Object, MapboxMap.ICancelableCallback
    {
        public Action FinishHandler { get; set; }
        public Action CancelHandler { get; set; }
        public void OnFinish() => FinishHandler?.Invoke();
        public void OnCancel() => CancelHandler?.Invoke();
    }
}

namespace Naxam.Mapbox.Forms { internal static class NamespaceMarker { } }

namespace Naxam.Mapbox.Platform.Droid.Extensions
{
    using System.Linq;
    using Com.Mapbox.Mapboxsdk.Style.Expressions;
    using NativeLatLng = Com.Mapbox.Mapboxsdk.Geometry.LatLng;
    using NativeLatLngBounds = Com.Mapbox.Mapboxsdk.Geometry.LatLngBounds;

    public static class MapboxExtensions
    {
        public static NativeLatLng ToLatLng(this LatLng latLng) => new NativeLatLng(latLng.Lat, latLng.Long);

        public static NativeLatLngBounds ToLatLngBounds(this LatLngBounds bounds) =>
            NativeLatLngBounds.From(bounds.NorthEast.Lat, bounds.NorthEast.Long, bounds.SouthWest.Lat, bounds.SouthWest.Long);

        /// <summary>
        /// Only GeoJSON sources convert here; any other source gives null, where Naxam's renderer
        /// also converts vector and raster sources.
        /// </summary>
        public static Com.Mapbox.Mapboxsdk.Style.Sources.Source ToSource(this Sources.Source source, Context context) => source switch
        {
            Sources.GeoJsonSource geoJson => new Com.Mapbox.Mapboxsdk.Style.Sources.GeoJsonSource(geoJson.Id, geoJson.Data as string ?? System.Text.Json.JsonSerializer.Serialize(geoJson.Data)),
            _ => null,
        };

        public static Com.Mapbox.Mapboxsdk.Style.Layers.Layer ToNative(this Layers.Layer layer)
        {
            // Only a line layer, with just its colour and width, converts here; any other layer
            // gives null, where Naxam's renderer also converts layer kinds such as circle, fill
            // and symbol.
            if (!(layer is Layers.LineLayer line))
                return null;
            var native = new Com.Mapbox.Mapboxsdk.Style.Layers.LineLayer(line.Id, line.SourceId);
            if (line.LineColor != null)
                native.SetProperties(Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.LineColor(line.LineColor.ToNative()));
            if (line.LineWidth != null)
                native.SetProperties(Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.LineWidth(line.LineWidth.ToNative()));
            return native;
        }

        public static Expression ToNative(this Expressions.Expression expression) => expression.Value switch
        {
            Xamarin.Forms.Color c => Expression.Color(ColorExtensions.ToAndroid(c).ToArgb),
            string s => Expression.Literal(s),
            bool b => Expression.Literal(b),
            IConvertible n => Expression.Literal(Convert.ToSingle(n)),
            _ => Expression.Literal((Java.Lang.Object)null),
        };
    }
}
