/*
 * Renders the shared MapboxView on Android on top of the Naxam Mapbox renderer, connecting native
 * map gestures, camera changes and style reloads to the view's commands and delegates. Once the
 * native map is ready, OnMapReady builds the map adapter and the overlay mirror, tunes the
 * gestures, installs the camera, callout and query delegates on the view, sets up the compass and
 * logo, and applies the initial camera. Touch, tap, pan and camera handlers then report back to
 * the view as CameraState values and command calls. A single popup source and layer on the style
 * carries the callout. The layer animators in use are kept in a field so UpdateMapStyle can stop
 * them before a style reload and HandleStyleLoaded can restart them, along with the overlay
 * mirror, once the new style is loaded.
 */
[assembly: Xamarin.Forms.ExportRenderer(typeof(DalleVik.Portable.Map.Mapbox.MapboxView), typeof(DalleVik.Droid.Map.Mapbox.DroidMapViewRenderer))]

namespace DalleVik.Droid.Map.Mapbox
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.Util;
    using Android.Views;
    using Com.Mapbox.Android.Gestures;
    using Com.Mapbox.Geojson;
    using Com.Mapbox.Mapboxsdk;
    using Com.Mapbox.Mapboxsdk.Camera;
    using Com.Mapbox.Mapboxsdk.Geometry;
    using Com.Mapbox.Mapboxsdk.Maps;
    using Com.Mapbox.Mapboxsdk.Maps.Widgets;
    using Com.Mapbox.Mapboxsdk.Snapshotter;
    using Com.Mapbox.Mapboxsdk.Style.Expressions;
    using Com.Mapbox.Mapboxsdk.Style.Layers;
    using Com.Mapbox.Mapboxsdk.Style.Sources;

    using Naxam.Controls.Forms;
    using Naxam.Controls.Mapbox.Platform.Droid;
    using Naxam.Mapbox;
    using Naxam.Mapbox.Forms;

    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Map.Animations;
    using DalleVik.Portable.Map.Mapbox;
    using DalleVik.Portable.Models;

    using Splat;

    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;

    using Color = Xamarin.Forms.Color;
    using LatLng = Com.Mapbox.Mapboxsdk.Geometry.LatLng;
    using LatLngBounds = Com.Mapbox.Mapboxsdk.Geometry.LatLngBounds;
    using Math = System.Math;
    using MbPointF = global::Android.Graphics.PointF;
    using Point = global::Android.Graphics.Point;

    /// <summary>
    /// Renderer for MapboxView. It does its setup in OnMapReady, forwards camera changes to the
    /// view in OnCameraDidChange, and implements IMapFunctions, including the snapshot method.
    /// </summary>
    public class DroidMapViewRenderer : MapViewRenderer, IOnMapReadyCallback, IEnableLogger, IMapFunctions, Com.Mapbox.Mapboxsdk.Maps.MapView.IOnCameraDidChangeListener
    {
        /// <summary>
        /// Density-independent offset added to the view's TopMargin before scaling. For example,
        /// TopMargin 10 at density 2 gives a compass top margin of (10 + 20) * 2 = 60 px.
        /// </summary>
        const double DefaultCompassTopMargin = 20;
        /// <summary>
        /// Added to the view's BottomMargin before scaling. For example, BottomMargin 0 at density
        /// 3 gives a logo bottom margin of 3 * 3 = 9 px.
        /// </summary>
        const double DefaultLogoBottomMargin = 3;

        /// <summary>
        /// Same object as the base renderer's map field. It is null until OnMapReady, so every
        /// handler that reads it relies on running after that call.
        /// </summary>
        MapboxMap nativeMap;
        /// <summary>
        /// The adapter and the overlay mirror below are created together in OnMapReady and share
        /// one ThreadInvocationHelper. Before that call they are null, which is why several callers
        /// use null checks or null-conditional calls on them.
        /// </summary>
        DroidMapbox mapAdapter;
        DroidOverlayCollectionMirror overlaySetHandler;
        /// <summary>
        /// Stored by ShowCallout and run by OnTap when the tapped feature carries a "popup"
        /// attribute. HideCallout does not clear it.
        /// </summary>
        private Action calloutTappedAction;
        /// <summary>
        /// Set by ShowCallout and cleared by HideCallout. Drag handlers read it so they hide the
        /// callout only when one is shown.
        /// </summary>
        private bool isCalloutShowing;

        /// <summary>
        /// Density-independent units, compared against the larger of the x and y offsets from the
        /// press point.
        /// </summary>
        private const float MovementThreshold = 5;

        /// <summary>
        /// Press position in dp. It is recorded on Down in OnInterceptTouchEvent and cleared on Up
        /// or Cancel. The Move branch reads it with .Value.
        /// </summary>
        private float? panStartX = null;
        private float? panStartY = null;

        public DroidMapViewRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Called with the native map once it exists. Everything that needs the native map is set
        /// up here, in an order later steps depend on.
        /// </summary>
        public void OnMapReady(MapboxMap p0)
        {
            // very important to set the native map to base's native map. Otherwise, it won't render ViewPoints and etc.
            this.map = p0;

            // UpdateMapStyle runs before the adapter and mirror are created. On a first call both
            // are still null, so its stop and disable steps are skipped and only the base style
            // load happens.
            this.nativeMap = p0;
            this.UpdateMapStyle();
            var handler = new ThreadInvocationHelper();
            this.mapAdapter = new DroidMapbox(this.nativeMap, handler);
            // The mirror starts with the view's Overlays. If Element is not a MapboxView, the
            // subject is null until an Overlays property change supplies one.
            this.overlaySetHandler = new DroidOverlayCollectionMirror(this.mapAdapter, handler)
            {
                Subject = (this.Element as MapboxView)?.Overlays
            };

            // Without an element the adapter and mirror still exist, but no gestures, events,
            // delegates, widgets or initial camera are set up.
            if (this.Element is null)
            {
                return;
            }

            // Gesture switches are copied from the element once here. Later changes to these
            // element properties are not reapplied in OnElementPropertyChanged.
            this.nativeMap.UiSettings.RotateGesturesEnabled = this.Element.RotateEnabled;
            this.nativeMap.UiSettings.TiltGesturesEnabled = this.Element.PitchEnabled;
            this.nativeMap.UiSettings.DoubleTapGesturesEnabled = this.Element.DoubleTapEnabled;
            this.nativeMap.UiSettings.QuickZoomGesturesEnabled = this.Element.QuickZoomEnabled;

            this.nativeMap.UiSettings.IncreaseScaleThresholdWhenRotating = false;

            // Multiplying by 4 means a rotation needs four times the default angle and a
            // two-finger shove (tilt) four times the default pixel travel before it starts, so
            // pinches rarely turn into rotation or tilt.
            this.nativeMap.GesturesManager.RotateGestureDetector.AngleThreshold *= 4;
            this.nativeMap.GesturesManager.ShoveGestureDetector.PixelDeltaThreshold *= 4;

            // disallow pitch, scaling and rotation at the same time
            this.nativeMap.GesturesManager.MutuallyExclusiveGestures.Add(
                new global::Android.Runtime.JavaSet<Java.Lang.Integer>
                    {
                        (Java.Lang.Integer)(Java.Lang.Object)AndroidGesturesManager.GestureTypeShove,
                        (Java.Lang.Integer)(Java.Lang.Object)AndroidGesturesManager.GestureTypeScale,
                        (Java.Lang.Integer)(Java.Lang.Object)AndroidGesturesManager.GestureTypeRotate
                    });

            // Delegates must be installed before SetInitialCamera, because it moves the camera
            // through the UpdateCameraAction that SetupFunctions assigns.
            this.AddMapEvents();
            this.AddAdditionalMapEvents();
            this.SetupFunctions();
            this.ConfigureMapWidgets();
            this.SetInitialCamera();
            // Signalled last, after the initial camera has been applied, with true as the
            // argument.
            this.Element.DidFinishRenderingCommand?.Execute(true);
        }

        /// <summary>
        /// Watches touches on their way to the map without claiming them. The result always comes
        /// from the base class, so this override never intercepts a gesture on its own.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Touch tracking runs only when the view says it has tappable features. Otherwise the
            // event goes straight to the base class.
            if (this.Element is MapboxView mapboxView &&
                mapboxView?.HasTappableFeatures == true)
            {
                // Publishes the camera read straight from the native map on every touch event.
                // Passing false makes the animation value 0. A null state, such as before a
                // visible region exists, is ignored.
                if (mapboxView.UpdateCameraWhenPanning &&
                    mapboxView != null)
                {
                    var state = GetCameraState(nativeMap, false);
                        
                    if (state != null)
                    {
                        mapboxView.CurrentCamera = state;
                    }
                }

                if (mapboxView.ReceiveMapTouchesMovedEvents)
                {
                    // Raw pixels are divided by density to get dp, because PositionAt expects dp
                    // and scales back to pixels. For example, 300 px at density 2 becomes 150 dp.
                    float x = ev.GetX() / this.Context.Resources.DisplayMetrics.Density;
                    float y = ev.GetY() / this.Context.Resources.DisplayMetrics.Density;
                    ILatLon coordinate = this.PositionAt(x, y);

                    // The feature under the finger is looked up on every event and may be null. It
                    // decides whether a press locks scrolling and is passed along with the move
                    // command.
                    MapFeature feature = this.overlaySetHandler.DetectFeature(coordinate, "userLocation");

                    if (ev.Action == MotionEventActions.Down)
                    {
                        this.panStartX = x;
                        this.panStartY = y;

                        if (feature != null)
                        {
                            // A press that starts on a feature turns off map scrolling. The drag
                            // is then reported through MapTouchesMovedCommand instead of panning
                            // the map. Scrolling is turned back on at Up or Cancel.
                            this.nativeMap.UiSettings.ScrollGesturesEnabled = false;
                        }
                    }

                    // Ending the gesture clears the press point and restores scrolling, so a drag
                    // that began on a feature does not leave the map unable to pan.
                    if (ev.Action == MotionEventActions.Up || ev.Action == MotionEventActions.Cancel)
                    {
                        this.panStartX = null;
                        this.panStartY = null;

                        if (!this.nativeMap.UiSettings.ScrollGesturesEnabled)
                        {
                            this.nativeMap.UiSettings.ScrollGesturesEnabled = true;
                        }
                    }

                    if (ev.Action == MotionEventActions.Move)
                    {
                        // Distance is the larger of the x and y offsets. For example, a press at
                        // (100, 100) moved to (103, 108) gives max(3, 8) = 8 dp, which passes the
                        // threshold of 5.
                        var movement = GetRoughDistance(this.panStartX.Value, this.panStartY.Value, x, y);

                        if (movement > MovementThreshold)
                        {
                            // The command gets the current coordinate and the feature under the
                            // current position, which can differ from the feature that was
                            // pressed.
                            var data = new Tuple<ILatLon, MapFeature>(coordinate, feature);
                            mapboxView.MapTouchesMovedCommand?.Execute(data);

                            // Any real drag past the threshold dismisses an open callout.
                            if (this.isCalloutShowing)
                            {
                                this.HideCallout();
                            }
                        }
                    }
                }
            }

            return base.OnInterceptTouchEvent(ev);
        }

        /// <summary>
        /// Renders the current map offscreen and returns it as PNG bytes. The returned task
        /// completes only when the snapshot callback sets the completion source.
        /// </summary>
        public async Task<byte[]> TakeSnapshotAsync(Naxam.Mapbox.LatLngBounds bounds = default)
        {
            var tcs = new TaskCompletionSource<byte[]>();
            var callback = new GetStyleSnapshotReadyCallback(tcs);

            // The snapshot uses a style rebuilt from the live style's JSON, so it shows the same
            // layers as the screen.
            var styleBuilder =
                new Com.Mapbox.Mapboxsdk.Maps.Style.Builder().FromJson(nativeMap.Style.Json);

            // Size is the control's measured size in pixels, and the region is the currently
            // visible bounds of the map.
            var options =
                new MapSnapshotter.Options(
                        Control.MeasuredWidth,
                        Control.MeasuredHeight)
                    .WithRegion(map.Projection.VisibleRegion.LatLngBounds)
                    .WithStyleBuilder(styleBuilder);

            // Start returns immediately. The callback later completes the source with the bytes,
            // an exception or a cancellation.
            new MapSnapshotter(Context, options).Start(callback);

            return await tcs.Task;
        }

        public CornerCoordinates GetCornerCoordinates()
        {
            return default;
        }

        /// <summary>
        /// Moves the StyleLoaded subscription from the old element to the new one. It also removes
        /// the LayerAnimators listener that SetupFunctions added to the old element.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Naxam.Controls.Forms.MapView> e)
        {
            base.OnElementChanged(e);

            // Unsubscribe from event handlers and cleanup any resources
            if (e.OldElement != null)
            {
                ((MapboxView)e.OldElement).StyleLoaded -= HandleStyleLoaded;
                // Unsubscribe from additional property change event handlers
                ((MapboxView)e.OldElement).PropertyChanged -= Element_LayerAnimatorsPropertyChanged;
            }

            if (e.NewElement != null)
            {
                ((MapboxView)e.NewElement).StyleLoaded += HandleStyleLoaded;
            }
        }

        /// <summary>
        /// Native map events are removed before base disposal. RemoveAdditionalMapEvents checks for
        /// a null map itself, so disposing before OnMapReady is handled.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.RemoveAdditionalMapEvents();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles changes this renderer applies itself. Only properties outside this chain, and
        /// outside the ignored camera and center set, reach the base renderer.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == MapboxView.OverlaysProperty.PropertyName)
            {
                // A null Overlays value is not passed on, so the mirror keeps its previous
                // collection. The change is also ignored before OnMapReady, when the mirror does
                // not exist.
                if (((MapboxView)Element).Overlays != null && this.overlaySetHandler != null)
                {
                    this.overlaySetHandler.Subject = (this.Element as MapboxView)?.Overlays;
                }
            }
            else if (e.PropertyName == MapboxView.TopMarginProperty.PropertyName)
            {
                // Uses the same formula as ConfigureMapWidgets, with the top margin scaled by
                // density and a 15 dp right margin. This branch uses nativeMap directly, so it
                // expects OnMapReady to have run.
                var density = Context.Resources.DisplayMetrics.Density;
                var mapboxView = (MapboxView)Element;
                this.nativeMap.UiSettings.SetCompassMargins(0, (int)((mapboxView.TopMargin + DefaultCompassTopMargin) * density), (int)(15 * density), 0);
            }
            else if (e.PropertyName == MapboxView.BottomMarginProperty.PropertyName)
            {
                var density = Context.Resources.DisplayMetrics.Density;
                var mapboxView = (MapboxView)Element;
                // The left margin of 3 is in raw pixels. Only the bottom margin is scaled by
                // density.
                this.nativeMap.UiSettings.SetLogoMargins(3, 0, 0, (int)((mapboxView.BottomMargin + DefaultLogoBottomMargin) * density));
            }
            else if (e.PropertyName == MapboxView.IsCompassVisibleProperty.PropertyName)
            {
                var mapboxView = (MapboxView)Element;
                nativeMap.UiSettings.CompassEnabled = mapboxView.IsCompassVisible;
            }
            else if (e.PropertyName == MapboxView.LayerAnimatorsProperty.PropertyName)
            {
                // A non-MapboxView element passes null, which stops the current animators and
                // clears the tracked collection.
                if (Element is MapboxView mapboxElement)
                {
                    OnLayerAnimatorsChanged(mapboxElement.LayerAnimators);
                }
                else
                {
                    OnLayerAnimatorsChanged(null);
                }
            }
            else if (e.PropertyName != Naxam.Controls.Forms.MapView.CenterProperty.PropertyName)
            {
                // Center changes (excluded by the enclosing condition) and these three camera
                // properties are never forwarded to the base renderer. Camera moves reach the
                // native map only through UpdateCameraAction.
                if (e.PropertyName == MapboxView.KeyTargetCameraProperty.PropertyName
                    || e.PropertyName == MapboxView.FineTargetCameraProperty.PropertyName
                    || e.PropertyName == MapboxView.CurrentCameraProperty.PropertyName)
                {

                }
                else
                {
                    base.OnElementPropertyChanged(sender, e);
                }
            }
        }

        /// <summary>
        /// Runs before every style load. It stops the tracked animators, marks the adapter's style
        /// as not ready and disables the mirror. HandleStyleLoaded reverses these steps once the
        /// new style has loaded.
        /// </summary>
        protected override void UpdateMapStyle()
        {
            if (mapAdapter != null)
            {
                mapAdapter.StopLayerAnimators(existingLayerAnimators?.ToArray());
                mapAdapter.StyleReady = false;
            }

            if (overlaySetHandler != null)
            {
                overlaySetHandler.Enabled = false;
            }

            base.UpdateMapStyle();
        }

        // These constructors are added to make the renderer work
        // with Android 4.2.2 (API Level 17), without further modifications
        // Allows the renderer to be nested within Xamarin Layouts and layouts from the Android Support Library.
        private DroidMapViewRenderer(IntPtr ptr, global::Android.Runtime.JniHandleOwnership ownership) : base(global::Android.App.Application.Context)
        {
        }

        /// <summary>
        /// Converts a point in dp to a map coordinate. Dip values are scaled to device pixels with
        /// ApplyDimension before projecting. If the projection throws, the error is logged and the
        /// default-constructed LatLng's values are returned instead of an exception.
        /// </summary>
        private DalleVik.Portable.Models.ILatLon PositionAt(float x, float y)
        {
            var result = new LatLng();

            try
            {
                var metrics = Context.Resources.DisplayMetrics;
                var deviceX = TypedValue.ApplyDimension(ComplexUnitType.Dip, x, metrics);
                var deviceY = TypedValue.ApplyDimension(ComplexUnitType.Dip, y, metrics);
                result = this.nativeMap.Projection.FromScreenLocation(new MbPointF(deviceX, deviceY));
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Error getting location");
            }

            return new Position(result.Latitude, result.Longitude, result.Altitude);
        }

        /// <summary>
        /// Gives the view its delegates into native map behaviour and starts tracking its layer
        /// animators. Nothing is set up when Element is not a MapboxView.
        /// </summary>
        private void SetupFunctions()
        {
            if (this.Element is MapboxView mapboxView)
            {
                // Applies only what differs from the view's current camera. When visible bounds
                // changed, they take precedence over center, zoom, bearing and tilt.
                mapboxView.UpdateCameraAction = (newCamera, completionHandler) =>
                {
                    var oldCamera = mapboxView.CurrentCamera;
                    // The difference comes from the camera types' subtraction operator. Its
                    // Updated flags decide which builder fields are set below.
                    var diff = newCamera - oldCamera;

                    if (diff.VisibleBoundsUpdated)
                    {
                        if (diff.VisibleBounds.IsValid)
                        {
                            // Bearing and tilt are reset to 0 first, so the bounds that follow are
                            // fitted on a north-up, flat map. This path does not use the
                            // completion handler.
                            this.nativeMap.MoveCamera(CameraUpdateFactory.NewCameraPosition(
                                new CameraPosition.Builder()
                                    .Bearing(0)
                                    .Tilt(0)
                                    .Build()));

                            // The bounds are built from the top-right and bottom-left corners and
                            // fitted with 50 px of padding on each side.
                            var update = CameraUpdateFactory.NewLatLngBounds(
                                new LatLngBounds.Builder()
                                    .Include(diff.VisibleBounds.TopRight.ToLatLng())
                                    .Include(diff.VisibleBounds.BottomLeft.ToLatLng())
                                    .Build(),
                                50);

                            this.nativeMap.MoveCamera(update);
                        }
                    }
                    else if (diff.AnyUpdated)
                    {
                        var builder = new CameraPosition.Builder();

                        if (diff.CenterUpdated)
                        {
                            // An updated but invalid center is skipped. The other updated fields
                            // are still applied.
                            if (diff.Center.IsValid())
                            {
                                builder = builder.Target(diff.Center.ToLatLng());
                            }
                        }

                        if (diff.ZoomUpdated)
                        {
                            builder = builder.Zoom(diff.Zoom);
                        }

                        if (diff.BearingUpdated)
                        {
                            builder = builder.Bearing(diff.Bearing);
                        }

                        if (diff.TiltUpdated)
                        {
                            builder = builder.Tilt(diff.Tilt);
                        }

                        var cameraUpdate = CameraUpdateFactory.NewCameraPosition(builder.Build());
                        // The same handler is used for finish and cancel, so the caller hears back
                        // either way. A null handler means no callback.
                        var callback = completionHandler != null ? new CancelableCallback { FinishHandler = completionHandler, CancelHandler = completionHandler } : null;

                        // AnimationTime is passed as the animation duration in milliseconds.
                        // Otherwise the camera jumps at once.
                        if (diff.IsAnimating)
                        {
                            this.nativeMap.AnimateCamera(cameraUpdate, diff.AnimationTime, callback);
                        }
                        else
                        {
                            this.nativeMap.MoveCamera(cameraUpdate, callback);
                        }

                    }
                };

                // The view supplies dp coordinates, which PositionAt expects.
                mapboxView.GetLatLonFunc = (x, y) => this.PositionAt((float)x, (float)y);
                mapboxView.ShowCalloutFunc = this.ShowCallout;
                mapboxView.HideCalloutFunc = () => this.HideCallout();

                mapboxView.GetTrackedRideFeaturesInRectFunc = () => this.GetTrackedRideFeatureIDsInRect();
                mapboxView.AreControlPointFeaturesInRectFunc = (coordinate) => this.AreControlPointFeaturesInRect(coordinate);
                mapboxView.GetTrailSystemByCoordinateFunc = (coordinate) => this.GetTrailSystemByCoordinate(coordinate);

                // Applies the animators already on the view, then listens for the view replacing
                // the collection. OnElementChanged removes this listener for an old element.
                OnLayerAnimatorsChanged(mapboxView.LayerAnimators);
                mapboxView.PropertyChanged += Element_LayerAnimatorsPropertyChanged;
            }
        }
        
        /// <summary>
        /// Reacts only to LayerAnimators changes. It passes null when the sender is not a
        /// MapboxView.
        /// </summary>
        private void Element_LayerAnimatorsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MapboxView mapboxView = sender as MapboxView;
            if (e.PropertyName == nameof(MapboxView.LayerAnimators))
            {
                OnLayerAnimatorsChanged(mapboxView?.LayerAnimators);
            }
        }
        
        /// <summary>
        /// Shows one callout at a location, reusing a single popup source and layer on the style.
        /// The icon is a generated image whose name comes from the title with every character
        /// outside a-z, A-Z and 0-9 removed. For example, "Trail #5" gives the name
        /// "popupTrail5Image".
        /// </summary>
        private void ShowCallout(ILatLon location, string title, string subtitle, Action onTapped)
        {
            var regex = new Regex("[^a-zA-Z0-9]");
            var newTitle = regex.Replace(title, string.Empty);
            var emptySourceId = "popupSource";
            // The source and layer are only created when this style has no "popupSource"
            // yet. After that, each call adds the title's image if needed and replaces the single feature.
            var geoJsonSource = map.Style.GetSource(emptySourceId) as GeoJsonSource;
            var imageName = $"popup{newTitle}Image";

            // The source already exists in this style, so only the missing image is added and the
            // existing layer is pointed at it.
            if (geoJsonSource != null)
            {
                try
                {
                    if (map.Style.GetImage(imageName) == null)
                    {
                        map.Style.AddImage(imageName, new MapCalloutImageGeneratorService().GetImagePopup(newTitle));
                    }

                    (map.Style.GetLayer("popupLayer") as SymbolLayer)?.SetProperties(PropertyFactory.IconImage(imageName));
                }
                catch { }
            }
            else
            {
                try
                {
                    // Add popup image to map style if not added
                    if (map.Style.GetImage(imageName) == null)
                    {
                        var mapCalloutImageGeneratorService = new MapCalloutImageGeneratorService();
                        var bitmap = mapCalloutImageGeneratorService.GetImagePopup(newTitle);
                        map.Style.AddImage(imageName, bitmap);
                    }
	                
                    // The source starts empty and its feature is set below. Its layer anchors the
                    // icon's bottom-left corner at the point, shifted by -20 and -2, and allows
                    // overlap and ignores placement so collisions never hide the callout.
                    geoJsonSource = new GeoJsonSource(emptySourceId, FeatureCollection.FromFeatures(new Feature[0]));
                    map.Style.AddSource(geoJsonSource);

                    var layer = new SymbolLayer("popupLayer", geoJsonSource.Id);
                    layer.SetProperties(
                        PropertyFactory.IconImage(imageName),
                        PropertyFactory.IconAnchor("bottom-left"),
                        PropertyFactory.IconOffset(Expression.Literal(new[] { (Java.Lang.Float)(Java.Lang.Object)(-20f), (Java.Lang.Float)(Java.Lang.Object)(-2f) })),
                        PropertyFactory.IconIgnorePlacement((Java.Lang.Boolean)(Java.Lang.Object)true),
                        PropertyFactory.IconAllowOverlap((Java.Lang.Boolean)(Java.Lang.Object)true));
                    map.Style.AddLayer(layer);
                }
                catch { }
            }
            
            // If the source could not be created, no callout is shown and the callout state stays
            // as it was.
            if (geoJsonSource == null)
            {
                return;
            }

            // GeoJSON points take longitude first, so the arguments are swapped relative to the
            // location.
            var feature =
                Feature.FromGeometry(
                    Com.Mapbox.Geojson.Point.FromLngLat(location.Longitude, location.Latitude));
            // The "popup" property keeps the unsanitized title. OnTap uses this key to tell a tap
            // on the callout from other features.
            feature.AddStringProperty("popup", title);
            var geoJson = FeatureCollection.FromFeature(feature);
            // Replacing the whole collection means at most one callout feature exists at a time.
            geoJsonSource.SetGeoJson(geoJson);

            this.isCalloutShowing = true;
            this.calloutTappedAction = onTapped;

            return;
        }

        /// <summary>
        /// Hides the callout by emptying the popup source. The layer and generated images stay in
        /// the style for reuse. If the style or source does not exist, the callout state is left
        /// unchanged.
        /// </summary>
        private void HideCallout()
        {
            var emptySourceId = "popupSource";
            var geoJsonSource = this.map?.Style?.GetSource(emptySourceId) as GeoJsonSource;

            if (geoJsonSource == null)
            {
                return;
            }

            var collection = FeatureCollection.FromFeatures(new Feature[0]);
            geoJsonSource.SetGeoJson(collection);

            this.isCalloutShowing = false;
        }

        /// <summary>
        /// Searches the whole view in device pixels, with the origin at 0,0 and the element's size
        /// times density. For example, 360 x 640 dp at density 3 gives 1080 x 1920 px. Before
        /// OnMapReady an empty list is returned.
        /// </summary>
        private IEnumerable<string> GetTrackedRideFeatureIDsInRect()
        {
            var scale = base.Context.Resources.DisplayMetrics.Density;
            double screenX = 0;
            double screenY = 0;
            double screenWidth = this.Element.Bounds.Width;
            double screenHeight = this.Element.Bounds.Height;

            screenWidth *= (double)scale;
            screenHeight *= (double)scale;

            if (this.overlaySetHandler != null)
            {
                return this.overlaySetHandler.DetectTrackedRideFeaturesInRect(screenX, screenY, screenWidth, screenHeight);
            }

            return new List<string>();
        }

        private bool AreControlPointFeaturesInRect(ILatLon position)
        {
            return this.overlaySetHandler.DetectControlPointFeaturesInRect(position, 44);
        }

        /// <summary>
        /// The collection last passed to OnLayerAnimatorsChanged, held by reference, so later edits
        /// to that collection show up here. UpdateMapStyle and HandleStyleLoaded stop and restart
        /// what it holds.
        /// </summary>
        private IEnumerable<ILayerAnimator> existingLayerAnimators;

        /// <summary>
        /// Keeps running animators in step with edits to the tracked collection. Removed items are
        /// stopped and added items are started; a Replace does both. Move changes nothing.
        /// </summary>
        private void LayerAnimators_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ILayerAnimator[] newLayerAnimators = e.NewItems?.OfType<ILayerAnimator>()?.ToArray();
            ILayerAnimator[] oldLayerAnimators = e.OldItems?.OfType<ILayerAnimator>()?.ToArray();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Remove:
                    if (oldLayerAnimators != null && oldLayerAnimators.Any()) {
                        mapAdapter?.StopLayerAnimators(oldLayerAnimators);
                    }
                    if (newLayerAnimators != null && newLayerAnimators.Any()) {
                        mapAdapter?.StartLayerAnimators(newLayerAnimators);
                    }
                    break;
                // On Reset the tracked collection is the same object that was changed, so whatever
                // it now holds is started again after any listed old items are stopped.
                case NotifyCollectionChangedAction.Reset:
                    if (oldLayerAnimators != null && oldLayerAnimators.Any()) {
                        mapAdapter?.StopLayerAnimators(oldLayerAnimators);
                    }
                    if (existingLayerAnimators?.Any() == true) {
                        mapAdapter?.StartLayerAnimators(existingLayerAnimators?.ToArray());
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }

        /// <summary>
        /// Swaps the tracked collection. It stops the old animators and stops listening to the old
        /// collection, then starts the new ones and listens if the new collection raises change
        /// events. Null on either side skips that half.
        /// </summary>
        private void OnLayerAnimatorsChanged(IEnumerable<ILayerAnimator> newLayerAnimators)
        {
            // Stop the old layer animators
            if (existingLayerAnimators != null)
            {
                // Land handler to stop the animators for old layers
                if (existingLayerAnimators.Any()) {
                    mapAdapter?.StopLayerAnimators(existingLayerAnimators?.ToArray());
                }
                // Unsubscribe from list property property changes to add/remove layer animators
                if (existingLayerAnimators is INotifyCollectionChanged existingNotifyingCollection) {
                    existingNotifyingCollection.CollectionChanged -= LayerAnimators_CollectionChanged;
                }
            }
            
            // Start the new layer animators
            if (newLayerAnimators != null)
            {
                // Land handler to start the animators for the new layers
                if (newLayerAnimators.Any()) {
                    mapAdapter?.StartLayerAnimators(newLayerAnimators?.ToArray());
                }
                // Subscribe to list property property changes to add/remove layer animators
                if (newLayerAnimators is INotifyCollectionChanged newNotifyingCollection) {
                    newNotifyingCollection.CollectionChanged += LayerAnimators_CollectionChanged;
                }
            }
            // Update the container of the current layer animators
            existingLayerAnimators = newLayerAnimators;
        }

        /// <summary>
        /// Returns what the mirror finds at the coordinate. It relies on the mirror existing, so it
        /// is meant to be called only after OnMapReady.
        /// </summary>
        private MapFeature GetTrailSystemByCoordinate(ILatLon coordinate) => this.overlaySetHandler.DetectVisibleTrailSystemFeatures(coordinate);

        /// <summary>
        /// Hooks the compass tap and sets compass and logo appearance and margins from the view.
        /// The compass hook uses only the first CompassView found among the map view's children.
        /// </summary>
        private void ConfigureMapWidgets()
        {
            UiSettings uiSettings = this.nativeMap.UiSettings;
            MapboxView mapboxView = (MapboxView)Element;

            var childCount = this.fragment.MapView.ChildCount;
            for (var i = 0; i < childCount; i++)
            {
                if (this.fragment.MapView.GetChildAt(i) is CompassView compassView)
                {
                    // The listener runs CompassTappedCommand when a touch on the compass ends.
                    compassView.SetOnTouchListener(new OnTouchListenerDoNotConsume(() =>
                    {
                        mapboxView.CompassTappedCommand?.Execute(null);
                    }));
                    break;
                }
            }

            // The compass uses the IconCompass drawable and stays visible even when facing north,
            // as long as the view enables it.
            uiSettings.CompassImage = ResourceManager.GetDrawable(Context, "IconCompass");
            uiSettings.SetCompassFadeFacingNorth(false);
            uiSettings.CompassEnabled = mapboxView.IsCompassVisible;
            var density = Context.Resources.DisplayMetrics.Density;
            uiSettings.SetCompassMargins(0, (int)((mapboxView.TopMargin + DefaultCompassTopMargin) * density), (int)(15 * density), 0);

            // Attribution is turned off and the logo is shown with the same margin formula used in
            // OnElementPropertyChanged.
            uiSettings.AttributionEnabled = false;
            uiSettings.SetLogoMargins(3, 0, 0, (int)((mapboxView.BottomMargin + DefaultLogoBottomMargin) * density));
            uiSettings.LogoEnabled = true;
        }

        /// <summary>
        /// Combines the key camera with the fine camera and applies the result through
        /// UpdateCameraAction with no completion handler.
        /// </summary>
        private void SetInitialCamera()
        {
            MapboxView mapboxView = this.Element as MapboxView;

            // Without a key camera the start is an empty update, so a fine camera alone can still
            // set the initial view.
            CameraUpdate initCam = mapboxView?.KeyTargetCamera ?? new CameraUpdate();
            
            if (mapboxView?.FineTargetCamera?.AnyUpdated == true)
            {
                initCam += mapboxView?.FineTargetCamera;
            }

            // An update with nothing set is skipped, which leaves the style's default camera in
            // place.
            if (initCam.AnyUpdated)
            {
                mapboxView?.UpdateCameraAction?.Invoke(initCam, null);
                this.Log().Info($"Using KeyTargetCamera+FineTargetCamera: {initCam}");
            }
        }

        /// <summary>
        /// Returns null if any part of the projection or camera is missing. Bounds are passed as
        /// north-east latitude, south-west latitude, south-west longitude and north-east longitude,
        /// in that order. The last argument is 33 while animating and 0 otherwise.
        /// </summary>
        private static CameraState GetCameraState(MapboxMap mapView, bool animating)
        {
            if (mapView == null
                || mapView.Projection == null
                || mapView.Projection.VisibleRegion == null
                || mapView.Projection.VisibleRegion.LatLngBounds == null
                || mapView.CameraPosition == null
                || mapView.CameraPosition.Target == null)
            {
                return null;
            }

            var bounds = mapView.Projection.VisibleRegion.LatLngBounds;
            var center = mapView.CameraPosition.Target;
            return new CameraState(
                (float)mapView.CameraPosition.Zoom,
                new Position(center.Latitude, center.Longitude),
                (float)mapView.CameraPosition.Bearing,
                (float)mapView.CameraPosition.Tilt,
                new Bounds(bounds.NorthEast.Latitude, bounds.SouthWest.Latitude, bounds.SouthWest.Longitude, bounds.NorthEast.Longitude),
                animating ? 33 : 0);
        }

        /// <summary>
        /// The region command gets the native flag unchanged. UpdateCurrentCamera uses the same
        /// flag to decide whether to throttle.
        /// </summary>
        public void OnCameraDidChange(bool p0)
        {
            this.Element?.RegionDidChangeCommand?.Execute(p0);
            this.UpdateCurrentCamera(p0);
        }

        /// <summary>
        /// In dp, compared with the pan distance divided by density in OnUserPan.
        /// </summary>
        private const int PanThreshold = 150;
        private const int MinPanThreshold = 5;
        /// <summary>
        /// Set in raw pixels when a move begins and cleared when it ends. OnUserPan does nothing
        /// while it is null.
        /// </summary>
        private Point panStartPosition;
        /// <summary>
        /// Set once a pan passes PanThreshold so MapPannedCommand fires once per gesture. Reset in
        /// OnUserPanEnd.
        /// </summary>
        private bool panStarted;

        /// <summary>
        /// Values from the last published camera, stored as floats. UpdateCurrentCamera compares
        /// against them to skip unchanged updates while animating.
        /// </summary>
        private float lastW;
        private float lastH;
        private float lastZoom;
        private float lastLat;
        private float lastLon;
        private float lastBearing;
        private float lastTilt;
        private DateTime lastDrawUtc;

        /// <summary>
        /// Subscribes the native map events handled below. It runs once from OnMapReady, and
        /// Dispose removes the same set through RemoveAdditionalMapEvents.
        /// </summary>
        private void AddAdditionalMapEvents()
        {
            this.nativeMap.MapClick += this.OnTap;
            this.nativeMap.MapLongClick += this.OnLongTap;
            this.nativeMap.RotateBegin += this.OnUserRotate;
            this.nativeMap.Move += this.OnUserPan;
            this.nativeMap.MoveBegin += this.OnUserPanBegin;
            this.nativeMap.MoveEnd += this.OnUserPanEnd;
            this.nativeMap.CameraIdle += this.OnCameraIdle;
        }

        private void RemoveAdditionalMapEvents()
        {
            if (this.nativeMap != null)
            {
                this.nativeMap.MapClick -= this.OnTap;
                this.nativeMap.MapLongClick -= this.OnLongTap;
                this.nativeMap.RotateBegin -= this.OnUserRotate;
                this.nativeMap.Move -= this.OnUserPan;
                this.nativeMap.MoveBegin -= this.OnUserPanBegin;
                this.nativeMap.MoveEnd -= this.OnUserPanEnd;
                this.nativeMap.CameraIdle -= this.OnCameraIdle;
            }
        }

        /// <summary>
        /// Reports the pressed coordinate to the view, then dismisses any callout.
        /// </summary>
        private void OnLongTap(object sender, MapboxMap.MapLongClickEventArgs args)
        {
            Position coordinate = new Position(args.P0.Latitude, args.P0.Longitude);
            (this.Element as MapboxView)?.MapLongTappedCommand?.Execute(coordinate);
                
            this.HideCallout();
        }

        private void OnUserRotate(object sender, MapboxMap.RotateBeginEventArgs e)
        {
            (this.Element as MapboxView)?.MapRotatedCommand?.Execute(this);
        }

        /// <summary>
        /// Fires MapPannedCommand once per gesture after the finger travels far enough. The pixel
        /// distance is divided by density first. At density 2, 320 px is 160 dp, which is past the
        /// threshold of 150. Any callout is hidden after 5 dp.
        /// </summary>
        private void OnUserPan(object sender, MapboxMap.MoveEventArgs e)
        {
            MoveGestureDetector gestureDetector = e.P0;

            if (this.panStarted || gestureDetector == null || this.panStartPosition == null)
            {
                return;
            }

            var newX = gestureDetector.CurrentEvent.GetX();
            var newY = gestureDetector.CurrentEvent.GetY();
            var directDistance = GetRoughDistance(
                                           this.panStartPosition,
                                           new Point((int)newX, (int)newY));

            var scale = base.Context.Resources.DisplayMetrics.Density;

            if (this.isCalloutShowing && directDistance / scale > 5)
            {
                this.HideCallout();
            }

            if (directDistance / scale > PanThreshold)
            {
                this.panStarted = true;
                (this.Element as MapboxView)?.MapPannedCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Records the starting pixel position of a move gesture. If the detector or its event is
        /// missing, the previous value is kept.
        /// </summary>
        private void OnUserPanBegin(object sender, MapboxMap.MoveBeginEventArgs e)
        {
            var detector = e.P0 as MoveGestureDetector;
            var moveEvent = detector?.CurrentEvent;
            if (moveEvent != null)
            {
                this.panStartPosition = new Point((int)moveEvent.GetX(), (int)moveEvent.GetY());
            }
        }

        /// <summary>
        /// Clears the pan state so the next gesture can fire MapPannedCommand again.
        /// </summary>
        private void OnUserPanEnd(object sender, MapboxMap.MoveEndEventArgs e)
        {
            this.panStartPosition = null;
            this.panStarted = false;
        }

        /// <summary>
        /// Reactivates overlays and animators after a style finishes loading. The adapter's style
        /// is marked ready only when the view has overlays.
        /// </summary>
        private void HandleStyleLoaded(object sender, MapStyle s)
        {
            if (((MapboxView)Element).Overlays != null)
            {
                this.mapAdapter.StyleReady = true;
            }

            // Forms has a bug (https://bugzilla.xamarin.com/show_bug.cgi?id=37120), when a View.SetX or Y is not run on the UI thread,
            // When the layout property of a visual element is updated by SetX, SetY then the child/children are not redrawn
            // Causing a native crash saying the values you are trying to update are not on the UI thread. We should report that to xamarin.
            // Temporary workaround.
            Action stdlistenerStyleLoadedMethod = () =>
            {
                // Re-enabling the mirror can throw. The error is logged instead of stopping the
                // animator restart below.
                if (this.overlaySetHandler != null)
                {
                    try
                    {
                        this.overlaySetHandler.Enabled = true;
                    }
                    catch (Exception ex)
                    {
                        ExternalLogger.LogExternal(new Exception($"Exception in overlaySetHandler.Enabled = true", ex));
                    }
                }

                // Ensure layer animators are running
                mapAdapter?.RestartLayerAnimators(existingLayerAnimators?.ToArray());
            };

            // The work runs immediately on the main thread, or is posted to it from elsewhere.
            if (Xamarin.Essentials.MainThread.IsMainThread)
            {
                stdlistenerStyleLoadedMethod();
            }
            else
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(stdlistenerStyleLoadedMethod);
            }
        }

        /// <summary>
        /// Looks up a feature at the tapped coordinate only when the view has tappable features,
        /// then chooses between the callout action and MapTappedCommand.
        /// </summary>
        private void OnTap(object sender, MapboxMap.MapClickEventArgs e)
        {
            Position position = new Position(e.P0.Latitude, e.P0.Longitude);

            MapFeature feature = null;
            if (((MapboxView)this.Element).HasTappableFeatures)
            {
                feature = this.overlaySetHandler.DetectFeature(position, "");
            }

            // The callout is hidden before the choice. A tap on the callout therefore closes it
            // and then runs its action.
            this.HideCallout();

            // A feature with a "popup" attribute is the callout itself. Its action replaces the
            // tap command rather than adding to it.
            if (feature != null &&
                feature.StringAttributes.ContainsKey("popup") &&
                this.calloutTappedAction != null)
            {
                this.calloutTappedAction();
                return;
            }
            
            ((MapboxView)this.Element)?.MapTappedCommand?.Execute(
                new Tuple<ILatLon, MapFeature>(position, feature));
        }

        /// <summary>
        /// A camera that has come to rest is always published, because false skips the throttle.
        /// </summary>
        private void OnCameraIdle(object sender, EventArgs e)
        {
            this.UpdateCurrentCamera(false);
        }

        /// <summary>
        /// Publishes the native camera to the view, with bounds taken from the four screen corners.
        /// Non-animating calls always publish. Animating calls publish only when something changed
        /// and more than 500 ms have passed since the last publish. For example, two animating
        /// calls 200 ms apart publish at most once.
        /// </summary>
        private void UpdateCurrentCamera(bool animating)
        {
            try
            {
                if (map == null || Element == null)
                {
                    return;
                }

                var width = (float)Element.Width;
                var height = (float)Element.Height;

                var somethingChanged =
                    width != this.lastW ||
                    height != this.lastH ||
                    (float)this.map.CameraPosition.Zoom != this.lastZoom ||
                    (float)this.map.CameraPosition.Target.Latitude != this.lastLat ||
                    (float)this.map.CameraPosition.Target.Longitude != this.lastLon ||
                    (float)this.map.CameraPosition.Bearing != this.lastBearing ||
                    (float)this.map.CameraPosition.Tilt != this.lastTilt;

                if (!animating || somethingChanged && (DateTime.UtcNow - this.lastDrawUtc).TotalMilliseconds > 500)
                {
                    this.lastDrawUtc = DateTime.UtcNow;

                    this.lastW = width;
                    this.lastH = height;
                    this.lastZoom = (float)this.map.CameraPosition.Zoom;
                    this.lastLat = (float)this.map.CameraPosition.Target.Latitude;
                    this.lastLon = (float)this.map.CameraPosition.Target.Longitude;
                    this.lastBearing = (float)this.map.CameraPosition.Bearing;
                    this.lastTilt = (float)this.map.CameraPosition.Tilt;

                    // The corners are in dp because Element.Width and Height are layout units, and
                    // PositionAt converts dp. Using all four corners lets the bounds cover a
                    // rotated or tilted view.
                    var cameraPosition = this.PositionAt(0, 0);
                    var cameraPosition1 = this.PositionAt(0, height);
                    var cameraPosition2 = this.PositionAt(width, 0);
                    var cameraPosition3 = this.PositionAt(width, height);

                    ((MapboxView)this.Element).CurrentCamera = new CameraState(
                        (float)this.map.CameraPosition.Zoom,
                        new Position(this.map.CameraPosition.Target.Latitude, this.map.CameraPosition.Target.Longitude),
                        (float)this.map.CameraPosition.Bearing,
                        (float)this.map.CameraPosition.Tilt,
                        new Bounds(new[] { cameraPosition, cameraPosition1, cameraPosition2, cameraPosition3 }),
                        animating ? 33 : 0);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged instead of thrown, so a camera event cannot crash the
                // renderer.
                ExternalLogger.LogExternal(new Exception($"Exception in UpdateCurrentCamera", ex));
            }
        }

        /// <summary>
        /// Compares two pixel points using the float overload below.
        /// </summary>
        private static double GetRoughDistance(Point first, Point second)
        {
            return GetRoughDistance(
                first.X, first.Y,
                second.X, second.Y);
        }

        /// <summary>
        /// Returns the larger axis offset instead of the straight-line distance. For example, (0,0)
        /// to (3,4) gives 4, not 5.
        /// </summary>
        private static float GetRoughDistance(float firstX, float firstY, float secondX, float secondY)
        {
            return Math.Max(
                Math.Abs(firstX - secondX),
                Math.Abs(firstY - secondY));
        }

        /// <summary>
        /// Runs an action when a touch ends on the view it is attached to. OnTouch returns true for
        /// every event.
        /// </summary>
        private class OnTouchListenerDoNotConsume : Java.Lang.Object, global::Android.Views.View.IOnTouchListener
        {
            private Action action;
            public OnTouchListenerDoNotConsume(Action action) => this.action = action;

            public bool OnTouch(global::Android.Views.View v, MotionEvent e)
            {
                if (e.Action == MotionEventActions.Up)
                {
                    this.action();
                }

                return true;
            }
        }

        /// <summary>
        /// Completes the snapshot task exactly once, with PNG bytes, an exception or a
        /// cancellation, then disposes the snapshot and itself.
        /// </summary>
        private class GetStyleSnapshotReadyCallback : Java.Lang.Object, MapSnapshotter.ISnapshotReadyCallback
        {
            private readonly TaskCompletionSource<byte[]> tcs;

            public GetStyleSnapshotReadyCallback(TaskCompletionSource<byte[]> tcs) => this.tcs = tcs;

            public void OnSnapshotReady(MapSnapshot p0)
            {
                var success = false;

                // If compressing throws, the exception completes the task first, so the later
                // TrySetCanceled in finally has no effect. Cancellation applies only when no
                // result or exception was set.
                try
                {
                    using var stream = new MemoryStream();
                    // PNG is lossless, so quality 100 has no effect on the bytes. The whole image
                    // is kept in memory before the task is completed.
                    p0.Bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                    success = this.tcs.TrySetResult(stream.ToArray());
                }
                catch (Exception ex)
                {
                    this.tcs.TrySetException(ex);
                }
                finally
                {
                    if (!success)
                    {
                        this.tcs.TrySetCanceled();
                    }

                    // The snapshot is disposed in every case, after its bitmap has been read or
                    // has failed.
                    p0.Dispose();
                }

                this.Dispose();
            }
        }
    }
}
