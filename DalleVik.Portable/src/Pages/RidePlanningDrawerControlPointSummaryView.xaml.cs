/*
 * Code-behind for a StackLayout whose child views are declared in XAML.
 */
using DalleVik.Portable.I18n;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public partial class RidePlanningDrawerControlPointSummaryView : StackLayout
	{
		public RidePlanningDrawerControlPointSummaryView()
		{
			// Builds the XAML-declared children; without this call the layout stays empty.
			InitializeComponent();
		}
	}
}
