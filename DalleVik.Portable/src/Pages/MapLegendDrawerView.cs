/*
 * Builds a slide-down map legend as a grid of five rows: a detail image, a separator, a main
 * image, a separator and a strip of tab buttons. The drawer is moved with TranslationY rather than
 * resized, so closing pushes the image rows above the top edge and leaves only the button strip
 * showing. The nested LegendRevealGrid owns the buttons, runs every open and close animation and
 * writes IsOpen back onto the drawer. Orientation messages and the app SKU decide whether the
 * drawer is visible at all.
 */
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class MapLegendDrawerView : Grid, IMessenger
    {
        /// <summary>
        /// The closed offsets match the height of everything above the button strip: 200 (detail) +
        /// 1 + 60 (main) + 1 = 262, so the iOS value of -262 moves exactly those rows off the top,
        /// while the Android value stops one unit short.
        /// </summary>
        private const int ClosedYAndroid = -2*130-1;
        private const int ClosedYIos = -2*131;
        /// <summary>
        /// -201 lifts only the detail image and its separator (200 + 1) out of view, leaving the
        /// main image, the lower separator and the buttons; 0 shows every row.
        /// </summary>
        private const int OpenMainY = - 2*100 - 1;
        private const int OpenDetailY = 0;

        /// <summary>
        /// After construction it is written only by LegendRevealGrid on each move, and it is read
        /// to decide whether a close is needed.
        /// </summary>
        private bool _isOpen;
        private LegendRevealGrid legendRevealGrid;
        public MapLegendDrawerView()
        {
            this.IsOpen = false;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.StartAndExpand;
            Padding = new Thickness(0);
            this.ColumnSpacing = 0;
            this.RowSpacing = 0;

            // Auto rows take their content's HeightRequest, so the offsets above depend on the
            // 200, 1, 60 and 1 heights passed below; changing an image height means changing those
            // constants too.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition {Height = GridLength.Auto},  // Details layout
                new RowDefinition {Height = GridLength.Auto},  // seperator
                new RowDefinition {Height = GridLength.Auto},  // Main layout
                new RowDefinition {Height = GridLength.Auto},  // seperator
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},  // Show main legend button
            };

            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
            };

            // The reveal grid keeps a reference back to this drawer so it can animate it and
            // update IsOpen.
            legendRevealGrid = new LegendRevealGrid(this);

            Children.Add(new LegendAbsoluteLayout(200, "DalleVik.Portable.Resources.LegendDetail.png"), 0, 0);
            Children.Add(new LegendSeperator(), 0, 1);
            Children.Add(new LegendAbsoluteLayout(60, "DalleVik.Portable.Resources.LegendMain.png"), 0, 2);
            Children.Add(new LegendSeperator(), 0, 3);
            Children.Add(legendRevealGrid, 0, 4);

            // The drawer starts in the closed position without animation; Device.OnPlatform takes
            // iOS, Android and Windows Phone values in that order, so Windows Phone uses the iOS
            // offset.
            this.TranslationY = Device.OnPlatform(ClosedYIos, ClosedYAndroid, ClosedYIos);
            // Each OrientationChangeMessage is passed to OrientationChanged, which can hide the
            // drawer or show it again.
            this.SubscribeOnMainThread<OrientationChangeMessage>((msg) => {
                OrientationChanged(msg.IsPortrait);
            });

            // For any SKU other than ORV the drawer starts hidden, and OrientationChanged keeps it
            // hidden because it checks the SKU as well.
            if (AppConfig.AppSku != AppSku.ORV)
            {
                IsVisible = false;
            }
        }

        /// <summary>
        /// PropertyChanged is raised only on a real change, so moving from main to details, where
        /// IsOpen stays true, sends no notification.
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen == value)
                    return;

                _isOpen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Closing an already closed drawer is skipped, which avoids a redundant animation and
        /// button reset.
        /// </summary>
        public void CloseLegend()
        {
            if (IsOpen) {
                legendRevealGrid.CloseLegend ();
            }
        }

        /// <summary>
        /// The drawer is shown only in portrait on the ORV SKU. Otherwise an open drawer is first
        /// slid closed, so it is in the closed position with the SHOW LEGEND button when it becomes
        /// visible again.
        /// </summary>
        private void OrientationChanged(bool isPortrait)
        {
            if (isPortrait && (AppConfig.AppSku == AppSku.ORV))
            {
                IsVisible = true;
            }
            else
            {
                if (IsOpen)
                {
                    legendRevealGrid.CloseLegend();
                }
                IsVisible = false;
            }
        }

        /// <summary>
        /// Bottom strip of the drawer: a reveal image with a button row laid over it, switching
        /// between three states. Closed shows SHOW LEGEND, main shows MORE | CLOSE and details
        /// shows LESS | CLOSE; MORE goes to details, LESS back to main and CLOSE to closed.
        /// </summary>
        private class LegendRevealGrid : Grid
        {
            private LegendButton _showMainLegend;
            private LegendButton _hideLegend;
            private LegendButton _moreLegend;
            private LegendButton _lessLegend;
            private MapLegendDrawerView legend;
            private SeparatorLabel buttonSeperator;
            private LegendRevealGrid.ButtonLayout buttonLayout;

            public LegendRevealGrid(MapLegendDrawerView legend)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                VerticalOptions = LayoutOptions.FillAndExpand;
                Padding = new Thickness(0);
                this.ColumnSpacing = 0;
                this.RowSpacing = 0;

                this.legend = legend;
                var revealLayout = new LegendAbsoluteLayout(25, "DalleVik.Portable.Resources.MapLegendReveal.png");
                revealLayout.BackgroundColor = ColorPalette.Transparent;

                ShowMainLegend = new LegendButton("SHOW LEGEND");
                ShowMainLegend.Clicked += (sender, e) => { OpenLegendMain (); } ;

                HideLegend = new LegendButton("CLOSE");
                HideLegend.Clicked += (sender, e) => { CloseLegend (); } ;

                MoreLegend = new LegendButton("MORE");
                MoreLegend.Clicked += (sender, e) => { OpenLegendDetails (); } ;

                LessLegend = new LegendButton("LESS");
                LessLegend.Clicked += (sender, e) => { OpenLegendMain(); } ;

                buttonSeperator = new SeparatorLabel();
                // The row starts with SHOW LEGEND, matching the closed position the drawer is
                // given in its constructor.
                buttonLayout = new LegendRevealGrid.ButtonLayout(ShowMainLegend);

                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = GridLength.Auto } 
                };

                // The 1:2:1 columns put the content in the middle column, which is half the
                // strip's width and centred.
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) }, 
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                };

                // Both views share cell (1, 0); the button row is added second, so it sits over
                // the reveal image.
                Children.Add(revealLayout, 1, 0);
                Children.Add(buttonLayout, 1, 0);
            }

            /// <summary>
            /// Each button setter skips notification when the same button is assigned again.
            /// </summary>
            public LegendButton ShowMainLegend
            {
                get { return _showMainLegend; }
                set
                {
                    if (_showMainLegend == value)
                        return;

                    _showMainLegend = value;
                    OnPropertyChanged(nameof(ShowMainLegend));
                }
            }

            public LegendButton HideLegend
            {
                get { return _hideLegend; }
                set
                {
                    if (_hideLegend == value)
                        return;

                    _hideLegend = value;
                    OnPropertyChanged(nameof(HideLegend));
                }
            }

            public LegendButton MoreLegend
            {
                get { return _moreLegend; }
                set
                {
                    if (_moreLegend == value)
                        return;

                    _moreLegend = value;
                    OnPropertyChanged(nameof(MoreLegend));
                }
            }

            public LegendButton LessLegend
            {
                get { return _lessLegend; }
                set
                {
                    if (_lessLegend == value)
                        return;

                    _lessLegend = value;
                    OnPropertyChanged(nameof(LessLegend));
                }
            }

            /// <summary>
            /// The 200 ms slide is not awaited, so the buttons and IsOpen change as soon as the
            /// animation starts.
            /// </summary>
            public void CloseLegend()
            {
                legend.TranslateTo(0, Device.OnPlatform(ClosedYIos, ClosedYAndroid, ClosedYIos), 200, Easing.CubicOut);
                ConfigureTabButtons(ShowMainLegend, null);
                legend.IsOpen = false;
            }

            public void OpenLegendMain()
            {
                legend.TranslateTo(0, OpenMainY, 200, Easing.CubicOut);
                ConfigureTabButtons(MoreLegend, HideLegend);
                legend.IsOpen = true;
            }

            public void OpenLegendDetails()
            {
                legend.TranslateTo(0, OpenDetailY, 200, Easing.CubicOut);
                ConfigureTabButtons(LessLegend, HideLegend);
                legend.IsOpen = true;
            }

            /// <summary>
            /// The row is rebuilt from scratch each time; clearing first means the single shared
            /// separator label is never added twice, and passing no second button leaves a
            /// one-button row.
            /// </summary>
            private void ConfigureTabButtons(Button button1, Button button2 = null)
            {
                buttonLayout.Children.Clear();
                buttonLayout.Children.Add(button1);
                if (button2 != null)
                {
                    buttonLayout.Children.Add(buttonSeperator);
                    buttonLayout.Children.Add(button2);
                }
            }

            private class SeparatorLabel : Label
            {
                public SeparatorLabel()
                {
                    Text = " | ";
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    FontFamily = CustomFontFamily.RegularBlack;
                    TextColor = ColorPalette.PrimaryAppColor;
                    BackgroundColor = ColorPalette.Transparent;
                    HorizontalOptions = LayoutOptions.CenterAndExpand;
                    VerticalOptions = LayoutOptions.CenterAndExpand;
                }
            }

            /// <summary>
            /// A horizontal row centred in its cell, holding either one button or button,
            /// separator, button.
            /// </summary>
            private class ButtonLayout : StackLayout
            {
                public ButtonLayout(Button initialButton)
                {
                    Orientation = StackOrientation.Horizontal;
                    HorizontalOptions = LayoutOptions.CenterAndExpand;
                    VerticalOptions = LayoutOptions.CenterAndExpand;
                    Children.Add(initialButton);
                }
            }

        }

        private class LegendButton : Button
        {
            public LegendButton(string text)
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                FontFamily = CustomFontFamily.RegularBlack;
                TextColor = ColorPalette.PrimaryAppColor;
                BackgroundColor = ColorPalette.Transparent;
                HorizontalOptions = LayoutOptions.CenterAndExpand;
                VerticalOptions = LayoutOptions.CenterAndExpand;
                // 25 matches the height of the reveal image layout, so the buttons fit inside the
                // strip.
                HeightRequest = 25;	
                Text = text;
            }
        }

        private class LegendImage : Image
        {
            public LegendImage(string resourceId)
            {
                Source = ImageSource.FromResource(resourceId);
                Aspect = Aspect.Fill;
            }
        }

        /// <summary>
        /// A grey box of fixed height with an embedded-resource image stretched across it:
        /// proportional bounds (0, 0, 1, 1) with all flags cover the whole layout, and Aspect.Fill
        /// ignores the image's own ratio.
        /// </summary>
        private class LegendAbsoluteLayout : AbsoluteLayout
        {
            public LegendAbsoluteLayout(int heightRequest, string imageResourceId)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                VerticalOptions = LayoutOptions.FillAndExpand;
                BackgroundColor = ColorPalette.LightGray;
                HeightRequest = heightRequest;
                Padding = new Thickness(0);

                var image = new LegendImage(imageResourceId);
                SetLayoutFlags(image, AbsoluteLayoutFlags.All);
                SetLayoutBounds(image, new Rectangle(0, 0, 1, 1));
                Children.Add(image);
            }
        }

        /// <summary>
        /// A one-unit grey rule; its height is part of the offset sums in the constants above.
        /// </summary>
        private class LegendSeperator : BoxView
        {
            public LegendSeperator()
            {
                BackgroundColor = ColorPalette.Gray;
                HeightRequest = 1;
                HorizontalOptions = LayoutOptions.FillAndExpand;
            }
        }
    }
}
