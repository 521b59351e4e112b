/*
 * Shows a horizontal row of buttons, one for each option of a DistancePickerViewModel set as the
 * binding context. Each time the context changes, the row is cleared and rebuilt; any other
 * context leaves it empty. Each button uses its option as its binding context, so its command and
 * colors bind to that option's members.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Effect = Xamarin.Forms.Effect;

namespace DalleVik.Portable.Pages
{
    public class DistancePickerView : ContentView
    {
        private StackLayout listView;
        public DistancePickerView()
        {
            Content = listView = new StackLayout {Orientation = StackOrientation.Horizontal};

            // Options are read only when the context changes, so later changes to the Options
            // collection do not add or remove buttons.
            BindingContextChanged += (s, e) =>
            {
                UpdateView();
            };
        }

        void UpdateView()
        {
            // Clearing first keeps buttons from a previous model from lingering after a context
            // switch.
            listView.Children.Clear();

            if (!(BindingContext is DistancePickerViewModel viewModel))
                return;

            UpdateOptions(viewModel);
        }

        void UpdateOptions(DistancePickerViewModel viewModel)
        {
            foreach (var d in viewModel.Options)
            {
                var button = new Button()
                {
                    FontSize = FontHelper.Medium,
                    VerticalOptions = LayoutOptions.Fill,
                    TextColor = ColorPalette.Black,
                    FontFamily = CustomFontFamily.Standard,
                    Font = Font.Default,
                    FontAttributes = FontAttributes.None,
                    Text = d.Text,
                    BindingContext = d,
                    CommandParameter = d,
                    Padding = new Thickness(6.0, 0.0)
                };
                button.Effects.Add(Effect.Resolve("RideCommand.NoCapsButtonTextEffect"));

                // This binds against the button's own context, the option d, not the view model.
                button.SetBinding(Button.CommandProperty, "SelectDistanceCommand");

                // A selected option is shown with the primary app color behind white text, and
                // others are white behind black text.
                button.SetBinding(VisualElement.BackgroundColorProperty, "IsSelected",
                    converter: new SourceToTargetTypeConverter<bool, Color>((selected) =>
                    selected ? ColorPalette.PrimaryAppColor : ColorPalette.White));
                button.SetBinding(Button.TextColorProperty, "IsSelected",
                    converter: new SourceToTargetTypeConverter<bool, Color>((selected) =>
                    selected ? ColorPalette.White : ColorPalette.Black));

                listView.Children.Add(button);
            }
        }
    }
}
