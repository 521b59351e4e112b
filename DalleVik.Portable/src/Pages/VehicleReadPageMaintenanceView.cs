/*
 * Lists a vehicle's maintenance records under a full-width add button and sends taps and deletes
 * to commands. The button's command and the list's items come through bindings, so they follow
 * whatever VehicleReadPageModel the view's binding context holds. The selection and delete
 * handlers instead call the pageModel passed to the constructor. Each record cell gets its own
 * delete context action, whose parameter is that cell's record.
 */
using System.Linq.Expressions;
using Splat;
using Xamarin.Forms;
using DalleVik.Portable.PageModels;


namespace DalleVik.Portable.Pages
{
	public class VehicleReadPageMaintenanceView : StackLayout, IEnableLogger
	{
		#region Fields

		VehicleReadPageModel pageModel;
		Style labelStyle;
		ListView listView;

		#endregion

		#region Constructors

		public VehicleReadPageMaintenanceView (VehicleReadPageModel pageModel)
		{
			this.pageModel = pageModel;

			var button = new Button
			{
				Text = StringResources.AddMaintenanceRecordButton.SkuCasing(),
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				BorderWidth = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				StyleId = "btnAddMaintenanceRecord"
			};
			// Binding by property name looks up AddMaintenanceRecordCommand on the binding
			// context, not on the pageModel argument.
			button.SetBinding(Button.CommandProperty, nameof(pageModel.AddMaintenanceRecordCommand));

			var grid = new Grid()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 44,
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(44) }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
				}
			};
			grid.Children.Add (button, 0, 0);

			var bottomButton = new StackLayout (){
				Children = {
					grid
				},
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Spacing = 15,
				Padding = new Thickness(15, 0, 15, 0),
				Orientation = StackOrientation.Vertical
			};

			labelStyle = new Style(typeof(Label)) {
				Setters = {
					new Setter {Property = Label.TextColorProperty, Value = ColorPalette.Black},
					new Setter {Property = Label.FontSizeProperty, Value = Device.GetNamedSize (NamedSize.Small, typeof(Label))},
					new Setter {Property = Label.FontAttributesProperty, Value = FontAttributes.Bold}
				}
			};

			listView = new ListView
			{
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = ColorPalette.SemiTransparent
			};
			// The factory runs once per cell, so each cell gets a fresh delete MenuItem. It reads
			// labelStyle when cells are built, so that field must already be set by then.
			var typedListItemTemplate = new DataTemplate(() =>
			{
				var typedCell = new MaintenanceRecordTypesCell
				{
					LabelStyle = this.labelStyle,
					WrapPanelAlignment = WrapPanelAlignment.RightElipses
				};
				typedCell.ContextActions.Add(CreateDeleteItem());
				return typedCell;
			});

			listView.ItemTemplate = typedListItemTemplate;

			listView.SetBinding<VehicleReadPageModel>(ListView.ItemsSourceProperty, vm => vm.Vehicle.MaintenanceRecords);

			listView.ItemSelected += (sender, e) => {
				// Resetting SelectedItem to null below raises ItemSelected again with a null item.
				// This check ends that second call, so the record is opened only once.
				if (e.SelectedItem == null)
					return;
				pageModel.ShowMaintenanceRecordCommand.Execute(e.SelectedItem);
				((ListView)sender).SelectedItem = null;
			};

			this.Children.Add(bottomButton);
			this.Children.Add(listView);
		}

		#endregion

		#region Private Methods

		MenuItem CreateDeleteItem()
		{
			var deleteItemMenu =  new MenuItem() { Text = "Delete", IsDestructive = true };
			// The "." path binds the parameter to the cell's own context, which is the record
			// shown in that row. Clicked then hands that record to the delete command.
			deleteItemMenu.SetBinding(MenuItem.CommandParameterProperty, ".");

			deleteItemMenu.Clicked += (sender, e) =>
			{
				pageModel.DeleteMaintenanceRecordCommand.Execute(((MenuItem)sender).CommandParameter);
			};

			return deleteItemMenu;
		}

		#endregion
	}
}
