/*
 * Xamarin.Forms details view based on ActivityPageDetailsViewBase that loads its layout when
 * constructed.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages.CommunityTab
{
	public partial class PlannedRideActivityPageDetailsView : ActivityPageDetailsViewBase
	{		
		public PlannedRideActivityPageDetailsView()
		{
			InitializeComponent();
		}
	}
}
