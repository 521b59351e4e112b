/*
 * Page that builds its XAML-defined layout when constructed and logs a screen view to analytics
 * each time it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using XLabs.Forms.Controls;

namespace DalleVik.Portable.Pages
{
	public partial class TrackerGroupReadPage: PageBase
	{
		public TrackerGroupReadPage()
		{
			InitializeComponent();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning to the page logs another view under this
            // fixed screen name.
            App.Localytics.TagScreen("Tracker Group Read Page");
        }
    }
}
