/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivateRideCommandPlusPage : PageBase
    {
		public ActivateRideCommandPlusPage ()
		{
			// Builds the controls declared in this page's XAML.
			InitializeComponent ();
		}
    }
}
