/*
 * Builds a debug settings screen as a form-style TableView with one section. The app name and
 * version rows take fixed text from AppConfig. The other rows bind their Command, and the server
 * row also its Detail text, to members of ConfigurationPageModel. Those bindings act only once the
 * page's BindingContext is such a page model. One row instead gets a command created directly on
 * the page, which throws an exception.
 */
namespace DalleVik.Portable.Pages
{
    using System;

    using Xamarin.Forms;
    using XLabs.Forms.Controls;
    using PageModels;

    public class ConfigurationPage : ContentPage
    {
        public ConfigurationPage()
        {
            Title = "Debug";
            // Detail is assigned once at construction rather than bound, so this text does not
            // change while the page is open.
            TextCell appInfo = new TextCell { Text = "App Name", Detail = AppConfig.AppDisplayName};
            appInfo.DetailColor = ColorPalette.SmallText;
            var serverEvnBindingCell = new ExtendedTextCell { Text = "Server Environment", ShowDisclosure = true};
            // The binding path goes through ServerEnvironment to its Name. The detail therefore
            // shows the current environment's name and follows change notifications the page model
            // raises for ServerEnvironment.
            serverEvnBindingCell.SetBinding(TextCell.DetailProperty, (ConfigurationPageModel vm) => vm.ServerEnvironment.Name);
            serverEvnBindingCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ChooseEnvironmentCommand);
            serverEvnBindingCell.DetailColor = ColorPalette.SmallText;

            var healthCheckCell = new ExtendedTextCell { Text = "Health Check", ShowDisclosure = true };
            healthCheckCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.CheckHealthCommand);
            healthCheckCell.DetailColor = ColorPalette.SmallText;

            var mapSettingsCell = new ExtendedTextCell { Text = "Map Settings", ShowDisclosure = true };
            mapSettingsCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowMapSettings);

            var linkStatusCell = new ExtendedTextCell { Text = "Link Status", ShowDisclosure = true };
            linkStatusCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowLinkStatus);

            var furiousStatusCell = new ExtendedTextCell { Text = "Furious Display Status", ShowDisclosure = true };
            furiousStatusCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowFuriousStatus);


            var bluetoothReflashCell = new ExtendedTextCell
            {
                Text = "Bluetooth Reflash",
                ShowDisclosure = true
            };
            bluetoothReflashCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowBluetoothReflash);

            var integrationTestCell = new ExtendedTextCell { Text = "Integration Tests", ShowDisclosure = true };
            integrationTestCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowTestList);

            var dealerListCell = new ExtendedTextCell { Text = "Dealer List Page", ShowDisclosure = true };
            dealerListCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowDealersListPage);

            var dialogSamplesCell = new ExtendedTextCell { Text = "Dialog Samples", ShowDisclosure = true };
            dialogSamplesCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowDialogSamples);

            var syncCell = new ExtendedTextCell { Text = "Test Persistence & Sync", ShowDisclosure = true };
            syncCell.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.TestPersistenceAndSync);

            var logView = new ExtendedTextCell { Text = "Log View", ShowDisclosure = true };
            logView.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowLogView);

            var rideUtilities = new ExtendedTextCell { Text = "Ride Utilities", ShowDisclosure = true };
            rideUtilities.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ShowRideFileUtilities);


            var clearTrailSystemsData = new ExtendedTextCell { Text = "Clear trail systems data", ShowDisclosure = true };
            clearTrailSystemsData.SetBinding(TextCell.CommandProperty, (ConfigurationPageModel vm) => vm.ClearTrailSystemsDataCommand);


            // This Command is created here instead of bound, so the row works even without a
            // BindingContext. It is also the only row with ShowDisclosure set to false.
            var throwException = new ExtendedTextCell { 
                Text = "Throw exception", 
                ShowDisclosure = false,
                Command = new CommandEx(ThrowException, "ThrowExceptionCommand")
            };

            // Like appInfo, the version text is fixed when the page is constructed.
            TextCell appVersion = new TextCell { Text = "App Version", Detail = AppConfig.Version };
            appVersion.DetailColor = ColorPalette.SmallText;

            Content = new TableView
            {
                Intent = TableIntent.Form,
                Root = new TableRoot
                {
                    new TableSection
                    {
                        // Rows are displayed in the order listed here, not the order they were
                        // created above. For example, appVersion is shown second although it is
                        // built near the end.
                        appInfo,
                        appVersion,
                        serverEvnBindingCell,
                        dealerListCell,
                        healthCheckCell,
                        mapSettingsCell,
                        clearTrailSystemsData,
                        linkStatusCell,
                        furiousStatusCell,
                        bluetoothReflashCell,
                        integrationTestCell,
                        dialogSamplesCell,
                        logView,
                        rideUtilities,
                        throwException,
                        syncCell
                    }
                }
            };
        }

        /// <summary>
        /// Static, so it can be handed to CommandEx as a method group without capturing the page
        /// instance.
        /// </summary>
        static void ThrowException()
        {
            // Nothing in this page catches the exception, so it propagates out of the command's
            // execution when the row is tapped.
            throw new Exception("test exception");
        }
    }
}
