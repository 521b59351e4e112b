/*
 * Builds a scrolling weather panel in code and binds its labels to a TrailSystemDrawerViewModel.
 * Font sizes are chosen once from the display height, measured in device-independent units. A
 * two-column grid holds snow depth or rainfall (depending on AppConfig.AppSku) at top left,
 * sunrise and sunset stacked at top right, and temperature with current conditions across the
 * bottom. The view sets no BindingContext of its own, so bound text arrives only once a context of
 * that view-model type reaches it, either directly or inherited from a parent.
 */
using Xamarin.Forms;
using XLabs.Platform.Services;
using XLabs.Platform.Device;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
    /// <summary>
    /// A ScrollView whose Content is a single grid, so the panel scrolls whenever that grid is
    /// taller than the space it is given.
    /// </summary>
    public class TrailSystemWeatherView : ScrollView
    {
        /// <summary>
        /// All layout happens once here and no controls are kept in fields, so later updates reach
        /// the panel only through the bindings. The display is used only to read its height.
        /// </summary>
        public TrailSystemWeatherView(IDisplay display)
        {

            //estimate based on screensize
            int degreeFontSize = 100;
            // These defaults stay in effect for heights of 667 and above.
            int conditionsFontSize = 46;
            double bottomFont = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            double size = display.DipHeight();
            // Three height bands pick the temperature, conditions and time fonts. At 500 the
            // result is 50, 24 and Medium; at 600 it is 65, 35 and Medium; at 700 it is 100, 46
            // and Large. The `size >= 568` test on the else branch is always true there, because
            // smaller sizes were already caught.
            if (size < 568)
            {
                degreeFontSize = 50;
                conditionsFontSize = 24;
                bottomFont = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            }
            else if (size >= 568 && size < 667)
            {
                degreeFontSize = 65;
                conditionsFontSize = 35;
                bottomFont = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            }


            //Define SnowDepth or Rain
            Grid rainFallGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = { 
                new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                 new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
                 new RowDefinition{Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions = {
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Auto)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            // The icon has a fixed 23 by 26 size and is aligned to the end of its cell, so it sits
            // against the number in the middle column.
            Image icon = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,

                WidthRequest = 23,
                HeightRequest = 26
            };

            // This size is Large plus 20 on every screen and does not follow the height bands
            // above.
            Label snowNumber = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 20,
            };
            // TranslationY moves the units up 3 units after layout, without changing how the grid
            // measures the row.
            Label snowUnits = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                TranslationY = -3,
                FontFamily = CustomFontFamily.ItalicMedium,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),

            };
            Label rainFallLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = CustomFontFamily.ItalicMedium,
                TextColor = ColorPalette.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))


            };

            // The SKU is checked only at construction. NONE selects the snowflake icon and
            // snow-depth bindings, and any other value selects the raindrop and rainfall bindings.
            // The same three controls are used in both cases; only the icon, caption and bound
            // properties differ.
            if (AppConfig.AppSku == AppSku.NONE)
            {
                icon.Source = ImageSource.FromResource("DalleVik.Portable.Resources.IconWeatherSnowflake.png");
                rainFallLabel.Text = "Snow Depth";

                snowNumber.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.SnowDepth);
                snowUnits.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.SnowDepthUnits);
            }
            else
            {
                icon.Source = ImageSource.FromResource("DalleVik.Portable.Resources.IconWeatherRaindrop.png");
                rainFallLabel.Text = "Recent Rainfall";

                snowNumber.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.RainFall);
                snowUnits.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.RainFallUnits);
            }

            // Children.Add(view, column, row): the icon, number and units share row 1 across
            // columns 0, 1 and 2. Row 1 and column 1 are Auto between equal star tracks, so the
            // number ends up centred in the cell.
            rainFallGrid.Children.Add(icon, 0, 1);
            rainFallGrid.Children.Add(snowNumber, 1, 1);
            rainFallGrid.Children.Add(snowUnits, 2, 1);
            // The four-argument form takes left, right, top and bottom. Here that means columns 0
            // up to 3, so all three, and row 2 only, which places the caption in the bottom star
            // row. Its Start alignment holds it just under the number.
            rainFallGrid.Children.Add(rainFallLabel, 0, 3, 2, 3);

            //define sunrise / sunset

            Label sunRiseTime = new Label
            {
                Text = "7:02",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                XAlign = TextAlignment.End,
                YAlign = TextAlignment.End,
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = bottomFont,

            };

            // The literal "7:02" is replaced once a bound SunRiseTime value arrives through the
            // binding context. The same applies to the other literal texts that have bindings.
            sunRiseTime.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.SunRiseTime);

            Label sunRiseTimeUnits = new Label
            {
                Text = "am",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.End,
                FontFamily = CustomFontFamily.ItalicMedium,
                FontSize = bottomFont,

            };

            sunRiseTimeUnits.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.SunRiseTimeUnits);

            // Both children fill and expand, so they split the width evenly. Because the time
            // aligns to the end and the suffix to the start, the two meet in the middle, and
            // Spacing 0 keeps them touching.
            StackLayout sunRiseTimeStackH_ = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 0,
                Children = { sunRiseTime, sunRiseTimeUnits }
            };

            // CenterAndExpand centres the caption under the time and suffix pair.
            Label sunRiseLabel = new Label
            {
                Text = "Sunrise",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                YAlign = TextAlignment.Start,
                FontFamily = CustomFontFamily.ItalicMedium,
                TextColor = ColorPalette.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };

            Label sunSetTime = new Label
            {
                Text = "5:05",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                XAlign = TextAlignment.End,
                YAlign = TextAlignment.End,
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = bottomFont,

            };
            sunSetTime.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.SunSetTime);

            Label sunSetTimeUnits = new Label
            {
                Text = "pm",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.End,
                FontFamily = CustomFontFamily.ItalicMedium,
                FontSize = bottomFont,

            };
            sunSetTimeUnits.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.SunSetTimeUnits);

            StackLayout sunSetTimeStackH_ = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 0,
                Children = { sunSetTime, sunSetTimeUnits }
            };

            Label sunSetLabel = new Label
            {
                Text = "Sunset",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                YAlign = TextAlignment.Start,
                FontFamily = CustomFontFamily.ItalicMedium,
                TextColor = ColorPalette.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };

            //define conditions and temperature
            Label temperature = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = degreeFontSize

            };
            // The temperature uses the band-derived degreeFontSize, so it is the element that
            // shrinks most on short screens, going from 100 to 50.
            temperature.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.CurrentTemperature);

            Label currentConditions = new Label
            {
                Text = "Sunny",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = conditionsFontSize,
                XAlign = TextAlignment.Center
            };

            // CurrentConditions replaces the literal "Sunny" once bound. Centre text alignment
            // keeps longer condition strings centred if they wrap.
            currentConditions.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.CurrentConditions);
            Label currentConditionsLabel = new Label
            {
                Text = "Current Conditions",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = CustomFontFamily.ItalicMedium,
                TextColor = ColorPalette.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };

            //define grids

            StackLayout sunRiceSunSetHeaderHorStack_ = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                BackgroundColor = Color.White,

                Children = { sunRiseTimeStackH_, sunRiseLabel }
            };
            StackLayout sunRiceSunSetHeaderHorStack2_ = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                BackgroundColor = Color.White,

                Children = { sunSetTimeStackH_, sunSetLabel }
            };

            // The temperature, conditions and caption are stacked tightly and centred in the
            // remaining space of the bottom row.
            StackLayout currentConditionsStackVText_ = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                Children = { temperature, currentConditions, currentConditionsLabel }
            };


            //main drawing:
            Grid mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 1,
                ColumnSpacing = 1,
                RowDefinitions = 
                {
                    new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },

                }

            };

            // This light gray box is what draws the divider lines.
            BoxView centerLine = new BoxView
            {
                BackgroundColor = ColorPalette.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // The box is added first so that it lies beneath later children. It spans both columns
            // and rows 0 to 2. The white top cells cover it except in the 1-unit row and column
            // spacing and in row 2, which leaves gray lines between the columns, between sunrise
            // and sunset, and under the top section. If it were added last, it would cover those
            // cells.
            mainGrid.Children.Add(centerLine, 0, 2, 0, 3);
            // The rainfall block spans rows 0 and 1 of the left column, so its height is 55 + 1 +
            // 55 = 111 units.
            mainGrid.Children.Add(rainFallGrid, 0, 1, 0, 2);
            // Sunrise fills the right column of row 0.
            mainGrid.Children.Add(sunRiceSunSetHeaderHorStack_, 1, 2, 0, 1);
            // Sunset fills the right column of row 1, below sunrise.
            mainGrid.Children.Add(sunRiceSunSetHeaderHorStack2_, 1, 2, 1, 2);
            // The conditions stack spans both columns in the star row 3. It has no background, so
            // nothing gray lies behind it.
            mainGrid.Children.Add(currentConditionsStackVText_, 0, 2, 3, 4);



            
            // The fully built grid becomes the scroll view's only content.
            this.Content = mainGrid;

        }
    }
}
