/*
 * Builds the privacy policy page on each appearance: sets a title from string resources, then
 * fills the page with a web view of an external policy page.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class PrivacyPolicyPage : ContentPageBase
    {
        public PrivacyPolicyPage()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Title = StringResources.PrivacyPolicyTitle.SkuCasing();

            Content = new StackLayout();

            WebView link = new WebView
            {
                Source = "http://www.fictive-vehicles.example/en-us/company/privacy.aspx"
            };

            Content = link;
		}
    }
}
