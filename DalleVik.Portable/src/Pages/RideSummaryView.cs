/*
 * Builds the drawer's summary header on a light gray background: an editable ride name with
 * tappable icons, then a row of distance and duration values above a row of their captions. The
 * name, distance and time bind to a RideDrawerViewModel through the inherited BindingContext. The
 * stored viewModel supplies the icon commands and the IsClosing notification that drops the name
 * entry's focus.
 */
namespace DalleVik.Portable.Pages
{
    using XLabs.Platform.Device;
    using Xamarin.Forms;
    using PageModels;
    using Models;

    public class RideSummaryView : StackLayout
    {
        /// <summary>
        /// Kept so the constructor can take ShowMoreMenuCommand and CloseDrawerCommand from the
        /// same view model that raises IsClosing.
        /// </summary>
        private RideDrawerViewModel viewModel;

        public RideSummaryView(IDisplay display, RideDrawerViewModel viewModel)
        {
            this.viewModel = viewModel;
            VerticalOptions = LayoutOptions.Start;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(0);
            Spacing = 0;

            var entryName = new CustomFontEntry
            {
                HasBorder = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };
            // Like the other bindings here, this names no source and resolves against the
            // inherited BindingContext. Entry.Text binds two-way by default, so edits go back into
            // Ride.Name.
            entryName.SetBinding(Entry.TextProperty, (RideDrawerViewModel vm) => vm.Ride.Name);

            // Runs on every IsClosing notification, whatever the new value, and takes focus away
            // from the name entry.
            viewModel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsClosing")
                        entryName.Unfocus();
                };

            var moreImage = "DalleVik.Portable.Resources.IconMore.png";
            var moreSize = new Xamarin.Forms.Size(22, 22);

            // The single star column takes the width left over after the two Auto icon columns, so
            // the name entry stretches while the icons keep their natural size.
            var topRow = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 15, 15, 0),
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star),
                    },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };

            topRow.Children.Add(entryName, 0, 0);
            topRow.Children.Add(DrawerView.CreateTappableGrid(moreImage, moreSize, this.viewModel.ShowMoreMenuCommand), 1, 0);

            // Only Android gets a close button in column 2. On other platforms that Auto column
            // holds nothing and collapses to zero width, leaving just the entry and the more icon.
            if (Device.OS == TargetPlatform.Android)
            {
                var closeImage = "DalleVik.Portable.Resources.ButtonCloseX.png";
                topRow.Children.Add(DrawerView.CreateTappableGrid(closeImage, moreSize, this.viewModel.CloseDrawerCommand), 2, 0);
            }

            Label distanceDescription = new Label
            {
                VerticalOptions = LayoutOptions.End,
                FontFamily = CustomFontFamily.DefaultLabel,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            var converterMiKm = new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.NumberAndUnits);
            // ActiveLength passes through the UserUnitsConverter built above, so the label shows
            // the converter's output and not the raw number.
            distanceDescription.SetBinding(Label.TextProperty, (RideDrawerViewModel vm) => vm.Ride.ActiveLength, converter: converterMiKm);

            Label rideTime = new Label
            {
                VerticalOptions = LayoutOptions.End,
                FontFamily = CustomFontFamily.DefaultLabel,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            // Escaped colons are literal separators in the custom format, so 1 hour 5 minutes 9
            // seconds shows as "1:05:09". Hours are not zero-padded, while minutes and seconds
            // are.
            rideTime.SetBinding(Label.TextProperty, (RideDrawerViewModel vm) => vm.Ride.ActiveLengthTime, converter: null, stringFormat: "{0:h\\:mm\\:ss}");

            Label rideDistanceHeader = new Label
            {
                Text = "Distance",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = ColorPalette.Gray,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            Label rideDurationHeader = new Label
            {
                Text = "Duration",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = ColorPalette.Gray,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // Row order matters: the first row holds the value labels and the second holds the
            // "Distance" and "Duration" captions. Captions therefore sit beneath their values,
            // with distance on the left and duration on the right.
            var splitRowHeaders = this.GetSplitRow(distanceDescription, rideTime);
            var splitRowDetails = this.GetSplitRow(rideDistanceHeader, rideDurationHeader);

            // These assignments run after the ones at the top of the constructor and replace them.
            // The view ends with Fill width and 15 units of bottom padding, not FillAndExpand and
            // zero padding.
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Start;
            BackgroundColor = ColorPalette.LightGray;
            Spacing = 0;
            Padding = new Thickness(0, 0, 0, 15);
            // Children stack top to bottom: the name row, then the values, then the captions.
            Children.Add(topRow);
            Children.Add(splitRowHeaders);
            Children.Add(splitRowDetails);
        }

        /// <summary>
        /// Lays out a value or caption pair like the details view's helper, but with 15-unit side
        /// padding and zero spacing so the row lines up with the top row's 15-unit inset. The
        /// labels passed in have their alignment overwritten.
        /// </summary>
        private StackLayout GetSplitRow(Label labelLeft, Label labelRight)
        {
            labelLeft.HorizontalOptions = LayoutOptions.StartAndExpand;
            labelLeft.XAlign = TextAlignment.Start;
            labelRight.HorizontalOptions = LayoutOptions.EndAndExpand;
            labelRight.XAlign = TextAlignment.End;

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0, 15, 0),
                Spacing = 0,
                Children =
                {
                    labelLeft,
                    labelRight
                }
            };
        }
    }
}
