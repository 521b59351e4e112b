/*
 * Builds the offline map download screen in code and wires each control to an OfflineMapPageModel.
 * The constructor stores the model and adds a toolbar item. OnAppearing assembles the layout top
 * to bottom from a text section and the private builders: Wi-Fi switch, country chooser,
 * selected-map list, then the action buttons. Most visibility, text and commands come from
 * bindings resolved against the page's BindingContext, while tap handlers and the back-button
 * override call commands on the stored pageModel directly. Pressing back during a download asks
 * the model to prompt for cancellation instead of leaving the page.
 */
using Xamarin.Forms;

using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class OfflineMapPage : ContentPage
	{
		#region FIELDS
		/// <summary>
		/// Held so that event handlers and OnBackButtonPressed can run commands without going
		/// through the BindingContext.
		/// </summary>
		OfflineMapPageModel pageModel;
		#endregion

		#region ONSTRUCTORS
		/// <summary>
		/// Only the title, background and toolbar item are set here; the page content is built
		/// later, in OnAppearing.
		/// </summary>
		public OfflineMapPage (OfflineMapPageModel pageModel)
		{
			this.pageModel = pageModel;

			Title = "OFFLINE MAPS";
			BackgroundColor = ColorPalette.LightGray;

			var toolbarItem = new ToolbarItem ()
			{
				Text = "Cancel",
				Priority = 0,
			};
			// Although labelled Cancel, the toolbar item runs DoneCommand, the same command as the
			// Continue and Skip buttons.
			toolbarItem.SetBinding<OfflineMapPageModel> (MenuItem.CommandProperty, vm => vm.DoneCommand);
			ToolbarItems.Add (toolbarItem);
		}
		#endregion

		#region OVERRIDE METHODS
		/// <summary>
		/// Content is rebuilt with new views and new bindings each time the page appears, so any
		/// state kept only in the views and not in the model is recreated from the model.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			var labelSection = new Label
			{
				Text = "PREPARE FOR RIDES IN REMOTE AREAS BY DOWNLOADING UP TO THREE STATES OR PROVINCES.",
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				LineBreakMode = LineBreakMode.WordWrap,
			};

			var stackSection = new StackLayout()
			{
				Padding = new Thickness(15, 0, 15, 10),
				Spacing = 0, 
				HorizontalOptions = LayoutOptions.Fill, 
				VerticalOptions = LayoutOptions.Start,
				Children =
				{
					labelSection
				}
			};

			var gridDownloadWifi = CreateGridDownloadWifi();
			var stackChooseCountry = CreateStackChooseCountry();
			var stackSelectedMaps = CreateStackSelectedMaps();
			var stackButtons = CreateStackButtons();

			// The order of Children is the top-to-bottom order on screen.
			var stackAll = new StackLayout()
			{
				Padding = new Thickness(0, 10, 0, 0),
				Spacing = 0,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				Children =
				{
					stackSection,
					gridDownloadWifi,
					stackChooseCountry,
					stackSelectedMaps,
					stackButtons
				}
			};

			Content = stackAll;
		}

		/// <summary>
		/// Returning true consumes the back press, so the page stays open while
		/// PromptDownloadsCancelCommand runs. Returning false lets the default back navigation go
		/// ahead.
		/// </summary>
		protected override bool OnBackButtonPressed ()
		{
			if (pageModel.IsDownloading) {
				pageModel.PromptDownloadsCancelCommand.Execute (null);
				return true;
			}

			return false;
		}
		#endregion

		#region PRIVATE
		/// <summary>
		/// Each button's visibility comes from its own model flag, so the page itself does not
		/// limit how many show at once. Continue and Skip both run DoneCommand.
		/// </summary>
		StackLayout CreateStackButtons()
		{
			Button buttonCancel = new Button
			{
				Text = "CANCEL DOWNLOAD",
				VerticalOptions = LayoutOptions.End,
				StyleId = "btnCancel"
			};
			buttonCancel.SetBinding<OfflineMapPageModel> (Button.IsVisibleProperty, vm => vm.IsButtonCancelDownloadVisible);
			buttonCancel.SetBinding<OfflineMapPageModel> (Button.CommandProperty, vm => vm.CancelDownloadsCommand);

			Button buttonContinue = new Button
			{
				Text = "CONTINUE",
				VerticalOptions = LayoutOptions.End,
				StyleId = "btnContinue"
			};
			buttonContinue.SetBinding<OfflineMapPageModel> (Button.IsVisibleProperty, vm => vm.IsButtonContinueVisible);
			buttonContinue.SetBinding<OfflineMapPageModel> (Button.CommandProperty, vm => vm.DoneCommand);

			Button buttonDownload = new Button
			{
				Text = "DOWNLOAD",
				VerticalOptions = LayoutOptions.End,
				StyleId = "btnDownload"
			};
			buttonDownload.SetBinding<OfflineMapPageModel> (Button.IsVisibleProperty, vm => vm.IsButtonDownloadVisible);
			buttonDownload.SetBinding<OfflineMapPageModel> (Button.CommandProperty, vm => vm.DownloadMapsCommand);

			Button buttonSkip = new Button
			{
				Text = "SKIP FOR NOW",
				VerticalOptions = LayoutOptions.End,
				StyleId = "btnSkipForNow"
			};
			buttonSkip.SetBinding<OfflineMapPageModel> (Button.IsVisibleProperty, vm => vm.IsButtonSkipVisible);
			buttonSkip.SetBinding<OfflineMapPageModel> (Button.CommandProperty, vm => vm.DoneCommand);

			// EndAndExpand lets this stack take the leftover height of the outer stack and keeps
			// the buttons at the bottom of the screen.
			var stackButtons = new StackLayout()
			{
				Padding = new Thickness(15, 0, 15, 15),
				Spacing = 15,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				Children =
				{
					buttonCancel,
					buttonContinue,
					buttonDownload,
					buttonSkip
				}
			};

			return stackButtons;
		}

		/// <summary>
		/// The header label sits above a white grid whose single cell holds both the two-row
		/// country table and the limit message. Opposite bindings on DownloadLimitReached make the
		/// two alternate.
		/// </summary>
		StackLayout CreateStackChooseCountry()
		{
			var labelChooseCountry = new Label
			{
				Text = "CHOOSE MAPS TO DOWNLOAD",
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				LineBreakMode = LineBreakMode.NoWrap,
				FontAttributes = FontAttributes.Bold
			};

			var stackChooseCountry = new StackLayout()
			{
				Padding = new Thickness (15, 0, 15, 5),
				Spacing = 0,
				Children = 
				{
					labelChooseCountry
				}

			};

			// 80 is two rows at the table's RowHeight of 40, which matches the United States and
			// Canada cells.
			var gridSectionCountries = new Grid
			{
				Padding = new Thickness (5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = ColorPalette.White,
				HeightRequest = 80, //40px per row
				RowSpacing = 0,
			    ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
				},
				ColumnDefinitions = 
				{
					new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
				}
			};

			var cellUnitedStates = new IconLabelLabelIconCell(string.Empty, string.Empty, true);
			cellUnitedStates.Title = "United States";
			cellUnitedStates.StyleId = "iconLabelUnitedStates";

			//DO NOT USE BINDING TO SELECT USA - THIS MAKES THE SELECT SCROLL TO TOP
			cellUnitedStates.Tapped += (sender, e) => {
				// Tapping passes null as the command parameter, so the command itself must know
				// which country list to show.
				pageModel.ShowMapListUSCommand.Execute(null);
			};

			var cellCanada = new IconLabelLabelIconCell(string.Empty, string.Empty, true);
			cellCanada.Title = "Canada";
			cellCanada.StyleId = "iconLabelCanada";

			cellCanada.Tapped += (sender, e) => {
				// This mirrors the United States cell, using the Canada command instead.
				pageModel.ShowMapListCACommand.Execute(null);
			};

			var gridCellShade = new TableView
			{
				HorizontalOptions = LayoutOptions.Fill, 
				VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = ColorPalette.Transparent,
				RowHeight = 40,
				HeightRequest = 80, //40 px per row
				Intent = TableIntent.Menu,
				Root = new TableRoot
				{
					new TableSection
					{
						cellUnitedStates,
						cellCanada
					}
				}
			};

			// The reversing converter hides the country table once DownloadLimitReached is true,
			// for example after three maps are selected.
			gridCellShade.SetBinding<OfflineMapPageModel>(TableView.IsVisibleProperty, vm => vm.DownloadLimitReached, converter: new ReverseBooleanConverter());

			var labelLimitReached = new Label {
				Text = "You've reached the limit of 3 offline maps. Remove one of your maps in order to select another.",
				FontAttributes = FontAttributes.Italic,
				TextColor = ColorPalette.Gray,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalOptions = LayoutOptions.FillAndExpand,
				YAlign = TextAlignment.Center,
				XAlign = TextAlignment.Center
			};
				
			// The height is 80, the same as the table, so the message fills the same space the
			// country rows would have used.
			var stackLimitReached = new StackLayout {
				HeightRequest = 80, //40 px per row
				Padding = new Thickness (10, 0, 10, 0),
				Spacing = 0,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Children = {
					labelLimitReached
				}
			};

			stackLimitReached.SetBinding<OfflineMapPageModel>(StackLayout.IsVisibleProperty, vm => vm.DownloadLimitReached);

			// Both views go into cell (0,0) and overlap, so the opposite IsVisible bindings are
			// what keep only one readable.
			gridSectionCountries.Children.Add(gridCellShade, 0, 0);
			gridSectionCountries.Children.Add(stackLimitReached, 0, 0);

			var stackAll = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness (0, 0, 0, 10),
				Spacing = 0,
				Children =
				{
					stackChooseCountry,
					gridSectionCountries
				}
			};

			return stackAll;
		}

		/// <summary>
		/// Row 0 holds the 40-unit switch row. The 10-unit row 1 stays empty and acts as a gap
		/// below it.
		/// </summary>
		Grid CreateGridDownloadWifi ()
		{
			Label labelSwitchCell = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand, 	
				VerticalOptions = LayoutOptions.FillAndExpand, 			
				YAlign = TextAlignment.Center,						
				FontFamily = CustomFontFamily.RegularBold,
				Text = "Only download on Wi-Fi"
			};

			// IsToggled = true only lasts until the binding below applies DownloadWifi.
			// Switch.IsToggledProperty binds two-way by default, so the user's choice is written
			// back to the model.
			var switchCell = new Switch()
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				IsToggled = true,
			};

			switchCell.SetBinding<OfflineMapPageModel> (Switch.IsToggledProperty, vm => vm.DownloadWifi);
			// The switch is disabled while IsDownloading is true, so the Wi-Fi setting cannot
			// change during a download.
			switchCell.SetBinding<OfflineMapPageModel> (Switch.IsEnabledProperty, vm => vm.IsDownloading, converter: new ReverseBooleanConverter ()); 

			var stackCell = new StackLayout()
			{
				Padding = new Thickness(15, 5),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = ColorPalette.White,
				Children = 
				{
					labelSwitchCell,
					switchCell
				}
			};

			var gridAll = new Grid
			{
				Padding = new Thickness (0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(40, GridUnitType.Absolute)},
					new RowDefinition {Height = new GridLength(10, GridUnitType.Absolute)},
				},
				ColumnDefinitions = 
				{
					new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
				}
			};

			gridAll.Children.Add (stackCell, 0, 0);

			return gridAll;
		}

		/// <summary>
		/// Shows a 194x80 image loaded from an embedded resource. The stack is visible only while
		/// IsButtonSkipVisible is true.
		/// </summary>
		StackLayout CreateStackInstructions ()
		{
			var imageInstructions = new Image
			{
				WidthRequest = 194,
				HeightRequest = 80,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Source = ImageSource.FromResource ("DalleVik.Portable.Resources.OfflineMapInstructions.png")
			};

			var stackInstructions = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HeightRequest = 80,
				BackgroundColor = ColorPalette.White,
				Padding = new Thickness(0),
				Spacing = 0,
				Children = { imageInstructions }
			};

			stackInstructions.SetBinding<OfflineMapPageModel> (StackLayout.IsVisibleProperty, vm => vm.IsButtonSkipVisible);

			return stackInstructions;
		}

		/// <summary>
		/// The header text comes from SelectedMapsLabelText. The list is placed in a grid whose
		/// height comes from SelectedMapsGridHeight rather than from the list, so the model decides
		/// how many 40-unit rows are shown.
		/// </summary>
		StackLayout CreateStackSelectedMaps()
		{

			var lableSelectedWith = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				LineBreakMode = LineBreakMode.NoWrap,
				FontAttributes = FontAttributes.Bold,
			};

			lableSelectedWith.SetBinding<OfflineMapPageModel> (Label.TextProperty, vm => vm.SelectedMapsLabelText);

			var stackChooseCountry = new StackLayout()
			{
				Padding = new Thickness (15, 0, 15, 5),
				Spacing = 0,
				Children = 
				{
					lableSelectedWith
				}

			};

			var gridCellShade = new Grid
			{
				Padding = new Thickness (5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				RowSpacing = 0,
				ColumnSpacing = 0,
				BackgroundColor = ColorPalette.White,
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
				},
				ColumnDefinitions = 
				{
					new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
				}
			};

			gridCellShade.SetBinding<OfflineMapPageModel> (VisualElement.HeightRequestProperty, vm => vm.SelectedMapsGridHeight);

			// The factory runs once per displayed item. Tapping the right-hand close image sends
			// that cell's BindingContext, the item itself, to DeleteDownloadedMapCommand.
			var templateSelectedMapsTemplate = new DataTemplate(() =>
			{
				var downloadCell = new DownloadCell(string.Empty, "DalleVik.Portable.Resources.ButtonCloseX.png", false);

				downloadCell.OnRightImageTapped += (Cell view) => {
					pageModel.DeleteDownloadedMapCommand.Execute(view.BindingContext);
				};

				return downloadCell;
			});

			// These string-path bindings are set on every cell the template creates and resolve
			// against that cell's item, so items need Name, FileSize, IsDownloading and
			// DownloadProgress properties.
			templateSelectedMapsTemplate.SetBinding(IconLabelLabelIconCell.CellTitleProperty, "Name");
			templateSelectedMapsTemplate.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, "FileSize");
			templateSelectedMapsTemplate.SetBinding(DownloadCell.ProgressBarVisibleProperty, "IsDownloading");
			templateSelectedMapsTemplate.SetBinding(DownloadCell.ProgressProperty, "DownloadProgress");

			var listView = new ListView
			{
				BackgroundColor = ColorPalette.Transparent,
				RowHeight = 40,
				ItemTemplate = templateSelectedMapsTemplate
			};

			// Each element of SelectedMaps becomes the BindingContext of one DownloadCell from the
			// template above.
			listView.SetBinding<OfflineMapPageModel> (ItemsView<Cell>.ItemsSourceProperty, vm => vm.SelectedMaps);

			gridCellShade.Children.Add (listView, 0, 0);

			var stackAll = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness (0, 0, 0, 10),
				Spacing = 0,
				Children = {
					stackChooseCountry,
					gridCellShade
				}
			};

			// This section is hidden whenever the Skip button is visible, and shown otherwise.
			stackAll.SetBinding<OfflineMapPageModel> (StackLayout.IsVisibleProperty, vm => vm.IsButtonSkipVisible, converter: new ReverseBooleanConverter ());

			return stackAll;
		}
		#endregion
	}
}
