/*
 * Runs a page that scans for vehicles over Bluetooth LE and lets the user pick one, either to add
 * it to the garage or, when the page is opened with the AddB1Gauge parameter, to attach a B1 gauge
 * accessory to a vehicle already in the garage. Making the page visible starts the scan and hooks
 * the wizard's add-vehicle event; hiding it undoes both. Navigating to the page subscribes to
 * Bluetooth state messages, which restart or stop the scan and toggle the enable-Bluetooth button.
 * The discovered-device collection feeds VehicleList, which is filtered against the garage members
 * read on navigation. Selecting a vehicle either updates the matching garage vehicle after the
 * user confirms, or looks up its VIN and opens the details page with it.
 */
using Acr.UserDialogs;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.BluetoothLEMiniZeus;
using DalleVik.Portable.Ivi.Dortabex;
using DalleVik.Portable.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Dto.V1;
using DalleVik.Portable.Models;
using Splat;
using System.Collections.Specialized;

namespace DalleVik.Portable.PageModels
{
    public class AddVehicleSearchingPageModel : PageModelBase
    {
        /// <summary>
        /// OnNavigatedTo compares its navigation parameter with this value; on a match the page
        /// switches to B1 gauge accessory mode for the rest of its life.
        /// </summary>
        public const string AddB1GaugeNavParam = "AddB1Gauge";

        private readonly IMiniZeusService miniZeusService;
        private readonly IConfigurationService configurationService;
        private readonly IAddNewVehicleWizard addNewVehicleWizard;
        private readonly IVehicleDisplayService vehicleDisplayService;
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly IGarageService garageService;
        private readonly IBluetoothService bluetoothService;
        private readonly IUserDialogs dialogService;
        private readonly IVinService vinService;
        private readonly INFCService nfcService;
        private readonly IB1DisplayTypeService b1DisplayTypeService;
        private readonly INavigationService navigationService;

        /// <summary>
        /// Created on first access and cached, so the binding always gets the same command
        /// instance.
        /// </summary>
        private CommandEx selectVehicleCommand;
        private CommandEx enableBluetoothCommand;
        private bool isPageVisible;

        /// <summary>
        /// Garage members read in OnNavigatedTo. While it is null, VehicleList filters nothing out,
        /// and SelectVehicleCommand finds no existing vehicle.
        /// </summary>
        private IEnumerable<Vehicle> vehiclesInGarage;
        private IEventHub eventHub;
        /// <summary>
        /// Subscription token from eventHub. Non-null means subscribed, which stops
        /// SubscribeToMessages from adding a second subscription.
        /// </summary>
        private object bluetoothMessageToken;
        /// <summary>
        /// Set to true only in OnNavigatedTo; nothing in this class sets it back to false.
        /// </summary>
        private bool areAddingB1GaugeAccessory;
        private bool showBluetoothButton;
        private bool isEnablingBluetooth;

        public AddVehicleSearchingPageModel(
            IMiniZeusService miniZeusService,
            IAddNewVehicleWizard vehicleDisplayServiceHelper,
            IVehicleDisplayService vehicleDisplayService,
            IThreadInvocationHelper uiThreadInvocation,
            IGarageService garageService,
            IBluetoothService bluetoothService,
            IUserDialogs dialogService,
            IEventHub eventHub,
            IConfigurationService configurationService,
            IVinService vinService,
            INFCService nfcService,
            IB1DisplayTypeService b1DisplayTypeService,
            INavigationService navigationService)
        {
            this.miniZeusService = miniZeusService;
            this.addNewVehicleWizard = vehicleDisplayServiceHelper;
            this.vehicleDisplayService = vehicleDisplayService;
            this.uiThreadInvocation = uiThreadInvocation;
            this.garageService = garageService;
            this.bluetoothService = bluetoothService;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.configurationService = configurationService;
            this.vinService = vinService;
            this.nfcService = nfcService;
            this.b1DisplayTypeService = b1DisplayTypeService;
            this.navigationService = navigationService;

            // Bluetooth state is read asynchronously on the UI thread, so the constructor returns
            // before it is known. Until then ShowBluetoothButton stays false, and the searching
            // message shows if no vehicles are listed.
            uiThreadInvocation.BeginInvoke(async () =>
            {
                var bluetoothEnabled = await this.bluetoothService.GetIsEnabled();
                ShowBluetoothButton = !bluetoothEnabled;
            });
        }

