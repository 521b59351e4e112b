// Stands in for the Skobbler map SDK's map (Skobbler.Ngx.Map): nothing is drawn; the map keeps its camera (centre, zoom, heading, 2D/3D), settings, annotations, custom POIs and polylines, and converts screen points to coordinates (Web Mercator, 256-pixel tiles).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Skobbler.Ngx.Positioner;

namespace Skobbler.Ngx.Map
{
    /// <summary>What the map tells its user: the surface made, and the taps and selections of a finger on it.</summary>
    public interface ISKMapSurfaceListener
    {
        void OnSurfaceCreated(SKMapViewHolder holder);
        void OnSingleTap(SKScreenPoint point);
        void OnLongPress(SKScreenPoint point);
        void OnAnnotationSelected(SKAnnotation annotation);
        void OnCustomPOISelected(SKMapCustomPOI poi);
    }

    public class SKScreenPoint
    {
        readonly float x, y;
        public SKScreenPoint(float x, float y) { this.x = x; this.y = y; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public class SKCoordinateRegion
    {
        public SKCoordinate Center { get; set; }
        public float ZoomLevel { get; set; }
    }

    public class SKBoundingBox
    {
        public SKBoundingBox(double topLeftLatitude, double topLeftLongitude, double bottomRightLatitude, double bottomRightLongitude)
        {
            TopLeft = new SKCoordinate(topLeftLongitude, topLeftLatitude);
            BottomRight = new SKCoordinate(bottomRightLongitude, bottomRightLatitude);
        }
        public SKCoordinate TopLeft { get; }
        public SKCoordinate BottomRight { get; }
    }

    public class SKAnimationSettings
    {
        public enum SKAnimationType { None, PopOut }
        public enum SKEasingType { Linear, EaseInExpo }
        public static SKAnimationSettings AnimationNone { get; } = new SKAnimationSettings(SKAnimationType.None, SKEasingType.Linear, 0);
        /// <summary>
        /// The type, easing and duration are dropped here, while Skobbler's settings keep them so
        /// an added annotation can be animated.
        /// </summary>
        public SKAnimationSettings(SKAnimationType type, SKEasingType easing, int duration) { }
    }

    public class SKAnnotationView
    {
        public View View { get; set; }
    }

    public class SKAnnotation
    {
        public SKAnnotation(int id) { UniqueID = id; }
        public int UniqueID { get; set; }
        public SKCoordinate Location { get; set; }
        public int MininumZoomLevel { get; set; }
        public int AnnotationType { get; set; }
        public SKAnnotationView AnnotationView { get; set; }
    }

    public class SKMapCustomPOI
    {
        public enum SKPoiType { SkPoiTypeLocalSearch }
        public int UniqueID { get; set; }
        public SKCoordinate Location { get; set; }
        public SKPoiType PoiType { get; set; }
        public SKCategories.SKPOICategory Category { get; set; }
    }

    public class SKMapPOI { }

    public class SKPOICluster
    {
        public bool IsCustomPOICluster { get; set; }
        public IList<Java.Lang.Integer> CustomPOIsList { get; } = new List<Java.Lang.Integer>();
        public Java.Lang.Class Class => Java.Lang.Class.FromType(GetType());
    }

    public class SKPolyline
    {
        public float[] Color { get; private set; }
        public float[] OutlineColor { get; private set; }
        public void SetColor(float[] color) => Color = color;
        public void SetOutlineColor(float[] color) => OutlineColor = color;
        public int LineSize { get; set; }
        public int OutlineSize { get; set; }
        public int Identifier { get; set; }
        public IList<SKCoordinate> Nodes { get; set; } = new List<SKCoordinate>();
    }

    public class SKMapViewStyle
    {
        public SKMapViewStyle(string resourcesPath, string styleFileName) { ResourcesPath = resourcesPath; StyleFileName = styleFileName; }
        public string ResourcesPath { get; }
        public string StyleFileName { get; }
    }

    public class SK3DCameraSettings
    {
        public float Center { get; set; }
        public float Tilt { get; set; }
        public float Distance { get; set; }
    }

    public class SKMapSettings
    {
        public enum SKMapFollowerMode { None, NoneWithHeading, Position, PositionPlusHeading }
        public enum SKMapDisplayMode { Mode2d, Mode3d }

        readonly SKMapSurfaceView map;
        SKMapFollowerMode followerMode;
        internal SKMapSettings(SKMapSurfaceView map) { this.map = map; }

        /// <summary>A following mode centres the map on the last GPS position at once and on each one after.</summary>
        public SKMapFollowerMode FollowerMode
        {
            get => followerMode;
            set { followerMode = value; map.Follow(SKPositionerManager.Instance.CurrentGPSPosition); }
        }
        public bool MapRotationEnabled { get; set; }
        public bool CompassShown { get; set; }
        public SKScreenPoint CompassPosition { get; set; }
        public SKMapDisplayMode MapDisplayMode { get; set; }
        public SK3DCameraSettings CameraSettings { get; set; }
        public SKMapViewStyle MapStyle { get; set; }
    }

    public class SKMapScaleView
    {
        public bool FadeOutEnabled { get; private set; } = true;
        public SKMaps.SKDistanceUnitType DistanceUnit { get; private set; }
        public void SetFadeOutEnabled(bool enabled) => FadeOutEnabled = enabled;
        public void SetDistanceUnit(SKMaps.SKDistanceUnitType unit) => DistanceUnit = unit;
    }

    public class SKCalloutView
    {
        public string Title { get; private set; }
        public string Description { get; private set; }
        public SKCoordinate Location { get; private set; }
        public void SetTitle(string title) => Title = title;
        public void SetDescription(string description) => Description = description;
        /// <summary>
        /// Only the location is stored and the animated flag is ignored. Nothing appears, unlike
        /// Skobbler's callout, which is shown on the map at that point.
        /// </summary>
        public void ShowAtLocation(SKCoordinate location, bool animated) => Location = location;
    }

    /// <summary>The map: a camera over a Web Mercator world of 256 * 2^zoom pixels, turned by its bearing, with what was added to it.</summary>
    [Register("com/skobbler/ngx/map/SKMapSurfaceView", DoNotGenerateAcw = true)]
    public class SKMapSurfaceView : View
    {
        readonly Dictionary<int, SKAnnotation> annotations = new Dictionary<int, SKAnnotation>();
        readonly Dictionary<int, SKMapCustomPOI> customPois = new Dictionary<int, SKMapCustomPOI>();
        readonly List<SKPolyline> polylines = new List<SKPolyline>();

        public SKMapSurfaceView(Context context) : base(context)
        {
            MapSettings = new SKMapSettings(this);
            SKPositionerManager.Instance.PositionReported += Follow;
        }

        public SKMapSettings MapSettings { get; }
        public SKCoordinate MapCenter { get; private set; } = new SKCoordinate(0, 0);
        public float ZoomLevel { get; private set; } = 2;
        public float MapBearing { get; private set; }
        public SKCoordinateRegion CurrentMapRegion => new SKCoordinateRegion { Center = MapCenter, ZoomLevel = ZoomLevel };
        public IEnumerable<SKAnnotation> Annotations => annotations.Values;
        public IEnumerable<SKMapCustomPOI> CustomPOIs => customPois.Values;
        public IReadOnlyList<SKPolyline> Polylines => polylines;

        internal void Follow(SKPosition position)
        {
            var mode = MapSettings.FollowerMode;
            if (position != null && (mode == SKMapSettings.SKMapFollowerMode.Position || mode == SKMapSettings.SKMapFollowerMode.PositionPlusHeading))
                MapCenter = position.Coordinate;
        }

        public void ReportNewHeading(double heading)
        {
            var mode = MapSettings.FollowerMode;
            if (mode == SKMapSettings.SKMapFollowerMode.PositionPlusHeading || mode == SKMapSettings.SKMapFollowerMode.NoneWithHeading)
                MapBearing = (float)heading;
        }

        /// <summary>
        /// The animated flag is ignored, so the heading changes at once.
        /// </summary>
        public void SetMapHeading(float heading, bool animated) => MapBearing = heading;
        public void SetZoom(float zoom) => ZoomLevel = zoom;
        public void CenterMapOnPosition(SKCoordinate center) => MapCenter = center;
        /// <summary>
        /// Moves at once and ignores the duration, unlike Skobbler, which pans smoothly over that
        /// many milliseconds.
        /// </summary>
        public void CenterMapOnPositionSmooth(SKCoordinate center, int durationMillis) => MapCenter = center;

        /// <summary>
        /// The animated flag is ignored, so centre and zoom change at once.
        /// </summary>
        public void ChangeMapVisibleRegion(SKCoordinateRegion region, bool animated)
        {
            MapCenter = region.Center;
            ZoomLevel = region.ZoomLevel;
        }

        /// <summary>Centres the box and takes the largest zoom at which it fits inside the paddings (the map unturned).</summary>
        public void FitBoundingBox(SKBoundingBox box, int horizontalPadding, int verticalPadding)
        {
            double x0 = X(box.TopLeft.Longitude, 256), y0 = Y(box.TopLeft.Latitude, 256), x1 = X(box.BottomRight.Longitude, 256), y1 = Y(box.BottomRight.Latitude, 256);
            MapCenter = ToCoordinate((x0 + x1) / 2, (y0 + y1) / 2, 256);
            var fit = Math.Min((Width - 2.0 * horizontalPadding) / Math.Max(Math.Abs(x1 - x0), 1e-9), (Height - 2.0 * verticalPadding) / Math.Max(Math.Abs(y1 - y0), 1e-9));
            ZoomLevel = (float)Math.Clamp(Math.Log2(fit), 0, 19);
        }

        public SKCoordinate PointToCoordinate(SKScreenPoint point)
        {
            double size = WorldSize, dx = point.GetX() - Width / 2.0, dy = point.GetY() - Height / 2.0, b = MapBearing * Math.PI / 180;
            return ToCoordinate(X(MapCenter.Longitude, size) + dx * Math.Cos(b) - dy * Math.Sin(b), Y(MapCenter.Latitude, size) + dx * Math.Sin(b) + dy * Math.Cos(b), size);
        }

        public SKScreenPoint CoordinateToPoint(SKCoordinate coordinate)
        {
            double size = WorldSize, wx = X(coordinate.Longitude, size) - X(MapCenter.Longitude, size), wy = Y(coordinate.Latitude, size) - Y(MapCenter.Latitude, size), b = MapBearing * Math.PI / 180;
            return new SKScreenPoint((float)(Width / 2.0 + wx * Math.Cos(b) + wy * Math.Sin(b)), (float)(Height / 2.0 - wx * Math.Sin(b) + wy * Math.Cos(b)));
        }

        /// <summary>
        /// The animation settings are ignored and nothing is drawn, whereas Skobbler draws the
        /// annotation on the map.
        /// </summary>
        public void AddAnnotation(SKAnnotation annotation, SKAnimationSettings animation) => annotations[annotation.UniqueID] = annotation;
        public void AddCustomPOI(SKMapCustomPOI poi) => customPois[poi.UniqueID] = poi;

        /// <summary>Deletes the annotation or custom POI with that id.</summary>
        public void DeleteAnnotation(int id)
        {
            annotations.Remove(id);
            customPois.Remove(id);
        }

        public void AddPolyline(SKPolyline polyline) => polylines.Add(polyline);
        public void ClearOverlay(int identifier) => polylines.RemoveAll(p => p.Identifier == identifier);

        double WorldSize => 256 * Math.Pow(2, ZoomLevel);
        static double X(double longitude, double size) => (longitude + 180) / 360 * size;
        static double Y(double latitude, double size)
        {
            var phi = Math.Clamp(latitude, -85.05112878, 85.05112878) * Math.PI / 180;
            return (1 - Math.Log(Math.Tan(phi) + 1 / Math.Cos(phi)) / Math.PI) / 2 * size;
        }
        static SKCoordinate ToCoordinate(double x, double y, double size) =>
            new SKCoordinate(x / size * 360 - 180, Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / size))) * 180 / Math.PI);
    }

    /// <summary>The view a layout holds: the map surface (sized as the screen until laid out), its scale and callout; after resume it tells its listener the surface is made.</summary>
    [Register("com/skobbler/ngx/map/SKMapViewHolder", DoNotGenerateAcw = true)]
    public class SKMapViewHolder : FrameLayout
    {
        ISKMapSurfaceListener listener;

        public SKMapViewHolder(Context context) : this(context, null) { }
        public SKMapViewHolder(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            MapSurfaceView = new SKMapSurfaceView(context);
            var screen = Resources.DisplayMetrics;
            MapSurfaceView.Layout(0, 0, screen.WidthPixels, screen.HeightPixels);
            AddView(MapSurfaceView);
        }

        public SKMapSurfaceView MapSurfaceView { get; }
        public ISKMapSurfaceListener MapSurfaceListener => listener;
        public bool ScaleViewEnabled { get; set; }
        public SKMapScaleView ScaleView { get; } = new SKMapScaleView();
        public SKCalloutView CalloutView { get; } = new SKCalloutView();

        public void SetMapSurfaceListener(ISKMapSurfaceListener listener) => this.listener = listener;
        /// <summary>
        /// The listener is called on a later pass of the UI thread even though no rendering surface
        /// exists. Skobbler reports creation only once its map surface is really made.
        /// </summary>
        public void OnResume() => Post(() => listener?.OnSurfaceCreated(this));

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (right > left && bottom > top)
                MapSurfaceView.Layout(0, 0, right - left, bottom - top);
        }
    }
}
