/*
 * Code-behind for a popup page whose content comes entirely from its compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RemoteOpsStatusPopupPage : RGPopupPageBase
	{
		public RemoteOpsStatusPopupPage ()
		{
			// Builds the page's XAML-defined controls; without it the popup would show no content.
			InitializeComponent ();           
		}
	}
}
