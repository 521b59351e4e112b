/*
 * Builds a three-column statistics strip for a ride-stats view model: distance, ride count and
 * ride time, each a bound value above a fixed description label. The constructor stores the view
 * model, makes it the binding context, then builds the grid, and the Create methods return
 * configured labels or stacks that SetViewContent places into cells. Value and unit font sizes and
 * the unit label's vertical offset come from the view model's LargestCharacterCount, with separate
 * size tables for the system font and the custom font chosen by ShouldUseSystemFont.
 */
using System.Reactive.Disposables;
using FFImageLoading.Svg.Forms;
using DalleVik.Portable.PageModels;
using DalleVik.Portable;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class RideStatsView : ContentView
    {
        /// <summary>
        /// Source of every binding in this view and read directly by the size and offset
        /// converters, so it must be assigned before any label is built.
        /// </summary>
        private readonly RideStatsViewModel viewModel;

        public RideStatsView(RideStatsViewModel viewModel)
        {
            this.viewModel = viewModel;

            // Description labels set no BindingContext of their own, so they take this one from
            // the view; value and unit labels set it explicitly as well.
            this.BindingContext = this.viewModel;

            // Runs last because the label factories read the viewModel field when they set their
            // BindingContext.
            this.SetViewContent();
        }

        /// <summary>
        /// Places each statistic in its own column, with its value in row 0 and its description in
        /// row 1: distance in column 0, count in column 1 and time in column 2.
        /// </summary>
        private void SetViewContent()
        {
            var rideDistanceLabel = this.CreateRideDistanceLabel();
            var rideDistanceDescriptionLabel = this.CreateDescriptionLabel(StringResources.RideStatsViewRideDistanceDescription);
            var rideCountLabel = this.CreateRideCountLabel();
            var rideCountDescriptionLabel = this.CreateDescriptionLabel(StringResources.RideStatsViewRideCountDescription);
            var rideTimeLabel = this.CreateRideTimeLabel();
            var rideTimeDescriptionLabel = this.CreateDescriptionLabel(StringResources.RideStatsViewRideTimeDescription);
            var contentGrid = this.CreateEmptyContentGrid();

            // Grid.Children.Add takes the column first and the row second.
            contentGrid.Children.Add(rideDistanceLabel, 0, 0);
            contentGrid.Children.Add(rideDistanceDescriptionLabel, 0, 1);

            contentGrid.Children.Add(rideCountLabel, 1, 0);
            contentGrid.Children.Add(rideCountDescriptionLabel, 1, 1);

            contentGrid.Children.Add(rideTimeLabel, 2, 0);
            contentGrid.Children.Add(rideTimeDescriptionLabel, 2, 1);

            this.Content = contentGrid;
        }

        /// <summary>
        /// Builds three equal star-width columns, so each statistic gets a third of the width. The
        /// two Auto rows size to their content.
        /// </summary>
        private Grid CreateEmptyContentGrid()
        {
            var grid = new Grid()
            {
                Margin = new Thickness(0),
                Padding = new Thickness(5),
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    }
                }
            };

            return grid;
        }

        /// <summary>
        /// Ride count has no unit, so it returns a single label rather than a value-and-unit stack.
        /// </summary>
        private Label CreateRideCountLabel()
        {
            var rideCountValueLabel = this.CreateValueLabel();
            rideCountValueLabel.AutomationId = "lblTotalTrackedRides";
            rideCountValueLabel.HorizontalOptions = LayoutOptions.Center;
            rideCountValueLabel.VerticalOptions = LayoutOptions.Start;
            // Binds RideCount as text with no converter, so the view model's value is displayed as
            // is.
            rideCountValueLabel.SetBinding(Label.TextProperty, "RideCount");
            rideCountValueLabel.HorizontalTextAlignment = TextAlignment.Center;

            return rideCountValueLabel;
        }

        /// <summary>
        /// Pairs a number label and a unit label side by side. Both bind to the same RideDistance
        /// value, and the converters split it into the number part and the unit part.
        /// </summary>
        private StackLayout CreateRideDistanceLabel()
        {
            // value
            var rideDistanceValueLabel = this.CreateValueLabel();
            rideDistanceValueLabel.AutomationId = "lblTotalDistanceValue";
            // The number half uses format N0 with NumberOnly display, so only the converted
            // distance value is shown here.
            rideDistanceValueLabel.SetBinding(Label.TextProperty, "RideDistance", converter: new UserUnitsConverter(UserUnits.MiKm, "N0", string.Empty, UserUnitsDisplay.NumberOnly));
            rideDistanceValueLabel.HorizontalTextAlignment = TextAlignment.Center;

            // unit
            var rideDistanceUnitLabel = this.CreateUnitsLabel();
            rideDistanceUnitLabel.AutomationId = "lblTotalDistanceUnits";
            // The unit half uses UnitsOnly display, so this label shows only the unit text for the
            // same RideDistance value.
            rideDistanceUnitLabel.SetBinding(Label.TextProperty, "RideDistance", converter: new UserUnitsConverter(UserUnits.MiKm, "F1", string.Empty, UserUnitsDisplay.UnitsOnly));
            rideDistanceUnitLabel.HorizontalTextAlignment = TextAlignment.Center;

            // create the stack and return it
            var rideDistanceStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0),
                Spacing = 0,
                Children =
                {
                    rideDistanceValueLabel,
                    rideDistanceUnitLabel
                }
            };

            return rideDistanceStack;
        }

        /// <summary>
        /// Same layout as the distance stack, but the value comes preformatted from
        /// RideTimeFormatted and the unit text is a fixed resource string.
        /// </summary>
        private StackLayout CreateRideTimeLabel()
        {
            // value
            var rideTimeValueLabel = this.CreateValueLabel();
            rideTimeValueLabel.AutomationId = "lblTotalHoursValue";
            rideTimeValueLabel.SetBinding(Label.TextProperty, "RideTimeFormatted");
            rideTimeValueLabel.HorizontalTextAlignment = TextAlignment.Center;

            // unit
            var rideTimeUnitLabel = this.CreateUnitsLabel();
            rideTimeUnitLabel.AutomationId = "lblTotalHoursUnits";
            rideTimeUnitLabel.Text = StringResources.AbreviatedHours;
            // Visibility of the hours unit follows the view model's HasOnlyZeroTimeRides flag
            // rather than being always shown.
            rideTimeUnitLabel.SetBinding(Label.IsVisibleProperty, "HasOnlyZeroTimeRides");
            rideTimeUnitLabel.HorizontalTextAlignment = TextAlignment.Center;

            // create the stack and return it
            var rideTimeStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0),
                Spacing = 0,
                Children =
                {
                    rideTimeValueLabel,
                    rideTimeUnitLabel
                }
            };

            return rideTimeStack;
        }

        /// <summary>
        /// The unit label is bottom-aligned in the stack and then shifted by TranslationY, which is
        /// derived from the value font size so the unit lines up against the larger value text
        /// beside it.
        /// </summary>
        private Label CreateUnitsLabel()
        {
            var label = new Label()
            {
                BindingContext = this.viewModel,
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = new Thickness(2, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.End
            };

            // These converters read viewModel.ShouldUseSystemFont when they run, but they re-run
            // only when LargestCharacterCount changes. A change of font choice alone does not
            // recompute the offset or the font size.
            label.SetBinding(
                Label.TranslationYProperty,
                path: "LargestCharacterCount",
                converter: new SourceToTargetTypeConverter<int, double>(this.GetUnitLabelTranslationY));
            label.SetBinding(
                Label.FontSizeProperty,
                path: "LargestCharacterCount",
                converter: new SourceToTargetTypeConverter<int, double>(this.GetUnitLabelFontSize));
            // Black with the system font and the ride-stats palette colour otherwise, matching the
            // value label's colour rule.
            label.SetBinding(
                Label.TextColorProperty,
                path: nameof(this.viewModel.ShouldUseSystemFont),
                converter: new SourceToTargetTypeConverter<bool, Color>(useSystemFont => useSystemFont ? Color.Black : ColorPalette.RideStatsColor));

            return label;
        }

        private Label CreateValueLabel()
        {
            var label = new Label()
            {
                BindingContext = this.viewModel,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            // Font family and colour follow ShouldUseSystemFont directly, while size follows
            // LargestCharacterCount through GetValueLabelFontSize.
            label.SetBinding(
                Label.FontFamilyProperty,
                path: nameof(this.viewModel.ShouldUseSystemFont),
                converter: new SourceToTargetTypeConverter<bool, string>(useSystemFont => useSystemFont ? CustomFontFamily.None : CustomFontFamily.Bolder));
            label.SetBinding(
                Label.FontSizeProperty,
                path: "LargestCharacterCount",
                converter: new SourceToTargetTypeConverter<int, double>(this.GetValueLabelFontSize));
            label.SetBinding(
                Label.TextColorProperty,
                path: nameof(this.viewModel.ShouldUseSystemFont),
                converter: new SourceToTargetTypeConverter<bool, Color>(useSystemFont => useSystemFont ? Color.Black : ColorPalette.RideStatsColor));

            return label;
        }

        /// <summary>
        /// Static caption with fixed grey colour and small device-width font. It has no bindings,
        /// so it shows the resource string passed in.
        /// </summary>
        private Label CreateDescriptionLabel(string labelName)
        {
            var label = new Label()
            {
                Text = labelName,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                TextColor = ColorPalette.Gray,
                FontSize = FontHelper.DeviceWidthSmall,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            return label;
        }

        #region Private Methods


        /// <summary>
        /// Six or more characters gives DeviceWidthSmall, and anything less gives
        /// DeviceWidthMedium. The initial Large value is always replaced.
        /// </summary>
        private double GetUnitLabelFontSize(int characterCount)
        {
            var fontSize = FontHelper.DeviceWidthLarge;
            if (characterCount >= 6)
                fontSize = FontHelper.DeviceWidthSmall;
            else
                fontSize = FontHelper.DeviceWidthMedium;

            return fontSize;
        }

        /// <summary>
        /// Negative result, so the unit label moves upward in proportion to the value font size for
        /// the current font choice.
        /// </summary>
        private double GetUnitLabelTranslationY(int characterCount)
        {
            if (this.viewModel.ShouldUseSystemFont)
                return this.GetUnitLabelTranslationYForSystemFont(characterCount);
            return this.GetUnitLabelTranslationYForCustomFont(characterCount);
        }

        /// <summary>
        /// Picks the size table for the font currently in use, so the value label's size matches
        /// the offset computed for its unit label.
        /// </summary>
        private double GetValueLabelFontSize(int characterCount)
        {
            if (this.viewModel.ShouldUseSystemFont)
                return this.GetValueLabelFontSizeForSystemFont(characterCount);
            return this.GetValueLabelFontSizeForCustomFont(characterCount);
        }

        /// <summary>
        /// For example, a system-font value size of 30 gives a translation of −3, lifting the unit
        /// 3 units up.
        /// </summary>
        private double GetUnitLabelTranslationYForSystemFont(int characterCount) => -0.1 * this.GetValueLabelFontSizeForSystemFont(characterCount);

        /// <summary>
        /// The custom font uses a larger factor. A value size of 40 gives −6.
        /// </summary>
        private double GetUnitLabelTranslationYForCustomFont(int characterCount) => -0.15 * this.GetValueLabelFontSizeForCustomFont(characterCount);

        /// <summary>
        /// Three ranges by character count. Fewer than 4 uses the GetSizeByDeviceWidth(52, 52, 40)
        /// size, 4 or 5 uses the (40, 40, 32) size, and 6 or more keeps DeviceWidthLarge. For
        /// example, a count of 5 selects the (40, 40, 32) size.
        /// </summary>
        private double GetValueLabelFontSizeForCustomFont(int characterCount)
        {
            double fontSize = FontHelper.DeviceWidthLarge;
            double fontSizeMedium = FontHelper.GetSizeByDeviceWidth(40, 40, 32);
            double fontSizeSmall = FontHelper.GetSizeByDeviceWidth(52, 52, 40);

            // For the SLG SKU, only the two count-dependent sizes change, to (31, 31, 26) and (40,
            // 40, 31). The 6-or-more size stays DeviceWidthLarge.
            if (AppConfig.AppSku == AppSku.SLG)
            {
                fontSize = FontHelper.DeviceWidthLarge;
                fontSizeMedium = FontHelper.GetSizeByDeviceWidth(31, 31, 26);
                fontSizeSmall = FontHelper.GetSizeByDeviceWidth(40, 40, 31);
            }

            if (characterCount >= 4)
            {
                if (characterCount >= 6)
                    fontSize = fontSize;
                else
                    fontSize = fontSizeMedium;
            }
            else
            {
                fontSize = fontSizeSmall;
            }

            return fontSize;
        }

        /// <summary>
        /// Same thresholds as the custom-font table, with (38, 38, 30) below 4 characters and (30,
        /// 30, 22) for 4 or 5. A count of 3 takes the (38, 38, 30) size, and 7 keeps
        /// DeviceWidthLarge.
        /// </summary>
        private double GetValueLabelFontSizeForSystemFont(int characterCount)
        {
            double fontSize = FontHelper.DeviceWidthLarge;
            double fontSizeMedium = FontHelper.GetSizeByDeviceWidth(30, 30, 22);
            double fontSizeSmall = FontHelper.GetSizeByDeviceWidth(38, 38, 30);
            if (characterCount >= 4)
            {
                if (characterCount >= 6)
                    fontSize = fontSize;
                else
                    fontSize = fontSizeMedium;
            }
            else
            {
                fontSize = fontSizeSmall;
            }

            return fontSize;
        }

        #endregion
    }
}