        public bool IsPageVisible
        {
            get
            {
                return isPageVisible;
            }
            set
            {
                // The equality guard keeps repeated assignments of the same value from restarting
                // the scan or attaching AddVehicleEventHandler twice.
                if (isPageVisible == value)
                {
                    return;
                }
                isPageVisible = value;
                RaisePropertyChanged("IsPageVisible");

                if (isPageVisible)
                {
                    // On becoming visible, the wizard is marked as manually scanning, its event is
                    // hooked, and the device seek is started without being awaited. The BLE scan
                    // starts only if the adapter is not off.
                    addNewVehicleWizard.IsManuallyScanningForVehicle = true;
                    addNewVehicleWizard.AddVehicleEvent += AddVehicleEventHandler;
                    vehicleDisplayService.SeekForDeviceAndConnect().Forget();
                    if (!miniZeusService.IsBluetoothAdapterOff())
                    {
                        StartBLEVehicleScan();
                    }
                }
                else
                {
                    // On hiding, the scan is stopped first, which also clears the discovered
                    // devices. Then the wizard flag and event handler are removed.
                    if (!miniZeusService.IsBluetoothAdapterOff())
                    {
                        StopBLEVehicleScan();
                    }
                    addNewVehicleWizard.IsManuallyScanningForVehicle = false;
                    addNewVehicleWizard.AddVehicleEvent -= AddVehicleEventHandler;
                }
            }
        }

        public IEnumerable<Vehicle> VehicleList
        {
            get
            {
                // In B1 mode, garage vehicles are kept in the list, so SelectVehicleCommand can
                // match one by VIN. Only vehicles with a VIN are shown, and the list is empty when
                // nothing has been discovered.
                if (areAddingB1GaugeAccessory)
                {
                    if (miniZeusService.DiscoveredDevices == null)
                    {
                        return new List<Vehicle>();
                    }

                    return miniZeusService.DiscoveredDevices.OfType<Vehicle>().Where(v => v.Vin != null);
                }
                else
                {
                    // Normal mode hides discovered vehicles whose VIN equals that of a garage
                    // vehicle with a non-null VIN. Example: garage VINs {A}; discovered A, B and
                    // one with no VIN; the list shows B and the one with no VIN. The result is
                    // null when DiscoveredDevices is null.
                    var allDevices = miniZeusService.DiscoveredDevices;
                    return allDevices?.OfType<Vehicle>().Where(v => vehiclesInGarage == null || !vehiclesInGarage.Any(g => g.Vin != null && g.Vin == v.Vin));
                }
            }
        }

        public bool ShowList
        {
            get
            {
                // Null and empty lists both give false. Each read of VehicleList re-runs its LINQ
                // query against the current discovered devices.
                return VehicleList != null && VehicleList.Any();
            }
        }

        public bool ShowSearchingMessage
        {
            get
            {
                // The searching message appears only when no vehicle is listed and the
                // enable-Bluetooth button is hidden.
                return !ShowList && !ShowBluetoothButton;
            }
        }

        public bool ShowBluetoothButton
        {
            get
            {
                return showBluetoothButton;
            }
            private set
            {
                if (showBluetoothButton == value)
                {
                    return;
                }
                showBluetoothButton = value;
                // ShowSearchingMessage is computed from this value, so its change is raised here
                // too.
                RaisePropertyChanged("ShowSearchingMessage");
                RaisePropertyChanged("ShowBluetoothButton");
            }
        }

