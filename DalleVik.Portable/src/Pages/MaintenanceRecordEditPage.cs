/*
 * Builds a Xamarin.Forms edit form for a maintenance record, bound to
 * MaintenanceRecordEditPageModel. The constructor binds the title and the Done and Cancel toolbar
 * commands, and subscribes to the page model's property changes. The form body is built lazily:
 * CreateContent first runs on the first appearance and runs again whenever RecordTypes or
 * UseMetric change. Each cell binds to a page model property through the page's BindingContext.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using XLabs.Platform.Device;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	public class MaintenanceRecordEditPage : ContentPage
	{
        IDisplay display;
        /// <summary>
        /// Ensures OnAppearing builds the content only once, so later appearances keep the existing
        /// table and its cells.
        /// </summary>
        bool firstAppearing = true;
        MaintenanceRecordEditPageModel pageModel;

        public MaintenanceRecordEditPage(IDisplay display, MaintenanceRecordEditPageModel pageModel)
        {
			// The SetBinding overload that takes an expression reads the member access to get the
			// path, so this binds to "DoneCommand" on the binding context.
			Expression<Func<MaintenanceRecordEditPageModel, object>> vmDone = vm => vm.DoneCommand;
			Expression<Func<MaintenanceRecordEditPageModel, object>> vmCancel = vm => vm.CancelCommand;

            this.display = display;
            this.pageModel = pageModel;

            // Priority orders the toolbar items, so Cancel (0) is placed before Done (1).
            var toolbarDone = new ToolbarItem { Text = "Done", Priority = 1, StyleId = "toolbarDone" };

			toolbarDone.SetBinding (MenuItem.CommandProperty, vmDone);

            var toolbarCancel = new ToolbarItem { Text = "Cancel", StyleId = "toolbarCancel", Priority = 0 };

			toolbarCancel.SetBinding (MenuItem.CommandProperty, vmCancel);

			// Clearing first leaves these two items as the page's only toolbar items.
			ToolbarItems.Clear ();
            ToolbarItems.Add (toolbarDone);
            ToolbarItems.Add (toolbarCancel);

            Expression<Func<MaintenanceRecordEditPageModel, object>> vmTitle = vm => vm.Title;

			this.SetBinding (Page.TitleProperty, vmTitle);

			// Rebuilds the whole form rather than updating cells. The lambda captures this page,
			// so the page model keeps the page reachable while it holds the handler. If the event
			// fires before the first appearance, CreateContent still runs again in OnAppearing.
			this.pageModel.PropertyChanged += (sender, e) => {
                if (e.PropertyName == "RecordTypes" || e.PropertyName == "UseMetric") {
                    CreateContent();
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (firstAppearing) {
                firstAppearing = false;
                CreateContent();
            }
        }

        void CreateContent()
        {
            // The width is read again on every rebuild and passed to each cell for its layout.
            var dipWidth = this.display.DipWidth();

            var btnTypes = new ServicePerformedCell(dipWidth) { Title = "Services\nPerformed", StyleId = "btnServicesPerformed" };

			btnTypes.SetBinding (ServicePerformedCell.ImageSourceProperty, (MaintenanceRecordEditPageModel vm) => vm.RecordTypes);

			btnTypes.SetBinding (ServicePerformedCell.CellTappedCommandProperty, (MaintenanceRecordEditPageModel vm) => vm.EditMaintenanceRecordTypesCommand);

            var cellDate = new InputCellDate(dipWidth) { Title = "Service\nDate" };

			cellDate.SetBinding (InputCellDate.CellDateProperty, (MaintenanceRecordEditPageModel v) => v.Date);

            // The unit text in this title comes from UserUnitsConverter and is fixed when the cell
            // is built, so a UseMetric change only shows up through a rebuild.
            var cellOdometer = new InputCellNumber(dipWidth, "txtMileage") { Title = "Odometer\n" + UserUnitsConverter.Units(UserUnits.MilesKilometers), Placeholder = "80" };

			cellOdometer.SetBinding (InputCellNumber.CellNumberProperty, (MaintenanceRecordEditPageModel v) => v.Odometer);

            var cellEngineHours = new InputCellNumber(dipWidth, "txtEngineHours") { Title = "Engine\nHours", Placeholder = "20" };

			cellEngineHours.SetBinding (InputCellNumber.CellNumberProperty, (MaintenanceRecordEditPageModel v) => v.EngineHours);

            var cellLocation = new InputCellText(dipWidth, "txtServiceLocation") { Title = "Service\nLocation", Placeholder = "Ridgeline Cycle Shop" };

			cellLocation.SetBinding (InputCellText.CellInputProperty, (MaintenanceRecordEditPageModel v) => v.ServiceLocation);

            var cellDescription = CreateDescriptionCell();

            // HasUnevenRows lets the table use the description cell's 200 height instead of a
            // uniform row height.
            var table = new TableView { 
                HasUnevenRows = true,
                Intent = TableIntent.Form,
                Root = new TableRoot("Title") { 
                    new TableSection(string.Empty) { btnTypes, cellDate, cellOdometer, cellEngineHours, cellLocation, cellDescription }
                }
            };

            var layout = new StackLayout();
            layout.Children.Add(table);

            // Replaces the previous content, so cells from an earlier build are discarded.
            this.Content = layout;
        }

        /// <summary>
        /// Builds the Notes cell: a small label above a multi-line editor bound to Description.
        /// </summary>
        ViewCell CreateDescriptionCell()
        {
            var cellLabel = new Label { 
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = ColorPalette.PrimaryAppColor,
                HorizontalOptions = LayoutOptions.Start, 
                VerticalOptions = LayoutOptions.Start,
                Text = "Notes",
            };

            var editor = new Editor { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, StyleId = "txtDescription", BackgroundColor = ColorPalette.LightGray, MinimumHeightRequest = 200 };

			editor.SetBinding (Editor.TextProperty, (MaintenanceRecordEditPageModel vm) => vm.Description);

            var editorLayout = new AbsoluteLayout { 
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand, 
                MinimumHeightRequest = 200,
                Padding = new Thickness(0)
            };

            // Setting every flag makes the bounds proportional, so (0, 0, 1, 1) stretches the
            // editor over the whole absolute layout.
            AbsoluteLayout.SetLayoutFlags(editor, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(editor, new Rectangle(0, 0, 1, 1));
            editorLayout.Children.Add(editor);

            var layout = new StackLayout { 
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand, 
                Padding = new Thickness(15,5,15,15),
                MinimumHeightRequest = 200
            };

            layout.Children.Add(cellLabel);
            layout.Children.Add(editorLayout);

            // This fixed height matches the 200 minimums requested by the layouts inside the cell.
            var cellDescription = new ViewCell {Height = 200, View = layout};

            return cellDescription;
        }
	}
}
