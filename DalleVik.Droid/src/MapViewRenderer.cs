/*
 * Renders the portable MapView as a native Skobbler map on Android, and also serves as its
 * IMapOperations service, its map-surface listener and a message subscriber. The constructor
 * registers the instance in the container, starts loading configuration and subscribes to location
 * and unit messages. OnElementChanged inflates the layout and attaches the listener, then
 * OnSurfaceCreated stores the surface view, completes MapReady and applies the first settings.
 * Portable code then drives zoom, center, overlays, trail and annotations, while taps and region
 * changes flow back through OnViewRegionChanged and the portable view's commands. Follow and
 * course-up state live in two flags that RefreshMapFollowing turns into a native follower mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Util;
using Android.Views;
using Android.Widget;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Skobbler.Ngx;
using Skobbler.Ngx.Map;
using Skobbler.Ngx.Positioner;
using Skobbler.Ngx.Trail;
using Xamarin.Forms.Platform.Android;
using Splat;
using View = Android.Views.View;
using SKCategories = Skobbler.Ngx.SKCategories;
using SKPOICategory = Skobbler.Ngx.SKCategories.SKPOICategory;
using SKDistanceUnitType = Skobbler.Ngx.SKMaps.SKDistanceUnitType;
using TinyIoC;
using static DalleVik.Portable.TrailSystem;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalleVik.Portable.MapView), typeof(DalleVik.Droid.MapViewRenderer))]

namespace DalleVik.Droid
{
    /// <summary>
    /// This file follows a Model/View/ViewModel design pattern in that this class (the View) subscribes to properties and such.
    /// That said, there is some business logic in here that isn't in an ideal location.  For example, look at RefreshMapView().
    /// The reason is, sometimes you have to take an action based on the platform that you can't 
    /// in a VM, but you still want to put it in the Portable classes because the platform code is just the render code.
    /// </summary>
    public class MapViewRenderer : ViewRenderer<MapView, View>, ISKMapSurfaceListener, IEnableLogger, IMapOperations, IMessenger
    {
        private const double PositionError = .00000001;
        /// <summary>
        /// Id reserved for the single highlight marker. AddHighlightToAnnotation deletes and
        /// re-adds the marker under this id, and AnnotationSelectedCommand redirects a tap on it to
        /// highlightedId.
        /// </summary>
        private const int HighlightPin = int.MaxValue - 47;

        #region private fields
        /// <summary>
        /// Colour values shared by ride polylines, their outlines and the breadcrumb trail. Each
        /// native call receives its own ToArray copy, so the native side never holds this list.
        /// </summary>
        List<float> rideColor = new List<float>() { 0, .4862745f, 1, .75f };
        /// <summary>
        /// Width used for both the polyline and its outline; the breadcrumb trail is drawn at twice
        /// this, so 14.
        /// </summary>
        int rideLineSize = 7;
        /// <summary>
        /// Id of the annotation currently under the highlight marker, or null when there is none.
        /// It lets a repeat highlight of the same id be skipped and lets a tap on the marker
        /// resolve to the real annotation.
        /// </summary>
        int? highlightedId;
        View mapLayout;
        /// <summary>
        /// Null until OnSurfaceCreated runs. Members that can be called earlier check it before
        /// use.
        /// </summary>
        SKMapSurfaceView nativeMapView;
        /// <summary>
        /// Set in OnElementChanged, before the surface exists. UpdateUnits and AddCallout use it
        /// without checking.
        /// </summary>
        SKMapViewHolder nativeMapHolder;
        MapView portableMapView;
        BaseLayer selectedLayer;
        ConfigurationRepository configRepository;
        SKTrailManager trail = SKTrailManager.Instance;

        /// <summary>
        /// followUserMode and courseUpMode together choose the follower mode. hasValidPosition
        /// becomes true at the first location fix and gates RefreshMapFollowing. breadcrumbOn keeps
        /// repeated start or stop calls from resetting the trail.
        /// </summary>
        bool breadcrumbOn, followUserMode, courseUpMode, hasValidPosition;
        /// <summary>
        /// The last custom-POI cluster tapped and the index shown from it. Repeated taps on the
        /// same cluster step through its POIs.
        /// </summary>
        SKPOICluster activeCluster;
        int activePoiInCluster;
        /// <summary>
        /// Display density, set in ConfigureInitialMapSettings. Before that it is zero, so the
        /// compass hit area in OnSingleTap has no size.
        /// </summary>
        double dpiScale;
        /// <summary>
        /// Portable annotations currently on the map. Their Ids are the native unique ids, so
        /// AddAnnotations keeps them distinct, and selection callbacks look them up here.
        /// </summary>
        List<Annotation> activeAnnotations = new List<Annotation>();

        /// <summary>
        /// Completed with the surface view the first time OnSurfaceCreated runs while the holder is
        /// present. Exposed to portable code as IMapOperations.MapReady.
        /// </summary>
        TaskCompletionSource<SKMapSurfaceView> mapReady = new TaskCompletionSource<SKMapSurfaceView>();
        /// <summary>
        /// Native annotations created for BuddyTrackAnnotation items, keyed by annotation Id.
        /// </summary>
        Dictionary<int, SKAnnotation> annotationViews = new Dictionary<int, SKAnnotation>();
        /// <summary>
        /// Drawable cache keyed by PinImageName, so each pin resource is loaded from resources only
        /// once.
        /// </summary>
        Dictionary<string, Drawable> buddyIcons = new Dictionary<string, Drawable>();
        #endregion

        /// <summary>
        /// Starts with an empty handler so RefreshMapView can raise it without a null check.
        /// </summary>
        public event MapRegionChanged OnViewRegionChanged = (a, b, c, e) => { };

        /// <summary>
        /// Holds the InitializeAsync task. RefreshLayer awaits it before it reads selectedLayer.
        /// </summary>
        public Task InitializationStatus { get; set; }

        /// <summary>
        /// Used when the runtime wraps an existing Java object. It does no container registration
        /// and no message subscription.
        /// </summary>
        public MapViewRenderer(IntPtr pointer, Android.Runtime.JniHandleOwnership handle)
        {
            this.Log().Debug("MapViewRenderer IntPtr constructor");
        }

        public MapViewRenderer()
        {
            this.Log().Info("DalleVik.Droid.MapViewRenderer constructor");
            // Makes this renderer the IMapOperations resolved by other code.
            TinyIoCContainer.Current.Register<IMapOperations>(this);
            configRepository = TinyIoCContainer.Current.Resolve<ConfigurationRepository>();

            // Start this ASAP because waiting until they go to Settings takes a while.
            InitializationStatus = InitializeAsync();

            // Ignores location messages until both the holder and the surface exist. The first fix
            // sets hasValidPosition; when following, it zooms to 14 and applies the follower mode,
            // which RefreshMapFollowing refused to do without a position.
            this.Subscribe<LocationUpdateMessage>(message =>
                {
                    if (nativeMapView != null && nativeMapHolder != null)
                    {
                        // Update current location with new location data
                        if (message.GeoCoordinate != null)
                        {
                            // Skobbler uses a different coordinate, so we have to instantiate it :(
                            var userPosition = new SKPosition(message.GeoCoordinate.Value.Longitude, message.GeoCoordinate.Value.Latitude);

                            // Passes the fix to the native positioner, which the follower modes
                            // chosen in RefreshMapFollowing track.
                            SKPositionerManager.Instance.ReportNewGPSPosition(userPosition);

                            if (!hasValidPosition)
                            {
                                hasValidPosition = true;

                                if (followUserMode)
                                {
                                    nativeMapView.SetZoom(14f);
                                    RefreshMapFollowing();
                                }
                            }

                            // Only update the map view if they're in follow mode
                            // Otherwise zooming doesn't work and panning gets reset
                            if (followUserMode)
                            {
                                // Reports the map's current center and zoom to portable listeners
                                // while the map moves itself.
                                RefreshMapView();
                            }
                        }

                        // Update the current heading
                        if (message.Heading != null)
                            nativeMapView.ReportNewHeading(message.Heading.Value.Degrees);
                    }
                });


            // UpdateUnits uses nativeMapHolder directly, so this handler relies on the holder
            // already existing.
            this.Subscribe<UseMetricChangedMessage>(message => UpdateUnits(message.UseMetric));
        }

        #region private methods

        async Task InitializeAsync()
        {
            var config = await configRepository.Get();

            // Takes the first configured base layer as the default selection, which RefreshLayer
            // applies once this task has finished.
            selectedLayer = config.BaseLayers[0];
        }

        /// <summary>
        /// Builds a custom annotation view that shows a pin image, at least 120 pixels square and
        /// rotated to the annotation's heading, with white overlay text centered on top of it.
        /// </summary>
        void AddBuddyImageToAnnotation(Annotation annotation, SKAnnotation skobAnno)
        {
            var resourceKey = annotation.PinImageName;
            Drawable drawable;

            // Loads the drawable on a cache miss and stores it, so later pins with the same name
            // reuse it.
            if (!buddyIcons.TryGetValue(resourceKey, out drawable))
            {
                drawable = ResourceManager.GetDrawable(Resources, resourceKey);
                buddyIcons[resourceKey] = drawable;
            }

            var imgView = new ImageView(Context);

            imgView.SetImageDrawable(drawable);
            imgView.SetMinimumWidth(120);
            imgView.SetMinimumHeight(120);           

            Matrix scaleMatrix = new Matrix();
            imgView.SetScaleType(ImageView.ScaleType.Matrix);

            // Heading relative to the map's bearing, so the icon points along the true course on a
            // rotated map. Example: a heading of 90 with a map bearing of 30 rotates the icon by
            // 60. A null heading gives minus the bearing, which points the icon north.
            var heading = (float)(annotation.Heading ?? 0) - nativeMapView.MapBearing;
            // Moves the point at half width and 60% height to the origin, rotates about it, then
            // moves it to (60,60), the middle of the 120-pixel minimum size. Example: a 40x50
            // drawable is first shifted by (-20,-30).
            scaleMatrix.PostTranslate((float)imgView.Drawable.IntrinsicWidth * -.5f, (float)imgView.Drawable.IntrinsicHeight * -.6f);
            scaleMatrix.PostRotate(heading);
            scaleMatrix.PostTranslate(60, 60);
            imgView.ImageMatrix = scaleMatrix;

            var text = new TextView(Context);
            text.SetTextColor(Android.Graphics.Color.White);
            text.Text = annotation.OverlayText;

            imgView.AddChildrenForAccessibility(new[] { text });

            // Both children are centered in this RelativeLayout, so the text sits over the middle
            // of the icon.
            var frame = new RelativeLayout(Context);

            var lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lParams.AddRule(LayoutRules.CenterInParent);
            imgView.LayoutParameters = lParams;
            frame.AddView(imgView);

            var tParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            tParams.AddRule(LayoutRules.CenterInParent);
            text.LayoutParameters = tParams;
            frame.AddView(text);

            // Replaces any earlier view on the native annotation with this frame.
            skobAnno.AnnotationView = new SKAnnotationView();
            skobAnno.AnnotationView.View = frame;
        }

        /// <summary>
        /// Maps a portable POI type to a native POI category. Other and any unlisted value get the
        /// Office category.
        /// </summary>
        SKPOICategory GetPOIType(POIType poiType)
        {
            switch (poiType)
            {
                case POIType.Food:
                    return SKCategories.SKPOICategory.SkpoiCategoryRestaurant;
                case POIType.Lodging:
                    return SKCategories.SKPOICategory.SkpoiCategoryLodging;
                case POIType.Fuel:
                    return SKCategories.SKPOICategory.SkpoiCategoryFuel;
                case POIType.Medical:
                    return SKCategories.SKPOICategory.SkpoiCategoryHospital;
                case POIType.Other:
                default:
                    return SKCategories.SKPOICategory.SkpoiCategoryOffice;
            }
        }

        /// <summary>
        /// Gives each listed trail-system type its own native category. Unlisted types fall back to
        /// Chemist, the same category RzrEvent uses.
        /// </summary>
        SKPOICategory GetPOIType(TrailSystemType type)
        {
            switch (type)
            {
                case TrailSystemType.TrailSystem:
                    return SKCategories.SKPOICategory.SkpoiCategoryGarden;
                case TrailSystemType.PrivateRidePark:
                    return SKCategories.SKPOICategory.SkpoiCategoryMovieRental;
                case TrailSystemType.RoadRunner:
                    return SKCategories.SKPOICategory.SkpoiCategoryZoo;
                case TrailSystemType.Funtreks:
                    return SKCategories.SKPOICategory.SkpoiCategoryConfectionary;
                case TrailSystemType.RzrDemoTour:
                    return SKCategories.SKPOICategory.SkpoiCategoryClocks;
                case TrailSystemType.SnowDemoTour:
                    return SKCategories.SKPOICategory.SkpoiCategoryButcher;
                case TrailSystemType.RzrEvent:
                    return SKCategories.SKPOICategory.SkpoiCategoryChemist;
                case TrailSystemType.SnowEvent:
                    return SKCategories.SKPOICategory.SkpoiCategoryHearingAids;
            }
            return SKCategories.SKPOICategory.SkpoiCategoryChemist;
        }

        /// <summary>
        /// Acts only while following, so repeated calls change nothing and trigger no extra region
        /// reports.
        /// </summary>
        void DisableLocateUserMode()
        {
            if (followUserMode)
            {
                followUserMode = false;
                RefreshMapFollowing();
            }
        }

        /// <summary>
        /// Follower mode table: course-up with follow gives PositionPlusHeading, course-up alone
        /// gives NoneWithHeading, follow alone gives Position, and neither gives None. Before the
        /// surface or the first fix exists, flag changes are only stored and are applied on a later
        /// call.
        /// </summary>
        void RefreshMapFollowing()
        {
            if (nativeMapView == null || !hasValidPosition)
            {
                return;
            }

            SKMapSettings.SKMapFollowerMode followerMode;
            
            if (courseUpMode)
            {
                followerMode = followUserMode ? SKMapSettings.SKMapFollowerMode.PositionPlusHeading : SKMapSettings.SKMapFollowerMode.NoneWithHeading;
            }
            else
            {
                followerMode = followUserMode ? SKMapSettings.SKMapFollowerMode.Position : SKMapSettings.SKMapFollowerMode.None;
            }

            // Writes the mode and reports the region only when the mode actually changes, which
            // avoids redundant notifications.
            if (nativeMapView.MapSettings.FollowerMode != followerMode)
            {
                nativeMapView.MapSettings.FollowerMode = followerMode;
                RefreshMapView();
            }
        }

        void RefreshMapView()
        {
            // Sends latitude and longitude, zoom, and both mode flags. nativeMapView must be
            // non-null here.
            OnViewRegionChanged(new GeoCoordinate(nativeMapView.MapCenter.Latitude, nativeMapView.MapCenter.Longitude), nativeMapView.ZoomLevel, followUserMode, courseUpMode);
        }

        public BaseLayer SelectedLayer
        {
            get { return selectedLayer; }
            // Null assignments are ignored, so the layer that was last set stays selected.
            // RefreshLayer is what applies it to the map.
            set
            {
                if (value == null)
                    return;

                this.Log().Debug("Selected Layer: " + value.Path);
                selectedLayer = value;
            }
        }

        public bool CourseUpMode { get { return courseUpMode; } }

        Task IMapOperations.MapReady
        {
            get { return mapReady.Task; }
        }

        /// <summary>
        /// Called from OnSurfaceCreated once both the holder and the surface exist.
        /// </summary>
        void ConfigureInitialMapSettings()
        {
            nativeMapView.MapSettings.MapRotationEnabled = true;
            RefreshMapFollowing();

            //set the metrics scale based on the device DPI
            DisplayMetrics displayMetrics = Resources.DisplayMetrics;
            dpiScale = displayMetrics.Density;
            this.Log().Debug("Metrics: " + dpiScale);

            // Compass offset in pixels, scaled by density. Example: a density of 2.0 gives -60 for
            // both coordinates.
            int minPos = (int)(-30.0 * dpiScale);
            nativeMapView.MapSettings.CompassShown = true;
            nativeMapView.MapSettings.CompassPosition = new SKScreenPoint(minPos, minPos);

            nativeMapHolder.ScaleViewEnabled = true;
            // Turning fade-out off keeps the scale bar visible all the time.
            nativeMapHolder.ScaleView.SetFadeOutEnabled(false);
            // Uses the stored unit setting at start-up; later changes arrive through
            // UseMetricChangedMessage.
            UpdateUnits(Configuration.StaticUseMetricUnits);
        }

        void UpdateUnits(bool useMetric)
        {
            nativeMapHolder.ScaleView.SetDistanceUnit(useMetric ? SKDistanceUnitType.DistanceUnitKilometerMeters : SKDistanceUnitType.DistanceUnitMilesYards);
        }

        #endregion

        #region IMapOperations

        float IMapOperations.ZoomLevel
        {
            // The getter reads nativeMapView without a null check, unlike the setter.
            get { return nativeMapView.ZoomLevel; }
            set
            {
                // Ignores changes smaller than 0.1. Example: 12.0 to 12.05 is skipped, while 12.0
                // to 12.2 is applied, keeping the current center and not animating.
                if (nativeMapView == null || Math.Abs(value - nativeMapView.ZoomLevel) < .1) return;

                this.Log().Debug("IMapOperations.ZoomLevel set to " + value);

                var region = new SKCoordinateRegion();
                region.Center = nativeMapView.CurrentMapRegion.Center;
                region.ZoomLevel = value;

                nativeMapView.ChangeMapVisibleRegion(region, false);
            }
        }

        GeoCoordinate IMapOperations.MapCenterCoordinate
        {
            get
            {
                return new GeoCoordinate
                {
                    Latitude = nativeMapView.CurrentMapRegion.Center.Latitude,
                    Longitude = nativeMapView.CurrentMapRegion.Center.Longitude
                };
            }
            set
            {
                if (nativeMapView == null) return;

                var currentPos = nativeMapView.CurrentMapRegion.Center;
                // Moves under 0.0001 degrees on both axes return before DisableLocateUserMode.
                // Echoing back the center that OnViewRegionChanged reported therefore does not
                // stop following.
                if (Math.Abs(value.Latitude - currentPos.Latitude) < .0001 && Math.Abs(value.Longitude - currentPos.Longitude) < .0001) return;

                this.Log().Debug("IMapOperations.MapCenterCoordinate set");

                DisableLocateUserMode();

                // SKCoordinate takes longitude first, the reverse of GeoCoordinate's property
                // order used elsewhere.
                var newCenter = new SKCoordinate(value.Longitude, value.Latitude);
                nativeMapView.CenterMapOnPosition(newCenter);
            }
        }

        bool IMapOperations.FollowUserMode
        {
            get { return followUserMode; }
            set
            {
                // Turning follow on sets the flag and applies the mode. Turning it off goes
                // through DisableLocateUserMode, which does nothing when already off.
                if (value)
                {
                    followUserMode = true;
                    RefreshMapFollowing();
                }
                else
                {
                    DisableLocateUserMode();
                }
            }
        }

        /// <summary>
        /// A new command is built on each access. The argument must be a boxed int or the cast
        /// throws. An unknown id throws, and SingleOrDefault would also throw on duplicate Ids,
        /// which AddAnnotations prevents.
        /// </summary>
        CommandEx AnnotationSelectedCommand
        {
            get
            {
                return new CommandEx((object arg) =>
                    {
                        var id = (int)arg;

                        if (id == HighlightPin && highlightedId != null)
                        {
                            id = highlightedId.Value;
                        }

                        var anno = activeAnnotations.SingleOrDefault(a => a.Id == id);

                        if (anno == null)
                        {
                            throw new Exception("Selected annotation not in collection - this shouldn't happen.");
                        }

                        this.Log().Info("Annotation selected: " + anno);
                        ((IMapOperations)this).AddHighlightToAnnotation(anno.Id);
                        highlightedId = anno.Id;
                        portableMapView.AnnotationSelectedCommand.Execute(anno);
                    }, "AnnotationSelectedCommand");
            }
        }

        /// <summary>
        /// Stops following first, then applies zoom and center together in one region change
        /// without animation.
        /// </summary>
        void IMapOperations.SetZoomAndCenter(float zoomLevel, GeoCoordinate mapCenterCoordinate)
        {
            this.Log().Info("IMapOperations.SetZoomAndCenter {0} {1}", zoomLevel, mapCenterCoordinate);

            DisableLocateUserMode();

            var region = new SKCoordinateRegion();
            region.Center = new SKCoordinate(mapCenterCoordinate.Longitude, mapCenterCoordinate.Latitude);
            region.ZoomLevel = zoomLevel;

            nativeMapView.ChangeMapVisibleRegion(region, false);
        }

        void IMapOperations.AnimateToLocation(GeoCoordinate coordinate)
        {
            // Smooth recentering over 500 ms. Unlike the other positioning calls it leaves follow
            // mode unchanged.
            nativeMapView.CenterMapOnPositionSmooth(new SKCoordinate(coordinate.Longitude, coordinate.Latitude), 500);
        }

        public void SetVisibleBounds(GeoCoordinate northWest, GeoCoordinate southEast)
        {
            DisableLocateUserMode();

            var bBox = new SKBoundingBox(northWest.Latitude,
                northWest.Longitude,
                southEast.Latitude,
                southEast.Longitude);

            // The vertical padding is larger to make room for the screen in the case of a poi card.
            nativeMapView.FitBoundingBox(bBox, 30, 170);
        }

        /// <summary>
        /// Converts the view's top-left and bottom-right screen points to map coordinates, then
        /// sorts them so southWest holds the smaller longitude and latitude. Example: on a rotated
        /// map, corners at (lat 10, lng 20) and (lat 12, lng 18) give southWest (10, 18) and
        /// northEast (12, 20).
        /// </summary>
        void IMapOperations.GetBoundingBoxForVisibleMap(out GeoCoordinate southWest, out GeoCoordinate northEast)
        {
            var topLeft = nativeMapView.PointToCoordinate(new SKScreenPoint(nativeMapView.Left, nativeMapView.Top));
            var bottomRight = nativeMapView.PointToCoordinate(new SKScreenPoint(nativeMapView.Right, nativeMapView.Bottom));

            var sw = new GeoCoordinate();
            var ne = new GeoCoordinate();

            if (topLeft.Longitude < bottomRight.Longitude)
            {
                sw.Longitude = topLeft.Longitude;
                ne.Longitude = bottomRight.Longitude;
            }
            else
            {
                sw.Longitude = bottomRight.Longitude;
                ne.Longitude = topLeft.Longitude;
            }

            if (topLeft.Latitude > bottomRight.Latitude)
            {
                ne.Latitude = topLeft.Latitude;
                sw.Latitude = bottomRight.Latitude;
            }
            else
            {
                ne.Latitude = bottomRight.Latitude;
                sw.Latitude = topLeft.Latitude;
            }

            southWest = sw;
            northEast = ne;
        }

        void IMapOperations.RemoveLineType(LineType lineType)
        {
            // Overlays are identified by their LineType value, so this clears every polyline added
            // with that type.
            nativeMapView.ClearOverlay((int)lineType);
        }

        /// <summary>
        /// Draws a polyline in ride colour, tagged with its LineType as identifier so
        /// RemoveLineType can clear it by type. The outline uses the same colour and size as the
        /// line.
        /// </summary>
        void IMapOperations.AddPolyLine(PolyLine polyLine)
        {
            var line = new SKPolyline();
            line.SetColor(rideColor.ToArray());
            line.LineSize = rideLineSize;
            line.Identifier = (int)polyLine.LineType;

            // add outline
            line.SetOutlineColor(rideColor.ToArray());
            line.OutlineSize = rideLineSize;

            // Reorders each point to longitude-first for the native coordinate.
            var coordinates = polyLine.Coordinates.Select(coord => new SKCoordinate(coord.Longitude, coord.Latitude)).ToArray();
            line.Nodes = coordinates;
            this.Log().Debug("Adding skobbler polyline with {0} nodes", line.Nodes.Count);
            nativeMapView.AddPolyline(line);
        }

        /// <summary>
        /// Posts the work to the UI thread, so the caller is never blocked by configuration
        /// loading. After InitializationStatus finishes, nativeMapView must already exist.
        /// </summary>
        public void RefreshLayer()
        {
            this.Log().Debug("Refresh Layer: " + SelectedLayer?.Path);

            // Don't block on initialization, just execute in the UI thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await InitializationStatus;

                    // The style takes a folder with a trailing slash and a file name separately.
                    // Example: "/maps/day.json" becomes "/maps/" and "day.json".
                    var mapPath = System.IO.Path.GetDirectoryName(selectedLayer.Path) + "/";
                    var skPath = System.IO.Path.GetFileName(selectedLayer.Path);

                    var style = new SKMapViewStyle(mapPath, skPath);

                    nativeMapView.MapSettings.MapStyle = style;
                });
        }

        void IMapOperations.StartBreadcrumb()
        {
            this.Log().Info("=====StartBreadcrumb=====");

            // Only a first start resets the trail: it clears old points, turns display and logging
            // on and sets a solid trail twice the ride line width.
            if (!breadcrumbOn)
            {
                breadcrumbOn = true;
                this.trail = SKTrailManager.Instance;
                trail.ClearTrail();
                trail.SetShowTrail(true);
                trail.SetLogTrail(true);

                var sKTrailType = new SKTrailType();
                sKTrailType.SetColor(rideColor.ToArray());
                sKTrailType.Dotted = false;
                sKTrailType.Size = rideLineSize * 2;

                trail.TrailType = sKTrailType;
            }
        }

        void IMapOperations.StopBreadcrumb()
        {
            this.Log().Info("=====StopBreadcrumb=====");
            // Stops logging and clears the points. SetShowTrail is left as StartBreadcrumb set it.
            if (breadcrumbOn)
            {
                breadcrumbOn = false;
                trail.SetLogTrail(false);
                trail.ClearTrail();
            }
        }

        /// <summary>
        /// Flips course-up and reapplies the follower mode. Leaving course-up also turns the map
        /// back to north with animation.
        /// </summary>
        public void ToggleHeadingMode()
        {
            courseUpMode = !courseUpMode;
            this.Log().Info("CourseUp = " + courseUpMode);
            RefreshMapFollowing();
            if (!courseUpMode && nativeMapView != null)
                nativeMapView.SetMapHeading(0, true);
        }

        void IMapOperations.Toggle2D3DMode()
        {
            if (nativeMapView == null)
                return;
            this.Log().Info("=====Toggle2D3DMode=====");

            // Entering 3D sets a fixed camera and makes course-up match the follow flag. Returning
            // to 2D changes only the display mode and leaves courseUpMode as it is.
            if (nativeMapView.MapSettings.MapDisplayMode == SKMapSettings.SKMapDisplayMode.Mode2d)
            {
                nativeMapView.MapSettings.MapDisplayMode = SKMapSettings.SKMapDisplayMode.Mode3d;
                var cam = new SK3DCameraSettings();
                cam.Center = (float)0.3;
                cam.Tilt = (float)10.25;
                cam.Distance = (float)105;
                nativeMapView.MapSettings.CameraSettings = cam;
                courseUpMode = followUserMode;
                RefreshMapFollowing();
            }
            else
                nativeMapView.MapSettings.MapDisplayMode = SKMapSettings.SKMapDisplayMode.Mode2d;
        }

        void IMapOperations.AddCallout(string callout, GeoCoordinate coordinate)
        {
            // The holder has one callout view, so each call replaces the previously shown callout.
            var calloutView = nativeMapHolder.CalloutView;
            calloutView.SetTitle(callout);
            calloutView.SetDescription(string.Empty);

            var skobblerCoordinate = new SKCoordinate(coordinate.Longitude, coordinate.Latitude);
            calloutView.ShowAtLocation(skobblerCoordinate, false);
        }

        #endregion

        #region CTBSKAnnotationService

        /// <summary>
        /// Adds each annotation whose Id is not yet active. BuddyTrackAnnotation items become
        /// native annotations with a custom view; all others become custom POIs whose category
        /// depends on their type. The native add uses no animation.
        /// </summary>
        public void AddAnnotations(IEnumerable<Annotation> annotations, bool animate = true)
        {
            var anim = SKAnimationSettings.AnimationNone;
            foreach (var annoToAdd in annotations)
            {
                // Skobbler will be unhappy if you try to update an existing annotation.  It complains that 
                // the annotationId is not unique.  Make sure it doesn't exist in the active collection.
                if (activeAnnotations.All(a => a.Id != annoToAdd.Id))
                {
                    activeAnnotations.Add(annoToAdd);

                    // BuddyTrack Annotations use Annotations which can be moved around and change images
                    var annotation = annoToAdd as BuddyTrackAnnotation;
                    if (annotation != null)
                    {
                        var skAnno = new SKAnnotation(annoToAdd.Id);
                        skAnno.MininumZoomLevel = annoToAdd.MinZoomLevel;
                        skAnno.Location = new SKCoordinate(annoToAdd.GeoCoordinate.Longitude, annoToAdd.GeoCoordinate.Latitude);
                        skAnno.UniqueID = annoToAdd.Id;
                        AddBuddyImageToAnnotation(annoToAdd, skAnno);
                        nativeMapView.AddAnnotation(skAnno, anim);
                        annotationViews[annoToAdd.Id] = skAnno;
                        // Skips the custom-POI path, which is only for annotations that are not
                        // BuddyTrackAnnotation.
                        continue;
                    }

                    // All other annotations use custom POIs which cannot be moved.  It also means that the Image will be decided by type when Added.
                    var customPoi = new SKMapCustomPOI();
                    customPoi.Location = new SKCoordinate(annoToAdd.GeoCoordinate.Longitude, annoToAdd.GeoCoordinate.Latitude);
                    customPoi.UniqueID = annoToAdd.Id;
                    customPoi.PoiType = SKMapCustomPOI.SKPoiType.SkPoiTypeLocalSearch;

                    // PoiAnnotation can be a few different kinds of POI
                    var poiAnnotation = annoToAdd as PointOfInterest;
                    var tsAnnotation = annoToAdd as TrailSystemAnnotation;
                    // Types not matched below keep the default category of the custom POI.
                    if (poiAnnotation != null)
                    {
                        customPoi.Category = GetPOIType(poiAnnotation.POIType);
                    }
                    else if (tsAnnotation != null)
                    {
                        customPoi.Category = GetPOIType(tsAnnotation.TrailSystemType);
                    }
                    else if (annoToAdd is WaypointAnnotation)
                    {
                        customPoi.Category = SKPOICategory.SkpoiCategoryWine;
                    }
                    else if (annoToAdd is RideAnnotation)
                    {
                        customPoi.Category = SKPOICategory.SkpoiCategoryRecycling;
                    }

                    nativeMapView.AddCustomPOI(customPoi);
                }
            }
        }

        void IMapOperations.RemoveAnnotations(IEnumerable<Annotation> annotations)
        {
            // Intersect uses Annotation's equality and drops duplicates. Each match is then
            // deleted natively by the Id that served as its UniqueID when it was added.
            var toRemove = activeAnnotations.Intersect(annotations).ToList();
            foreach (var anno in toRemove)
            {
                activeAnnotations.Remove(anno);
                nativeMapView.DeleteAnnotation(anno.Id);
            }
        }

        void IMapOperations.UpdateAnnotationPosition(Annotation annotation)
        {
            // This is pretty much the only way to update annotations on Skobbler.  I probably did it this way because
            // BuddyTrack friends can change.
            var annotations = new List<Annotation>
                {
                    annotation
                };

            ((IMapOperations)this).RemoveAnnotations(annotations);
            ((IMapOperations)this).AddAnnotations(annotations, false);
        }

        void IMapOperations.AddHighlightToAnnotation(int id)
        {
            // Highlighting the already highlighted id does nothing.
            if (highlightedId != null && highlightedId.Value == id)
                return;

            var anno = activeAnnotations.SingleOrDefault(a => a.Id == id);

            if (anno == null)
            {
                this.Log().Warn("Unabled to find id {0} when attempting to add highlight to annotation.", id);
                return;
            }

            // Deletes the previous marker first, so only one highlight exists at a time.
            nativeMapView.DeleteAnnotation(HighlightPin);

            var anim = new SKAnimationSettings(SKAnimationSettings.SKAnimationType.PopOut, SKAnimationSettings.SKEasingType.EaseInExpo, 200);

            var skAnno = new SKAnnotation(HighlightPin);
            skAnno.MininumZoomLevel = anno.MinZoomLevel;
            skAnno.AnnotationType = 33;
            skAnno.Location = new SKCoordinate(anno.GeoCoordinate.Longitude, anno.GeoCoordinate.Latitude);
            // Records the highlighted Id before adding, so a tap on the marker resolves to this
            // annotation.
            highlightedId = anno.Id;

            nativeMapView.AddAnnotation(skAnno, anim);
        }

        void IMapOperations.RemoveHighlightFromAnnotation(int id)
        {
            this.Log().Debug("Removing highight from annotation {0}", id);

            // We don't actually need the annotation...we just have to delete the one note.
            nativeMapView.DeleteAnnotation(HighlightPin);
            highlightedId = null;
        }
        #endregion

        #region ISKMapSurfaceListener

        /// <summary>
        /// A manual pan stops following so the follower mode does not pull the map back.
        /// </summary>
        public void OnActionPan()
        {
            followUserMode = false;
            RefreshMapFollowing();
        }

        public void OnActionZoom()
        {
        }

        public void OnAnnotationSelected(SKAnnotation annotation)
        {
            // UniqueID carries the portable Id set in AddAnnotations. The command also maps the
            // highlight marker's id back to the highlighted annotation.
            AnnotationSelectedCommand.Execute(annotation.UniqueID);
        }

        public void OnCompassSelected()
        {

        }

        public void OnScreenshotReady(Bitmap bitmap)
        {

        }

        public void OnCurrentPositionSelected()
        {

        }

        public void OnCustomPOISelected(SKMapCustomPOI poi)
        {
            this.Log().Debug("ISKMapSurfaceListener.DidSelectCustomPOI");
            // Custom POIs were given the annotation Id as UniqueID, so the same command resolves
            // them.
            AnnotationSelectedCommand.Execute(poi.UniqueID);
        }

        public void OnDoubleTap(SKScreenPoint p0)
        {
        }

        public void OnInternationalisationCalled(int p0)
        {
        }

        public void OnInternetConnectionNeeded()
        {
        }

        public void OnLongPress(SKScreenPoint point)
        {
            this.Log().Debug("ISKMapSurfaceListener.OnLongPress");
            // Converts the pressed screen point to a map coordinate and passes it to the portable
            // long-tap command.
            var coord = nativeMapView.PointToCoordinate(new SKScreenPoint(point.GetX(), point.GetY()));
            portableMapView.LongTapCommand.Execute(new GeoCoordinate(coord.Latitude, coord.Longitude));
        }

        public void OnMapActionDown(SKScreenPoint p0)
        {
        }

        public void OnMapActionUp(SKScreenPoint p0)
        {
        }

        public void OnMapPOISelected(SKMapPOI skobblerPOI)
        {
            this.Log().Debug("ISKMapSurfaceListener.DidSelectMapPOI");
        }

        public void OnMapRegionChangeEnded(SKCoordinateRegion p0)
        {
            // Reports only when a region change ends, not on every intermediate change.
            RefreshMapView();
        }

        public void OnMapRegionChangeStarted(SKCoordinateRegion p0)
        {
        }

        public void OnMapRegionChanged(SKCoordinateRegion p0)
        {
        }

        public void OnObjectSelected(int p0)
        {
        }

        public void OnOffportRequestCompleted(int p0)
        {
        }

        /// <summary>
        /// Repeated taps on the same cluster, compared by its ordered list of POI ids, step through
        /// its POIs and wrap around. Example: a cluster of three gives indices 0, 1, 2, 0. A
        /// different cluster resets to 0.
        /// </summary>
        public void OnPOIClusterSelected(SKPOICluster poiCluster)
        {
            // Only Custom POIs used for clustering (always GPX POIs).
            // Only Use Custom POIs when displaying annotations.
            if (!poiCluster.IsCustomPOICluster)
            {
                return;
            }

            // Need to count how many times this cluster has been selected to keep track of which POI should be shown.
            if (activeCluster != null && poiCluster.CustomPOIsList.Select(p => p.IntValue()).SequenceEqual(activeCluster.CustomPOIsList.Select(p => p.IntValue())))
            {
                if (activePoiInCluster + 1 >= poiCluster.CustomPOIsList.Count())
                {
                    activePoiInCluster = 0;
                }
                else
                {
                    activePoiInCluster += 1;
                }
            }
            else
            {
                activeCluster = poiCluster;
                activePoiInCluster = 0;
            }

            // We used the UniqueID of custom POIs for our Id, so we need to get back that Id to match our annotation
            var customPoi = poiCluster.CustomPOIsList[activePoiInCluster];
            AnnotationSelectedCommand.Execute(customPoi.IntValue());
        }

        public void OnRotateMap()
        {
            // This is called when the user rotates the map manually.  So, we want to switch to PositionOnly, regardless
            // of whether or not at follows a course or to (2d).
            if (courseUpMode)
            {
                courseUpMode = false;
                RefreshMapFollowing();
            }
        }

        public void OnScreenOrientationChanged()
        {
        }

        public void OnSingleTap(SKScreenPoint point)
        {
            //Android sets the compass image by default in the upper right.  That said, they don't expose the location to us
            //so we hardcode a guess of where it is.
            double cornerOffset = 57.0 * dpiScale;

            if (point.GetX() > base.Width - cornerOffset && point.GetY() < cornerOffset)
            {
                ToggleHeadingMode();
            }

            // Lots of uses of this: clearing keyboard editing, hiding context menu, etc.
            portableMapView.SingleTapCommand.Execute(null); // Don't need an arg, at least for now.
        }
        #endregion

        #region ISKMapViewHolderListener

        public void OnBoundingBoxImageRendered(int a)
        {
            this.Log().Info("ISKMapSurfaceListener.OnBoundingBoxImageRendered called.");
        }

        public void OnGLInitializationError(string message)
        {
            this.Log().Info("ISKMapSurfaceListener.OnGLInitializationError called: " + message);
        }

        public void OnSurfaceCreated(SKMapViewHolder holder)
        {
            this.Log().Info("ISKMapSurfaceListener.OnSurfaceCreated called.");
            // Set global variable for the loaded SKMapSurfaceView
            nativeMapView = holder.MapSurfaceView;

            // There are both a map holder and a map view, and this method is called when either are ready
            // Only bother calling when the map is loaded
            if (nativeMapHolder != null)
            {
                // SetResult throws if the task is already complete, so later surface callbacks
                // skip it. The settings below still run on each call that has a holder.
                if (mapReady.Task.Status != TaskStatus.RanToCompletion)
                    mapReady.SetResult(nativeMapView);

                ConfigureInitialMapSettings();
            }
        }

        public void OnDebugInfo(double p0, float p1, double p2)
        {
            // Called when debug information becomes available (should only be used internally)
        }

        #endregion

        #region event handling

        /// <summary>
        /// The native control is built only when none exists yet; later element changes just
        /// replace portableMapView.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<MapView> e)
        {
            base.OnElementChanged(e);
            this.Log().Info("MapViewRenderer.OnElementChanged called.");

            // If a new element called it, or the control is null, add the map skin
            if (e.NewElement != null)
            {
                portableMapView = e.NewElement;
                if (Control == null)
                {
                    Android.App.Activity activity = Context as Android.App.Activity;
                    // Inflates the map layout without attaching it, then hands it to the renderer
                    // as its native control.
                    mapLayout = activity.LayoutInflater.Inflate(Resource.Layout.Map, this, false);
                    SetNativeControl(mapLayout);

                    nativeMapHolder = mapLayout.FindViewById<SKMapViewHolder>(Resource.Id.Map);
                    // Routes surface callbacks to this renderer, which leads to OnSurfaceCreated
                    // and the listener methods above.
                    nativeMapHolder.SetMapSurfaceListener(this);

                    SetNativeControl(mapLayout);

                    // This fixes the exception thrown by Skobbler's shareLocation method
                    nativeMapHolder.OnResume();

                    //Give the accessor to the method that accepts search results
                    portableMapView.MapOperations = this;
                }
            }
        }

        /// <summary>
        /// Measures and lays out the inflated map at the renderer's full size. Example: l=0 and
        /// r=1080 give an exact width of 1080 placed at (0,0).
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            int msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            int msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
            this.mapLayout.Measure(msw, msh);
            this.mapLayout.Layout(0, 0, r - l, b - t);
        }
        #endregion
    }
}
