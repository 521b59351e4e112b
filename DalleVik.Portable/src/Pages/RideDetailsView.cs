/*
 * Builds the scrollable ride-details panel of the drawer, with a vehicle picker stacked above a
 * description entry and 15-unit side padding. The picker and the entry bind to a
 * RideDrawerViewModel through the inherited BindingContext. The constructor's viewModel argument
 * is used directly by two event handlers. One forwards picker choices to UpdateCurrentVehicle, and
 * the other drops focus when IsClosing is raised.
 */
namespace DalleVik.Portable.Pages
{
    using System;
    using XLabs.Platform.Device;
    using XLabs.Forms.Controls;
    using Xamarin.Forms;
    using PageModels;
    using Models;

    public class RideDetailsView : ScrollView
    {
        /// <summary>
        /// None of the bindings below names a source, so they resolve against whatever
        /// BindingContext this view inherits, not against the viewModel parameter. They work only
        /// when that context is a RideDrawerViewModel.
        /// </summary>
        public RideDetailsView(IDisplay display, RideDrawerViewModel viewModel)
        {
            Padding = new Thickness(0, 15, 0, 0);
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.FillAndExpand;

            var vehicleLayout = new StackLayout
            {
                Spacing = 4,
                Padding = new Thickness(0, 0, 0, 15),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    new Label
                    {
                        Text = "Vehicle",
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Start
                    }
                }
            };

            var picker = new BindablePicker
            {
                Title = "Select Vehicle",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // Three bindings feed the picker. VehicleNames supplies the items, and both
            // CurrentVehicle and SelectedVehicleIndex describe the selection, so the item and the
            // index should point at the same vehicle.
            picker.SetBinding(BindablePicker.SelectedItemProperty, (RideDrawerViewModel vm) => vm.CurrentVehicle);
            picker.SetBinding(BindablePicker.ItemsSourceProperty, (RideDrawerViewModel vm) => vm.VehicleNames);
            picker.SetBinding(Picker.SelectedIndexProperty, (RideDrawerViewModel vm) => vm.SelectedVehicleIndex);
            picker.SelectedIndexChanged += (sender, e) =>
                {
                    // SelectedIndex is -1 when nothing is selected, and it can run past the list
                    // if VehicleNames shrank. The range check skips both cases; for example, index
                    // 3 with two names does nothing. Only valid picks reach UpdateCurrentVehicle,
                    // which receives the name, not the index.
                    var index = picker.SelectedIndex;
                    if (index >= 0 && index < viewModel.VehicleNames.Count)
                    {
                        viewModel.UpdateCurrentVehicle(viewModel.VehicleNames[index]);
                    }
                };

            vehicleLayout.Children.Add(picker);

            var entry = new CustomFontEntry
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorPalette.White,
                HasBorder = true,
            };
            // Entry.Text binds two-way by default, so typing writes straight back into
            // Ride.Description.
            entry.SetBinding(Entry.TextProperty, (RideDrawerViewModel vm) => vm.Ride.Description);

            // The handler tests only the property name, so it runs on every IsClosing
            // notification, whether the value turns true or false. It removes focus from both
            // inputs so that neither keeps editing focus.
            viewModel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsClosing")
                    {
                        entry.Unfocus();
                        picker.Unfocus();
                    }
                };

            var lastRideInfoStackLayout = new StackLayout
            {
                Spacing = 4,
                Padding = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    entry
                }
            };

            var innerContent = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(15, 0, 15, 15),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    vehicleLayout,
                    lastRideInfoStackLayout
                }
            };

            Content = innerContent;
        }

        /// <summary>
        /// Places two labels at opposite ends of one horizontal row: the left one expands and
        /// aligns its text to the start, the right one to the end. It overwrites the layout
        /// settings of the labels passed in, so one label cannot sit in two rows with different
        /// alignment.
        /// </summary>
        private StackLayout GetSplitRow(Label labelLeft, Label labelRight)
        {
            labelLeft.HorizontalOptions = LayoutOptions.StartAndExpand;
            labelLeft.XAlign = TextAlignment.Start;
            labelRight.HorizontalOptions = LayoutOptions.EndAndExpand;
            labelRight.XAlign = TextAlignment.End;

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    labelLeft,
                    labelRight
                }
            };
        }
    }
}