        public bool IsEnablingBluetooth
        {
            get
            {
                return isEnablingBluetooth;
            }
            private set
            {
                if (isEnablingBluetooth == value)
                {
                    return;
                }
                isEnablingBluetooth = value;
                RaisePropertyChanged("IsEnablingBluetooth");
            }
        }

        public CommandEx BackCommand
        {
            get
            {
                // Unlike the other commands, a new instance is built on every access.
                return new CommandEx(async () => await GoBack(false));
            }
        }

        public CommandEx SelectVehicleCommand
        {
            get
            {
                return selectVehicleCommand ??
                    (selectVehicleCommand = new CommandEx(async arg =>
                    {
                        var scannedBLEVehicle = arg as Vehicle;
                        // Outside production, persisted spoof settings may overwrite the scanned
                        // vehicle's VIN and other fields. This happens before the garage match, so
                        // the match uses the spoofed VIN.
                        if (AppConfig.Environment != AppEnvironment.Prod)
                        {
                            await SpoofB1GaugeValuesForVehicle(scannedBLEVehicle);
                        }
                        // this will be the BLE vehicle that was discovered in the scan.  It will be "new"
                        // we need to check whether this vehicle is already in the garage.

                        // maintain a copy of the garage members so that we work something we KNOW
                        // is consistent duriing this function execution.
                        var garageMembers = vehiclesInGarage;
                        // look in the garage for the vehicle with a matching VIN. 
                        var existingVehicle = garageMembers?.FirstOrDefault(v => v.Vin != null && v.Vin == scannedBLEVehicle.Vin);
                        // A VIN match in the garage leads to the accessory-association flow.
                        // Otherwise the VIN is looked up and the details page opens with the
                        // vehicle.
                        if (existingVehicle != null)
                        {
                            await AssociateNewB1AccessoryWithVehicle(existingVehicle);
                        }
                        else
                        {
                            var vehicleWithVinInfo = await DoVinLookupAndPopulateVehicle(scannedBLEVehicle);
                            // The display type is derived from the VIN after the lookup, and it
                            // replaces any DisplayType set while spoofing.
                            var displayTypeString = b1DisplayTypeService.GetBLEEnabledB1DisplayTypeFromVIN(vehicleWithVinInfo.Vin);
                            vehicleWithVinInfo.DisplayType = displayTypeString;

                            var navigationArgs = new AddVehiclePageModelArguments()
                            {
                                Vehicle = vehicleWithVinInfo
                            };
                            await navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(navigationArgs);
                        }
                    }));
            }
        }

        /// <summary>
        /// Always returns the instance passed in. With an invalid VIN, a null response or a failed
        /// request, the vehicle comes back unpopulated, with an alert for the invalid VIN and for a
        /// failure.
        /// </summary>
        private async Task<Vehicle> DoVinLookupAndPopulateVehicle(Vehicle vehicle)
        {
            // An empty, whitespace-only or IsValidVin-failing VIN shows the invalid-VIN alert
            // without making a network request.
            if (string.IsNullOrWhiteSpace(vehicle.Vin) || vehicle.Vin != null && !vehicle.Vin.IsValidVin())
            {
                await HandleBadVin();
                return vehicle;
            }

            dialogService.ShowLoading(StringResources.AddVehicleEnterVinPageModelLoading);
            // The token source is passed to GetVinInfo; this method never cancels it itself.
            var cts = new CancellationTokenSource();

            try
            {
                // GetVinInfo returns null when there is no data; the null check below stops
                // processing in that case.
                VinResponseDto vinResponseDto = await vinService.GetVinInfo(vehicle.Vin, cts);

                // if the returned data is null, stop processing, and return the vehicle unchanged
                if (vinResponseDto == null)
                {
                    dialogService.HideLoading();
                    return vehicle;
                }

                // The response is applied to the passed vehicle, which is the object the method
                // returns.
                vinService.PopulateVehicleFromVinResponseDto(vehicle, vinResponseDto);
            }
            catch (Exception)
            {
                // The error alert appears only while the token is not cancelled. Either way the
                // exception is swallowed, and the vehicle is returned as it was.
                if (!cts.IsCancellationRequested)
                {
                    dialogService.HideLoading();
                    await HandleVinRequestError();
                }
            }
            finally
            {
                // Runs on every exit from the try, including the early return on a null response,
                // so the loading indicator never stays up.
                dialogService.HideLoading();
            }

            return vehicle;
        }

