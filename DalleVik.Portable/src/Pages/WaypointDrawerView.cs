/*
 * Builds a waypoint drawer by supplying three views to the base drawer: a summary stack, a details
 * scroll view and a photos scroll view. All three bind to the same view model, and the constructor
 * passes the labels "Notes" and "Photos" to the base.
 */
using DalleVik.Portable.PageModels;

using Xamarin.Forms;

using XLabs.Platform.Device;

namespace DalleVik.Portable.Pages
{
	public class WaypointDrawerView : DrawerView
	{
		private WaypointDrawerViewModel viewModel;
		private IDisplay display;

		public WaypointDrawerView(WaypointDrawerViewModel viewModel, IDisplay display) : base(display, "Notes", "Photos", true)
		{
			// Both fields are set before LayoutDrawerView so that any Create override it reaches
			// sees a non-null view model and display.
			this.viewModel = viewModel;
			this.display = display;
			LayoutDrawerView();
		}

		protected override StackLayout CreateSummaryStack()
		{
			StackLayout summaryStack = new WaypointSummaryView(display, viewModel)
			{
				BindingContext = viewModel
			};

			return summaryStack;
		}

		protected override ScrollView CreateDetailsScrollView()
		{
			ScrollView detailsView = new WaypointDetailsView(display, viewModel)
			{  
				BindingContext = viewModel
			};

			return detailsView;
		}

		protected override ScrollView CreateExtraContentScrollView()
		{
			// The photos view takes no constructor arguments and reaches the view model only
			// through its binding context.
			ScrollView extraView = new WaypointPhotosView()
			{  
				BindingContext = viewModel
			};

			return extraView;
		}

	}
}
