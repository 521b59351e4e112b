// Stands in for the Mapbox Android SDK's maps, camera, geometry, snapshotter and gestures: no map engine, so the map keeps its camera and style in memory, shows nothing and finds no rendered features.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Com.Mapbox.Android.Gestures;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;

namespace Com.Mapbox.Mapboxsdk.Maps
{
    /// <summary>
    /// Keeps one map's camera, style and UI switches in memory, with no map engine behind them.
    /// GetMapAsync creates the MapboxMap on first use and posts it to the callback. Each camera
    /// update computes a new CameraPosition from the current map, then raises the view's camera
    /// listeners and CameraIdle at once. Projection converts between screen points and coordinates
    /// from that camera alone.
    /// </summary>
    public interface IOnMapReadyCallback : IJavaObject, Java.Interop.IJavaPeerable
    {
        void OnMapReady(MapboxMap mapboxMap);
    }

    [Register("com/mapbox/mapboxsdk/maps/MapView", DoNotGenerateAcw = true)]
    public class MapView : global::Android.Widget.FrameLayout
    {
        readonly List<IOnCameraDidChangeListener> cameraListeners = new List<IOnCameraDidChangeListener>();
        MapboxMap map;
        public MapView(Context context) : base(context) { }
        protected MapView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            map ??= new MapboxMap(this);
            Post(() => callback.OnMapReady(map));
        }

        internal void CameraDidChange(bool animated) { foreach (var l in cameraListeners.ToArray()) l.OnCameraDidChange(animated); }