        public CommandEx EnableBluetoothCommand
        {
            get
            {
                return enableBluetoothCommand ??
                    (enableBluetoothCommand = new CommandEx(async () =>
                    {
                        // Only Android shows a progress state. It is cleared when an
                        // DortabexBluetoothMessage arrives or enabling fails.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // The Android progress flag is cleared either just below, when
                            // enabling fails, or by the DortabexBluetoothMessage handler.
                            IsEnablingBluetooth = true;
                        }
                        // EnableBluetooth returning false is treated as a failure. The flag is
                        // cleared and the user is alerted.
                        bool isBluetoothOff = !bluetoothService.EnableBluetooth();
                        if (isBluetoothOff)
                        {
                            IsEnablingBluetooth = false;
                            await dialogService.AlertAsync(StringResources.AddVehicleErrorEnablingBluetoothMessage, StringResources.AddVehicleErrorEnablingBluetoothTitle, StringResources.OkButtonText);
                        }
                    }));
            }
        }

        public override Task OnAppearing()
        {
            try
            {
                // NFC tag listening starts only when NFC is both available and enabled. A failure
                // is logged rather than rethrown, so base.OnAppearing still runs.
                if (nfcService.IsNFCAvailable && nfcService.IsNFCEnabled)
                {
                    nfcService.StartListeningForVehicleTag();
                    nfcService.OnVehicleTagRead += NfcService_OnVehicleTagRead;
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "StartListeningForVehicleTag Failed to start");
            }
            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            try
            {
                // Mirrors OnAppearing, checking the same flags before detaching the handler and
                // stopping listening. Errors are logged so that base.OnDisappearing still runs.
                if (nfcService.IsNFCAvailable && nfcService.IsNFCEnabled)
                {
                    nfcService.OnVehicleTagRead -= NfcService_OnVehicleTagRead;
                    nfcService.StopListening();
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "StopListening Failed to stop");
            }
            return base.OnDisappearing();
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // The subscription is made on every navigation to the page; the token check inside
            // prevents duplicates.
            SubscribeToMessages();
            // The parameter is cast to string only after the null check; any other value leaves
            // the page in normal add mode.
            if (navEventArgs.Parameter != null && (string)navEventArgs.Parameter == AddB1GaugeNavParam)
            {
                areAddingB1GaugeAccessory = true;
            }

            // OfType is deferred, so this query is re-evaluated over the collection GarageMembers
            // returned here each time it is enumerated.
            vehiclesInGarage = garageService.GarageMembers.OfType<Vehicle>();
            // Raised so the list is re-filtered against the garage members just read.
            RefreshYouthList();
            return Task.CompletedTask;
        }

