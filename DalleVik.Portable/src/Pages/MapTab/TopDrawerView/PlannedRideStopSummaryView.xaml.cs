/*
 * Code-behind for a stack layout built from its XAML file; it adds no logic.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages.MapTab.TopDrawerView
{
	public partial class PlannedRideStopSummaryView : StackLayout
	{
		public PlannedRideStopSummaryView()
		{
			// Builds the child views declared in the XAML.
			InitializeComponent();
		}
	}
}
