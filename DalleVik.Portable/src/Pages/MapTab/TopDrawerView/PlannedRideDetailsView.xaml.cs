/*
 * Shows a planned ride's details in a top drawer panel, bound to the view model passed to the
 * constructor. The constructor sets the binding context, picks a font size from the screen size,
 * sizes the stop list, and binds the elevation labels through unit converters. Whenever the view
 * model raises a change for IsClosing, the text entry loses focus. Tapped stops are forwarded to
 * the view model's command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Pages.MapTab.TopDrawerView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlannedRideDetailsView : StackLayout
	{
		readonly IFeatureService featureService;
		const int EntityTypeIconHeight = 50;
		const int MainGridPadding = 5;
		bool isSmallDevice;
		PlannedRideDrawerViewModel viewModel;

		public PlannedRideDetailsView(
			DeviceInformationServiceBase display,
			IFeatureService featureService,
			PlannedRideDrawerViewModel viewModel)
		{
			InitializeComponent();

			this.featureService = featureService;
			this.viewModel = viewModel;

			// A smaller dimension of exactly 320 counts as small, while 321 does not.
			isSmallDevice = display.SmallerDimension() <= 320;
			BindingContext = viewModel;

			lblPortalText.FontSize = isSmallDevice ? FontHelper.Micro : FontHelper.Small;

			CalculateDrawerHeight();
			SetElevationLabelText();

            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(viewModel.IsClosing))
                {
					entry.Unfocus();
				}
			};
        }

		void CalculateDrawerHeight()
		{
			var stopHeight = 60;
			if (viewModel?.PlannedRideStops != null)
				plannedRideItemList.HeightRequest = viewModel.PlannedRideStops.Count * stopHeight;
		}

		void SetElevationLabelText()
		{
			// The path is resolved against the BindingContext set in the constructor; the F0
			// format shows whole numbers only.
			elevationChangeLabel.SetBinding(
				Label.TextProperty,
				nameof(viewModel.PlannedRide) + "." + nameof(viewModel.PlannedRide.ElevationChangeInMeters),
				converter: new UserUnitsConverter(UserUnits.Ftm, "F0", "", UserUnitsDisplay.NumberAndUnits));

			minElevationLabel.SetBinding(
				Label.TextProperty,
				nameof(viewModel.PlannedRide) + "." + nameof(viewModel.PlannedRide.MinElevationInMeters),
				converter: new UserUnitsConverter(UserUnits.Ftm, "F0", "", UserUnitsDisplay.NumberAndUnits));

			maxElevationLabel.SetBinding(
				Label.TextProperty,
				nameof(viewModel.PlannedRide) + "." + nameof(viewModel.PlannedRide.MaxElevationInMeters),
				converter: new UserUnitsConverter(UserUnits.Ftm, "F0", "", UserUnitsDisplay.NumberAndUnits));
		}

		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			//this will hide the highlight around the selected item
			plannedRideItemList.SelectedItem = null;

			// Clearing SelectedItem above raises this handler again with a null item, which ends
			// here, as does any item that is not this tuple type.
			var plannedRideStop = e.SelectedItem as Tuple<int, string, Color>;
			if (plannedRideStop == null) return;

			// Exceptions thrown by the command are caught so they do not leave the event handler.
			try
			{
				viewModel.ChildItemTappedCommand.Execute(plannedRideStop);
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}
	}
}
