/*
 * Builds a firmware-update screen entirely in code, with nearly all of its state shown through
 * data bindings to the page's BindingContext rather than through event handlers. Each phase of the
 * update (checking, connecting, uploading, exiting programming mode, completion) has its own
 * label, most with a spinner, shown only while that phase's boolean property is true. The view
 * model moves the screen from phase to phase by flipping those flags. Progress and file size flow
 * into a single-row table cell. The cancel controls and the update button call commands on the
 * same context.
 */
using System.Linq;
using DalleVik.Portable;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{   
    public class LinkReflashPage : ContentPageBase
    {   
        public LinkReflashPage() : base() 
        {							
            Title = "UPDATE LINK";
            Padding = new Thickness(10, 10, 10, 10);

            ToolbarItem cancelToolbarItem = new ToolbarItem();
            cancelToolbarItem.Text = "Cancel";
            cancelToolbarItem.Priority = 0;
            // The binding has no Source, so the path resolves against the page's BindingContext.
            // This toolbar item and the EXIT button below both use CancelCommand, so they leave
            // the screen the same way.
            cancelToolbarItem.SetBinding(ToolbarItem.CommandProperty, new Binding("CancelCommand"));
            this.ToolbarItems.Add(cancelToolbarItem);

            //check for update
            var lblCheckForUpdate = new Label(){ Text = "Checking for Firmware Update" };
            // Only the label and the spinner are bound to IsCheckingForUpdate; their surrounding
            // row has no visibility binding of its own.
            lblCheckForUpdate.SetBinding(Label.IsVisibleProperty, new Binding("IsCheckingForUpdate"));
            Xamarin.Forms.ActivityIndicator indicatorCheckForUpdate;
            indicatorCheckForUpdate = new Xamarin.Forms.ActivityIndicator 
                { Color = ColorPalette.PrimaryAppColor, BackgroundColor = ColorPalette.Transparent };
            // Label.IsVisibleProperty is inherited from VisualElement, so it is the same property
            // the ActivityIndicator has. Binding IsRunning to the same flag also stops the
            // animation whenever the spinner is hidden.
            indicatorCheckForUpdate.SetBinding(Label.IsVisibleProperty, new Binding("IsCheckingForUpdate"));
            indicatorCheckForUpdate.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, new Binding("IsCheckingForUpdate"));
            var spCheckForUpdate = new Xamarin.Forms.StackLayout(){ 
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Children = { indicatorCheckForUpdate, lblCheckForUpdate }
            };
            
            var btnCancel = new Xamarin.Forms.Button()
            {
                Text = "EXIT",
                VerticalOptions = Xamarin.Forms.LayoutOptions.End
            };
            btnCancel.SetBinding(Xamarin.Forms.Button.CommandProperty, new Binding("CancelCommand"));

            //new update
            var lblNewUpdateAvailable = new Label(){ Text = "A firmware update is availabe for your Rensaren Link.  It is recommended that you install this update for better link performance.  Press UPDATE LINK FIRMWARE below to install the update." };
            // The two status messages read separate properties, DisplayReflashMessage and
            // NoUpdateAvailable, rather than one flag and its negation. If both are false, as they
            // may be while checking, neither message appears.
            lblNewUpdateAvailable.SetBinding(Label.IsVisibleProperty, new Binding("DisplayReflashMessage"));
            var lblUpdateUnvailable = new Label(){ Text = "Your Rensaren Link Firmware is up to date." };
            lblUpdateUnvailable.SetBinding(Label.IsVisibleProperty, new Binding("NoUpdateAvailable"));
            var btnReflash = new Xamarin.Forms.Button()
            {
                Text = "UPDATE LINK FIRMWARE",
                VerticalOptions = Xamarin.Forms.LayoutOptions.End
            };
            // The path "Reflash" must name a command-typed property. Visibility and enablement
            // come from separate properties: with IsUpdateAvailable true and CanReflash false, the
            // button shows but cannot be pressed.
            btnReflash.SetBinding(Xamarin.Forms.Button.CommandProperty, new Binding("Reflash"));
            btnReflash.SetBinding(Xamarin.Forms.Button.IsVisibleProperty, new Binding("IsUpdateAvailable"));
            btnReflash.SetBinding(Xamarin.Forms.Button.IsEnabledProperty, new Binding("CanReflash"));
            
            // EndAndExpand lets this stack take the leftover height of the outer stack and sit at
            // its bottom, with the update button above EXIT.
            var sp = new Xamarin.Forms.StackLayout(){ 
                VerticalOptions = Xamarin.Forms.LayoutOptions.EndAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Children = { 
                    btnReflash,         //new update available
                    btnCancel
                }
            };

            //updating download progress display results
            var lblReflash = new Label(){ Text = "Your Rensaren Link is currently updating.  Keep this mobile device close to the Link until the update completes." };
            // This label has no spinner and uses its own flag, IsReflashing, which is independent
            // of the phase flags below. It stays visible across those phases for as long as the
            // context keeps the flag true.
            lblReflash.SetBinding(Label.IsVisibleProperty, new Binding("IsReflashing"));

            //connecting to link
            var lblConnecting = new Label(){ Text = "Putting Link in Programming Mode.  This may take a minute..." };
            lblConnecting.SetBinding(Label.IsVisibleProperty, new Binding("IsConnecting"));
            Xamarin.Forms.ActivityIndicator indicatorConnecting;
            indicatorConnecting = new Xamarin.Forms.ActivityIndicator 
                { Color = ColorPalette.PrimaryAppColor, BackgroundColor = ColorPalette.Transparent };
            indicatorConnecting.SetBinding(Label.IsVisibleProperty, new Binding("IsConnecting"));
            indicatorConnecting.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, new Binding("IsConnecting"));
            var spConnecting = new Xamarin.Forms.StackLayout(){ 
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Children = { indicatorConnecting, lblConnecting }
            };
            // The container is bound as well as its children, so a false IsConnecting hides the
            // whole row at once.
            spConnecting.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, new Binding("IsConnecting"));

            //uploading firmware to link
            var lblUpdating = new Label(){ Text = "Link Updating..." };
            lblUpdating.SetBinding(Label.IsVisibleProperty, new Binding("IsUpdating"));
            Xamarin.Forms.ActivityIndicator indicatorUpdating;
            indicatorUpdating = new Xamarin.Forms.ActivityIndicator 
                { Color = ColorPalette.PrimaryAppColor, BackgroundColor = ColorPalette.Transparent };
            indicatorUpdating.SetBinding(Label.IsVisibleProperty, new Binding("IsUpdating"));
            indicatorUpdating.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, new Binding("IsUpdating"));
            var spUpdating = new Xamarin.Forms.StackLayout(){ 
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Children = { indicatorUpdating, lblUpdating }
            };
            // The updating row's container is bound to IsUpdating like its label and spinner,
            // so the row shows while the upload runs.
            spUpdating.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, new Binding("IsUpdating"));

            //firmware updated disconnecting from link
           var lblExitingProgrammingMode = new Label(){ Text = "Exiting Programming Mode..." };
            lblExitingProgrammingMode.SetBinding(Label.IsVisibleProperty, new Binding("IsDisconnecting"));
            Xamarin.Forms.ActivityIndicator indicatorExitingProgrammingMode;
            indicatorExitingProgrammingMode = new Xamarin.Forms.ActivityIndicator 
                { Color = ColorPalette.PrimaryAppColor, BackgroundColor = ColorPalette.Transparent };
            indicatorExitingProgrammingMode.SetBinding(Label.IsVisibleProperty, new Binding("IsDisconnecting"));
            indicatorExitingProgrammingMode.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, new Binding("IsDisconnecting"));
            var spExitingProgrammingMode = new Xamarin.Forms.StackLayout(){ 
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Children = { indicatorExitingProgrammingMode, lblExitingProgrammingMode }
            };
            // As with the connecting row, the container carries the same IsDisconnecting binding
            // as its label and spinner.
            spExitingProgrammingMode.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, new Binding("IsDisconnecting"));

            //firmware updated success app ok to exit
            var lblSuccessMessage = new Label();
            // The success text is not fixed here; it comes from ReflashSuccessMessage. Its
            // visibility is driven by the separate IsReflashComplete flag.
            lblSuccessMessage.SetBinding(Label.TextProperty, new Binding("ReflashSuccessMessage"));
            lblSuccessMessage.SetBinding(Label.IsVisibleProperty, new Binding("IsReflashComplete"));
            
            //download progress
            var cellFirmwareDownload = new DownloadCell(string.Empty, string.Empty, false)
            { 
                Title = "Updating Firmware...",
            };
            // The cell's progress bar follows ReflashPercentComplete, and its right-hand detail
            // shows FileSize.
            cellFirmwareDownload.SetBinding(DownloadCell.ProgressProperty, new Binding("ReflashPercentComplete"));
            cellFirmwareDownload.SetBinding(DownloadCell.CellRightDetailsProperty, new Binding("FileSize"));
            // These two settings are assigned directly rather than bound, so they stay constant
            // for the life of the page.
            cellFirmwareDownload.IsEnabled = true;
            cellFirmwareDownload.ProgressBarVisible = true;
            // The table holds one section with one cell. The 48-unit HeightRequest, repeated on
            // its wrapping stack below, keeps it to a single row's height instead of letting it
            // stretch.
            var tvUpdateProgress = new TableView()
            {
                Root = new TableRoot()
                {
                    new TableSection(string.Empty)
                    {
                        cellFirmwareDownload
                    }
                },
                HeightRequest = 48
            };
            // The progress table is tied to IsUpdating, the same flag as the updating
            // label row.
            tvUpdateProgress.SetBinding(Xamarin.Forms.TableView.IsVisibleProperty, new Binding("IsUpdating"));
            // The wrapper exists only to hold the table at a fixed height within the outer
            // vertical stack.
            var stackUpdateProgress = new StackLayout { 
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand, 
                HeightRequest = 48,
                Children = { 
                    tvUpdateProgress
                }
            };

            // The order of these children is the vertical order on screen. The
            // exiting-programming-mode row sits above the updating row and the progress table, so
            // reorder here to change the layout. The button stack comes last so it stays at the
            // bottom.
            Content = new StackLayout { 
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    spCheckForUpdate,
                    lblNewUpdateAvailable,
                    lblUpdateUnvailable,
                    lblReflash,
                    spConnecting,
                    spExitingProgrammingMode,
                    spUpdating,
                    stackUpdateProgress,
                    lblSuccessMessage,
                    sp
                }
            };
        }   
    }
}