        protected override Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            // Pairs with SubscribeToMessages in OnNavigatedTo.
            UnsubscribeFromMessages();
            return Task.CompletedTask;
        }

        private async void NfcService_OnVehicleTagRead(object sender, VehicleTagInfo e)
        {
            // The scanned tag's VIN is only shown in an alert; nothing is added.
            await dialogService.AlertAsync(e.Vin, StringResources.VehicleNFCTagScanned);
        }

        private void VehicleList_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the discovered devices re-raises VehicleList and ShowList, so the
            // bound list re-reads the filtered query.
            RefreshYouthList();
        }

        private void AddVehicleEventHandler(object sender, Vehicle vehicle)
        {
            // Navigation is dispatched through uiThreadInvocation instead of running on the thread
            // that raised the wizard event.
            uiThreadInvocation.BeginInvoke(() =>
            {
                var navigationArgs = new AddVehiclePageModelArguments()
                {
                    Vehicle = vehicle
                };
                navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(navigationArgs);
            });
        }

        private void StartBLEVehicleScan()
        {
            // Scanning is started only when it is not already running. The collection is then
            // hooked, and the list is refreshed to show devices already found.
            if (!miniZeusService.IsScanning)
            {
                miniZeusService.StartScanningForDevices();
            }
            miniZeusService.DiscoveredDevices.CollectionChanged += VehicleList_CollectionChanged;
            RefreshYouthList();
        }

        private void StopBLEVehicleScan()
        {
            // The handler is detached before Clear, so clearing does not raise a refresh through
            // it. The explicit refresh afterward empties the bound list.
            miniZeusService.DiscoveredDevices.CollectionChanged -= VehicleList_CollectionChanged;
            if (miniZeusService.IsScanning)
            {
                miniZeusService.StopScanningForDevices();
            }
            miniZeusService.DiscoveredDevices.Clear();
            RefreshYouthList();
        }

        /// <summary>
        /// Raises the two properties computed from the discovered devices, so bindings re-read
        /// them.
        /// </summary>
        private void RefreshYouthList()
        {
            RaisePropertyChanged("VehicleList");
            RaisePropertyChanged("ShowList");
        }

        private void SubscribeToMessages()
        {
            if (bluetoothMessageToken == null)
            {
                // The handler runs on the UI thread. It clears the Android progress flag, starts
                // or stops the scan to match the adapter state, shows the button when the message
                // reports Bluetooth off, and prompts to add to the garage when connected to the
                // IVI.
                bluetoothMessageToken = eventHub.SubscribeOnUiThread<DortabexBluetoothMessage>(async msg =>
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        IsEnablingBluetooth = false;
                    }

                    if (miniZeusService.IsBluetoothAdapterOff())
                    {
                        StopBLEVehicleScan();
                    }
                    else
                    {
                        StartBLEVehicleScan();
                    }

                    ShowBluetoothButton = !msg.IsBluetoothOn;
                    // Raised even when ShowBluetoothButton did not change, because starting or
                    // stopping the scan may have changed ShowList.
                    RaisePropertyChanged("ShowSearchingMessage");
                    if (msg.IsConnectedToIVI)
                    {
                        await vehicleDisplayService.PromptToAddVehicleToGarage();
                    }
                });
            }
        }

        private void UnsubscribeFromMessages()
        {
            if (bluetoothMessageToken != null)
            {
                eventHub.Unsubscribe<DortabexBluetoothMessage>(bluetoothMessageToken);
                // Clearing the token lets a later SubscribeToMessages subscribe again.
                bluetoothMessageToken = null;
            }
        }

        private async Task AssociateNewB1AccessoryWithVehicle(Vehicle existingVehicle)
        {
            var alertTitle = StringResources.CompleteB1InstallationTitle;
            var alertMessage = StringResources.CompleteB1InstallationMsg;

            // If the user cancels, nothing changes and the page stays open. If they confirm, the
            // update is tried and the page goes back.
            if (await dialogService.ConfirmAsync(alertMessage, alertTitle, StringResources.OkString, StringResources.CancelString))
            {
                // the gauge may be on a different model year / VIN, so get the display
                // type based on what was just scanned.
                existingVehicle.DisplayType = b1DisplayTypeService.GetBLEEnabledB1DisplayTypeFromVIN(existingVehicle.Vin);
                // DisplayType was set just above from the scanned VIN, so it is saved as part of
                // this update.
                try
                {
                    dialogService.ShowLoading();
                    await UpdateVehicle(existingVehicle);
                }
                catch (Exception e)
                {
                    // Network failures get a generic retry message; any other failure shows the
                    // exception's own message.
                    if (e.IsNetworkException())
                    {
                        await dialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToUpdateVehicle);
                    }
                    else
                    {
                        await dialogService.AlertAsync(e.Message, StringResources.UnableToUpdateVehicle);
                    }
                }
                finally
                {
                    dialogService.HideLoading();
                }
                // Runs after the finally block, so the page goes back whether or not the update
                // succeeded.
                await GoBack();
                return;
            }
        }

        private async Task UpdateVehicle(Vehicle vehicle)
        {
            // If the upsert throws, the analytics event below is skipped; only successful updates
            // are tagged. A missing VIN is sent as the text "null".
            await garageService.UpsertVehicle(vehicle, true, false, true);
            var metaData = new Dictionary<string, string>
            {
                { "VIN", vehicle.Vin ?? "null" }
            };
            App.Localytics.TagEvent(AnalyticsEventTags.NonUIEvents.VehicleB1AccessoryAdded, metaData);
        }

        private async Task SpoofB1GaugeValuesForVehicle(Vehicle scannedBLEVehicle)
        {
            // Nothing is changed unless the persisted SpoofB1GaugeValues flag is true; the VIN is
            // then always replaced by the spoofed one.
            var spoofB1GaugeValues = await configurationService.GetPersistedProperty<bool>("SpoofB1GaugeValues");
            if (spoofB1GaugeValues.Value)
            {
                var spoofedVin = await configurationService.GetPersistedProperty<string>("SpoofedVIN");
                scannedBLEVehicle.Vin = spoofedVin.Value;
                var isVehicleRanger150 = await configurationService.GetPersistedProperty<bool>("IsVehicleAddedViaBleRanger150");
                var isVehicleRZR200 = await configurationService.GetPersistedProperty<bool>("IsVehicleAddedViaBleRZR200");
                if (isVehicleRanger150.Value || isVehicleRZR200.Value)
                {
                    // The Ranger 150 setting wins when both flags are true. Example: both true
                    // gives the Ranger 150 model group and display type.
                    scannedBLEVehicle.ModelGroup = isVehicleRanger150.Value ? BluetoothHelper.Ranger150VehicleModelGroup : BluetoothHelper.RZR200VehicleModelGroup;
                    scannedBLEVehicle.DisplayType = isVehicleRanger150.Value ? B1DisplayTypeService.DisplayTypeRanger150B1 : B1DisplayTypeService.DisplayTypeRZR200B1;
                    var isVehicleHelmetAware = await configurationService.GetPersistedProperty<bool>("IsVehicleHelmetAware");
                    scannedBLEVehicle.VehicleIntegrationProperties.IsHelmetAware = isVehicleHelmetAware.Value;
                }
                else
                {
                    // With neither small-vehicle flag set, the vehicle is spoofed as full-size. It
                    // takes the persisted model year and is marked not helmet-aware.
                    var spoofedModelYear = await configurationService.GetPersistedProperty<int>("SpoofedModelYear");
                    scannedBLEVehicle.ModelYear = spoofedModelYear.Value;
                    scannedBLEVehicle.DisplayType = B1DisplayTypeService.DisplayTypeFullsizeB1;
                    scannedBLEVehicle.VehicleIntegrationProperties.IsHelmetAware = false;
                }
            }
        }

        private async Task HandleBadVin()
        {
            await dialogService.AlertAsync(StringResources.AddVehicleVinInvalidText, StringResources.AddVehicleVinInvalidHeader, StringResources.OkButtonText);
        }

        private async Task HandleVinRequestError()
        {
            await dialogService.AlertAsync(StringResources.AddVehicleEnterVinPageModelVinLookupErrorMessage, StringResources.AddVehicleEnterVinPageModelVinLookupError, StringResources.OkButtonText);
        }
    }
}
