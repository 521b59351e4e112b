/*
 * Popup page whose content is defined entirely by its XAML markup.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class FeedbackPopupPage : PopupPage
	{
		public FeedbackPopupPage()
		{
			// Builds the XAML-declared controls; must run before they're accessed.
			InitializeComponent();
		}
	}
}
