/*
 * Builds the add/edit vehicle form entirely in code, as a scrolling stack of 48-high rows bound by
 * property path to the page's binding context. Name, VIN, model number and color are text entries.
 * Category, make, year and model each show a label mirroring a hidden picker. A transparent button
 * over each of those rows calls Focus on its picker. Visibility, editability and loading spinners
 * all follow view-model flags, so the page holds no form state beyond the control references its
 * click handlers need.
 */
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Models;
using DalleVik.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddOrEditVehicleDetailsPage : PageBase
	{
		/// <summary>
		/// The view model is resolved from the container only to read its Add/Edit mode; the
		/// constructor does not set BindingContext.
		/// </summary>
		public AddOrEditVehicleDetailsPage ()
		{
			// Must run first, because it assigns the entry, label and picker fields that the click
			// handlers later use.
			InitializeComponent ();
            // Title is first picked from the view model's Add/Edit mode; InitializeComponent also
            // binds TitleProperty to IsEditing, so the binding overrides this once a binding
            // context is set.
            Title = $"{(TinyIoC.TinyIoCContainer.Current.Resolve<AddOrEditVehicleViewModel>().AddOrEditVehicleViewModelType == AddOrEditVehicleViewModelType.Add ? StringResources.AddVehicles : StringResources.EditVehicleTitle)}";
        }

        /// <summary>
        /// Builds the whole layout in code. Fields share one grid row: caption in column 0, value
        /// in column 1, and a transparent button spanning both columns on top to catch taps.
        /// </summary>
        private void InitializeComponent()
        {
            var reverseBooleanConverter = new ReverseBooleanConverter();
            var addOrEditVehicleTextConverter = new AddOrEditVehicleTextConverter();
            var stringHasValueConverter = new StringHasValueConverter();

            BackgroundColor = ColorPalette.LightBackground;
            NavigationPage.SetHasBackButton(this, false);

            var backItem = new BackToolbarItem { AutomationId = "btnBack" };
            backItem.SetBinding(MenuItem.CommandProperty, "BackCommand");
            ToolbarItems.Add(backItem);

            var doneItem = new DoneToolbarItem { AutomationId = "btnNext" };
            doneItem.SetBinding(MenuItem.CommandProperty, "NextCommand");
            doneItem.SetBinding(MenuItem.TextProperty, "DoneToolbarItemText");
            ToolbarItems.Add(doneItem);

            Resources.Add("reverseBooleanConverter", reverseBooleanConverter);
            Resources.Add("addOrEditVehicleTextConverter", addOrEditVehicleTextConverter);
            Resources.Add("stringHasValueConverter", stringHasValueConverter);

            SetBinding(Page.TitleProperty, new Binding("IsEditing", converter: addOrEditVehicleTextConverter, converterParameter: VehicleTextFieldType.Title));

            var content = new StackLayout { Spacing = 0 };
            content.Children.Add(new ActiveAlertBannerView());

            // Name
            var nameGrid = CreateFieldGrid(new Thickness(15, 0));
            NameEntry = new Entry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(NameEntry, 1);
            NameEntry.SetBinding(Entry.TextProperty, "Name");
            NameEntry.Effects.Add(new RemoveEntryBorderEffect());
            NameEntry.Effects.Add(new RemoveEntryUnderlineEffect());
            nameGrid.Children.Add(NameEntry);
            var nameLabel = CreateCaptionLabel(new Thickness(0));
            nameLabel.SetBinding(Label.TextProperty, "NameLabelText");
            nameLabel.Behaviors.Add(new FocusWhenTappedBehavior { TargetElement = NameEntry });
            nameGrid.Children.Add(nameLabel);
            content.Children.Add(nameGrid);
            content.Children.Add(new BorderLine());

            // VIN
            var vinGrid = CreateFieldGrid(new Thickness(15, 0));
            VinEntry = new Entry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(VinEntry, 1);
            VinEntry.SetBinding(Entry.TextProperty, "Vin");
            VinEntry.SetBinding(LongPressGestureEffect.LongPressCommandProperty, "LongPressDataCommand");
            VinEntry.SetBinding(LongPressGestureEffect.LongPressCommandParameterProperty, "Vin");
            VinEntry.SetBinding(LongPressGestureEffect.LongPressEnabledProperty, new Binding("IsReadOnly", source: RelativeBindingSource.Self));
            VinEntry.SetBinding(InputView.IsReadOnlyProperty, new Binding("IsVinEditable", converter: reverseBooleanConverter));
            VinEntry.Effects.Add(new EntryCapitalizeEffect());
            VinEntry.Effects.Add(new RemoveEntryBorderEffect());
            VinEntry.Effects.Add(new RemoveEntryUnderlineEffect());
            vinGrid.Children.Add(VinEntry);
            vinGrid.Children.Add(CreateLoadingIndicator("IsVinLoading"));
            var vinLabel = CreateCaptionLabel(new Thickness(0));
            vinLabel.Text = StringResources.AddVehicleEnterVinPageVin;
            vinLabel.Behaviors.Add(new FocusWhenTappedBehavior { TargetElement = VinEntry });
            vinGrid.Children.Add(vinLabel);
            content.Children.Add(vinGrid);
            content.Children.Add(new BorderLine());

            // Category
            var categoryGrid = CreateFieldGrid(new Thickness(0));
            categoryGrid.SetBinding(VisualElement.IsVisibleProperty, "IsCategoryVisible");
            categoryLabel = new Label();
            categoryPicker = new Picker();
            ConfigureSelectionLabel(categoryLabel, categoryPicker, stringHasValueConverter);
            categoryGrid.Children.Add(categoryLabel);
            ConfigureHiddenPicker(categoryPicker, "Categories", "SelectedCategory");
            categoryGrid.Children.Add(categoryPicker);
            var categoryButton = new ClearButtonOverlay { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetColumn(categoryButton, 0);
            Grid.SetColumnSpan(categoryButton, 2);
            categoryButton.SetBinding(VisualElement.IsEnabledProperty, "IsCategoryEnabled");
            categoryButton.SetBinding(VisualElement.IsVisibleProperty, "IsCategoryEditable");
            categoryButton.Clicked += CategoryButton_Clicked;
            categoryGrid.Children.Add(categoryButton);
            var categoryIndicator = CreateLoadingIndicator("IsCategoryLoading");
            categoryIndicator.HeightRequest = 25;
            categoryGrid.Children.Add(categoryIndicator);
            var categoryCaption = CreateCaptionLabel(new Thickness(15, 0, 0, 0));
            categoryCaption.SetBinding(Label.TextProperty, "ChooseCategoryText");
            categoryGrid.Children.Add(categoryCaption);
            content.Children.Add(categoryGrid);
            var categoryLine = new BorderLine();
            categoryLine.SetBinding(VisualElement.IsVisibleProperty, "IsCategoryVisible");
            content.Children.Add(categoryLine);

            // Make
            makeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            makePicker = new Picker();
            content.Children.Add(CreateSelectionGrid(makeLabel, makePicker, "Makes", "SelectedMake",
                "MakeButtonColor", "IsMakeEnabled", "IsMakeEditable", MakeButton_Clicked,
                "IsMakeLoading", StringResources.AddVehicleMakeTitle, stringHasValueConverter));
            content.Children.Add(CreateDetailBorderLine());

            // Year
            yearLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            yearPicker = new Picker();
            content.Children.Add(CreateSelectionGrid(yearLabel, yearPicker, "Years", "SelectedYear",
                "ModelYearButtonColor", "IsYearEnabled", "IsYearEditable", YearButton_Clicked,
                "IsYearLoading", StringResources.AddVehicleModelYear, stringHasValueConverter));
            content.Children.Add(CreateDetailBorderLine());

            // Model
            modelLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            modelPicker = new Picker();
            content.Children.Add(CreateSelectionGrid(modelLabel, modelPicker, "Models", "SelectedModel",
                "ModelButtonColor", "IsModelEnabled", "IsModelEditable", ModelButton_Clicked,
                "IsModelLoading", StringResources.AddOrEditVehiclePageModel, stringHasValueConverter));
            content.Children.Add(CreateDetailBorderLine());

            // Model number
            var modelNumberGrid = CreateFieldGrid(new Thickness(15, 0));
            modelNumberGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowDetailFields");
            var modelNumberEntry = new Entry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(modelNumberEntry, 1);
            modelNumberEntry.SetBinding(LongPressGestureEffect.LongPressCommandProperty, "LongPressDataCommand");
            modelNumberEntry.SetBinding(LongPressGestureEffect.LongPressCommandParameterProperty, "SelectedModel.ModelID");
            modelNumberEntry.SetBinding(LongPressGestureEffect.LongPressEnabledProperty, new Binding("IsReadOnly", source: RelativeBindingSource.Self));
            modelNumberEntry.SetBinding(InputView.IsReadOnlyProperty, new Binding("IsModelNumberEditable", converter: reverseBooleanConverter));
            modelNumberEntry.SetBinding(Entry.TextProperty, "SelectedModel.ModelID");
            modelNumberEntry.Effects.Add(new RemoveEntryBorderEffect());
            modelNumberEntry.Effects.Add(new RemoveEntryUnderlineEffect());
            modelNumberGrid.Children.Add(modelNumberEntry);
            var modelNumberLabel = CreateCaptionLabel(new Thickness(0));
            modelNumberLabel.Text = StringResources.AddVehicleModelNumberTitle;
            modelNumberGrid.Children.Add(modelNumberLabel);
            content.Children.Add(modelNumberGrid);
            content.Children.Add(CreateDetailBorderLine());

            // Color
            var colorGrid = CreateFieldGrid(new Thickness(15, 0));
            colorGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowDetailFields");
            var colorEntry = new Entry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(colorEntry, 1);
            colorEntry.SetBinding(Entry.TextProperty, "Color");
            colorEntry.Effects.Add(new RemoveEntryBorderEffect());
            colorEntry.Effects.Add(new RemoveEntryUnderlineEffect());
            colorGrid.Children.Add(colorEntry);
            var colorLabel = CreateCaptionLabel(new Thickness(0));
            colorLabel.Text = StringResources.AddOrEditVehiclePageColor;
            colorGrid.Children.Add(colorLabel);
            content.Children.Add(colorGrid);
            content.Children.Add(CreateDetailBorderLine());

            // VIN instructions
            var instructions = new StackLayout();
            Grid.SetRow(instructions, 1);
            instructions.SetBinding(VisualElement.IsVisibleProperty, "ShowVinInstructions");
            instructions.Children.Add(new Label
            {
                Text = StringResources.AddVehicleEnterVinPageIndDescription,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20),
                TextColor = ColorPalette.Gray
            });

            var scanBadgeHint = new StackLayout
            {
                IsVisible = Device.RuntimePlatform == Device.Android,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 20)
            };
            scanBadgeHint.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Source = "IconBadgeScan.png",
                Margin = new Thickness(10, 0)
            });
            scanBadgeHint.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = (string)new TranslateExtension { Text = "SNORVAddVehicleTryScanBadge" }.ProvideValue(null)
            });
            instructions.Children.Add(scanBadgeHint);

            var vinLocations = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(36, 0, 36, 36)
            };
            vinLocations.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMotorcycle", converter: reverseBooleanConverter));
            vinLocations.Children.Add(new Image { Source = "vinLocation.png", WidthRequest = 340 });
            vinLocations.Children.Add(new Label
            {
                Text = StringResources.AddVehicleEnterVinPageRzrDescription,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            });
            vinLocations.Children.Add(new Image
            {
                Source = "vinLocationSnow.png",
                Margin = new Thickness(0, 30, 0, 0),
                WidthRequest = 340
            });
            vinLocations.Children.Add(new Label
            {
                Text = StringResources.AddVehicleEnterVinPageSnowDescription,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            });
            instructions.Children.Add(vinLocations);
            content.Children.Add(instructions);

            // Delete
            var deleteButton = new ButtonPrimary
            {
                Text = StringResources.DeleteVehicleButton,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "btnDeleteVehicle",
                Margin = new Thickness(15, 15, 15, 30)
            };
            Grid.SetRow(deleteButton, 1);
            deleteButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditing");
            deleteButton.SetBinding(Button.CommandProperty, "DeleteVehicleCommand");
            content.Children.Add(deleteButton);

            Content = new ScrollView { Content = content };
        }

        /// <summary>
        /// Every form row comes from here. Entry rows pass 15 horizontal padding, while selection
        /// rows pass 0 and give their caption a 15 left margin instead, so all captions still line
        /// up.
        /// </summary>
        private static Grid CreateFieldGrid(Thickness padding)
        {
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = padding,
                HeightRequest = 48
            };
            // Caption column sizes to its text; the value column takes the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            return grid;
        }

        /// <summary>
        /// Margin is 0 inside padded entry rows and 15 on the left inside unpadded selection rows,
        /// which keeps caption text at the same inset.
        /// </summary>
        private static Label CreateCaptionLabel(Thickness margin)
        {
            var label = new Label
            {
                Margin = margin,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.Gray
            };
            Grid.SetColumn(label, 0);
            return label;
        }

        /// <summary>
        /// IsRunning is always true; visibility alone shows or hides the spinner, so the bound path
        /// must be false when nothing is loading.
        /// </summary>
        private static ActivityIndicator CreateLoadingIndicator(string isVisiblePath)
        {
            var indicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 25,
                IsRunning = true
            };
            // Start alignment in column 1 places the 25-wide spinner at the left edge of the value
            // area, away from the right-aligned value text.
            Grid.SetColumn(indicator, 1);
            indicator.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            return indicator;
        }

        private static BorderLine CreateDetailBorderLine()
        {
            var line = new BorderLine();
            // The rows below category share ShowDetailFields, so each separator hides together
            // with the row above it.
            line.SetBinding(VisualElement.IsVisibleProperty, "ShowDetailFields");
            return line;
        }

        private static void ConfigureSelectionLabel(Label label, Picker picker, IValueConverter stringHasValueConverter)
        {
            // The 15 right margin matches the horizontal padding of entry rows, so picker values
            // and typed values end at the same edge.
            Grid.SetColumn(label, 1);
            label.Margin = new Thickness(0, 0, 15, 0);
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.EndAndExpand;
            // Label text mirrors the hidden picker's SelectedItem, so the visible value tracks the
            // picker without binding the view model twice.
            label.SetBinding(Label.TextProperty, new Binding("SelectedItem", source: picker));
            // The command comes from the binding context, while its parameter is the text this
            // label currently shows.
            label.SetBinding(LongPressGestureEffect.LongPressCommandProperty, "LongPressDataCommand");
            label.SetBinding(LongPressGestureEffect.LongPressCommandParameterProperty, new Binding("Text", source: label));
            // Long-press copy is enabled only when the label has text, so an empty selection never
            // sends an empty string to LongPressDataCommand.
            label.SetBinding(LongPressGestureEffect.LongPressEnabledProperty, new Binding("Text", converter: stringHasValueConverter, source: label));
        }

        /// <summary>
        /// The picker stays invisible; a button click handler is expected to open it.
        /// </summary>
        private static void ConfigureHiddenPicker(Picker picker, string itemsSourcePath, string selectedItemPath)
        {
            Grid.SetColumn(picker, 1);
            picker.IsVisible = false;
            picker.SetBinding(Picker.ItemsSourceProperty, itemsSourcePath);
            // Picker.SelectedItem binds two-way by default, so a choice made in the picker is
            // written back to the selected-item path on the view model.
            picker.SetBinding(Picker.SelectedItemProperty, selectedItemPath);
            // On iOS the selection is committed only when the picker is dismissed, not on every
            // scroll, so SelectedItem changes once per choice.
            picker.SetValue(iOSSpecific.Picker.UpdateModeProperty, iOSSpecific.UpdateMode.WhenFinished);
        }

        /// <summary>
        /// Builds a make, year or model row from caller-supplied paths. The Children.Add order sets
        /// the stacking: label, picker, overlay button, spinner, then caption.
        /// </summary>
        private static Grid CreateSelectionGrid(Label label, Picker picker, string itemsSourcePath, string selectedItemPath,
            string buttonColorPath, string isEnabledPath, string isEditablePath, System.EventHandler clicked,
            string isLoadingPath, string caption, IValueConverter stringHasValueConverter)
        {
            var grid = CreateFieldGrid(new Thickness(0));
            // The category row instead binds IsCategoryVisible; these rows appear only when
            // ShowDetailFields is true.
            grid.SetBinding(VisualElement.IsVisibleProperty, "ShowDetailFields");

            ConfigureSelectionLabel(label, picker, stringHasValueConverter);
            grid.Children.Add(label);

            ConfigureHiddenPicker(picker, itemsSourcePath, selectedItemPath);
            grid.Children.Add(picker);

            // Added after the label and picker so it lies above them and receives the tap; its
            // IsVisible follows the editable flag, so a non-editable field cannot be opened.
            var button = new Button { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetColumn(button, 0);
            Grid.SetColumnSpan(button, 2);
            button.SetBinding(VisualElement.BackgroundColorProperty, buttonColorPath);
            button.SetBinding(VisualElement.IsEnabledProperty, isEnabledPath);
            button.SetBinding(VisualElement.IsVisibleProperty, isEditablePath);
            // Each row gets its own handler, so a button opens only the picker of its row.
            button.Clicked += clicked;
            grid.Children.Add(button);

            var indicator = CreateLoadingIndicator(isLoadingPath);
            // Pinning the height to 25 keeps the 25-wide spinner square instead of stretching to
            // the 48-high row.
            indicator.HeightRequest = 25;
            grid.Children.Add(indicator);

            var captionLabel = CreateCaptionLabel(new Thickness(15, 0, 0, 0));
            captionLabel.Text = caption;
            grid.Children.Add(captionLabel);

            return grid;
        }

        /// <summary>
        /// The entries are the focus targets of their caption labels' FocusWhenTappedBehavior.
        /// </summary>
        private Entry NameEntry, VinEntry;
        private Label categoryLabel, makeLabel, yearLabel, modelLabel;
        /// <summary>
        /// Kept as fields because the click handlers, which run after construction, must reach
        /// these pickers to open them.
        /// </summary>
        private Picker categoryPicker, makePicker, yearPicker, modelPicker;

        // Each transparent button over a field opens that field's hidden picker.
        private void CategoryButton_Clicked(object sender, System.EventArgs e) => categoryPicker.Focus();
        private void MakeButton_Clicked(object sender, System.EventArgs e) => makePicker.Focus();
        private void YearButton_Clicked(object sender, System.EventArgs e) => yearPicker.Focus();
        private void ModelButton_Clicked(object sender, System.EventArgs e) => modelPicker.Focus();
    }
}
