/*
 * Shows one vehicle from VehicleReadPageModel as a header (vehicle image, model name, model year,
 * contact-dealer button), a segment control and a swappable content area below it. The layout is
 * built once, on the first OnAppearing; later appearances only rebuild the segment control,
 * because whether a third "Trouble Codes" segment exists depends on linkDataHandler.IsConnected at
 * that moment. Picking a segment replaces contentStack inside pageStack with a new view. Every
 * appearance also starts UpdateTroubleCodesCommand on a background task.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using XLabs.Forms.Controls;
using DalleVik.Portable.BluetoothLink;
using System.Threading.Tasks;

namespace DalleVik.Portable.Pages
{
	public class VehicleReadPage : ContentPageBase
	{
		/// <summary>
		/// Guards the one-time layout build in OnAppearing; it is cleared before building so the
		/// else branch handles every later appearance.
		/// </summary>
		bool firstAppearing = true;

		VehicleReadPageModel pageModel;

		/// <summary>
		/// Always the view currently shown under detailsStack; the Show methods remove it by this
		/// reference, so it must keep pointing at the child actually in pageStack.
		/// </summary>
		StackLayout contentStack;

		StackLayout detailsStack;

		SegmentControl segmentControl;

		StackLayout pageStack;

		StackLayout vehicleImageStack;

		ILinkDataHandler linkDataHandler;

		/// <summary>
		/// Read by CreateSegmentControl to decide between two and three segments, so OnAppearing
		/// refreshes it before any control is built.
		/// </summary>
		bool showTroubleCodes = false;

		public VehicleReadPage (VehicleReadPageModel pageModel, ILinkDataHandler linkDataHandler) : base ()
		{
			this.pageModel = pageModel;
			this.linkDataHandler = linkDataHandler;
			this.SetBinding (TitleProperty, (VehicleReadPageModel mv) => mv.Title);
			NavigationPage.SetBackButtonTitle (this, "Back");
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();

			//Update here is as troubleCodes are not saved in vehicle like other properties
			showTroubleCodes = linkDataHandler.IsConnected;

			if (firstAppearing) {
				firstAppearing = false;

				this.SetBinding (TitleProperty, (VehicleReadPageModel vm) => vm.Title);

				var editVehicleItem = new ToolbarItem {
					Text = "Edit",
					Priority = 1
				};

				ToolbarItems.Add (editVehicleItem);
				editVehicleItem.SetBinding (ToolbarItem.CommandProperty, (VehicleReadPageModel vm) => vm.EditVehicleCommand);

				BackgroundPlates = DalleVik.Portable.Background.GetBackgroundStandard();
				Padding = 0;

				detailsStack = new StackLayout () {
					Spacing = 15,
					Padding = new Thickness (15, 15, 15, 15),
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Fill
				};

				contentStack = new StackLayout {
					VerticalOptions = LayoutOptions.Fill,
					Padding = 0,
					Spacing = 0
				};

				// The width formula takes the page width minus detailsStack's 15 + 15 horizontal
				// padding, scales it to about the one-third image column of headerGrid, then keeps
				// 90% of that; e.g. a width of 360 gives 330 * 0.33 * 0.9 ≈ 98.
				var vehicleImage = new Image {
					Aspect = Aspect.AspectFit,
					WidthRequest = (Width - 30) * 0.33 * 0.9,
					HeightRequest = 58
				};

				// The binding path runs through vm.Vehicle, and the converter turns the vehicle
				// type into an image source.
				vehicleImage.SetBinding (Image.SourceProperty, (VehicleReadPageModel vm) => vm.Vehicle.VehicleType, converter: new VehicleTypeToImageConverter ());

				var reflectPlate = new Grid {
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.Fill,
					RowSpacing = 0,
					ColumnSpacing = 0,
					RowDefinitions = {
						new RowDefinition{ Height = new GridLength (1, GridUnitType.Star) }
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
					}
				};

				vehicleImageStack = new StackLayout {
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.EndAndExpand,
					Spacing = 0,
					Padding = new Thickness (0, 0, 0, 0),
					Children = {
						new StackLayout { 
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							Children = { vehicleImage }
						},
						new StackLayout {
							VerticalOptions = LayoutOptions.End,
							Children = { reflectPlate }
						}
					}
				};

				var contactDealerButton = new Button {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Text = StringResources.ContactDealerButton.SkuCasing (),
					HeightRequest = 36,
					FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
					BorderWidth = 0,

				};
				contactDealerButton.SetBinding (Button.CommandProperty, (VehicleReadPageModel vm) => vm.ContactDealerCommand);

				var modelYearLabel = new Label { 
					YAlign = TextAlignment.End,
					HorizontalOptions = LayoutOptions.End, 
					LineBreakMode = LineBreakMode.NoWrap,
					TextColor = ColorPalette.Black,
					FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
					FontFamily = CustomFontFamily.RegularBold
				};
				modelYearLabel.SetBinding (Label.TextProperty, (VehicleReadPageModel vm) => vm.Vehicle.ModelYear);

				var modelYearLabelHeader = new Label { 
					YAlign = TextAlignment.End,
					HorizontalOptions = LayoutOptions.EndAndExpand, 
					Text = "Model Year",
					LineBreakMode = LineBreakMode.NoWrap,
					TextColor = ColorPalette.Black,
					FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
					FontFamily = CustomFontFamily.ItalicMedium
				};

				var rhStack = new StackLayout { 
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.EndAndExpand,
					Spacing = 0,
					Padding = new Thickness (0),
					Children = {
						modelYearLabel,
						modelYearLabelHeader
					}
				};

				var modelNameLabel = new Label { 
					YAlign = TextAlignment.Start,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					LineBreakMode = LineBreakMode.TailTruncation,
					TextColor = ColorPalette.Black,
					FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
					FontFamily = CustomFontFamily.RegularBold
				};
				modelNameLabel.SetBinding (Label.TextProperty, (VehicleReadPageModel vm) => vm.Vehicle.Model);

				var modelNameLabelHeader = new Label { 
					YAlign = TextAlignment.Start,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Text = "Model Name",
					TextColor = ColorPalette.Black,
					LineBreakMode = LineBreakMode.NoWrap,
					FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
					FontFamily = CustomFontFamily.ItalicMedium
				};

				var lhStack = new StackLayout {
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.End,
					Padding = new Thickness (0),
					Spacing = 0,
					Children = {
						modelNameLabel,
						modelNameLabelHeader
					}
				};

				// The star column gives the model name all remaining width and the auto column
				// keeps the model year at its natural width, so a long name is tail-truncated
				// rather than pushing the year off the edge.
				var labelMemberGrid = new Grid {
					Padding = new Thickness (0, 5, 0, 0),
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
					RowSpacing = 0,
					ColumnSpacing = 0,
					RowDefinitions = {
						new RowDefinition{ Height = new GridLength (1, GridUnitType.Star) }
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) },
					}
				};

				labelMemberGrid.Children.Add (lhStack, 0, 0);
				labelMemberGrid.Children.Add (rhStack, 1, 0);

				var lh2Stack = new StackLayout {
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						contactDealerButton,
						labelMemberGrid
					}
				};


				// The 1* and 2* columns split the header one third to the image and two thirds to
				// the button and labels.
				var headerGrid = new Grid {
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Start,
					RowSpacing = 0,
					ColumnSpacing = 0,
					RowDefinitions = {
						new RowDefinition{ Height = new GridLength (1, GridUnitType.Auto) }
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) }
					}
				};

				headerGrid.Children.Add (vehicleImageStack, 0, 0);
				headerGrid.Children.Add (lh2Stack, 1, 0);

				// Must exist before detailsStack is assembled, since it becomes detailsStack's
				// second child.
				segmentControl = CreateSegmentControl ();

				detailsStack.Children.Add (headerGrid);
				detailsStack.Children.Add (segmentControl);

				pageStack = new StackLayout {
					HorizontalOptions = LayoutOptions.Fill, 
					VerticalOptions = LayoutOptions.Fill,
					Padding = 0,
					Spacing = 0,
					Children = {
						detailsStack,
						contentStack
					}
				};

				Content = pageStack;

				// Starts on the records view, which matches the segment index 0 that
				// CreateSegmentControl selects.
				ShowVehicleMaintenanceView ();
			} else {
				// The old control is swapped for a new one because the segment list may have
				// changed with the connection state; it is the last child of detailsStack, so
				// adding the new one at the end keeps it below the header.
				detailsStack.Children.Remove (segmentControl);
				segmentControl = CreateSegmentControl ();
				detailsStack.Children.Add (segmentControl);
			}

			// True only when the current control has the trouble codes segment (index 2) selected;
			// this flag is what the command receives.
			var deactivateTroubleCodes = segmentControl.SelectedSegment == 2;

			// Runs the command through Task.Run so OnAppearing returns without waiting for it.
			Task.Run (() => pageModel.UpdateTroubleCodesCommand.Execute (deactivateTroubleCodes));
		}

		SegmentControl CreateSegmentControl()
		{
			// Width is the page's current width when the control is built, so a rebuilt control
			// picks up the width at that appearance.
			var segmentCtrl = new SegmentControl (true) {
				VerticalOptions = LayoutOptions.Fill,
				MinimumHeightRequest = 36,
				WidthRequest = Width,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Button)),
				TintColor = ColorPalette.PrimaryAppColor,
			};

			// The last segment carries the right-hand rounded corners.
			segmentCtrl.SegmentsList = showTroubleCodes ? new List<string> { "Records", "Details", "Trouble Codes" } : new List<string> { "Records", "Details" };

			// The badge count is bound only when the trouble codes segment is present to show it.
			if (showTroubleCodes) {
				segmentCtrl.SetBinding (SegmentControl.BadgeCountProperty, (VehicleReadPageModel vm) => vm.TroubleCodeCount);
			}

			// Indexes follow the order of SegmentsList; case 2 can only be reached when three
			// segments were created.
			segmentCtrl.SelectedSegmentChanged += (sender, segmentIndex) => {
				switch (segmentIndex) {
				case 0:
					ShowVehicleMaintenanceView ();
					break;
				case 1:
					ShowVehicleDetailsView ();
					break;
				case 2:
					ShowVehicleTroubleCodesView ();
					break;
				}
			};

			// Every new control starts on the records segment, including one rebuilt on a later
			// appearance.
			segmentCtrl.SelectedSegment = 0;

			return segmentCtrl;
		}

		/// <summary>
		/// Each Show method removes the current content, builds a new view instance and appends it
		/// after detailsStack, so any state of the previous view is dropped on every switch.
		/// </summary>
		void ShowVehicleDetailsView()
		{
			pageStack.Children.Remove(contentStack);
			contentStack = new VehicleReadPageDetailsView();
			pageStack.Children.Add(contentStack);
		}

		void ShowVehicleMaintenanceView()
		{
			pageStack.Children.Remove(contentStack);
			contentStack = new VehicleReadPageMaintenanceView(pageModel);
			pageStack.Children.Add(contentStack);
		}

		/// <summary>
		/// Calls the command with true on the calling thread and waits for Execute to return before
		/// the trouble codes view is built.
		/// </summary>
		void ShowVehicleTroubleCodesView()
		{
			pageModel.UpdateTroubleCodesCommand.Execute(true);

			pageStack.Children.Remove(contentStack);
			contentStack = new VehicleReadPageTroubleCodesView();
			pageStack.Children.Add(contentStack);
		}
	}

}
