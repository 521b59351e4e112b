/*
 * Wraps a MapboxView so that it fills an AbsoluteLayout, and wires the inner view's commands,
 * callbacks, camera state and settings to binding-context properties named by string paths. This
 * view's binding context is copied onto the inner view, so those paths resolve against whatever
 * context this view receives. The two margin properties push each new value into the inner view,
 * and rendering notices from the inner view are passed on only when rendering is complete.
 */
using System;
using System.Linq;
using Naxam.Controls.Forms;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Map.Mapbox
{
	public class MapView : ContentView, IEnableLogger
	{
		public delegate void ShowCalloutFunc(Models.ILatLon location, string title, string subtitle, Action onTapped);
		public delegate void HideCalloutFunc();
        public const float MinimumScalebarZoom = 2.5f;

        /// <summary>
        /// The change callback copies each new value onto the inner view's TopMargin, which keeps
        /// the two in step.
        /// </summary>
        public static readonly BindableProperty TopMarginProperty = BindableProperty.Create(propertyName: nameof(TopMargin), returnType: typeof(double), declaringType: typeof(MapView), defaultValue: 0.0,
            propertyChanged: (sender, oldValue, newValue) => {
                (sender as MapView).mapbox.TopMargin = (double)newValue;
            });

        /// <summary>
        /// The same as TopMarginProperty, but for the inner view's BottomMargin.
        /// </summary>
        public static readonly BindableProperty BottomMarginProperty = BindableProperty.Create(propertyName: nameof(BottomMargin), returnType: typeof(double), declaringType: typeof(MapView), defaultValue: 0.0,
            propertyChanged: (sender, oldValue, newValue) => {
                (sender as MapView).mapbox.BottomMargin = (double)newValue;
            });

        private MapboxView mapbox;

		public event EventHandler RenderingFinished;

		public double TopMargin
		{
			get => (double)GetValue(TopMarginProperty);
			set
			{
				// The parameterless OnPropertyChanged call reports "TopMargin" through the
				// caller's member name.
				if (TopMargin != value)
				{
					SetValue(TopMarginProperty, value);
					OnPropertyChanged();
				}
			}
		}

		public double BottomMargin
		{
			get => (double)GetValue(BottomMarginProperty);
			set
			{
				if (BottomMargin != value)
				{
					SetValue(BottomMarginProperty, value);
					OnPropertyChanged();
				}
			}
		}

		public MapView()
		{
			// The binding context copied here is whatever this view has at construction.
			// OnBindingContextChanged keeps it current after that.
			this.mapbox = new MapboxView { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, BindingContext = BindingContext, HasTappableFeatures = true,
                BackgroundColor = Color.Beige };
			mapbox.RenderingFinished += Mapbox_RenderingFinished;
			
			// Each path names a property on the inner view's binding context. The mode is left to
			// each property's default.
			mapbox.SetBinding(MapboxView.MapTouchesMovedCommandProperty, "MapTouchesMovedCommand");
			mapbox.SetBinding(MapboxView.MapTappedCommandProperty, "MapTappedCommand");
			mapbox.SetBinding(MapboxView.MapLongTappedCommandProperty, "MapLongTappedCommand");
			mapbox.SetBinding(MapboxView.MapRotatedCommandProperty, "MapRotatedCommand");
			mapbox.SetBinding(MapboxView.MapPannedCommandProperty, "MapPannedCommand");
			mapbox.SetBinding(MapboxView.CompassTappedCommandProperty, "CompassTappedCommand");

			mapbox.SetBinding(MapboxView.ShowCalloutFuncProperty, "ShowCallout");
			mapbox.SetBinding(MapboxView.HideCalloutFuncProperty, "HideCallout");

			// TwoWay lets changes made on the map, such as rotation or camera moves, flow back to
			// the bound properties.
			mapbox.SetBinding(MapboxView.RotateEnabledProperty, "RotationEnabled", BindingMode.TwoWay);
			mapbox.SetBinding(MapboxView.PitchEnabledProperty, "TiltEnabled", BindingMode.TwoWay);
			mapbox.SetBinding(MapboxView.KeyTargetCameraProperty, "KeyTargetCamera", BindingMode.TwoWay);
			mapbox.SetBinding(MapboxView.FineTargetCameraProperty, "FineTargetCamera", BindingMode.TwoWay);
			// OneWayToSource means the map only writes its current camera to the context and never
			// reads it back.
			mapbox.SetBinding(MapboxView.CurrentCameraProperty, "CurrentCamera", BindingMode.OneWayToSource);

			mapbox.SetBinding(MapboxView.MapStyleProperty, "MapStyle", BindingMode.OneWay);
			mapbox.SetBinding(MapboxView.OverlaysProperty, "Overlays", BindingMode.OneWay);

			// The map supplies this function to the context, rather than receiving one from it.
			mapbox.SetBinding(MapboxView.GetLatLonFuncProperty, "GetLatLonFunc", BindingMode.OneWayToSource);

			mapbox.SetBinding(MapboxView.GetTrackedRideFeatureIDsInRectFuncProperty, "GetTrackedRideFeatureIDsInRectFunc");
			mapbox.SetBinding(MapboxView.AreControlPointFeaturesInRectFuncProperty, "AreControlPointFeaturesInRectFunc");
			mapbox.SetBinding(MapboxView.GetTrailSystemByCoordinateFuncProperty, "GetTrailSystemByCoordinateFunc");

			mapbox.SetBinding(MapboxView.IsCompassVisibleProperty, "IsCompassVisible", BindingMode.OneWay);
            mapbox.SetBinding(MapboxView.FunctionsProperty, "MapFunctions");
            mapbox.SetBinding(MapboxView.DoubleTapEnabledProperty, "DoubleTapEnabled");
            mapbox.SetBinding(MapboxView.QuickZoomEnabledProperty, "QuickZoomEnabled");

            mapbox.SetBinding(MapboxView.ReceiveMapTouchesMovedEventsProperty, "RecieveMapTouchesMovedEvents");

            mapbox.SetBinding(MapboxView.LayerAnimatorsProperty, "LayerAnimators");
            mapbox.SetBinding(MapboxView.UpdateCameraWhenPanningProperty, "UpdateCurrentCameraWhenPanning");

            // An AbsoluteLayout with proportional bounds (0, 0, 1, 1) and AbsoluteLayoutFlags.All
            // sizes the map to the full width and height of the layout.
            var result = new AbsoluteLayout
            {
	            HorizontalOptions = LayoutOptions.Fill,
	            VerticalOptions = LayoutOptions.Fill
            };
			result.Children.Add(mapbox);
			AbsoluteLayout.SetLayoutBounds(mapbox, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mapbox, AbsoluteLayoutFlags.All);
			Content = result;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// This is needed because the inner view is not a child in the usual sense at
			// construction, so its bindings would keep pointing at the old context.
			mapbox.BindingContext = BindingContext;
		}

		private void Mapbox_RenderingFinished(object sender, bool isFullyRendered)
		{
			// Partial renders are dropped, so subscribers hear only about fully rendered frames,
			// with empty event args.
			if (isFullyRendered)
			{
				RenderingFinished?.Invoke(this, EventArgs.Empty);
			}
		}
    }
}
