/*
 * Builds a ride drawer titled "Notes" that fills in its summary and details areas. Both areas get
 * the display and the same RideDrawerViewModel.
 */
#region Using Directives


using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using XLabs.Platform.Device;
using XLabs;
using Xamarin.Forms;

#endregion


namespace DalleVik.Portable.Pages
{
	public class RideDrawerView : DrawerView
	{
		private readonly RideDrawerViewModel viewModel;
		IDisplay display;

		public RideDrawerView(RideDrawerViewModel viewModel, IDisplay display) : base(display, "Notes", string.Empty, true)
		{
			this.viewModel = viewModel;
			this.display = display;
			// The fields are assigned before the layout call.
			LayoutDrawerView();
		}

		protected override StackLayout CreateSummaryStack()
		{
			// The view model is passed to the constructor and also set as BindingContext.
			return new RideSummaryView(display, viewModel)
			{
				BindingContext = this.viewModel
			};
		}

		protected override ScrollView CreateDetailsScrollView()
		{
			return new RideDetailsView(display, viewModel)
			{
				BindingContext = this.viewModel
			};
		}
	}


}
