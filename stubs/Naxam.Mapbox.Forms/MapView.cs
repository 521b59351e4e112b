// Stand-in for Naxam.Controls.Forms.MapView (the Mapbox map control of Naxam.Mapbox.Forms): its bindable properties only; with no device, nothing is drawn.
using System.Windows.Input;
using Xamarin.Forms;

namespace Naxam.Controls.Forms
{
    public class MapView : View
    {
        public static readonly BindableProperty MapStyleProperty = BindableProperty.Create(nameof(MapStyle), typeof(MapStyle), typeof(MapView));
        /// <summary>
        /// Nothing in this stub ever sets Functions, and no style load or render ever runs the Did…
        /// commands, so Functions stays null. In Naxam.Mapbox.Forms the platform renderer assigns
        /// Functions, which is why this binding flows one way to source, and it runs those commands
        /// when the map loads and draws.
        /// </summary>
        public static readonly BindableProperty FunctionsProperty = BindableProperty.Create(nameof(Functions), typeof(IMapFunctions), typeof(MapView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty RotateEnabledProperty = BindableProperty.Create(nameof(RotateEnabled), typeof(bool), typeof(MapView), true);
        public static readonly BindableProperty PitchEnabledProperty = BindableProperty.Create(nameof(PitchEnabled), typeof(bool), typeof(MapView), true);
        public static readonly BindableProperty DoubleTapEnabledProperty = BindableProperty.Create(nameof(DoubleTapEnabled), typeof(bool), typeof(MapView), true);
        public static readonly BindableProperty QuickZoomEnabledProperty = BindableProperty.Create(nameof(QuickZoomEnabled), typeof(bool), typeof(MapView), true);
        public static readonly BindableProperty DidFinishLoadingStyleCommandProperty = BindableProperty.Create(nameof(DidFinishLoadingStyleCommand), typeof(ICommand), typeof(MapView));
        public static readonly BindableProperty DidFinishRenderingCommandProperty = BindableProperty.Create(nameof(DidFinishRenderingCommand), typeof(ICommand), typeof(MapView));
        public static readonly BindableProperty CenterProperty = BindableProperty.Create(nameof(Center), typeof(object), typeof(MapView));
        public static readonly BindableProperty RegionDidChangeCommandProperty = BindableProperty.Create(nameof(RegionDidChangeCommand), typeof(ICommand), typeof(MapView));

        public MapStyle MapStyle { get => (MapStyle)GetValue(MapStyleProperty); set => SetValue(MapStyleProperty, value); }
        public IMapFunctions Functions { get => (IMapFunctions)GetValue(FunctionsProperty); set => SetValue(FunctionsProperty, value); }
        public bool RotateEnabled { get => (bool)GetValue(RotateEnabledProperty); set => SetValue(RotateEnabledProperty, value); }
        public bool PitchEnabled { get => (bool)GetValue(PitchEnabledProperty); set => SetValue(PitchEnabledProperty, value); }
        public bool DoubleTapEnabled { get => (bool)GetValue(DoubleTapEnabledProperty); set => SetValue(DoubleTapEnabledProperty, value); }
        public bool QuickZoomEnabled { get => (bool)GetValue(QuickZoomEnabledProperty); set => SetValue(QuickZoomEnabledProperty, value); }
        public ICommand DidFinishLoadingStyleCommand { get => (ICommand)GetValue(DidFinishLoadingStyleCommandProperty); set => SetValue(DidFinishLoadingStyleCommandProperty, value); }
        public ICommand DidFinishRenderingCommand { get => (ICommand)GetValue(DidFinishRenderingCommandProperty); set => SetValue(DidFinishRenderingCommandProperty, value); }
        public object Center { get => GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public ICommand RegionDidChangeCommand { get => (ICommand)GetValue(RegionDidChangeCommandProperty); set => SetValue(RegionDidChangeCommandProperty, value); }
    }
}
