/*
 * Page code-behind with no logic of its own beyond loading its XAML layout.
 */
namespace DalleVik.Portable.Pages
{
	public partial class RideCommandPlusSubscriptionPageOld : PageBase
	{
		public RideCommandPlusSubscriptionPageOld()
		{
			// Builds the controls declared in the XAML, so any added code must run after this
			// call.
			InitializeComponent();
		}
	}
}
