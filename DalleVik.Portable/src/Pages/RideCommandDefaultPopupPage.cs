/*
 * Popup page whose constructor runs the base setup, then InitializeComponent.
 */
namespace DalleVik.Portable.Pages
{
	public partial class RideCommandDefaultPopupPage : RGPopupPageBase
	{
		public RideCommandDefaultPopupPage() : base()
		{
			InitializeComponent();
		}
	}
}
