/*
 * Code-behind for a page whose XAML is compiled at build time; its constructor only loads that
 * markup.
 */
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrivacySettingsPage : PageBase
	{
		public PrivacySettingsPage()
		{
			InitializeComponent();
		}
	}
}
