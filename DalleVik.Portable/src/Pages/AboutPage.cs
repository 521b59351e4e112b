/*
 * Builds an about screen on its first appearance: a two-row table whose rows run page-model
 * actions, and below it an info block. The info block holds bound app, version and debug text and
 * a framed set of underlined attribution labels that open external pages when tapped. The page
 * model comes in through the constructor and supplies both the bound property names and the row
 * actions. The layout is created once and kept; later appearances just call the base handler and
 * send the screen tag.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class AboutPage : PageBase
    {
        private const int PagePaddingTop = 20;
        
        private const int CellRowHeight = 44;

        private AboutPageModel pageModel;

        /// <summary>
        /// Set in the constructor and cleared on the first OnAppearing, so the layout is built one
        /// time even though the page can appear many times.
        /// </summary>
        private bool firstAppearing;

        public AboutPage(AboutPageModel pageModel)
        {
            this.pageModel = pageModel;

            this.firstAppearing = true;

            this.Title = StringResources.AboutPageTitle.SkuCasing();
        }

        /// <summary>
        /// Content is built here rather than in the constructor, and the top layout's HeightRequest
        /// takes this.Height as it stands at the first appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (firstAppearing)
            {
                firstAppearing = false;

                // The table comes first and the info block below it, both under a top padding of
                // PagePaddingTop (20).
                var topView = new StackLayout
                {
                    Padding = new Thickness(0, PagePaddingTop, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = this.Height,
                    BackgroundColor = ColorPalette.LightGray,
                    Children =
                    {
                        this.CreateAboutTable(),
                        this.CreateInfo()
                    }
                };

                this.Content = topView;
            }

            // Runs on every appearance, outside the first-appearance check.
            App.Localytics.TagScreen("Settings");
        }

        /// <summary>
        /// Stacks, with 20 units of padding, two centered labels bound to AppText and VersionText,
        /// a bordered frame of attribution links, and a micro-sized debug label, in that order.
        /// </summary>
        private StackLayout CreateInfo()
        {
            var appInfo = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = FontHelper.Small,
                LineBreakMode = LineBreakMode.WordWrap
            };
            // Binds by property name only; no source is set here, so the value comes from whatever
            // binding context the label inherits.
            appInfo.SetBinding(Label.TextProperty, nameof(this.pageModel.AppText));

            var version = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = FontHelper.Small,
                LineBreakMode = LineBreakMode.WordWrap
            };
            version.SetBinding(Label.TextProperty, nameof(this.pageModel.VersionText));

            var footer = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        // Plain caption whose 5-unit bottom margin separates it from the tappable
                        // labels below.
                        Text = StringResources.AboutPageModelMapsProvidedBy,
                        Margin = new Thickness(0, 0, 0, 5),
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    },
                    new ExtendedLabel
                    {
                        Text = StringResources.AboutPageModelMapboxAttribution,
                        IsUnderline = true,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                // Each link label opens its address through
                                // NavigateToExternalUriAsync, wrapped in a CommandEx and fired by
                                // a tap recognizer.
                                Command = new CommandEx(() => this.NavigateToExternalUriAsync("https://www.mapbox.com/about/maps/"))
                            }
                        }
                    },
                    new ExtendedLabel
                    {
                        Text = StringResources.AboutPageModelOSMAttribution,
                        IsUnderline = true,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new CommandEx(() => this.NavigateToExternalUriAsync("https://www.openstreetmap.org/copyright"))
                            }
                        }
                    },
                    new ExtendedLabel
                    {
                        Text = StringResources.AboutPageModelDigitalGlobeAttribution,
                        IsUnderline = true,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new CommandEx(() => this.NavigateToExternalUriAsync("https://www.digitalglobe.com/"))
                            }
                        }
                    },
                    new ExtendedLabel
                    {
                        Text = StringResources.AboutPageModelImproveThisMap,
                        IsUnderline = true,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new CommandEx(() => this.NavigateToExternalUriAsync("https://www.mapbox.com/map-feedback/"))
                            }
                        }
                    }
                }
            };

            // Square, shadowless frame with a transparent background, so its divider-colored
            // border marks off the attribution block; Thickness(0, 20) gives 20 units above and
            // below it.
            var frame = new Frame
            {
                Margin = new Thickness(0, 20),
                Padding = new Thickness(15, 14, 15, 17),
                BorderColor = ColorPalette.GrayDividerLine,
                Content = footer,
                HasShadow = false,
                CornerRadius = 0,
                BackgroundColor = ColorPalette.Transparent
            };

            var debugText = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                FontSize = FontHelper.Micro,
                LineBreakMode = LineBreakMode.WordWrap
            };
            // Added last, so the debug text sits below the attribution frame.
            debugText.SetBinding(Label.TextProperty, nameof(this.pageModel.DebugText));

            var stackView = new StackLayout
            {
                Padding = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = ColorPalette.LightGray,
                Children =
                {
                    appInfo,
                    version,
                    frame,
                    debugText
                }
            };

            return stackView;
        }

        /// <summary>
        /// Builds a two-row table of terms-and-conditions and privacy-policy cells, each row passed
        /// a page-model member to run.
        /// </summary>
        private CustomTableView CreateAboutTable()
        {
            LabelIconCell termsAndConditions = this.CreateLabelIconCell(StringResources.TermsAndConditionsTitle, "btnTermsAndConditions");
            LabelIconCell privacyPolicy = this.CreateLabelIconCell(StringResources.PrivacyPolicyTitle, "btnPrivacyPolicy");

            // Picks one of three values by platform, two of which are CellRowHeight; the table's
            // height request is two rows of it, e.g. 2 × 44 = 88 or 2 × 45 = 90.
            double cellHeight = LegacyFunctions.OnPlatform(CellRowHeight, 45, CellRowHeight);

            CustomTableView aboutTable = new CustomTableView
            {
                BackgroundColor = ColorPalette.White,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 2 * cellHeight
            };
            // Rows appear in the order added; the first row's separator uses DefaultMargin and the
            // last row's uses FullScreen.
            aboutTable.AddView(termsAndConditions.View, termsAndConditions.StyleId, true, CellRowHeight, this.pageModel.ShowTermsAndConditions, null, CustomTableViewSeparatorType.DefaultMargin);
            aboutTable.AddView(privacyPolicy.View, privacyPolicy.StyleId, true, CellRowHeight, this.pageModel.ShowPrivacyPolicy, null,  CustomTableViewSeparatorType.FullScreen);

            return aboutTable;
        }

        /// <summary>
        /// The StyleId set here is what AddView receives as the row's id.
        /// </summary>
        private LabelIconCell CreateLabelIconCell(string title, string styleId)
        {
            var cell = new LabelIconCell(true)
            {
                Title = title,
                StyleId = styleId
            };

            return cell;
        }
    }
}
