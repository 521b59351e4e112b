/*
 * Extends the base map control with bindable properties that connect a view model to the map.
 * TwoWay flags, margins and gesture commands come from the bound model. OneWayToSource delegates
 * for coordinate lookup, callouts, feature queries and camera updates are assigned on the view and
 * pushed back to the model. OneWay camera targets forward each new non-null CameraUpdate to
 * UpdateCameraAction. Each CLR wrapper skips a value equal to the current one, calls SetValue and
 * then raises PropertyChanged by its own name. The constructor turns the base control's
 * style-loaded and render-finished commands into the StyleLoaded and RenderingFinished events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DalleVik.Portable.Map.Animations;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Map.Mapbox
{
    public class MapboxView : Naxam.Controls.Forms.MapView
    {
        /// <summary>
        /// TwoWay, so a value changed on the view is also written back to the bound source; the
        /// default is false.
        /// </summary>
        public static readonly BindableProperty HasTappableFeaturesProperty =
            BindableProperty.Create(nameof(HasTappableFeatures), typeof(bool), typeof(MapboxView), default(bool), BindingMode.TwoWay);

        public static readonly BindableProperty ReceiveMapTouchesMovedEventsProperty =
            BindableProperty.Create(nameof(ReceiveMapTouchesMovedEvents), typeof(bool), typeof(MapboxView), default(bool), BindingMode.TwoWay);

        public static readonly BindableProperty UpdateCameraWhenPanningProperty =
            BindableProperty.Create(nameof(UpdateCameraWhenPanning), typeof(bool), typeof(MapboxView), default(bool), BindingMode.TwoWay);

        /// <summary>
        /// Gesture commands are stored for whatever handles map input; nothing in this class
        /// executes them.
        /// </summary>
        public static readonly BindableProperty MapTouchesMovedCommandProperty =
            BindableProperty.Create(nameof(MapTouchesMovedCommand), typeof(CommandEx), typeof(MapboxView), null, BindingMode.TwoWay);

        public static readonly BindableProperty MapTappedCommandProperty =
            BindableProperty.Create(nameof(MapTappedCommand), typeof(CommandEx), typeof(MapboxView), null, BindingMode.TwoWay);

        public static readonly BindableProperty MapLongTappedCommandProperty =
            BindableProperty.Create(nameof(MapLongTappedCommand), typeof(CommandEx), typeof(MapboxView), null, BindingMode.TwoWay);

        public static readonly BindableProperty MapRotatedCommandProperty =
            BindableProperty.Create(nameof(MapRotatedCommand), typeof(CommandEx), typeof(MapboxView), null, BindingMode.TwoWay);

        public static readonly BindableProperty MapPannedCommandProperty =
            BindableProperty.Create(nameof(MapPannedCommand), typeof(CommandEx), typeof(MapboxView), null, BindingMode.TwoWay);

        public static readonly BindableProperty CompassTappedCommandProperty =
            BindableProperty.Create(nameof(CompassTappedCommand), typeof(CommandEx), typeof(MapboxView), null, BindingMode.TwoWay);

        /// <summary>
        /// OneWayToSource: a delegate assigned on the view is pushed to the bound model so the
        /// model can call into the map, while the model cannot replace it through the binding.
        /// </summary>
        public static readonly BindableProperty ShowCalloutFuncProperty = BindableProperty.Create(nameof(ShowCalloutFunc), typeof(MapView.ShowCalloutFunc), typeof(MapboxView), default(MapView.ShowCalloutFunc),
                BindingMode.OneWayToSource);

        public static readonly BindableProperty HideCalloutFuncProperty = BindableProperty.Create(nameof(HideCalloutFunc), typeof(MapView.HideCalloutFunc), typeof(MapboxView), default(MapView.HideCalloutFunc),
                BindingMode.OneWayToSource);

        public static readonly BindableProperty OverlaysProperty = BindableProperty.Create(
            propertyName: nameof(Overlays),
            returnType: typeof(ObservableCollection<MapOverlay>),
            declaringType: typeof(MapboxView),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (sender, oldValue, newValue) => ((MapboxView)sender).Overlays = (ObservableCollection<MapOverlay>)newValue);

        /// <summary>
        /// Defaults to null, so GetLatLon returns null until a conversion delegate has been
        /// assigned on the view.
        /// </summary>
        public static readonly BindableProperty GetLatLonFuncProperty = BindableProperty.Create(
            propertyName: nameof(GetLatLonFunc),
            returnType: typeof(Func<double, double, ILatLon>),
            declaringType: typeof(MapView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWayToSource);

        /// <summary>
        /// The registered name comes from GetTrackedRideFeaturesInRectFunc, the wrapper that reads
        /// and writes this field, even though the field's own name differs.
        /// </summary>
        public static readonly BindableProperty GetTrackedRideFeatureIDsInRectFuncProperty = BindableProperty.Create(
            propertyName: nameof(GetTrackedRideFeaturesInRectFunc),
            returnType: typeof(Func<IEnumerable<string>>),
            declaringType: typeof(MapView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWayToSource);

        public static readonly BindableProperty AreControlPointFeaturesInRectFuncProperty = BindableProperty.Create(
            propertyName: nameof(AreControlPointFeaturesInRectFunc),
            returnType: typeof(Func<ILatLon, bool>),
            declaringType: typeof(MapView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWayToSource);

        public static readonly BindableProperty GetTrailSystemByCoordinateFuncProperty =
            BindableProperty.Create(nameof(GetTrailSystemByCoordinateFunc), typeof(Func<ILatLon, MapFeature>), typeof(MapView), default(Func<ILatLon, MapFeature>),
                BindingMode.OneWayToSource);

        /// <summary>
        /// The default CameraState is created once when the type initializes, so every view that
        /// has not been assigned its own camera returns that same shared instance.
        /// </summary>
        public static readonly BindableProperty CurrentCameraProperty = BindableProperty.Create(nameof(CurrentCamera), typeof(CameraState), typeof(MapboxView),
            new CameraState(),
            BindingMode.OneWayToSource);

        /// <summary>
        /// Runs only when the stored value changes. A null value is ignored, and if
        /// UpdateCameraAction is unassigned the update is dropped, so its completion handler never
        /// runs.
        /// </summary>
        public static readonly BindableProperty KeyTargetCameraProperty =
            BindableProperty.Create(nameof(KeyTargetCamera), typeof(CameraUpdate), typeof(MapboxView), default(CameraUpdate), BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue != null)
                    {
                        var view = (MapboxView)bindable;
                        var c = (CameraUpdate)newValue;
                        view.UpdateCameraAction?.Invoke(c, c.CompletionHandlerAction);
                    }
                });

        /// <summary>
        /// Forwards exactly like KeyTargetCamera. The two properties are independent, and both feed
        /// the single UpdateCameraAction in the order their values change.
        /// </summary>
        public static readonly BindableProperty FineTargetCameraProperty =
            BindableProperty.Create(nameof(FineTargetCamera), typeof(CameraUpdate), typeof(MapboxView), default(CameraUpdate), BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue != null)
                    {
                        var view = (MapboxView)bindable;
                        var c = (CameraUpdate)newValue;
                        view.UpdateCameraAction?.Invoke(c, c.CompletionHandlerAction);
                    }
                });

        public static readonly BindableProperty LayerAnimatorsProperty =
            BindableProperty.Create(nameof(LayerAnimators), typeof(IEnumerable<ILayerAnimator>), typeof(MapboxView), default(IEnumerable<ILayerAnimator>), BindingMode.OneWay);

        /// <summary>
        /// OneWayToSource: assigned on the view and pushed to the model. The two camera-target
        /// callbacks above are its only callers in this class.
        /// </summary>
        public static readonly BindableProperty UpdateCameraActionProperty = BindableProperty.Create(nameof(UpdateCameraAction), typeof(Action<CameraUpdate, Action>), typeof(MapboxView),
            default(Action<CameraUpdate, Action>), BindingMode.OneWayToSource);

        /// <summary>
        /// The compass starts visible, unlike the other flags, which default to false.
        /// </summary>
        public static readonly BindableProperty IsCompassVisibleProperty = BindableProperty.Create(nameof(IsCompassVisible), typeof(bool), typeof(MapboxView), true, BindingMode.TwoWay);

        public static readonly BindableProperty TopMarginProperty = BindableProperty.Create(nameof(TopMargin), typeof(double), typeof(MapboxView), default(double), BindingMode.TwoWay);

        public static readonly BindableProperty BottomMarginProperty = BindableProperty.Create(nameof(BottomMargin), typeof(double), typeof(MapboxView), default(double), BindingMode.TwoWay);

        /// <summary>
        /// Raised from DidFinishLoadingStyleCommand, with the style the base control reports.
        /// </summary>
        public event EventHandler<Naxam.Controls.Forms.MapStyle> StyleLoaded;
        /// <summary>
        /// The argument is the base control's flag for whether rendering completed fully, passed on
        /// unchanged.
        /// </summary>
        public event EventHandler<bool> RenderingFinished;

        public const float RectangleRadius = 44f;
        private ScaleBarView _scaleBarView;

        /// <summary>
        /// Replaces the base control's two completion commands, so those notifications reach
        /// subscribers only through StyleLoaded and RenderingFinished. Assigning either command
        /// elsewhere later would detach the matching event.
        /// </summary>
        public MapboxView()
            : base()
        {
            this.DidFinishLoadingStyleCommand = new Command<Naxam.Controls.Forms.MapStyle>(HandleStyleLoaded);

            // Raises RenderingFinished directly in the lambda instead of going through a separate
            // handler method.
            this.DidFinishRenderingCommand = new Command<bool>(isFullyRendered => RenderingFinished?.Invoke(this, isFullyRendered));
        }

        /// <summary>
        /// Backed by a plain field rather than a bindable property, so it cannot be data-bound;
        /// OnPropertyChanged still reports it under its member name.
        /// </summary>
        public ScaleBarView Scalebar
        {
            get => _scaleBarView;
            set
            {
                if (Equals(_scaleBarView, value))
                    return;
                _scaleBarView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bindings write through SetValue directly and bypass this setter, so the Equals guard and
        /// the extra OnPropertyChanged apply only to assignments made in code.
        /// </summary>
        public IEnumerable<ILayerAnimator> LayerAnimators
        {
            get => (IEnumerable<ILayerAnimator>)GetValue(LayerAnimatorsProperty);
            set
            {
                // Equals falls back to reference equality unless the runtime collection type
                // overrides it, so a new collection holding the same animators is still stored.
                if (Equals(LayerAnimators, value))
                    return;
                SetValue(LayerAnimatorsProperty, value);
                OnPropertyChanged();
            }
        }

        public bool HasTappableFeatures
        {
            get => (bool)GetValue(HasTappableFeaturesProperty);
            set
            {
                if (HasTappableFeatures == value)
                    return;
                SetValue(HasTappableFeaturesProperty, value);
                OnPropertyChanged();
            }
        }

        public bool UpdateCameraWhenPanning
        {
            get => (bool)GetValue(UpdateCameraWhenPanningProperty);
            set
            {
                if (UpdateCameraWhenPanning == value)
                    return;
                SetValue(UpdateCameraWhenPanningProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ReceiveMapTouchesMovedEvents
        {
            get => (bool)GetValue(ReceiveMapTouchesMovedEventsProperty);
            set
            {
                if (ReceiveMapTouchesMovedEvents == value)
                    return;
                SetValue(ReceiveMapTouchesMovedEventsProperty, value);
                OnPropertyChanged();
            }
        }

        public Action<CameraUpdate, Action> UpdateCameraAction
        {
            get => (Action<CameraUpdate, Action>)GetValue(UpdateCameraActionProperty);
            set
            {
                if (Equals(UpdateCameraAction, value))
                    return;
                SetValue(UpdateCameraActionProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsCompassVisible
        {
            get => (bool)GetValue(IsCompassVisibleProperty);
            set
            {
                if (IsCompassVisible == value)
                    return;

                SetValue(IsCompassVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public double TopMargin
        {
            get => (double)GetValue(TopMarginProperty);
            set
            {
                // Exact double comparison: any different value, however small the difference, is
                // stored and announced.
                if (TopMargin == value)
                    return;

                SetValue(TopMarginProperty, value);
                OnPropertyChanged();
            }
        }

        public double BottomMargin
        {
            get => (double)GetValue(BottomMarginProperty);
            set
            {
                if (BottomMargin == value)
                    return;

                SetValue(BottomMarginProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored independently of ReceiveMapTouchesMovedEvents; this class does not tie the flag
        /// to the command.
        /// </summary>
        public CommandEx MapTouchesMovedCommand
        {
            get => (CommandEx)GetValue(MapTouchesMovedCommandProperty);
            set
            {
                if (Equals(MapTouchesMovedCommand, value))
                    return;

                SetValue(MapTouchesMovedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public CommandEx MapTappedCommand
        {
            get => (CommandEx)GetValue(MapTappedCommandProperty);
            set
            {
                if (Equals(MapTappedCommand, value))
                    return;

                SetValue(MapTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public CommandEx MapLongTappedCommand
        {
            get => (CommandEx)GetValue(MapLongTappedCommandProperty);
            set
            {
                if (Equals(MapLongTappedCommand, value))
                    return;

                SetValue(MapLongTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public CommandEx MapRotatedCommand
        {
            get => (CommandEx)GetValue(MapRotatedCommandProperty);
            set
            {
                if (Equals(MapRotatedCommand, value))
                    return;

                SetValue(MapRotatedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public CommandEx MapPannedCommand
        {
            get => (CommandEx)GetValue(MapPannedCommandProperty);
            set
            {
                if (Equals(MapPannedCommand, value))
                    return;

                SetValue(MapPannedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public CommandEx CompassTappedCommand
        {
            get => (CommandEx)GetValue(CompassTappedCommandProperty);
            set
            {
                if (Equals(CompassTappedCommand, value))
                    return;
                SetValue(CompassTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposes the callout delegate to the model so it can show a callout on the map. Until
        /// something assigns it, the getter returns null.
        /// </summary>
        public MapView.ShowCalloutFunc ShowCalloutFunc
        {
            get => (MapView.ShowCalloutFunc)GetValue(ShowCalloutFuncProperty);
            set
            {
                if (Equals(ShowCalloutFunc, value))
                    return;

                SetValue(ShowCalloutFuncProperty, value);
                OnPropertyChanged();
            }
        }

        public MapView.HideCalloutFunc HideCalloutFunc
        {
            get => (MapView.HideCalloutFunc)GetValue(HideCalloutFuncProperty);
            set
            {
                if (Equals(HideCalloutFunc, value))
                    return;

                SetValue(HideCalloutFuncProperty, value);
                OnPropertyChanged();
            }
        }

        public ObservableCollection<MapOverlay> Overlays
        {
            get => (ObservableCollection<MapOverlay>)GetValue(OverlaysProperty);
            set
            {
                if (Equals(Overlays, value))
                    return;

                SetValue(OverlaysProperty, value);
                OnPropertyChanged();
            }
        }

        public Func<double, double, ILatLon> GetLatLonFunc
        {
            get => (Func<double, double, ILatLon>)GetValue(GetLatLonFuncProperty);
            set
            {
                if (Equals(GetLatLonFunc, value))
                    return;

                SetValue(GetLatLonFuncProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The delegate takes no arguments and returns feature id strings, so any area it searches
        /// is decided by whoever supplies it.
        /// </summary>
        public Func<IEnumerable<string>> GetTrackedRideFeaturesInRectFunc
        {
            get => (Func<IEnumerable<string>>)GetValue(GetTrackedRideFeatureIDsInRectFuncProperty);
            set
            {
                if (Equals(GetTrackedRideFeaturesInRectFunc, value))
                    return;

                SetValue(GetTrackedRideFeatureIDsInRectFuncProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The delegate takes a single coordinate and answers with a bool; null until assigned on
        /// the view.
        /// </summary>
        public Func<ILatLon, bool> AreControlPointFeaturesInRectFunc
        {
            get => (Func<ILatLon, bool>)GetValue(AreControlPointFeaturesInRectFuncProperty);
            set
            {
                if (Equals(AreControlPointFeaturesInRectFunc, value))
                    return;

                SetValue(AreControlPointFeaturesInRectFuncProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The delegate returns the MapFeature for a coordinate; both argument and result types
        /// come from this file's declarations.
        /// </summary>
        public Func<ILatLon, MapFeature> GetTrailSystemByCoordinateFunc
        {
            get => (Func<ILatLon, MapFeature>)GetValue(GetTrailSystemByCoordinateFuncProperty);
            set
            {
                if (Equals(GetTrailSystemByCoordinateFunc, value))
                    return;

                SetValue(GetTrailSystemByCoordinateFuncProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// OneWayToSource: a camera assigned here flows to the model, and a value set by the model
        /// is not read back into the view.
        /// </summary>
        public CameraState CurrentCamera
        {
            get => (CameraState)GetValue(CurrentCameraProperty);
            set
            {
                if (Equals(CurrentCamera, value))
                    return;

                SetValue(CurrentCameraProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A value that Equals the current one is skipped both here and by SetValue, so the
        /// property-changed callback does not run again. To move the camera again with the same
        /// update, assign a new CameraUpdate instance.
        /// </summary>
        public CameraUpdate KeyTargetCamera
        {
            get => (CameraUpdate)GetValue(KeyTargetCameraProperty);
            set
            {
                if (Equals(KeyTargetCamera, value))
                    return;

                SetValue(KeyTargetCameraProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Follows the same Equals rule as KeyTargetCamera. Clearing the property to null stores
        /// null without invoking UpdateCameraAction.
        /// </summary>
        public CameraUpdate FineTargetCamera
        {
            get => (CameraUpdate)GetValue(FineTargetCameraProperty);
            set
            {
                if (Equals(FineTargetCamera, value))
                    return;

                SetValue(FineTargetCameraProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns null instead of throwing when GetLatLonFunc has not been assigned, so callers
        /// must handle a null coordinate.
        /// </summary>
        public ILatLon GetLatLon(double x, double y) => GetLatLonFunc?.Invoke(x, y);

        /// <summary>
        /// Target of DidFinishLoadingStyleCommand, wired in the constructor. Subscribers receive
        /// this view as the sender.
        /// </summary>
        private void HandleStyleLoaded(Naxam.Controls.Forms.MapStyle style)
        {
            StyleLoaded?.Invoke(this, style);
        }

        private void HandleRenderingFinished(bool isFullyLoaded)
        {
            RenderingFinished?.Invoke(this, isFullyLoaded);
        }
    }
}
