/*
 * Builds a page that starts a link reflash and shows its progress, taking all state from a
 * BluetoothReflashTestPageModel through bindings. The button runs the model's Reflash command.
 * IsConnecting, IsUpdating and IsDisconnecting each show a row with a spinner and a label.
 * IsUpdating also shows a progress cell, and IsReflashComplete shows the result text. The typed
 * lambda bindings resolve by property name against the page's BindingContext.
 */
using Xamarin.Forms;

using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public class BluetoothReflashTestPage : ContentPageBase
    {
        public BluetoothReflashTestPage()
        {
            Title = "UPDATE LINK";

            Padding = new Thickness(10);

            // EndAndExpand lets the button take the leftover space in the vertical stack, so it
            // sits at the bottom of the page.
            Button reflashButton = new Button()
            {
                Text = "Reflash",
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            // Binding a command also ties the button's enabled state to that command's CanExecute.
            reflashButton.SetBinding(Button.CommandProperty, (BluetoothReflashTestPageModel vm) => vm.Reflash);

            //isConnecting
            Label connectingLabel = new Label()
            {
                Text = "Putting Link in Programming Mode..."
            };
            // The label, its spinner and their row all follow IsConnecting. Hiding the row hides
            // both children, and the child bindings keep them matching the same flag.
            connectingLabel.SetBinding(Label.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsConnecting);

            ActivityIndicator reflashConnectingIndicator = new ActivityIndicator
            {
                Color = ColorPalette.PrimaryAppColor,
                BackgroundColor = ColorPalette.Transparent
            };

            // IsRunning follows the same flag as visibility, so the spinner animates only while it
            // is shown.
            reflashConnectingIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsConnecting);
            reflashConnectingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, (BluetoothReflashTestPageModel vm) => vm.IsConnecting);

            StackLayout connectingLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    reflashConnectingIndicator,
                    connectingLabel
                }
            };

            // Label.IsVisibleProperty is the inherited VisualElement property, so it applies to a
            // StackLayout as well.
            connectingLayout.SetBinding(Label.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsConnecting);

            //isUpdating
            Label updateLabel = new Label()
            {
                Text = "Link Updating..."
            };
            updateLabel.SetBinding(Label.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsUpdating);

            ActivityIndicator updatingIndicator = new ActivityIndicator
            {
                Color = ColorPalette.PrimaryAppColor,
                BackgroundColor = ColorPalette.Transparent
            };

            updatingIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsUpdating);
            updatingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, (BluetoothReflashTestPageModel vm) => vm.IsUpdating);

            StackLayout updateLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    updatingIndicator,
                    updateLabel
                }
            };
            // Hides the whole updating row, spinner and label together, whenever IsUpdating is
            // false.
            updateLayout.SetBinding(Label.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsUpdating);

            Label disconnectLabel = new Label()
            {
                Text = "Exiting Programming Mode..."
            };
            // This third group repeats the same pattern, driven by IsDisconnecting.
            disconnectLabel.SetBinding(Label.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsDisconnecting);

            ActivityIndicator disconnectingIndicator = new ActivityIndicator
            {
                Color = ColorPalette.PrimaryAppColor,
                BackgroundColor = ColorPalette.Transparent
            };

            disconnectingIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsDisconnecting);
            disconnectingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, (BluetoothReflashTestPageModel vm) => vm.IsDisconnecting);

            StackLayout disconnectLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    disconnectingIndicator,
                    disconnectLabel
                }
            };
            disconnectLayout.SetBinding(Label.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsDisconnecting);

            Label resultLabel = new Label();
            // The text comes from IsReflashSuccessMessage, but it is only shown once
            // IsReflashComplete is true.
            resultLabel.SetBinding(Label.TextProperty, (BluetoothReflashTestPageModel vm) => vm.IsReflashSuccessMessage);
            resultLabel.SetBinding(Label.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsReflashComplete);

            //progress bar
            DownloadCell cell = new DownloadCell(string.Empty, string.Empty, false){ Title = "Updating Firmware..." };
            // The bar's fill follows ReflashPercentComplete, and the cell's right-hand detail
            // shows FileSize.
            cell.SetBinding(DownloadCell.ProgressProperty, (BluetoothReflashTestPageModel vm) => vm.ReflashPercentComplete);
            cell.SetBinding(DownloadCell.CellRightDetailsProperty, (BluetoothReflashTestPageModel vm) => vm.FileSize);
            // Both flags are set so the cell draws its progress bar instead of hiding it.
            cell.IsEnabled = true;
            cell.ProgressBarVisible = true;

            // DownloadCell is a cell, so it needs a TableView to be rendered. The section has an
            // empty title so no header text appears.
            var root = new TableRoot { new TableSection(string.Empty) { cell } };
            // A height of 48 fits the single row. The wrapping layout below uses the same height
            // so the table does not grow.
            TableView tableView = new TableView { Root = root, HeightRequest = 48 };
            // The progress table shows only during the IsUpdating phase, alongside the updating
            // row.
            tableView.SetBinding(TableView.IsVisibleProperty, (BluetoothReflashTestPageModel vm) => vm.IsUpdating);

            StackLayout progressLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 48,
                Children = { tableView }
            };

            // Rows stack in this order: connecting, disconnecting, updating, progress, result,
            // button. Hidden rows take no space, so only the active phase appears above the
            // button.
            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
				{
                    connectingLayout,
                    disconnectLayout,
                    updateLayout,
                    progressLayout,
                    resultLabel,
                    reflashButton
				}
            };

            Content = content;
        }
    }
}
