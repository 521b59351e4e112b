/*
 * Shows a web page whose title, address, back-button visibility and share button all come from
 * string-path bindings to the BindingContext's WebViewArguments, BackCommand and ShareCommand. A
 * web view fills the page above an optional share section. On iOS, the main drawer's swipe gesture
 * is turned off while the page is visible and turned back on when it goes away.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class WebViewPage : PageBase
    {
        public WebViewPage()
        {
            ShowLogo = false;

            // Path bindings only resolve once the BindingContext exposes a WebViewArguments
            // object; until then the title, URL and visibility bindings stay at their defaults.
            this.SetBinding(TitleProperty, "WebViewArguments.Title");

            var backButtonToolbarItem = new BackToolbarItem();
            backButtonToolbarItem.SetBinding(MenuItem.CommandProperty, "BackCommand");
            backButtonToolbarItem.SetBinding(ToolbarItemWithVisibility.IsVisibleProperty, "WebViewArguments.ShowBackButton");
            ToolbarItems.Add(backButtonToolbarItem);

            var webView = new WebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            webView.SetBinding(WebView.SourceProperty, "WebViewArguments.Url");

            var bottomButtonsSection = new StackLayout
            {
                BackgroundColor = ColorPalette.LightGray,
            };
            // The whole bottom section, with its gray background, hides when ShowShareButton is
            // false, so the web view then takes the full height.
            bottomButtonsSection.SetBinding(IsVisibleProperty, "WebViewArguments.ShowShareButton");
            var shareButton = new ButtonSecondary
            {
                Text = StringResources.TopDrawerViewShareButton.ToUpper(),
                Margin = new Thickness(15, 10, 15, 10),
            };
            shareButton.SetBinding(Button.CommandProperty, "ShareCommand");
            bottomButtonsSection.Children.Add(shareButton);

            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    webView,
                    bottomButtonsSection
                }
            };

            // The screen is tagged once per construction, not on each appearance.
            App.Localytics.TagScreen("Web View Page");
        }

        protected override void OnAppearing()
        {
            // On iOS the drawer swipe is disabled while the page is shown, so horizontal gestures
            // stay with the web view; OnDisappearing turns the swipe back on.
            if (Device.RuntimePlatform == Device.iOS)
                (Xamarin.Forms.Application.Current.MainPage as MainDrawerPage).DisableSwipeGesture();
        }

        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == Device.iOS)
                (Xamarin.Forms.Application.Current.MainPage as MainDrawerPage).EnableSwipeGesture();
        }
    }
}