        public interface IOnCameraDidChangeListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnCameraDidChange(bool animated);
        }
    }

    [Register("com/mapbox/mapboxsdk/maps/MapboxMap", DoNotGenerateAcw = true)]
    public sealed class MapboxMap : Java.Lang.Object
    {
        readonly MapView view;
        internal MapboxMap(MapView view) { this.view = view; Projection = new Projection(this); }
        internal MapboxMap(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Projection = new Projection(this); }

        public Style Style { get; private set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public Projection Projection { get; }
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 0, 0, 0);
        public AndroidGesturesManager GesturesManager { get; } = new AndroidGesturesManager();

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MapLongClickEventArgs> MapLongClick;
        public event EventHandler<RotateBeginEventArgs> RotateBegin;
        public event EventHandler<MoveEventArgs> Move;
        public event EventHandler<MoveBeginEventArgs> MoveBegin;
        public event EventHandler<MoveEndEventArgs> MoveEnd;
        public event EventHandler CameraIdle;

        /// <summary>
        /// The style is built and the callback run synchronously here, while the SDK loads a style
        /// asynchronously and calls back only once loading has finished.
        /// </summary>
        public void SetStyle(Style.Builder builder, Style.IOnStyleLoaded callback = null)
        {
            Style = builder.Build();
            callback?.OnStyleLoaded(Style);
        }

        /// <summary>
        /// A callback asked for before any style is set is dropped here, unlike the SDK, which
        /// holds it and calls it once a style has loaded.
        /// </summary>
        public void GetStyle(Style.IOnStyleLoaded callback) { if (Style != null) callback.OnStyleLoaded(Style); }

        public void MoveCamera(ICameraUpdate update) => MoveCamera(update, null);
        public void MoveCamera(ICameraUpdate update, ICancelableCallback callback)
        {
            CameraPosition = update.GetCameraPosition(this);
            view?.CameraDidChange(false);
            CameraIdle?.Invoke(this, EventArgs.Empty);
            callback?.OnFinish();
        }

        /// <summary>
        /// durationMs is ignored and the camera jumps at once, with OnFinish called immediately;
        /// the SDK moves the camera over the given duration and finishes afterwards.
        /// </summary>
        public void AnimateCamera(ICameraUpdate update, int durationMs, ICancelableCallback callback)
        {
            CameraPosition = update.GetCameraPosition(this);
            view?.CameraDidChange(true);
            CameraIdle?.Invoke(this, EventArgs.Empty);
            callback?.OnFinish();
        }

        /// <summary>Nothing is rendered, so no feature is found under any point or box.</summary>
        public IList<Com.Mapbox.Geojson.Feature> QueryRenderedFeatures(PointF coordinates, params string[] layerIds) => new List<Com.Mapbox.Geojson.Feature>();
        public IList<Com.Mapbox.Geojson.Feature> QueryRenderedFeatures(RectF coordinates, params string[] layerIds) => new List<Com.Mapbox.Geojson.Feature>();

        public interface ICancelableCallback : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnCancel();
            void OnFinish();
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(bool handled, LatLng p0) { Handled = handled; P0 = p0; }
            public bool Handled { get; set; }
            public LatLng P0 { get; }
        }

        public class MapLongClickEventArgs : EventArgs
        {
            public MapLongClickEventArgs(bool handled, LatLng p0) { Handled = handled; P0 = p0; }
            public bool Handled { get; set; }
            public LatLng P0 { get; }
        }

        public class RotateBeginEventArgs : EventArgs
        {
            public RotateBeginEventArgs(RotateGestureDetector p0) { P0 = p0; }
            public RotateGestureDetector P0 { get; }
        }

        public class MoveEventArgs : EventArgs
        {
            public MoveEventArgs(MoveGestureDetector p0) { P0 = p0; }
            public MoveGestureDetector P0 { get; }
        }

        public class MoveBeginEventArgs : EventArgs
        {
            public MoveBeginEventArgs(MoveGestureDetector p0) { P0 = p0; }
            public MoveGestureDetector P0 { get; }
        }

        public class MoveEndEventArgs : EventArgs
        {
            public MoveEndEventArgs(MoveGestureDetector p0) { P0 = p0; }
            public MoveGestureDetector P0 { get; }
        }
    }

    [Register("com/mapbox/mapboxsdk/maps/UiSettings", DoNotGenerateAcw = true)]
    public sealed class UiSettings : Java.Lang.Object
    {
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
        public bool DoubleTapGesturesEnabled { get; set; } = true;
        public bool QuickZoomGesturesEnabled { get; set; } = true;
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool IncreaseScaleThresholdWhenRotating { get; set; } = true;
        public bool CompassEnabled { get; set; } = true;
        public bool LogoEnabled { get; set; } = true;
        public bool AttributionEnabled { get; set; } = true;
        public global::Android.Graphics.Drawables.Drawable CompassImage { get; set; }
        /// <summary>
        /// These margin and fade settings are ignored in this stub, while the SDK applies them to
        /// the compass and logo.
        /// </summary>
        public void SetCompassMargins(int left, int top, int right, int bottom) { }
        public void SetLogoMargins(int left, int top, int right, int bottom) { }
        public void SetCompassFadeFacingNorth(bool compassFadeFacingNorth) { }
    }

    /// <summary>Maps screen points to coordinates with a Web Mercator projection around the camera target, 512 px tiles at zoom 0.</summary>
    [Register("com/mapbox/mapboxsdk/maps/Projection", DoNotGenerateAcw = true)]
    public sealed class Projection : Java.Lang.Object
    {
        readonly MapboxMap map;
        internal Projection(MapboxMap map) { this.map = map; }
        /// <summary>
        /// The view size is fixed at 1080 x 1920 here and never read from the map view, unlike the
        /// SDK, whose projection uses the view's real size.
        /// </summary>
        internal int Width { get; set; } = 1080;
        internal int Height { get; set; } = 1920;

        double Scale => 512 * Math.Pow(2, map.CameraPosition.Zoom);
        static double X(double lng) => (lng + 180) / 360;
        static double Y(double lat) { var s = Math.Sin(lat * Math.PI / 180); return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI); }

        /// <summary>
        /// Camera bearing and tilt are ignored in this stub, whereas the SDK's projection accounts
        /// for both.
        /// </summary>
        public PointF ToScreenLocation(LatLng location)
        {
            var c = map.CameraPosition.Target;
            return new PointF((float)((X(location.Longitude) - X(c.Longitude)) * Scale + Width / 2.0), (float)((Y(location.Latitude) - Y(c.Latitude)) * Scale + Height / 2.0));
        }

        public LatLng FromScreenLocation(PointF point)
        {
            var c = map.CameraPosition.Target;
            var x = X(c.Longitude) + (point.X - Width / 2.0) / Scale;
            var y = Y(c.Latitude) + (point.Y - Height / 2.0) / Scale;
            return new LatLng(90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI, x * 360 - 180);
        }

        public VisibleRegion VisibleRegion => new VisibleRegion(new LatLngBounds.Builder().Include(FromScreenLocation(new PointF(0, 0))).Include(FromScreenLocation(new PointF(Width, Height))).Build());
    }

    [Register("com/mapbox/mapboxsdk/maps/Style", DoNotGenerateAcw = true)]
    public class Style : Java.Lang.Object
    {
        readonly List<Layer> layers = new List<Layer>();
        readonly Dictionary<string, Source> sources = new Dictionary<string, Source>();
        readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();
        internal Style(string json, string uri) { Json = json; Uri = uri; }
        protected Style(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Json { get; }
        public string Uri { get; }
        public IList<Layer> Layers => layers.ToList();
        public IList<Source> Sources => sources.Values.ToList();

        /// <summary>
        /// A source whose id is already present replaces the old one here, and AddLayer accepts a
        /// repeated layer id; the SDK throws a CannotAddSourceException or CannotAddLayerException
        /// instead.
        /// </summary>
        public void AddSource(Source source) => sources[source.Id] = source;
        public Source GetSource(string id) => id != null && sources.TryGetValue(id, out var s) ? s : null;
        public void AddLayer(Layer layer) => layers.Add(layer);
        public void AddLayerAt(Layer layer, int index) => layers.Insert(Math.Clamp(index, 0, layers.Count), layer);
        public Layer GetLayer(string id) => layers.FirstOrDefault(l => l.Id == id);
        public bool RemoveLayer(string id) => layers.RemoveAll(l => l.Id == id) > 0;
        public bool RemoveLayer(Layer layer) => layers.Remove(layer);
        public void AddImage(string name, Bitmap image) => images[name] = image;
        public Bitmap GetImage(string name) => images.TryGetValue(name, out var b) ? b : null;

        public interface IOnStyleLoaded : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnStyleLoaded(Style style);
        }

        [Register("com/mapbox/mapboxsdk/maps/Style$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            string json, uri;
            readonly List<Source> sources = new List<Source>();
            readonly List<Layer> layers = new List<Layer>();
            public Builder FromJson(string styleJson) { json = styleJson; return this; }
            public Builder WithSources(params Source[] values) { sources.AddRange(values.Where(v => v != null)); return this; }
            public Builder WithLayers(params Layer[] values) { layers.AddRange(values.Where(v => v != null)); return this; }
            public Builder FromUri(string styleUri) { uri = styleUri; return this; }
            public string Json => json;
            public string Uri => uri;
            internal Style Build()
            {
                var style = new Style(json, uri);
                sources.ForEach(style.AddSource);
                layers.ForEach(style.AddLayer);
                return style;
            }
        }
    }
}

