/*
 * Builds the vehicle list screen: a header with an add-vehicle button sits above a pull-to-refresh
 * list. The list's items, selected item, refresh command and refresh state are bound to
 * VehiclesListPageModel properties. Each row is a CustomVehiclesListCell built with the same page
 * model. Tapping a row raises VehicleSelected and leaves the response to subscribers.
 */
using System;
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
  public class VehiclesListPage : ContentPage
  {
    public event EventHandler VehicleSelected;

    private VehiclesListPageModel pageModel;
    private ListView vehiclesList;

    public VehiclesListPage(VehiclesListPageModel pageModel)
    {
      this.pageModel = pageModel;

      this.Title = StringResources.VehiclesListTitle.SkuCasing();

      var headerLayout = CreateHeaderLayout();
      // CreateListView also stores the list in vehiclesList, which OnAppearing reads, so it has to
      // run here before the page can appear.
      var listView = CreateListView();

      var stackLayout = new StackLayout{
        BackgroundColor = ColorPalette.VehiclesListBackground,
        Children = {
          headerLayout,
          listView
        }
      };

      this.Content = stackLayout;

      // ItemTapped fires on every tap, even on the row that is already selected, so
      // VehicleSelected is raised even when the selection itself does not change.
      listView.ItemTapped += (sender, e) => {
        this.VehicleSelected(this, EventArgs.Empty);
      };
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // Each time the page is shown again, the page model's SelectedVehicle is pushed back onto
      // the list.
      vehiclesList.SelectedItem = pageModel.SelectedVehicle;
    }

    private ListView CreateListView()
    {
      var templateSelector = new DataTemplate(() => {
        return new CustomVehiclesListCell(this.pageModel);
      });

      this.vehiclesList = new ListView {
        BackgroundColor = ColorPalette.VehiclesListBackground,
        RowHeight = 90,
        ItemTemplate = templateSelector,
        SeparatorVisibility = SeparatorVisibility.None,
        IsPullToRefreshEnabled = true
      };

      // These bindings name no source, so they resolve against the list's BindingContext.
      this.vehiclesList.SetBinding (ListView.ItemsSourceProperty, (VehiclesListPageModel vm) => vm.Vehicles);
      this.vehiclesList.SetBinding (ListView.SelectedItemProperty, (VehiclesListPageModel vm) => vm.SelectedVehicle);
      this.vehiclesList.SetBinding (ListView.RefreshCommandProperty, (VehiclesListPageModel vm) => vm.RefreshList);
      this.vehiclesList.SetBinding (ListView.IsRefreshingProperty, (VehiclesListPageModel vm) => vm.IsRefreshing);

      return this.vehiclesList;
    }

    private StackLayout CreateHeaderLayout()
    {
      var button = new Button{
        Text = StringResources.AddVehicleButton.SkuCasing(),
        StyleId = "btnAddVehicle" // for UIAutomation
      };

      button.SetBinding(Button.CommandProperty, (VehiclesListPageModel vm) => vm.CreateNewVehicleCommand);

      // Device.OnPlatform picks the top padding: 30 on iOS, 15 on Android and Windows Phone.
      var layout = new StackLayout{
        Padding = new Thickness(20, Device.OnPlatform(30, 15, 15), 20, 10),
        Children = { button }
      };

      return layout;
    }

    void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
    {
      this.VehicleSelected(this, EventArgs.Empty);
    }
  }
}
