/*
 * Drawer view for a trail system that builds its summary, details and weather sections, binding
 * each to the same view model.
 */
using Xamarin.Forms;
using Splat;
using XLabs.Platform.Device;

using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class TrailSystemDrawerView : DrawerView
	{
		IDisplay display;
		TrailSystemDrawerViewModel viewModel;

		public TrailSystemDrawerView(IDisplay display, 
			TrailSystemDrawerViewModel viewModel) : 
			base(display, "Details", "Weather", true)
		{
			this.display = display;
			this.viewModel = viewModel;

			// The fields are set first because the Create overrides read display and viewModel.
			LayoutDrawerView();
		}

		protected override StackLayout CreateSummaryStack()
		{
			return new TrailSystemSummaryView(display, viewModel){
				BindingContext = viewModel
			};
		}

		protected override ScrollView CreateDetailsScrollView()
		{
			return new TrailSystemDetailsView(display, viewModel) {
				BindingContext = viewModel
			};
		}

		protected override ScrollView CreateExtraContentScrollView()
		{
			// Unlike the other sections, this view gets the view model only as its binding
			// context.
			return new TrailSystemWeatherView(display){
				BindingContext = viewModel
			};
		}
	}
}