namespace Com.Mapbox.Mapboxsdk.Style.Light
{
    [Register("com/mapbox/mapboxsdk/style/light/Light", DoNotGenerateAcw = true)]
    public class Light : Java.Lang.Object
    {
        protected Light(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Com.Mapbox.Mapboxsdk.Offline
{
    [Register("com/mapbox/mapboxsdk/offline/OfflineManager", DoNotGenerateAcw = true)]
    public sealed class OfflineManager : Java.Lang.Object
    {
        static OfflineManager instance;
        OfflineManager() { }
        public long TileCountLimit { get; private set; } = 6000;
        public static OfflineManager GetInstance(Context context) => instance ??= new OfflineManager();
        public void SetOfflineMapboxTileCountLimit(long limit) => TileCountLimit = limit;
    }
}

namespace Com.Mapbox.Mapboxsdk.Maps.Widgets
{
    [Register("com/mapbox/mapboxsdk/maps/widgets/CompassView", DoNotGenerateAcw = true)]
    public sealed class CompassView : global::Android.Widget.ImageView
    {
        public CompassView(Context context) : base(context) { }
    }
}

namespace Com.Mapbox.Mapboxsdk.Camera
{
    [Register("com/mapbox/mapboxsdk/camera/CameraPosition", DoNotGenerateAcw = true)]
    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, double zoom, double tilt, double bearing) { Target = target; Zoom = zoom; Tilt = tilt; Bearing = bearing; }
        public LatLng Target { get; }
        public double Zoom { get; }
        public double Tilt { get; }
        public double Bearing { get; }

        [Register("com/mapbox/mapboxsdk/camera/CameraPosition$Builder", DoNotGenerateAcw = true)]
        public sealed class Builder : Java.Lang.Object
        {
            LatLng target = new LatLng(0, 0);
            double zoom, tilt, bearing;
            public Builder() { }
            public Builder(CameraPosition previous) { if (previous != null) (target, zoom, tilt, bearing) = (previous.Target, previous.Zoom, previous.Tilt, previous.Bearing); }
            public Builder Target(LatLng location) { target = location; return this; }
            public Builder Zoom(double value) { zoom = value; return this; }
            public Builder Tilt(double value) { tilt = value; return this; }
            public Builder Bearing(double value) { bearing = value; return this; }
            public CameraPosition Build() => new CameraPosition(target, zoom, tilt, bearing);
        }
    }

