/*
 * Shows a map bound to the page model's map view model, overlays a centered location marker, and
 * pads itself above the soft keyboard while visible. HandleAppearing and HandleDisappearing are
 * meant to be paired: the first switches Android to resize mode and subscribes to keyboard events,
 * and the second reverses both and then releases the map binding and the page model's map view
 * model.
 */
using DalleVik.Portable.Effects;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Map.Mapbox;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace DalleVik.Portable.Controls
{
    public partial class EditMapEntityTransparentView
    {
        private EditRidePlanningPageModel viewModel;
        private IKeyboardService keyboardService;
        private SetLocationMarker setLocationMarker;

        public EditMapEntityTransparentView(EditRidePlanningPageModel pageModel, IKeyboardService keyboardService)
        {
            InitializeComponent();
            BindingContext = viewModel = pageModel;
            mapBox.BindingContext = viewModel.MapViewModel;
            this.keyboardService = keyboardService;
            AddSetLocationMarkerToPageGrid();
        }

        public void HandleAppearing()
        {
            Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            keyboardService.KeyboardShowing += KeyboardService_KeyboardShowing;
            keyboardService.KeyboardHiding += KeyboardService_KeyboardHiding;
        }

        public void HandleDisappearing()
        {
            Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);

            keyboardService.KeyboardShowing -= KeyboardService_KeyboardShowing;
            keyboardService.KeyboardHiding -= KeyboardService_KeyboardHiding;

            // The binding is cleared before the map reference is dropped. After this, mapBox stays
            // null for the rest of the view's life.
            mapBox.BindingContext = null;
            mapBox = null;
            viewModel.OnDisappearing();
            viewModel.MapViewModel = null;
        }

        private void KeyboardService_KeyboardShowing(object sender, KeyboardHeightEventArgs e)
        {
            // A bottom padding equal to the keyboard height keeps content above the keyboard.
            Padding = new Thickness(0, 0, 0, e.Height);
        }

        private void KeyboardService_KeyboardHiding(object sender, KeyboardHeightEventArgs e)
        {
            Padding = 0;
        }

        private void AddSetLocationMarkerToPageGrid()
        {
            // This is a platform-dependent extra offset. It is added to the marker's upward shift.
            var statusBarHeight = LegacyFunctions.OnPlatform(6, 7, 0);

            setLocationMarker = new SetLocationMarker
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TranslationY = -25 - statusBarHeight,
            };

            setLocationMarker.SetImageAndShow(SetLocationMarkerType.RidePlanningControlPoint, -20);
            // The marker is placed in the grid's first row and column.
            pageGrid.Children.Add(setLocationMarker, 0, 0);
        }
    }
}
