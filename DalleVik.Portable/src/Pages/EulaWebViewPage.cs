/*
 * Shows the terms and conditions in a web view, with a black header above and a notice plus
 * decline and accept buttons below. The header and the button area are both bound to
 * IsEulaRequired, so only the web view is visible when that is false. The whole layout is rebuilt
 * in OnAppearing, replacing any previous content each time the page appears. The source and both
 * commands come from the binding context, and the hardware back button is swallowed so the page
 * cannot be dismissed that way.
 */
namespace DalleVik.Portable.Pages
{
    using System;
    using DalleVik.Portable.Controls;
    using DalleVik.Portable.Controls.Buttons;
    using Xamarin.Forms;

    public class EulaWebViewPage : PageBase
    {
        public EulaWebViewPage()
        {
        }

        protected override void OnAppearing()
        {
            Title = StringResources.TermsAndConditionsTitle.SkuCasing();

            const int viewPadding = 15;
            var titleContainer = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = ColorPalette.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(viewPadding, 0),
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };
            titleContainer.SetBinding(IsVisibleProperty, "IsEulaRequired");
            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                FontSize = FontHelper.Medium,
                FontFamily = CustomFontFamily.Bold,
                Margin = new Thickness(0, LegacyFunctions.OnPlatform(35,15,15), 0, 10),
                Text = StringResources.EulaWebViewPageTermsAndConditions
            };

            titleContainer.Children.Add(titleLabel, 0, 0);

            // Height and Width are read when OnAppearing runs; they stay -1 until the page has
            // been laid out, and FillAndExpand lets the web view grow regardless.
            var webEula = new WebView
            {
                Margin = new Thickness(viewPadding - 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = this.Height,
                WidthRequest = this.Width
            };

            // WebviewSource on the binding context supplies the page to load; without it the view
            // stays empty.
            webEula.SetBinding(WebView.SourceProperty, "WebviewSource");

            var buttonDecline = new ButtonSecondary()
            {
                Text = StringResources.EulaWebViewPageModelLogOut,
                BorderColor = ColorPalette.LightGray,
                BackgroundColor = ColorPalette.LightGray
            };
            buttonDecline.SetBinding(Button.CommandProperty, "DeclinedCommand");
            var buttonAccept = new ButtonSecondary()
            {
                Text = StringResources.EulaWebViewPageModelAccept
            };
            buttonAccept.SetBinding(Button.CommandProperty, "AcceptedCommand");

            // Two equal star columns hold the buttons side by side in a fixed 44-unit row. The
            // auto-height row above holds the notice, and 15 units of padding and row spacing
            // separate everything.
            var containerButtonAccept = new Grid()
            {
                BackgroundColor = ColorPalette.LightGray,
                Padding = new Thickness(viewPadding, viewPadding),
                VerticalOptions = LayoutOptions.End,
                Margin = 0,
                ColumnSpacing = 0,
                RowSpacing = viewPadding,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(44, GridUnitType.Absolute)
                    },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };
            var labelTermsAndConditionsChanged = new Label
            {
                FontSize = FontHelper.Small,
                Text = string.Format(StringResources.EulaWebViewPageTAndCHaveChanged, Environment.NewLine),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            };
            containerButtonAccept.Children.Add(labelTermsAndConditionsChanged, 0, 0);
            // Makes the notice span both columns so it centres across the full width instead of
            // sitting over the decline button.
            Grid.SetColumnSpan(labelTermsAndConditionsChanged, 2);
            containerButtonAccept.Children.Add(buttonDecline, 0, 1);
            containerButtonAccept.Children.Add(buttonAccept, 1, 1);
            containerButtonAccept.SetBinding(IsVisibleProperty, "IsEulaRequired");

            var content = new StackLayout()
            {
                Spacing = 0,
                BackgroundColor = ColorPalette.White
            };
            content.Children.Add(titleContainer);
            content.Children.Add(webEula);
            content.Children.Add(containerButtonAccept);

            Content = content;

            // Runs on every appearance, so the screen is tagged again each time the user returns
            // to it.
            App.Localytics.TagScreen("EULA Web View Page");
        }

        /// <summary>
        /// Returning true consumes the back press, so leaving the page depends on the bound decline
        /// or accept commands.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

    }
}