    public interface ICameraUpdate : IJavaObject, Java.Interop.IJavaPeerable
    {
        CameraPosition GetCameraPosition(Maps.MapboxMap mapboxMap);
    }

    public static class CameraUpdateFactory
    {
        sealed class Update : Java.Lang.Object, ICameraUpdate
        {
            readonly Func<Maps.MapboxMap, CameraPosition> compute;
            public Update(Func<Maps.MapboxMap, CameraPosition> compute) { this.compute = compute; }
            public CameraPosition GetCameraPosition(Maps.MapboxMap mapboxMap) => compute(mapboxMap);
        }

        public static ICameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new Update(_ => cameraPosition);

        /// <summary>Centres the bounds and picks the zoom at which they fit a 1080 x 1920 view less the padding.</summary>
        public static ICameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => NewLatLngBounds(bounds, padding, padding, padding, padding);
        /// <summary>
        /// Only the longitude span and the left and right padding set the zoom here. Latitude span,
        /// top and bottom padding and the real view size are ignored, while the SDK fits the bounds
        /// on both axes.
        /// </summary>
        public static ICameraUpdate NewLatLngBounds(LatLngBounds bounds, int paddingLeft, int paddingTop, int paddingRight, int paddingBottom) => new Update(m =>
        {
            var lngSpan = Math.Max(1e-9, (bounds.LonEast - bounds.LonWest) / 360);
            var zoom = Math.Log2(Math.Max(1, 1080 - paddingLeft - paddingRight) / 512.0 / lngSpan);
            return new CameraPosition.Builder(m.CameraPosition).Target(bounds.Center).Zoom(Math.Clamp(zoom, 0, 22)).Build();
        });
    }
}

namespace Com.Mapbox.Mapboxsdk.Geometry
{
    [Register("com/mapbox/mapboxsdk/geometry/LatLng", DoNotGenerateAcw = true)]
    public class LatLng : Java.Lang.Object
    {
        public LatLng() { }
        /// <summary>
        /// No range check is made in this stub, unlike the SDK's LatLng, which rejects a NaN
        /// latitude or one outside -90 to 90.
        /// </summary>
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public LatLng(double latitude, double longitude, double altitude) : this(latitude, longitude) { Altitude = altitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
    }

