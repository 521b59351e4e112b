/*
 * Builds the edit screen for one geofence, with every control bound by property name to the page's
 * binding context instead of being wired to the page model directly. The constructor stacks a map
 * thumbnail area and a column of setting rows inside a gray scroll view. A feature check picks
 * once whether the rows say "area" or "geofence". Leaving the page, by the toolbar back item or
 * the hardware back button, runs SaveCommand. Each time the page appears, a delete item is added
 * once the geofence is valid, and RefreshToolbarItemsEvent is raised so listeners can redraw the
 * toolbar.
 */
#define ANALYTICS
using System;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using ColorPalette = DalleVik.Portable.ColorPalette;

namespace DalleVik.Portable.Pages
{
	public class GeofenceEditPage : PageBase
	{
		/// <summary>
		/// Starts with an empty handler, so the Invoke in AddDeleteToolbarItem needs no null check
		/// even when nobody has subscribed.
		/// </summary>
		public event EventHandler RefreshToolbarItemsEvent = (a, b) => { };

		private readonly IFeatureService featureService;

		/// <summary>
		/// Kept only for the direct checks in OnAppearing and OnBackButtonPressed; all other
		/// controls reach the model through string binding paths.
		/// </summary>
		private GeofenceEditPageModel pageModel;
		private DeviceInformationServiceBase display;
		private ToolbarItem deleteItem;

		public GeofenceEditPage(GeofenceEditPageModel pageModel, DeviceInformationServiceBase display, IFeatureService featureService)
		{
			this.pageModel = pageModel;
			this.display = display;
			this.featureService = featureService;

			this.SetBinding(TitleProperty, "PageTitle");

			// The flag is true only on iOS. Binding the item's command to SaveCommand makes
			// toolbar back navigation save first.
			BackToolbarItem backToolbarItem = new BackToolbarItem(Device.RuntimePlatform == "iOS");
			backToolbarItem.SetBinding(MenuItem.CommandProperty, "SaveCommand");
			ToolbarItems.Add(backToolbarItem);

			// Add rows which will be scrolled within this ScrollView
			StackLayout scrollViewerContent = new StackLayout { Spacing = 0 };
			// Chosen once here and passed to each row that shows the term, so all labels use the
			// same word.
			var whatGeofenceIsCalled = featureService.IsAreaFeatureEnabled() ?
				StringResources.AreaName : StringResources.GeofenceName;

			// Rows appear top to bottom in the order they are added; the outside speed row is
			// added last and is the one marked IsLastRow.
			scrollViewerContent.Children.Add(CreateImageLayout());
			scrollViewerContent.Children.Add(CreateVehicleRow());
			scrollViewerContent.Children.Add(CreateNameRow(whatGeofenceIsCalled));
			scrollViewerContent.Children.Add(CreateIsActiveRow(whatGeofenceIsCalled));
			scrollViewerContent.Children.Add(CreateInsideSpeedLimitRow(whatGeofenceIsCalled));
			scrollViewerContent.Children.Add(CreateOutsideSpeedLimitRow(whatGeofenceIsCalled));

			// Add ScrollView to the ContentPage
			ScrollView scrollView = new ScrollView
			{
				Content = scrollViewerContent,
				BackgroundColor = ColorPalette.LightGray
			};

			Content = scrollView;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// This runs on every appearance, so the item may be requested repeatedly;
			// AddDeleteToolbarItem ignores repeats. A null model or geofence, or one not yet
			// valid, gets no delete item.
			if (pageModel?.Geofence != null && pageModel.Geofence.IsValid)
			{
				AddDeleteToolbarItem();
			}

			App.Localytics.TagScreen("Geofence Edit Page");
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true cancels the default back navigation, so leaving the page is left to
			// whatever SaveCommand does.
			pageModel?.SaveCommand.Execute(null);

			return true;
		}

		#region Image Layout

		private View CreateImageLayout()
		{
			var geofenceBlankImage = new Image
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = ColorPalette.DefaultViewGray,
				Aspect = Aspect.AspectFit,
			};
			geofenceBlankImage.Source = ImageSource.FromFile("GeofenceBlankThumbnail.jpg");

