/*
 * Provides a base drawer panel: a grid with a summary row, a tab strip whose first tab is "Map"
 * followed by optional details and extra tabs, and a content row. Subclasses supply the summary
 * and details content and call LayoutDrawerView to build the rows; until its detail layout has
 * finished, map-view requests are only remembered. Choosing Map shrinks the drawer to its captured
 * short height and empties the content row. The other tabs grow it to the full height, which
 * starts as the display height, and fill the content row with newly created scroll content over a
 * background image.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Utilities;
using System.Collections.Generic;
using XLabs.Forms.Controls;
using XLabs.Platform.Device;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public abstract class DrawerView : Grid
    {
        protected abstract StackLayout CreateSummaryStack();
        protected abstract ScrollView CreateDetailsScrollView();

        private readonly IDisplay display;
        /// <summary>
        /// Height applied while a details or extra tab is open; LayoutDrawerView sets it from the
        /// display and UpdateFullHeight can replace it afterwards.
        /// </summary>
        private double drawerHeightFull;
        /// <summary>
        /// Height restored when returning to the Map tab; 0 means it has not been captured yet.
        /// </summary>
        private double drawerHeightShort;
        private Grid gridScrollView;
        private Xamarin.Forms.BoxView detailsTopBorder;
        private SegmentControl segmentController;
        private ScrollView scrollViewContent;
        private StackLayout stackSummary;
        private readonly string detailsContentTabName;
        private readonly string extraContentTabName;
        /// <summary>
        /// Set only at the end of the detail-content branch of LayoutDrawerView, because
        /// ShowMapView touches the segment control and content grid that branch creates.
        /// </summary>
        private bool layoutInitialized;
        /// <summary>
        /// Records a ShowMapView call made before layout so LayoutDrawerView can replay it once.
        /// </summary>
        private bool showMapPending;

        /// <summary>
        /// Both tab names are empty, so its tab strip contains only the Map tab.
        /// </summary>
        public class EmptyDrawerView : DrawerView
        {
            public EmptyDrawerView(IDisplay display)
                : base(display, string.Empty, string.Empty)
            {
            }

            protected override StackLayout CreateSummaryStack() => new StackLayout();
            protected override ScrollView CreateDetailsScrollView() => new ScrollView();
        }

        /// <summary>
        /// No children are created here; the rows exist only after a subclass calls
        /// LayoutDrawerView.
        /// </summary>
        public DrawerView(IDisplay display, string detailsContentTabName, string extraContentTabName, 
            bool hasDetailContent = true)
        {
            this.display = display;
            HasDetailContent = hasDetailContent;
            this.detailsContentTabName = detailsContentTabName;
            this.extraContentTabName = extraContentTabName;
            drawerHeightFull = 0;
            layoutInitialized = false;
            showMapPending = false;
        }

        private bool hasDetailContent;
        /// <summary>
        /// LayoutDrawerView reads this when it runs to choose between a summary-only single row and
        /// the three-row layout with tabs.
        /// </summary>
        protected bool HasDetailContent
        {
            get { return hasDetailContent; }
            set
            {
                if (hasDetailContent == value)
                    return;
                hasDetailContent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The transparent button shares the image's cell and is added after it, so it lies on top
        /// and receives the taps while the image, shifted 5 units down, shows through.
        /// </summary>
        public static Grid CreateTappableGrid(string imagePath, Size size, CommandEx command)
        {
            Image backgroundImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                TranslationX = 0,
                TranslationY = 5,
                Source = ImageSource.FromResource(imagePath),
                WidthRequest = size.Width,
                HeightRequest = size.Height,
            };

            Button backgroundButton = new Button
            {
                Text = string.Empty,
                BackgroundColor = ColorPalette.Transparent,
                Command = command
            };

            return new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = size.Width,
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0),
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                Children =
                {
                    {backgroundImage, 0, 0},
                    {backgroundButton, 0, 0},
                }
            };
        }

        /// <summary>
        /// Before layout there is no segment control and the plain Height is returned. On a details
        /// or extra tab the full height is returned. On the Map tab the measured Height is used
        /// once it is positive; for example, with Height still -1 before the first layout pass,
        /// drawerHeightFull is returned instead.
        /// </summary>
        public double GetHeight()
        {
            if (segmentController == null)
                return Height;

            int selectedSegment = segmentController.SelectedSegment;
            if (selectedSegment != 0)
                return drawerHeightFull;
            return Height > 0 ? Height : drawerHeightFull;
        }

        public void ShowMapView()
        {
            // Before the detail layout exists, segmentController and gridScrollView may be null,
            // so the call is deferred instead of failing.
            if (!layoutInitialized)
            {
                showMapPending = true;
                return;
            }

            // With no captured short height, the current HeightRequest is left unchanged.
            if (drawerHeightShort > 0)
                HeightRequest = drawerHeightShort;

			segmentController.SelectedSegment = 0;
			// The content is detached from the old grid before that grid leaves row 2; a bare grid
			// without the background image then takes its place.
			gridScrollView.Children.Remove(scrollViewContent);
            Children.Remove(gridScrollView);
            scrollViewContent = new ScrollView();
            gridScrollView = new Grid();
            Children.Add(gridScrollView, 0, 2);
        }

        /// <summary>
        /// A value set before LayoutDrawerView runs is overwritten there by the display height.
        /// </summary>
        public void UpdateFullHeight(double height)
        {
            drawerHeightFull = height;
        }

        protected void LayoutDrawerView()
        {
            // Resets any earlier UpdateFullHeight value to the display height in
            // device-independent units.
            drawerHeightFull = display.DipHeight();
            Padding = new Thickness(0);
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = ColorPalette.LightGray;
            stackSummary = CreateSummaryStack();

            segmentController = CreateSegmentControl(detailsContentTabName, extraContentTabName);

            scrollViewContent = new ScrollView();
            gridScrollView = CreateGridScrollView();

            ColumnDefinitions = new ColumnDefinitionCollection
            {
                {new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}},
            };

            // Without detail content, no tab strip or content row is added, and layoutInitialized
            // stays false, so ShowMapView only records a pending request.
            if (!HasDetailContent)
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    {new RowDefinition{Height = GridLength.Auto}},
                };
                Children.Add(stackSummary, 0, 0);
            }
            else
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    {new RowDefinition{Height = GridLength.Auto}},
                    {new RowDefinition{Height = GridLength.Auto}},
                    {new RowDefinition{Height = new GridLength(1, GridUnitType.Star)}},
                };
                Children.Add(stackSummary, 0, 0);
                Children.Add(gridScrollView, 0, 2);

                detailsTopBorder = new Xamarin.Forms.BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0.30),
                };
                Children.Add(new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = ColorPalette.LightGray,
                    Spacing = 0,
                    Padding = new Thickness(15, 0, 15, 15),
                    Children = { segmentController }
                }, 0, 1);

                // The short height is captured here only if the drawer has already been measured;
                // otherwise the first switch to a details or extra tab captures it.
                drawerHeightShort = 0;
                if (Height > 0)
                    drawerHeightShort = Height;
                layoutInitialized = true;
                // A ShowMapView request made while the rows were still being built is replayed now
                // that they exist.
                if (showMapPending)
                { 
                    showMapPending = false;
                    ShowMapView();
                }
            }
        }

        protected virtual ScrollView CreateExtraContentScrollView()
        {
            return new ScrollView();
        }

        /// <summary>
        /// Wraps whatever scrollViewContent currently holds, so callers must assign that field
        /// first. The background image and the content share one cell, with the content added last
        /// so it is drawn above the image.
        /// </summary>
        private Grid CreateGridScrollView()
        {
            var gridScrollView = new Grid
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    {new RowDefinition{Height = new GridLength(1, GridUnitType.Star)}},
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }},
                }
            };

            var backgroundImage = new Image
            {
                Source = ImageSource.FromResource("DalleVik.Portable.Resources.BackgroundTopographic.png"),
                Aspect = Aspect.AspectFill,
            };
            gridScrollView.Children.Add(backgroundImage, 0, 0);
            gridScrollView.Children.Add(scrollViewContent, 0, 0);
            return gridScrollView;
        }

        private SegmentControl CreateSegmentControl(string tab2, string tab3)
        {
            var result = new SegmentControl(false)
            {
                HeightRequest = 36,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
            };
            bool has2 = !string.IsNullOrEmpty(tab2);
            bool has3 = !string.IsNullOrEmpty(tab3);
            // Tab positions map to views by index: 0 is the map, 1 the details view and 2 the
            // extra view. If only the extra name is given, it lands at index 1 and opens the
            // details view.
            var tabs = new List<string> { "Map" };
            if (has2)
                tabs.Add(tab2);
            if (has3)
                tabs.Add(tab3);
            // The control rounds the outer ends of the strip.
            result.SegmentsList = tabs;

            result.SelectedSegmentChanged += (object sender, int segmentIndex) =>
            {
                switch (segmentIndex)
                {
                    case 0:
                        ShowMapView();
                        break;
                    case 1:
                        ShowDetailsView();
                        break;
                    case 2:
                        ShowExtraContentView();
                        break;
                }
            };
            result.SelectedSegment = 0;
            return result;
        }

        private void ShowDetailsView()
        {
            // The int cast makes any value below 1 count as not captured; for example, 0.6
            // truncates to 0, so the measured Height is taken again.
            if ((int)drawerHeightShort == 0 && Height > 0)
                drawerHeightShort = Height;
            HeightRequest = drawerHeightFull;
            // The old grid is taken out of the drawer before its content is detached; a new
            // details scroll view wrapped in a fresh background grid then fills row 2.
            Children.Remove(gridScrollView);
            gridScrollView.Children.Remove(scrollViewContent);
            scrollViewContent = CreateDetailsScrollView();
            gridScrollView = CreateGridScrollView();
            Children.Add(gridScrollView, 0, 2);

            // Re-adding the border after the new grid puts it last among the children, so it is
            // drawn on top, at the top edge of row 2.
            Children.Remove(detailsTopBorder);
            Children.Add(detailsTopBorder, 0, 2);
        }

        private void ShowExtraContentView()
        {
            // Same height capture and content swap as ShowDetailsView, but using the overridable
            // extra-content scroll view.
            if ((int)drawerHeightShort == 0 && Height > 0)
                drawerHeightShort = Height;
            HeightRequest = drawerHeightFull;
            Children.Remove(gridScrollView);
            gridScrollView.Children.Remove(scrollViewContent);
            scrollViewContent = CreateExtraContentScrollView();
            gridScrollView = CreateGridScrollView();
            Children.Add(gridScrollView, 0, 2);

            Children.Remove(detailsTopBorder);
            Children.Add(detailsTopBorder, 0, 2);
        }
    }
}
