/*
 * Shows a maintenance record read-only and builds its whole layout on the first OnAppearing. Every
 * displayed value is bound by path rather than set directly: record-type icons at the top, then a
 * grid of date, odometer, engine hours and location, then the description. InitializeStyles must
 * run before any label is created, because customCellTextStack and the description label read its
 * styles. Leaving the page executes the page model's Done command.
 */
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin;

using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class MaintenanceRecordReadPage : ContentPage
	{
		Style styleTitleDetail;
		Style styleDescriptionDescription;
		Style styleDescriptionDetail;

		/// <summary>
		/// Kept so OnDisappearing can run the model's Done command.
		/// </summary>
		MaintenanceRecordReadPageModel pageModel;
		/// <summary>
		/// OnAppearing fires again each time the page comes back into view, so this flag limits the
		/// layout build to the first appearance and avoids rebuilding the content.
		/// </summary>
		bool firstAppear = true;

		public MaintenanceRecordReadPage(MaintenanceRecordReadPageModel pageModel)
		{
			this.pageModel = pageModel;
		}

		protected override void OnDisappearing ()
		{
			// Runs with true on every disappearance, not only when the page is closed for good.
			pageModel.Done.Execute (true);
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			if (!firstAppear)
				return;

			firstAppear = false;

			Title = StringResources.MaintenanceRecordReadTitle.SkuCasing();

			var EditToolbarItem = new ToolbarItem()
			{
				Text = "Edit",
				Priority = 1
			};

			// The command is found by binding path, so "EditMaintenanceRecord" must match a
			// command property on the binding context the toolbar item inherits.
			EditToolbarItem.SetBinding (MenuItem.CommandProperty, "EditMaintenanceRecord");

			// Clearing first leaves Edit as the only toolbar item.
			ToolbarItems.Clear ();
			ToolbarItems.Add (EditToolbarItem);

			// Must come before the labels below, which assign these style fields; if it ran later
			// they would get null styles.
			InitializeStyles ();

			var serviceRecordIcons = new DataTemplate(() => {
				return new IconCell { 
					IconSize = 40,
					Padding = new Thickness(10, 0, 10, 0),
					TextAlignment = IconCellTextAlignment.Bottom,
				};
			});

			// Both bindings pass the whole item (".") through the same converter, so one
			// record-type value yields both the caption and the image.
			serviceRecordIcons.SetBinding (IconCell.IconLabelTextProperty, ".", converter: new MaintenanceRecordTypeConverter ());
			serviceRecordIcons.SetBinding (IconCell.IconImageSourceProperty, ".", converter: new MaintenanceRecordTypeConverter ());

			var serviceRecordTypesPanel = new WrapPanel () {
				Padding = new Thickness (0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				ItemTemplate = serviceRecordIcons
			};

			// Each entry in Record.RecordTypes becomes one IconCell through ItemTemplate.
			serviceRecordTypesPanel.SetBinding (WrapPanel.ItemsSourceProperty, "Record.RecordTypes");

			var iconTypesStack = new StackLayout()
			{ 
				Padding = new Thickness(0, 15),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start, 
				Spacing = 0
			};

			iconTypesStack.Children.Add(serviceRecordTypesPanel);

			var verticalSeparator = new BoxView()
			{
				BackgroundColor = ColorPalette.LightGray,
				WidthRequest = Width,
				HeightRequest = 1
			};

			var grid = new Grid()
			{ 
				VerticalOptions = LayoutOptions.Center, 
				HorizontalOptions=LayoutOptions.Start,
				Padding = new Thickness(15, 5, 15, 5),
				RowSpacing = 0,
				ColumnSpacing = 0,
			};

			// Two fixed 50-unit rows; the second row holds only the location, in column 0.
			grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(50, GridUnitType.Absolute) });
			grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(50, GridUnitType.Absolute) });

			// The star widths split the width in the ratio 2.75 : 2.25 : 2. With 7 parts in all,
			// date gets about 39%, odometer about 32% and engine hours about 29%.
			grid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(2.75, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(2.25, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) });

			var labelDate = new MaintenanceRecordReadPageLabel()
			{
			};

			var labelEngineTime = new MaintenanceRecordReadPageLabel()
			{
			};

			var labelLocation = new MaintenanceRecordReadPageLabel()
			{
			};

			var labelOdometer = new MaintenanceRecordReadPageLabel()
			{
			};

			// Date, EngineTime and Odometer are read from the binding context itself, while
			// Location and Description go through its Record property.
			labelDate.SetBinding (Label.TextProperty, "Date");

			labelEngineTime.SetBinding (Label.TextProperty, "EngineTime");
			labelLocation.SetBinding (Label.TextProperty, "Record.Location");
			labelOdometer.SetBinding (Label.TextProperty, "Odometer");

			var stackDate = customCellTextStack(labelDate, "Service Date");
			var stackEngineTime = customCellTextStack(labelEngineTime, "Engine Hours");
			var stackLocation = customCellTextStack(labelLocation, "Service Location");
			var stackOdometer = customCellTextStack(labelOdometer, "Odometer");

			grid.Children.Add (stackDate, 0, 0);
			grid.Children.Add (stackOdometer, 1, 0);
			grid.Children.Add (stackEngineTime, 2, 0);

			grid.Children.Add (stackLocation, 0, 1);

			var secondVerticalSeparator = new BoxView()
			{
				BackgroundColor = ColorPalette.LightGray,
				WidthRequest = Width,
				HeightRequest = 1
			};

			// These locally set FontSize and FontFamily values take precedence over the style's
			// setters, so the style effectively contributes only the black text colour.
			var descriptionLabel = new Label()
			{
				HorizontalOptions = LayoutOptions.Fill,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = CustomFontFamily.RegularMedium,
				Style = styleDescriptionDescription
			};
			descriptionLabel.SetBinding (Label.TextProperty, "Record.Description");

			var descriptionStack = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness(15, 15, 15, 15),
				Children = { descriptionLabel }
			};

			var scroll = new ScrollView ();
			scroll.Content = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { 
					iconTypesStack, 
					verticalSeparator, 
					grid,
					secondVerticalSeparator,
					descriptionStack
				}
			};

			Content = scroll;
		}

		/// <summary>
		/// Builds three label styles: black default-size text for the bound values and the
		/// description, and gray small text for the captions.
		/// </summary>
		void InitializeStyles()
		{
			styleTitleDetail = new Style (typeof(Label)) { 
				Setters = {
					new Setter { Property = Label.TextColorProperty, Value = ColorPalette.Black },
					new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }
				}
			};

			styleDescriptionDescription = new Style (typeof (Label)) {
				Setters = {
					new Setter { Property = Label.TextColorProperty, Value = ColorPalette.Black },
					new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Default, typeof(Label)) }
				}
			};

			styleDescriptionDetail = new Style (typeof (Label)) {
				Setters = {
					new Setter { Property = Label.TextColorProperty, Value = ColorPalette.Gray },
					new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) }
				}
			};
		}

		/// <summary>
		/// Changes the passed label's alignment and style, then stacks it above an italic caption
		/// showing description, with zero spacing so the pair stays tight.
		/// </summary>
		StackLayout customCellTextStack(Label labelTitle, string description)
		{
			var stack = new StackLayout () {
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = 0.0,
				Spacing = 0
			};

			labelTitle.HorizontalOptions = LayoutOptions.Fill;
			// The label's constructor already set FontSize locally, so this style's Default size
			// is overridden and only its black colour applies.
			labelTitle.Style = styleTitleDetail;

			// The local Micro size wins over the style's Small size; the style still supplies the
			// gray colour.
			var labelDescription = new Label()
			{
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				FontFamily = CustomFontFamily.ItalicMedium,
				Text = description,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Style = styleDescriptionDetail
			};

			stack.Children.Add (labelTitle);
			stack.Children.Add (labelDescription);

			return stack;
		}

		/// <summary>
		/// Gives every bound value label a medium bold font.
		/// </summary>
		private class MaintenanceRecordReadPageLabel : Label
		{
			public MaintenanceRecordReadPageLabel ()
			{
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label));
				FontFamily = CustomFontFamily.RegularBold;
			}
		}
	}
}
