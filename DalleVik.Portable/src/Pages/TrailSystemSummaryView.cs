/*
 * Builds a light-gray summary header for a trail-system drawer with three stacked rows: the bold
 * trail-system name, a status row (open/closed badge, type label, vehicle-class icons) and a
 * season row with an optional "Class" caption. Most labels use typed expression bindings against
 * TrailSystemDrawerViewModel, so they show data only once the view's BindingContext is such a view
 * model. The vehicle panel is the exception and gets the view model assigned directly. The
 * constructor stores both fields before building children, because CreateVehiclePanel reads them.
 * On Android only, a close button wired to CloseDrawerCommand sits beside the title.
 */
using System.Reactive.Linq;
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using XLabs.Platform.Device;

namespace DalleVik.Portable.Pages
{
    public class TrailSystemSummaryView : StackLayout
    {
        /// <summary>
        /// Read only by CreateVehiclePanel, to compare the screen width in device-independent
        /// pixels.
        /// </summary>
        private IDisplay display;
        /// <summary>
        /// Supplies the close command and the explicit binding context of the vehicle panel.
        /// </summary>
        private TrailSystemDrawerViewModel viewModel;

        /// <summary>
        /// Both arguments must be assigned before CreateVehiclePanel runs further down, or it would
        /// read null fields.
        /// </summary>
        public TrailSystemSummaryView(IDisplay display, TrailSystemDrawerViewModel viewModel)
        {
            this.display = display;
            this.viewModel = viewModel;

            var padding = 15;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Start;
            BackgroundColor = ColorPalette.LightGray;
            Spacing = 0;
            Padding = new Thickness(0);

            var titleLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.CenterAndExpand };
            titleLabel.SetBinding(Label.TextProperty, (TrailSystemDrawerViewModel vm) => vm.TrailSystem.Name);

            // The star column takes the remaining width for the wrapping title, and the auto
            // column sizes to the close button when one is added. The bottom padding is 1 against
            // 15 on the other sides.
            var valueStatus = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Padding = new Thickness(padding, padding, padding, 1) };
            valueStatus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            valueStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            valueStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            valueStatus.Children.Add(titleLabel, 0, 0);
            if (Device.OS == TargetPlatform.Android)
            {
                var closeName = "DalleVik.Portable.Resources.ButtonCloseX.png";
                var tgCloseBtn = DrawerView.CreateTappableGrid(closeName, new Size(22, 22), this.viewModel.CloseDrawerCommand);
                // On Android the top and bottom padding drop to 0 while the 15 left and right
                // padding stays.
                valueStatus.Padding = new Thickness(padding, 0, padding, 0);
                valueStatus.Children.Add(tgCloseBtn, 1, 0);
            }

            var statusStack = new StackLayout { Padding = new Thickness(padding, 0, padding, 0), Orientation = StackOrientation.Horizontal };
            var statusLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = ColorPalette.White, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.CenterAndExpand, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
            // The same converter type is bound to the badge text and, below, to its background
            // colour, both from TrailSystemIsOpen.
            statusLabel.SetBinding<TrailSystemDrawerViewModel>(Label.TextProperty, vm => vm.TrailSystemIsOpen, converter: new TrailSystemTypeConverter());
            var statusBadge = new StackLayout { Spacing = 0, MinimumWidthRequest = 30, Padding = new Thickness(5, 3, 5, 3), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Vertical, Children = { statusLabel } };
            statusBadge.SetBinding<TrailSystemDrawerViewModel>(VisualElement.BackgroundColorProperty, vm => vm.TrailSystemIsOpen, converter: new TrailSystemTypeConverter());

            statusStack.Children.Add(statusBadge);

            var statusTypeLabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand };
            statusTypeLabel.SetBinding(Label.TextProperty, (TrailSystemDrawerViewModel vm) => vm.TrailSystemType);

            statusStack.Children.Add(statusTypeLabel);

            var vehiclePanel = CreateVehiclePanel();

            statusStack.Children.Add(vehiclePanel);

            var seasonClassStack = new StackLayout
            {
                Padding = new Thickness(padding, 5, padding, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
            };

            var seasonLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            };

            seasonLabel.SetBinding(Label.TextProperty, (TrailSystemDrawerViewModel vm) => vm.Season);
            seasonClassStack.Children.Add(seasonLabel);

            var classLabel = new Label
            {
                Text = "Class",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
            };
            // EndAndExpand pushes the caption to the right edge of the row, and it shows only
            // while VehicleClassTextVisible is true.
            classLabel.SetBinding(IsVisibleProperty, (TrailSystemDrawerViewModel vm) => vm.VehicleClassTextVisible);
            seasonClassStack.Children.Add(classLabel);

            // Add order sets the vertical order of the rows: title, status, then season.
            Children.Add(valueStatus);
            Children.Add(statusStack);
            Children.Add(seasonClassStack);
        }

        private WrapPanel CreateVehiclePanel()
        {
            var vehicleCodeHeight = 22D;
            var vehicleStackHeight = 30D;
            var iconHeight = 18;
            // Icons are sized by the ratio 30 to 22, so the width is 30 * 18 / 22, about 24.5.
            var vehicleIconWidth = vehicleStackHeight * iconHeight / vehicleCodeHeight;
            var spacer = 8;
            var vehiclesPerLine = 3;
            if (display.DipWidth() < 375) vehiclesPerLine = 3;
            var vehicleDataTemplate = new DataTemplate(() => new IconCell { Padding = 0, IconSize = iconHeight, TextAlignment = IconCellTextAlignment.None });
            // Path "." hands each item of ItemsSource, a vehicle class, to the converter to
            // produce its icon source.
            vehicleDataTemplate.SetBinding(IconCell.IconImageSourceProperty, new Binding(".", converter: new TrailSystemTypeConverter()));

            // Reserves room for three icons plus spacing: (24.5 + 8) * 3 is about 97.6, so further
            // classes wrap onto new rows.
            var vehicleStackWidth = (vehicleIconWidth + spacer) * vehiclesPerLine;

            var vehiclePanel = new WrapPanel
            {
                Padding = 0,
                Spacing = spacer,
                WidthRequest = vehicleStackWidth,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Alignment = WrapPanelAlignment.RightMultiRow,
                BindingContext = viewModel,
                ItemTemplate = vehicleDataTemplate
            };
            // Resolves against the BindingContext assigned above, not any inherited context, so
            // the icons follow TrailSystem.VehicleClasses of the stored view model.
            vehiclePanel.SetBinding(WrapPanel.ItemsSourceProperty, (TrailSystemDrawerViewModel vm) => vm.TrailSystem.VehicleClasses);
            return vehiclePanel;
        }
    }
}
