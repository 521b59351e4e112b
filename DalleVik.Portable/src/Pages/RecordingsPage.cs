/*
 * Builds the ride-recording screen in code and binds every control to a RecordingsPageModel. The
 * upper part shows lifetime totals, links to tracked rides and waypoints, and buttons that add a
 * waypoint or start tracking. The lower part is a control bar for the ride being recorded. Its
 * distance and duration labels bind to the model's ActiveRide rather than to the model, and a
 * PropertyChanged handler re-points them whenever ActiveRide changes. The whole layout is rebuilt
 * on each OnAppearing, and font sizes and spacing are picked from the display height reported by
 * the page model.
 */
using Acr.UserDialogs;
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Splat;


namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// Implements IEnableLogger, but no logging call appears in this class.
    /// </summary>
    public class RecordingsPage :  ContentPageBase, IEnableLogger
	{
        /// <summary>
        /// Used as the height of every large button and of the live statistics strip, and as the
        /// width of the two side columns of the control bar.
        /// </summary>
        const double ButtonHeightLarge = 66.0;
        /// <summary>
        /// Written only by CreateStackText, which sets them from the display height before creating
        /// the labels that use them.
        /// </summary>
        double fontSizeLarge;
        double fontSizeSmall;
        double fontSizeMicro;

        /// <summary>
        /// Source of every binding on the page, except the four live-ride labels, which bind to its
        /// ActiveRide.
        /// </summary>
        RecordingsPageModel pageModel;

        /// <summary>
        /// These are fields rather than locals so the PropertyChanged handler can reach whichever
        /// instances the latest layout pass created. CreateGridTrackedRideControlPanel replaces the
        /// ones made in the constructor.
        /// </summary>
        Label labelDistanceValueBig;
        Label labelDistanceValueSmall;
        Label labelDurationValueBig;
        Label labelDurationValueSmall;

        /// <summary>
        /// Labels are created here so the fields are non-null before the first layout. The
        /// PropertyChanged subscription is made once and lasts as long as the page model holds it.
        /// </summary>
        public RecordingsPage(RecordingsPageModel pageModel) 
        {
            BackgroundPlates = DalleVik.Portable.Background.GetBackgroundStandard();
            Title = StringResources.RidesTabTitle.SkuCasing();
            this.pageModel = pageModel;

            // Create these labels here since we want to switch their binding contexts
            labelDistanceValueBig = new Label();
            labelDistanceValueSmall = new Label();
            labelDurationValueBig = new Label();
            labelDurationValueSmall = new Label();

            // The lambda reads the fields at the time the event fires, not the instances present
            // when it was attached. So after each rebuild in OnAppearing, it re-targets the newest
            // labels.
            pageModel.PropertyChanged += (sender, e) =>
             {
                // Only a change of ActiveRide matters here; the other model properties reach their
                // controls through ordinary bindings.
                if(e.PropertyName == "ActiveRide")
                {
                    labelDurationValueBig.BindingContext = pageModel.ActiveRide;
                    labelDurationValueSmall.BindingContext = pageModel.ActiveRide;
                    labelDistanceValueBig.BindingContext = pageModel.ActiveRide;
                    labelDistanceValueSmall.BindingContext = pageModel.ActiveRide;
                }
            };
        }

        /// <summary>
        /// Every appearance discards the previous Content and builds a new control tree. Bindings
        /// and Tapped handlers are therefore attached again on each build.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs after base.OnAppearing, so anything the base class does on appearing happens
            // before the new content exists.
            LayoutPage();
        }

        /// <summary>
        /// Builds the four vertical sections and places them over a small pulsing indicator in a
        /// one-cell grid. The order of the Create calls matters: CreateStackText sets the font-size
        /// fields, and CreateGridTrackedRideControlPanel assigns the label fields the ActiveRide
        /// handler uses.
        /// </summary>
        void LayoutPage()
        {
            // A small 24x24 image button pinned to the top-right corner. It pulses and is shown
            // only while IsRecording is true, and tapping it runs RecordButtonTapped.
            var pauseButton = new ButtonWithAnimation { 
                AnimationType = ButtonAnimationType.Pulse,
                HorizontalOptions = LayoutOptions.End, 
                VerticalOptions = LayoutOptions.Start, 
                ImageSource = ImageSource.FromResource("DalleVik.Portable.Resources.ButtonRecording.png"), 
                ButtonSize = new Size(24.0, 24.0)
            };
            // Set explicitly because the button is bound to model properties by typed expressions
            // against RecordingsPageModel.
            pauseButton.BindingContext = this.pageModel;
            // IsAnimating and IsVisible share the same source, so the pulse runs exactly while the
            // indicator is visible.
            pauseButton.SetBinding<RecordingsPageModel>(ButtonWithAnimation.IsAnimatingProperty, vm => vm.IsRecording);
            pauseButton.SetBinding<RecordingsPageModel>(ButtonWithAnimation.IsVisibleProperty, vm => vm.IsRecording);
            pauseButton.SetBinding<RecordingsPageModel>(ButtonWithAnimation.ButtonTappedCommandProperty, vm => vm.RecordButtonTapped);

            var stackText = CreateStackText();

            var gridWaypointsList = CreateGridRidesWaypointsList();

            var stackButtons = CreateStackButtons();

            var gridTrackedRideControlPanel = CreateGridTrackedRideControlPanel();

            // Stacks statistics text, list cells, action buttons and the recording control bar top
            // to bottom, 15 units apart.
            var stackInfo = new StackLayout { 
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.Fill, 
                Spacing = 15.0, 
                Padding = 0.0,
                Children = { stackText, gridWaypointsList, stackButtons, gridTrackedRideControlPanel },
            };

            // Single star row and column, so both children below fill the same padded area.
            var gridContainer = new Grid { 
                Padding = new Thickness(15.0, 15.0, 15.0, 15.0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 0.0,
                ColumnSpacing = 0.0,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                ColumnDefinitions = { new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) } },
            };

            // The indicator is added first and stackInfo second in the same cell, so stackInfo is
            // laid over it.
            gridContainer.Children.Add(pauseButton, 0, 0);
            gridContainer.Children.Add(stackInfo, 0, 0);

            // Replaces any content from a previous appearance.
            Content = gridContainer;
        }

        /// <summary>
        /// Returns a fixed-height card with two tappable table rows, showing the tracked-ride count
        /// and the waypoint count over a rounded translucent background.
        /// </summary>
        Grid CreateGridRidesWaypointsList()
        {
            int cellHeight = 88;
            // Two rows share the card height. For 88 this gives 88 / 2.0 = 44 per row, so both
            // rows fill the table exactly.
            int cellRowHeight = (int)(cellHeight / 2.0);
            var gridWaypointsList = new Grid() 
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = cellHeight,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                ColumnDefinitions = { new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) } },
            };

            // The suffix picks an alternate icon set for the SNO build. With the SNO build the
            // tracked-rides icon resolves to IconRecordListRidesTrackedSNO.png; otherwise it is
            // IconRecordListRidesTracked.png.
            var snoString = string.Empty;
            if (AppConfig.AppSku == AppSku.SNO)
                snoString = "SNO";

            // Embedded resource name, so the file must be compiled into the assembly under this
            // exact name.
            var cellIconTrackedRides = string.Format("DalleVik.Portable.Resources.IconRecordListRidesTracked{0}.png", snoString);

            var iconLabelCellTrackedRides = new IconLabelLabelIconCell(cellIconTrackedRides, string.Empty, true)
            {
                Title = "Tracked Rides",
                StyleId = "iconLabelTrackedRides",
            };
            // The cell shows TotalRideCount in its right-hand detail through this binding. The
            // Title text is fixed.
            iconLabelCellTrackedRides.BindingContext = pageModel;
            iconLabelCellTrackedRides.SetBinding<RecordingsPageModel>(IconLabelLabelIconCell.CellRightDetailsProperty, vm => vm.TotalRideCount);

            var cellIconWaypoints = string.Format("DalleVik.Portable.Resources.IconRecordListWaypoints{0}.png", snoString);

            var iconLabelCellWaypoints = new IconLabelLabelIconCell(cellIconWaypoints, string.Empty, true)
            {
                Title = "Waypoints",
                StyleId = "iconLabelWaypoints",
            };
            iconLabelCellWaypoints.BindingContext = pageModel;
            iconLabelCellWaypoints.SetBinding<RecordingsPageModel>(IconLabelLabelIconCell.CellRightDetailsProperty, vm => vm.TotalWaypointCount);

            // A data-style table with a transparent background, so the rounded background added
            // beneath shows through. Height and row height match the grid above.
            var tableView = new TableView() 
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = ColorPalette.Transparent,
                RowHeight = cellRowHeight,
                HeightRequest = cellHeight,
                Intent = TableIntent.Data,
                Root = new TableRoot
                {
                    new TableSection()
                    {
                        iconLabelCellTrackedRides,
                        iconLabelCellWaypoints
                    }
                }
            };

            // Commands are run with a null parameter, and CanExecute is not checked before
            // Execute.
            iconLabelCellTrackedRides.Tapped += (object sender, EventArgs e) =>  {
                pageModel.ShowTrackedRideCommand.Execute(null);
            };

            iconLabelCellWaypoints.Tapped += (object sender, EventArgs e) =>  {
                pageModel.ShowWaypointListCommand.Execute(null);
            };

            // Added before the table in the same cell, so it sits behind the table as the card's
            // backdrop with all four corners rounded.
            gridWaypointsList.Children.Add(new BackgroundWithRoundedCorners(ColorPalette.SemiTransparent85, true, true, true, true, ColorPalette.SemiTransparentBorder), 0, 0);

            gridWaypointsList.Children.Add(tableView, 0, 0);

            return gridWaypointsList;
        }

        /// <summary>
        /// Returns the bar shown while recording: Pause and Unpause in the left column, live
        /// distance and duration in the middle, End on the right. It also reassigns all four
        /// live-ride label fields.
        /// </summary>
        Grid CreateGridTrackedRideControlPanel()
        {
            // No BindingContext is set on these buttons, so their RecordingsPageModel bindings
            // resolve against whatever context they inherit from their parents.
            var buttonRecordPause = new ButtonWithTextAndIcon(ButtonWithTextAndIconTextAlignment.Bottom, true, false, true, false) { 
                ButtonLabelText = "Pause", 
                ButtonIconImageSource = ImageSource.FromResource("DalleVik.Portable.Resources.IconRecordPause.png"), 
                HeightRequest = ButtonHeightLarge, 
            };
            buttonRecordPause.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.ButtonTappedCommandProperty, vm => vm.TrackedRideRecordPauseCommand);
            // Visible only when IsPaused is false; the Unpause button below uses IsPaused
            // directly. Stacked in the same cell, the two swap with the paused state.
            buttonRecordPause.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.IsVisibleProperty, vm => vm.IsPaused, converter: new ReverseBooleanConverter());

            // Same construction as Pause, differing only in text, icon, command and the sense of
            // the visibility binding.
            var buttonRecordUnpause = new ButtonWithTextAndIcon(ButtonWithTextAndIconTextAlignment.Bottom, true, false, true, false) { 
                ButtonLabelText = "Unpause", 
                ButtonIconImageSource = ImageSource.FromResource("DalleVik.Portable.Resources.IconRecordUnpause.png"), 
                HeightRequest = ButtonHeightLarge, 
            };
            buttonRecordUnpause.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.ButtonTappedCommandProperty, vm => vm.TrackedRideRecordUnpauseCommand);
            buttonRecordUnpause.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.IsVisibleProperty, vm => vm.IsPaused);

            labelDistanceValueBig = new Label
            {
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.End,
                YAlign = TextAlignment.End
            };
            // Binds to a RideRecording, not the page model. Both distance labels run ActiveLength
            // through the same F1 format, one asking for the whole-number part and the other for
            // the fractional part, so they read as one number.
            labelDistanceValueBig.SetBinding<RideRecording>(Label.TextProperty, vm => vm.ActiveLength, converter: new UserUnitsConverter(UserUnits.MiKm, format: "F1", displayOption: UserUnitsDisplay.WholeNumberOnly));

            // The placeholder text stays until a binding supplies a value. The fixed width and
            // slight upward shift align the smaller text with the base of the large digits.
            labelDistanceValueSmall = new Label
            {
                Text = ".?",
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.End,
                TranslationY = -2.0,
                WidthRequest = 18.0
            };
            // Same source and format as the large label; only the display option differs.
            labelDistanceValueSmall.SetBinding<RideRecording>(Label.TextProperty, vm => vm.ActiveLength, converter: new UserUnitsConverter(UserUnits.MiKm, format: "F1", displayOption: UserUnitsDisplay.FractionalNumberOnly));

            var stackActiveValuesDistance = new StackLayout
            {
                Padding = 0.0,
                Spacing = 0.0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = { labelDistanceValueBig, labelDistanceValueSmall }
            };

            var labelDistanceUnits = new Label
            {
                Text = "Kilometers",
                TextColor = ColorPalette.Gray,
                XAlign = TextAlignment.Center,
                FontFamily = CustomFontFamily.ItalicMedium,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), 
            };
            // The "Kilometers" text is replaced by the model's UserPreferredUnitsFull once the
            // binding resolves.
            labelDistanceUnits.SetBinding<RecordingsPageModel>(Label.TextProperty, vm => vm.UserPreferredUnitsFull);

            var stackActiveDistance = new StackLayout
            {
                Padding = 0.0,
                Spacing = 0.0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = { stackActiveValuesDistance, labelDistanceUnits }
            };

            labelDurationValueBig = new Label
            {
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End
            };
            // In the C# string "\\:" becomes "\:", a literal colon in the format. If
            // ActiveLengthTime is a TimeSpan of 1h 5m 9s, this label shows "1:05" and the small
            // label shows ":09".
            labelDurationValueBig.SetBinding<RideRecording>(Label.TextProperty, vm => vm.ActiveLengthTime, stringFormat: "{0:h\\:mm}");

            labelDurationValueSmall = new Label
            {
                FontFamily = CustomFontFamily.ItalicBlack,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = ColorPalette.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.End,
                TranslationY = -2.0,
                WidthRequest = 32.0
            };
            // Seconds only, with a leading literal colon, so the pair reads as
            // hours:minutes:seconds.
            labelDurationValueSmall.SetBinding<RideRecording>(Label.TextProperty, vm => vm.ActiveLengthTime, stringFormat: "{0:\\:ss}");

            var stackActiveValuesDuration = new StackLayout
            {
                Padding = 0.0,
                Spacing = 0.0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = { labelDurationValueBig, labelDurationValueSmall }
            };

            var labelDurationUnits = new Label
            {
                Text = "Time",
                TextColor = ColorPalette.Gray,
                XAlign = TextAlignment.Center,
                FontFamily = CustomFontFamily.ItalicMedium,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), 
            };

            // Sets the initial context for the freshly built labels. After that, the constructor's
            // handler updates them when ActiveRide changes. If ActiveRide is null, these bindings
            // have no source.
            labelDurationValueBig.BindingContext = pageModel.ActiveRide;
            labelDurationValueSmall.BindingContext = pageModel.ActiveRide;
            labelDistanceValueBig.BindingContext = pageModel.ActiveRide;
            labelDistanceValueSmall.BindingContext = pageModel.ActiveRide;

            var stackActiveDuration = new StackLayout
            {
                Padding = 0.0,
                Spacing = 0.0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = { stackActiveValuesDuration, labelDurationUnits }
            };

            // Holds distance and duration side by side on a translucent strip, the same height as
            // the buttons.
            var stackTrackedRideStatistics = new StackLayout
            {
                Padding = 0.0,
                Spacing = 0.0,
                HeightRequest = ButtonHeightLarge,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = ColorPalette.SemiTransparent,
                Orientation = StackOrientation.Horizontal,
                Children = { stackActiveDistance, stackActiveDuration }
            };

            // End
            var buttonRecordEnd = new ButtonWithTextAndIcon(ButtonWithTextAndIconTextAlignment.Bottom, false, true, false, true) { 
                ButtonLabelText = "End", 
                ButtonIconImageSource = ImageSource.FromResource("DalleVik.Portable.Resources.IconRecordEnd.png"), 
                HeightRequest = ButtonHeightLarge, 
            };
            buttonRecordEnd.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.ButtonTappedCommandProperty, vm => vm.TrackedRideRecordStopCommand);
            buttonRecordEnd.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.IsVisibleProperty, vm => vm.IsRecording);

            // The row is fixed at 60 units. The side columns are ButtonHeightLarge wide and the
            // middle column takes the remaining width.
            var gridControlBar = new Grid 
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                Padding = 0.0,
                RowSpacing = 0.0,
                ColumnSpacing = 0.0,
                RowDefinitions = { new RowDefinition { Height = new GridLength(60.0, GridUnitType.Absolute) } },
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = new GridLength(ButtonHeightLarge, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(1.0, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(ButtonHeightLarge, GridUnitType.Absolute) }
                },
            };

            // Later children are laid over earlier ones in a grid cell. Only one of Pause and
            // Unpause is visible at a time, so they do not overlap in practice.
            gridControlBar.Children.Add(buttonRecordPause, 0, 0);
            gridControlBar.Children.Add(buttonRecordUnpause, 0, 0); // double stack
            gridControlBar.Children.Add(stackTrackedRideStatistics, 1, 0);
            gridControlBar.Children.Add(buttonRecordEnd, 2, 0);
            // Hides the whole bar when not recording. IsVisibleProperty is referenced through
            // ButtonWithTextAndIcon but is bound on the grid.
            gridControlBar.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.IsVisibleProperty, vm => vm.IsRecording);

            return gridControlBar;
        }

        /// <summary>
        /// Returns the two full-width action buttons: add a waypoint (always shown) and start
        /// tracking (shown only when not recording).
        /// </summary>
        StackLayout CreateStackButtons()
        {
            var stackButtons = new StackLayout {
                Padding = 0.0,
                Spacing = 15.0,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill,
                WidthRequest = this.Width,
            };

            // Same SKU suffix rule as the list icons, applied to the button icons.
            var snoString = string.Empty;
            if (AppConfig.AppSku == AppSku.SNO)
                snoString = "SNO";

            var buttonWaypointAtMyLocationIcon = string.Format("DalleVik.Portable.Resources.IconRecordButtonAddWaypoint{0}.png", snoString);

            // Runs AddWaypointCommand. It has no visibility binding, so it stays visible while
            // recording too.
            var buttonWaypointAtMyLocation = new ButtonWithTextAndIcon(ButtonWithTextAndIconTextAlignment.Right, true, true, true, true) {
                ButtonLabelText = "ADD WAYPOINT",
                ButtonIconImageSource = ImageSource.FromResource(buttonWaypointAtMyLocationIcon),
                HeightRequest = ButtonHeightLarge,
                VerticalOptions = LayoutOptions.EndAndExpand,
                StyleId = "btnWaypointAtMyLocation",
            };
            buttonWaypointAtMyLocation.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.ButtonTappedCommandProperty, vm => vm.AddWaypointCommand);


            var buttonWaypointAtMyLocationIconTrackRide = string.Format("DalleVik.Portable.Resources.IconRecordButtonTrackRide{0}.png", snoString);

            var buttonTrackMyRide = new ButtonWithTextAndIcon(ButtonWithTextAndIconTextAlignment.Right, true, true, true, true) {
                ButtonLabelText = "TRACK MY RIDE",
                ButtonIconImageSource = ImageSource.FromResource(buttonWaypointAtMyLocationIconTrackRide),
                HeightRequest = ButtonHeightLarge,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                StyleId = "btnTrackMyRide",
            };
            buttonTrackMyRide.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.ButtonTappedCommandProperty, vm => vm.TrackedRideRecordStartCommand);
            // Inverse of the End button's IsRecording binding, so starting and ending a ride are
            // never both offered.
            buttonTrackMyRide.SetBinding<RecordingsPageModel>(ButtonWithTextAndIcon.IsVisibleProperty, vm => vm.IsRecording, converter: new ReverseBooleanConverter());

            stackButtons.Children.Add(buttonWaypointAtMyLocation);
            stackButtons.Children.Add(buttonTrackMyRide);

            return stackButtons;
        }

        /// <summary>
        /// Builds the lifetime totals display: total distance (value plus units) and total time,
        /// each with a caption. Sizes and orientation come from the display height.
        /// </summary>
        StackLayout CreateStackText()
        {
            // These defaults stay in effect when the display height is 736 or more, because none
            // of the ranges below match. For a height of 800, the sizes stay 60/30 and the spacing
            // is 800 * 0.03 = 24.
            fontSizeLarge = 60.0;
            fontSizeSmall = 30.0;
            fontSizeMicro = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            double fontStatisticsUnitsSpacing = -6.0;
            var stackOrientation = StackOrientation.Vertical;

            // Height-based gap between the distance and time blocks, passed to stackStats as
            // Spacing.
            double horizontalSpacingSmall = this.pageModel.Display.DipHeight() * 0.03;
            double statisticsVerticalSpacing = -6.0;
            var statisticsTitleText1 = "Total Distance Tracked";
            var statisticsTitleText2 = "Total Time Tracked";

            // iPhone 4s
            if (this.pageModel.Display.DipHeight() < 568.0)
            {
                // The three ranges below do not overlap, so at most one block overrides the
                // defaults. For a height of 480, both blocks sit on one row and use the shorter
                // captions.
                fontSizeLarge = 28.0;
                fontSizeSmall = 16.0;
                fontSizeMicro = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                fontStatisticsUnitsSpacing = -2.0;
                stackOrientation = StackOrientation.Horizontal;
                horizontalSpacingSmall = 0.0;
                statisticsVerticalSpacing = 0.0;
                statisticsTitleText1 = "Distance Tracked";
                statisticsTitleText2 = "Time Tracked";
            }

            //IPhone 5
            if ((this.pageModel.Display.DipHeight() >= 568.0) && (this.pageModel.Display.DipHeight() < 667.0))
            {
                // For a height of 600 this gives 42/21 fonts and a gap of 600 * 0.020 = 12.
                fontSizeLarge = 42.0;
                fontSizeSmall = 21.0;
                fontStatisticsUnitsSpacing = -4.0;
                fontSizeMicro = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                horizontalSpacingSmall = this.pageModel.Display.DipHeight() * 0.020;
                statisticsVerticalSpacing = -4.0;
            }

            //IPhone 6
            if ((this.pageModel.Display.DipHeight() >= 667.0) && (this.pageModel.Display.DipHeight() < 736.0))
            {
                // For a height of 700 this gives 56/28 fonts and a gap of 21 with no vertical
                // overlap. fontSizeMicro keeps its Small default in this range.
                fontSizeLarge = 56.0;
                fontSizeSmall = 28.0;
                horizontalSpacingSmall = this.pageModel.Display.DipHeight() * 0.03;
                fontStatisticsUnitsSpacing = -6.0;
                statisticsVerticalSpacing = 0;
            }

            // Total Ride/Times

            var labelStatisticValueSmall = new Label { 
                FontSize = fontSizeLarge,
                HeightRequest = fontSizeLarge,
                FontFamily = CustomFontFamily.ItalicBlack,
                TextColor = ColorPalette.Black, 
                YAlign = TextAlignment.End, 
                VerticalOptions = LayoutOptions.End, 
                HorizontalOptions = LayoutOptions.Start, 
            };
            // Despite the name, this label uses the large size and shows the distance value text
            // from the model.
            labelStatisticValueSmall.SetBinding<RecordingsPageModel>(Label.TextProperty, vm => vm.TotalDistanceText);

            var labelStatisticUnitsSmall = new Label { 
                FontSize = fontSizeSmall,
                HeightRequest = fontSizeSmall,
                FontFamily = CustomFontFamily.ItalicMedium,
                TextColor = ColorPalette.Black, 
                YAlign = TextAlignment.End, 
                VerticalOptions = LayoutOptions.End, 
                HorizontalOptions = LayoutOptions.Start, 
                TranslationY = fontStatisticsUnitsSpacing
            };
            // A negative TranslationY raises the units text so it lines up with the larger value
            // beside it.
            labelStatisticUnitsSmall.SetBinding<RecordingsPageModel>(Label.TextProperty, vm => vm.TotalDistanceUnitsText);

            // The value sits in the Auto column with units in the star column to its right. The
            // first star column is left empty.
            var gridStatisticValues = new Grid {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0.0,
                RowSpacing = 0.0,
                Padding = new Thickness(0.0),
                RowDefinitions = { new RowDefinition { Height = new GridLength (1, GridUnitType.Star) } },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                }
            };
            // Column 1 sizes to the value text; column 2 receives the units.
            gridStatisticValues.Children.Add(labelStatisticValueSmall, 1, 0);
            gridStatisticValues.Children.Add(labelStatisticUnitsSmall, 2, 0);

            var stackStatisticTitleText1 = new Label { 
                Text = statisticsTitleText1, 
                TextColor = ColorPalette.Black, 
                FontFamily = CustomFontFamily.ItalicMedium, 
                FontSize = fontSizeMicro, 
                YAlign = TextAlignment.Start, 
                VerticalOptions = LayoutOptions.Start, 
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
            };

            var labelStatisticValueLarge = new Label { 
                FontSize = fontSizeLarge,
                FontFamily = CustomFontFamily.ItalicBlack,
                HeightRequest = fontSizeLarge,
                TextColor = ColorPalette.Black, 
                YAlign = TextAlignment.End, 
                VerticalOptions = LayoutOptions.Start, 
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
            };
            // HoursMinutesConverter turns TotalTime into the text shown here.
            labelStatisticValueLarge.SetBinding<RecordingsPageModel>(Label.TextProperty, vm => vm.TotalTime, converter: new HoursMinutesConverter());

            var stackStatisticTitleText2 = new Label { 
                Text = statisticsTitleText2, 
                TextColor = ColorPalette.Black, 
                FontFamily = CustomFontFamily.ItalicMedium,
                FontSize = fontSizeMicro, 
                VerticalOptions = LayoutOptions.Start, 
                YAlign = TextAlignment.Start, 
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
            };

            // Outer
            var stackTotalDistanceText = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                VerticalOptions = LayoutOptions.Start,
                Spacing = statisticsVerticalSpacing,
                Padding = 0.0,
                Children = { gridStatisticValues, stackStatisticTitleText1}
            };

            // A negative Spacing pulls the caption up under the value, and a zero spacing keeps it
            // just below.
            var stackTotalTime = new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                VerticalOptions = LayoutOptions.Start,
                Spacing = statisticsVerticalSpacing,
                Padding = 0.0,
                Children = { labelStatisticValueLarge, stackStatisticTitleText2 }
            };

            // Vertical by default and horizontal only under the shortest-height range.
            var stackStats = new StackLayout {
                Orientation = stackOrientation,
                HorizontalOptions = LayoutOptions.Fill, 
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = horizontalSpacingSmall,
                Padding = 0.0,
                WidthRequest = this.Width,
                Children = { stackTotalDistanceText, stackTotalTime }
            };
            // Returned to LayoutPage as the first child of stackInfo.
            return stackStats;
        }
    }
}
