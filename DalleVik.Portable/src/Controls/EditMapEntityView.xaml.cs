/*
 * Binds an editing form to its page model, giving the map box the model's MapViewModel and the
 * color picker Model.Color. HandleAppearing switches Android soft input to Resize and subscribes
 * to keyboard and color events. HandleDisappearing restores Pan, drops the keyboard handlers and
 * detaches the map, so the two calls are paired per appearance.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace DalleVik.Portable.Controls
{
    public partial class EditMapEntityView : ContentView
    {
        PageModels.EditMapEntityPageModel viewModel;
        Services.IKeyboardService keyboardService;

        public EditMapEntityView(PageModels.EditMapEntityPageModel pageModel, Services.IKeyboardService keyboardService)
        {
            InitializeComponent();

            BindingContext = viewModel = pageModel;
            mapBox.BindingContext = viewModel.MapViewModel;
            colorPicker.SetBinding(ColorPickerGrid.ColorProperty, "Model.Color");

            this.keyboardService = keyboardService;
        }

        public void HandleAppearing()
        {
            Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            keyboardService.KeyboardShowing += KeyboardService_KeyboardShowing;
            keyboardService.KeyboardHiding += KeyboardService_KeyboardHiding;
            colorPicker.ColorChanged += ColorPicker_ColorChanged;
        }

        public void HandleDisappearing()
        {
            Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
            keyboardService.KeyboardShowing -= KeyboardService_KeyboardShowing;
            keyboardService.KeyboardHiding -= KeyboardService_KeyboardHiding;

            // Clearing the map's binding, the field and the model's MapViewModel detaches the map,
            // and mapBox stays null afterwards.
            mapBox.BindingContext = null;
            mapBox = null;
            viewModel.MapViewModel = null;
        }

        void ColorPicker_ColorChanged(object sender, Models.EntityColor e)
        {
            App.Localytics.TagEvent(AnalyticsEventTags.EditRideRecordingPage.TapChangeRideColor, new Dictionary<string, string> {
                { "color chosen", e.ToString() }
            });

            viewModel.PreviewModelColorChange(e);
        }

        private void KeyboardService_KeyboardShowing(object sender, Services.KeyboardHeightEventArgs e)
        {
            // Bottom padding equal to the keyboard height lifts the content clear of it, e.g. a
            // 300-unit keyboard gives Thickness(0, 0, 0, 300).
            Padding = new Thickness(0, 0, 0, e.Height);
        }

        private void KeyboardService_KeyboardHiding(object sender, Services.KeyboardHeightEventArgs e)
        {
            // A single number converts to a uniform thickness, so all four sides return to 0.
            Padding = 0;
        }
    }
}
