/*
 * Shows the page model's switches as a list titled "Service Performed". The list is built only the
 * first time the page appears. When the page disappears it runs DoneCommand with true.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Models;
namespace DalleVik.Portable.Pages
{
	public class MaintenanceRecordTypesListPage : ContentPage
	{
		
		private MaintenanceRecordTypesListPageModel pageModel;
		private bool firstAppear = true;
		
		public MaintenanceRecordTypesListPage(MaintenanceRecordTypesListPageModel pageModel)
		{
			this.pageModel = pageModel;
		}
		
		protected override void OnDisappearing()
		{
			if (this.pageModel.DoneCommand.CanExecute(null)) {
				this.pageModel.DoneCommand.Execute(true);
			}
		}
		
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Because of this check, later appearances keep the existing list and its bindings
			// instead of rebuilding them.
			if (!firstAppear)
				return;
			firstAppear = false;
			
			this.Title = "Service Performed";
			ListView lstServices = new ListView();
				DataTemplate services = new DataTemplate(typeof(CustomEntryCellSwitch));
				// The same Value is converted for both the row text and its icon, and each
				// switch's toggle state is bound to IsOn.
				services.SetBinding(CustomEntryCellSwitch.TextProperty,new Binding("Value",BindingMode.Default,new MaintenanceRecordTypeConverter()));
				services.SetBinding(CustomEntryCellSwitch.IconSourceProperty,new Binding("Value",BindingMode.Default,new MaintenanceRecordTypeConverter()));
				services.SetBinding(CustomEntryCellSwitch.SwitchToggledProperty, new Binding("IsOn", BindingMode.Default, null, null));
				
				lstServices.ItemTemplate = services;
			// "Switches" is resolved against the page's BindingContext.
			lstServices.SetBinding(ItemsView<Cell>.ItemsSourceProperty,"Switches");
			
			this.Content = lstServices;
		}
	}
}