    [Register("com/mapbox/mapboxsdk/geometry/LatLngBounds", DoNotGenerateAcw = true)]
    public class LatLngBounds : Java.Lang.Object
    {
        LatLngBounds(double north, double east, double south, double west) { LatNorth = north; LonEast = east; LatSouth = south; LonWest = west; }
        public double LatNorth { get; }
        public double LonEast { get; }
        public double LatSouth { get; }
        public double LonWest { get; }
        public LatLng NorthEast => new LatLng(LatNorth, LonEast);
        public LatLng SouthWest => new LatLng(LatSouth, LonWest);
        public LatLng NorthWest => new LatLng(LatNorth, LonWest);
        public LatLng SouthEast => new LatLng(LatSouth, LonEast);
        public LatLng Center => new LatLng((LatNorth + LatSouth) / 2, (LonEast + LonWest) / 2);
        public static LatLngBounds From(double latNorth, double lonEast, double latSouth, double lonWest) => new LatLngBounds(latNorth, lonEast, latSouth, lonWest);

        [Register("com/mapbox/mapboxsdk/geometry/LatLngBounds$Builder", DoNotGenerateAcw = true)]
        public sealed class Builder : Java.Lang.Object
        {
            readonly List<LatLng> points = new List<LatLng>();
            public Builder Include(LatLng latLng) { points.Add(latLng); return this; }
            public LatLngBounds Build()
            {
                if (points.Count < 2) throw new Java.Lang.RuntimeException("Cannot create a LatLngBounds from fewer than 2 points");
                return new LatLngBounds(points.Max(p => p.Latitude), points.Max(p => p.Longitude), points.Min(p => p.Latitude), points.Min(p => p.Longitude));
            }
        }
    }

    [Register("com/mapbox/mapboxsdk/geometry/VisibleRegion", DoNotGenerateAcw = true)]
    public class VisibleRegion : Java.Lang.Object
    {
        public VisibleRegion(LatLngBounds bounds) { LatLngBounds = bounds; }
        public LatLngBounds LatLngBounds { get; }
    }
}

namespace Com.Mapbox.Mapboxsdk.Snapshotter
{
    [Register("com/mapbox/mapboxsdk/snapshotter/MapSnapshot", DoNotGenerateAcw = true)]
    public class MapSnapshot : Java.Lang.Object
    {
        internal MapSnapshot(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    /// <summary>Without a map engine a snapshot is a blank bitmap of the asked size.</summary>
    [Register("com/mapbox/mapboxsdk/snapshotter/MapSnapshotter", DoNotGenerateAcw = true)]
    public class MapSnapshotter : Java.Lang.Object
    {
        readonly Options options;
        public MapSnapshotter(Context context, Options options) { this.options = options; }

        public void Start(ISnapshotReadyCallback callback) => Start(callback, null);
        /// <summary>
        /// errorHandler is never called here, since producing a blank bitmap cannot fail.
        /// </summary>
        public void Start(ISnapshotReadyCallback callback, IErrorHandler errorHandler) =>
            new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() => callback.OnSnapshotReady(new MapSnapshot(Bitmap.CreateBitmap(Math.Max(1, options.Width), Math.Max(1, options.Height), Bitmap.Config.Argb8888))));
        /// <summary>
        /// Does nothing in this stub, so a snapshot already posted still arrives; the SDK cancels
        /// the pending snapshot.
        /// </summary>
        public void Cancel() { }

        public interface ISnapshotReadyCallback : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnSnapshotReady(MapSnapshot snapshot);
        }

        public interface IErrorHandler : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnError(string error);
        }

        [Register("com/mapbox/mapboxsdk/snapshotter/MapSnapshotter$Options", DoNotGenerateAcw = true)]
        public class Options : Java.Lang.Object
        {
            public Options(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
            public LatLngBounds Region { get; private set; }
            public CameraPosition CameraPosition { get; private set; }
            public Maps.Style.Builder StyleBuilder { get; private set; }
            public Options WithRegion(LatLngBounds region) { Region = region; return this; }
            public Options WithCameraPosition(CameraPosition cameraPosition) { CameraPosition = cameraPosition; return this; }
            public Options WithStyleBuilder(Maps.Style.Builder builder) { StyleBuilder = builder; return this; }
            /// <summary>
            /// The argument is ignored here, since nothing is drawn.
            /// </summary>
            public Options WithLogo(bool showLogo) => this;
        }
    }
}
