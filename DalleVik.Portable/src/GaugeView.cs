/*
 * Builds a horizontal row for one gauge model: an icon, the value text and a smaller units text.
 * The constructor binds both labels and the row's visibility to the model, so the view follows
 * later changes to it. The value label's text color also comes from the value string, through a
 * nested converter that applies a caller-supplied function.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Platform.Services;
using System.Globalization;

namespace DalleVik.Portable
{
    public class GaugeView : StackLayout
    {
        static Func<string, Xamarin.Forms.Color> whiteColorFunction = (string a) => Color.White;

        public GaugeView(GaugeViewModel model, bool big, XLabs.Platform.Device.IDisplay display, Func<string, Color> colorFunction = null)
        {
            Orientation = StackOrientation.Horizontal;

            // Without a function, every value is drawn in white.
            if (colorFunction == null)
                colorFunction = _ => Color.White;

            Image image = new Image()
            {
                Source = ImageSource.FromResource(model.Icon),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Scale = 0.45 * display.Ydpi / 160
            };

            // Font sizes: a big gauge uses 42 and 24, a small one uses 26 and 12.
            int size = big ? 42 : 26;
            int sizeTiny = big ? 24 : 12;

            Xamarin.Forms.Label labelValue = new Xamarin.Forms.Label
            {
                TextColor = ColorPalette.White,
                FontSize = size,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            labelValue.BindingContext = model;
            labelValue.SetBinding<GaugeViewModel>(Label.TextProperty, vm => vm.Value);
            // This binding replaces the fixed white TextColor set above, so the color changes
            // whenever Value changes.
            labelValue.SetBinding<GaugeViewModel>(Label.TextColorProperty, vm => vm.Value, converter: new GaugeColorConverter(colorFunction));

            Xamarin.Forms.Label labelUnits = new Xamarin.Forms.Label
            {
                TextColor = ColorPalette.White,
                FontSize = sizeTiny,
                TranslationY = (size - sizeTiny) * 0.4,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            labelUnits.BindingContext = model;
            labelUnits.SetBinding<GaugeViewModel>(Label.TextProperty, vm => vm.Units);

            BindingContext = model;

            this.SetBinding<GaugeViewModel>(Xamarin.Forms.VisualElement.IsVisibleProperty, vm => vm.IsVisible);

            Padding = 0;
            Orientation = StackOrientation.Horizontal;
            Children.Add(image);
            Children.Add(labelValue);
            Children.Add(labelUnits);
        }

        class GaugeColorConverter : IValueConverter
        {
            /// <summary>
            /// The color function.
            /// </summary>
            private Func<string, Color> colorFunction;

            public GaugeColorConverter(Func<string, Color> colorFunction)
            {
                this.colorFunction = colorFunction;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Converts only when the binding target is a Color; for any other target type it
                // returns null.
                if (targetType == typeof(Color))
                {
                    // A cast that fails when the bound value is not a string.
                    string val = (string)value;
                    return this.colorFunction(val);
                }
                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The binding is one-way, so nothing is converted back.
                return null;
            }
        }
    }
}