			var geofenceMapImage = new Image
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = ColorPalette.Transparent,
				Aspect = Aspect.AspectFit,
			};
			geofenceMapImage.SetBinding(Image.SourceProperty, "GeofenceImageSource");
			// TwoWay lets the image write its own loading state back to IsLoadingSnapshotImage.
			geofenceMapImage.SetBinding(Image.IsLoadingProperty, "IsLoadingSnapshotImage", BindingMode.TwoWay);

			// The height equals display.ScaledWidth() while the width fills the row, so on a
			// full-width page the area comes out roughly square.
			var layoutForImages = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = display.ScaledWidth(),
			};
			// The rectangle (0, 0, 1, 1) with flag All stretches both images over the whole area.
			// The blank thumbnail is added first, so the transparent-backed map image covers it
			// once a source arrives.
			layoutForImages.Children.Add(geofenceBlankImage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layoutForImages.Children.Add(geofenceMapImage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			// PositionProportional makes 0.5, 0.5 mean centered, while the size stays absolute: 96
			// by 96 here. The edit button's y of 1 places it at the bottom center.
			layoutForImages.Children.Add(CreateLoadingSpinner(), new Rectangle(0.5, 0.5, 96, 96), AbsoluteLayoutFlags.PositionProportional);
			layoutForImages.Children.Add(CreateAddGeofenceButton(), new Rectangle(0.5, 0.5, 70, 70), AbsoluteLayoutFlags.PositionProportional);
			layoutForImages.Children.Add(CreateEditGeofenceButton(), new Rectangle(0.5, 1, 200, 65), AbsoluteLayoutFlags.PositionProportional);

			return layoutForImages;
		}

		private View CreateLoadingSpinner()
		{
			var loadingSpinner = new ActivityIndicator
			{
				Color = ColorPalette.PrimaryAppColor,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Scale = Device.RuntimePlatform == Device.iOS ? 3 : 2.5,
				TranslationY = -15,
			};

			loadingSpinner.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingSnapshot");

			return loadingSpinner;
		}

		private View CreateAddGeofenceButton()
		{
			var plusButton = new RoundButtonSecondary
			{
				HeightRequest = 74,
				ImageSource = "IconPlus.png",
			};

			plusButton.SetBinding(Button.CommandProperty, "CreateOrEditGeofenceCommand");
			// Shown while GeofenceNotDrawn is true. The edit button uses the reversed value, so
			// only one of the two, which share a command, is visible at a time.
			plusButton.SetBinding(IsVisibleProperty, "GeofenceNotDrawn");

			return plusButton;
		}


		private View CreateEditGeofenceButton()
		{
			var editButton = new ButtonSecondary { Text = StringResources.GeofenceEditPageRedrawButton.ToTitleCase(), WidthRequest = 160 };

			editButton.SetBinding(Button.CommandProperty, "CreateOrEditGeofenceCommand");
			editButton.SetBinding(IsVisibleProperty, "GeofenceNotDrawn", converter: new ReverseBooleanConverter());

			return editButton;
		}

		#endregion

		#region ScrollView Rows

		private View CreateVehicleRow()
		{
			var vehicleRow = new EntryRow(StringResources.Vehicle, "");

			vehicleRow.SetBinding(EntryRow.EntryTextProperty, "Vehicle.Name");

			return vehicleRow;
		}

		private View CreateNameRow(string whatGeofenceIsCalled)
		{
			var nameRow = new EntryRow(StringResources.Name,
			                           string.Format(StringResources.GeofenceEditPageNameRowPlaceholderFormat, whatGeofenceIsCalled));

			nameRow.SetBinding(EntryRow.EntryTextProperty, "Name", BindingMode.TwoWay);
			// Through the reversed converter, the name row stays disabled until a shape has been
			// drawn; the active switch follows the same rule.
			nameRow.SetBinding(EntryRow.IsViewEnabledProperty, "GeofenceNotDrawn", converter: new ReverseBooleanConverter());

			return nameRow;
		}

		private View CreateIsActiveRow(string whatGeofenceIsCalled)
		{
			var activeRow = new ListRowSwitchView(string.Format(StringResources.GeofenceEditPageActiveRowTitleFormat, whatGeofenceIsCalled));

			activeRow.SetBinding(ListRowSwitchView.IsToggledProperty, "IsGeofenceActive");
			activeRow.SetBinding(ListRowViewBase.IsEnabledProperty, "GeofenceNotDrawn", converter: new ReverseBooleanConverter());

			return activeRow;
		}

		private View CreateInsideSpeedLimitRow(string whatGeofenceIsCalled)
		{
			// The units setting is read once, while the page is built, so the unit label does not
			// change if the setting changes afterwards.
			var shouldSpeedLimitRowUseMetric = User.StaticUseMetricUnits;
			var speedLimitRow = new SliderRow(StringResources.GeofenceInsideSpeedLimitText,
			                                  shouldSpeedLimitRowUseMetric ? StringResources.UnitsKilometerPerHourAbbreviation
				                                  : StringResources.MilesPerHourAbbreviationString);

			// Both sliders share the same min/max values and texts. Each writes its position
			// TwoWay to its own property and reports drag end through its own command.
			speedLimitRow.SetBinding(SliderRow.DragCompletedCommandProperty, "SliderInsideSpeedCommand", BindingMode.TwoWay);
			speedLimitRow.SetBinding(SliderRow.MaxValueProperty, "SpeedLimitMaxValue");
			speedLimitRow.SetBinding(SliderRow.MinValueProperty, "SpeedLimitMinValue");
			speedLimitRow.SetBinding(SliderRow.MaxValueTextProperty, "SpeedLimitMaxText");
			speedLimitRow.SetBinding(SliderRow.MinValueTextProperty, "SpeedLimitMinText");
			speedLimitRow.SetBinding(SliderRow.SliderValueProperty, "MaxSpeedInside", BindingMode.TwoWay);

			return speedLimitRow;
		}

		private View CreateOutsideSpeedLimitRow(string whatGeofenceIsCalled)
		{
			var shouldSpeedLimitRowUseMetric = User.StaticUseMetricUnits;
			var outsideRow = new SliderRow(StringResources.GeofenceOutsideSpeedLimitText,
			                               shouldSpeedLimitRowUseMetric ? StringResources.UnitsKilometerPerHourAbbreviation
				                               : StringResources.MilesPerHourAbbreviationString)
			{
				IsLastRow = true
			};

			outsideRow.SetBinding(SliderRow.DragCompletedCommandProperty, "SliderOutsideSpeedCommand", BindingMode.TwoWay);
			outsideRow.SetBinding(SliderRow.MaxValueProperty, "SpeedLimitMaxValue");
			outsideRow.SetBinding(SliderRow.MinValueProperty, "SpeedLimitMinValue");
			outsideRow.SetBinding(SliderRow.MaxValueTextProperty, "SpeedLimitMaxText");
			outsideRow.SetBinding(SliderRow.MinValueTextProperty, "SpeedLimitMinText");
			outsideRow.SetBinding(SliderRow.SliderValueProperty, "MaxSpeedOutside", BindingMode.TwoWay);

			return outsideRow;
		}

		#endregion

		#region ToolbarItem Helpers

		private void AddDeleteToolbarItem()
		{
			// Stops repeated OnAppearing calls from adding a second delete item.
			if (deleteItem != null && ToolbarItems.Contains(deleteItem))
			{
				return;
			}

			deleteItem = new ToolbarItem
			{
				Text = StringResources.MenuItemDelete,
				Priority = 1,
			};

			deleteItem.SetBinding(MenuItem.CommandProperty, "DeleteCommand");

			ToolbarItems.Add(deleteItem);
			// Raised only when an item was actually added, after it is in ToolbarItems.
			RefreshToolbarItemsEvent.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
