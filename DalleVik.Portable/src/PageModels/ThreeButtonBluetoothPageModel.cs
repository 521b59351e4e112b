/*
 * Page model that lists Bluetooth LE devices found by several IBluetoothLEService instances while
 * the add-vehicle wizard searches for vehicles, and turns a tapped device into an add-vehicle,
 * add-accessory or add-generator flow. OnLoading subscribes to Bluetooth on/off messages.
 * OnNavigatingTo caches the Bluetooth state, refreshes the garage snapshot and initializes each
 * service. Setting IsPageVisible to true starts the wizard search and the BLE scans, and setting
 * it to false stops them. Collection changes in any service's DiscoveredDevices call
 * RefreshYouthList, which re-raises the bound list properties. OnClosing unsubscribes and stops
 * every scan.
 */
using Acr.UserDialogs;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.BluetoothLEMiniZeus;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Ivi.Dortabex;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Models.Dto.V1;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class ThreeButtonBluetoothPageModel : PageModelBase
    {
        /// <summary>
        /// When this string is the OnNavigatingTo parameter, the list shows every discovered device
        /// that has an identifier, including devices already in the garage.
        /// </summary>
        public const string AddB1GaugeNavParam = "AddB1Gauge";

        /// <summary>
        /// Backing field for IsPageVisible; only the property setter starts or stops scanning.
        /// </summary>
        protected bool isPageVisible;
        protected bool isBluetoothEnabled;
        /// <summary>
        /// Token returned by the event hub. While it is non-null the page is subscribed, which lets
        /// both subscribe and unsubscribe run repeatedly without effect.
        /// </summary>
        protected object bluetoothMessageToken;
        /// <summary>
        /// Selects the DiscoveredEquipment filter; set from the AddB1Gauge navigation parameter.
        /// </summary>
        protected bool areAddingB1GaugeAccessory;
        /// <summary>
        /// Garage snapshot taken in OnNavigatingTo. It hides already-garaged BLE devices and
        /// matches scanned VINs, and it starts empty so both work before the first navigation.
        /// </summary>
        protected IEnumerable<IGarageable> equipmentInGarage = new List<IGarageable>();

        private readonly IConfigurationService configurationService;
        private readonly IAddNewVehicleWizard addNewVehicleWizard;
        private readonly IVehicleDisplayService vehicleDisplayService;
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly IGarageService garageService;
        private readonly IBluetoothService bluetoothService;
        private readonly IUserDialogs dialogService;
        private readonly IVinService vinService;
        private readonly IEventHub eventHub;
        private readonly INavigationService navigationService;
        private readonly IB1DisplayTypeService b1DisplayTypeService;
        private readonly IEnumerable<IBluetoothLEService> bluetoothLEServices;
        private readonly IAuthStateService authStateService;
        private CommandEx enterVinCommand;
        private CommandEx itemTappedCommand;
        private CommandEx navigateBackCommand;
        private bool showDebugInfo;

        private bool isEnablingBluetooth;
        private bool showBluetoothButton;
        /// <summary>
        /// Recomputed as 82 per row on every read of DiscoveredEquipment.
        /// </summary>
        private int listHeight = 0;

        public ThreeButtonBluetoothPageModel(IAddNewVehicleWizard vehicleDisplayServiceHelper,
            IVehicleDisplayService vehicleDisplayService,
            IThreadInvocationHelper uiThreadInvocation,
            IGarageService garageService,
            IBluetoothService bluetoothService,
            IUserDialogs dialogService,
            IEventHub eventHub,
            IConfigurationService configurationService,
            IVinService vinService,
            INavigationService navigationService,
            IB1DisplayTypeService b1DisplayTypeService,
            IEnumerable<IBluetoothLEService> bluetoothLEServices,
            IAuthStateService authStateService)
        {
            this.addNewVehicleWizard = vehicleDisplayServiceHelper;
            this.vehicleDisplayService = vehicleDisplayService;
            this.uiThreadInvocation = uiThreadInvocation;
            this.garageService = garageService;
            this.bluetoothService = bluetoothService;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.configurationService = configurationService;
            this.vinService = vinService;
            this.navigationService = navigationService;
            this.b1DisplayTypeService = b1DisplayTypeService;
            this.bluetoothLEServices = bluetoothLEServices;
            this.authStateService = authStateService;

            // The initial button state is read from the system asynchronously; later
            // DortabexBluetoothMessage events overwrite it with the reported on/off state.
            uiThreadInvocation.BeginInvoke(async () =>
            {
                var fromSystem = await this.bluetoothService.GetIsEnabled();
                ShowBluetoothButton = !fromSystem;
            });
        }
        /// <summary>
        /// Subscribing here pairs with the unsubscribe in OnClosing; the token check prevents a
        /// second subscription when the page loads again.
        /// </summary>
        public override Task OnLoading(object parameter = null)
        {
            SubscribeToMessages();

            return base.OnLoading(parameter);
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Cached for IsPageVisible, which starts BLE scans only while Bluetooth is on. The
            // Bluetooth message keeps it current.
            isBluetoothEnabled = await bluetoothService.GetIsEnabled();
            // Any other non-null parameter type makes this direct cast throw InvalidCastException.
            if (parameter != null && (string)parameter == AddB1GaugeNavParam)
            {
                areAddingB1GaugeAccessory = true;
            }
            // Refreshing before taking the snapshot lets the filter exclude equipment added since
            // the last visit.
            await garageService.RefreshGarageMembers();

            equipmentInGarage = garageService.GarageMembers;

            // Services are initialized on every navigation, but scanning starts only when
            // IsPageVisible becomes true.
            foreach (var bluetoothLEService in bluetoothLEServices)
            {
                bluetoothLEService.Initialize();
            }
            RefreshYouthList();
        }

        /// <summary>
        /// Unsubscribing first keeps a later Bluetooth-on message from restarting the scans being
        /// stopped here.
        /// </summary>
        public override Task OnClosing()
        {
            UnSubscribeFromMessages();
            foreach (var bluetoothLEService in bluetoothLEServices)
            {
                bluetoothLEService.StopScanningForDevices();
            }

            return base.OnClosing();
        }

        /// <summary>
        /// Rebuilt on every read by merging the DiscoveredDevices of every service, skipping null
        /// collections. As a side effect it sets ListHeight, so reading it through ShowList or
        /// DisplayAdditionalHelpText can also raise a ListHeight change.
        /// </summary>
        public IEnumerable<IBluetoothLEEnabled> DiscoveredEquipment
        {
            get
            {
                var ret = new List<IBluetoothLEEnabled>();

                var all = new List<IBluetoothLEEnabled>();
                foreach (var bluetoothLEService in bluetoothLEServices)
                {
                  if (bluetoothLEService.DiscoveredDevices != null)
                  {
                    all.AddRange(bluetoothLEService.DiscoveredDevices?.ToList());
                  }
                }

                // In accessory mode, devices with a null BleDeviceIdentifier are dropped.
                // Otherwise, a device is kept only if no garaged IBluetoothLEEnabled shares its
                // identifier; for example, a garage holding A with A and B discovered leaves only
                // B.
                if (areAddingB1GaugeAccessory)
                {
                    if (all != null)
                    {
                        ret = all.Where(v => v.BleDeviceIdentifier != null).ToList();
                    }
                }
                else
                {
                    if (all != null)
                    {
                        var garagedDevices = equipmentInGarage.OfType<IBluetoothLEEnabled>();
                        ret = all.Where(_ => garagedDevices.All(e => e.BleDeviceIdentifier != _.BleDeviceIdentifier)).ToList();
                    }
                }

                // For example, three remaining devices give a height of 246.
                ListHeight = ret.Count() * 82;

                return ret;
            }
        }

        public bool IsEnablingBluetooth
        {
            get => isEnablingBluetooth;
            private set
            {
                if (isEnablingBluetooth == value)
                    return;

                isEnablingBluetooth = value;

                RaisePropertyChanged(nameof(IsEnablingBluetooth));
            }
        }

        /// <summary>
        /// True when nothing is listed and Bluetooth is not reported off.
        /// </summary>
        public bool ShowSearchingMessage => !ShowList && !ShowBluetoothButton;

        /// <summary>
        /// True when Bluetooth is off. The setter also raises ShowSearchingMessage because that
        /// property depends on this one.
        /// </summary>
        public bool ShowBluetoothButton
        {
            get => showBluetoothButton;
            private set
            {
                if (showBluetoothButton == value)
                    return;

                showBluetoothButton = value;
                RaisePropertyChanged(nameof(ShowSearchingMessage));
                RaisePropertyChanged(nameof(ShowBluetoothButton));
            }
        }

        /// <summary>
        /// Each read rebuilds DiscoveredEquipment twice.
        /// </summary>
        public bool ShowList => DiscoveredEquipment != null && DiscoveredEquipment.Any();

        public int ListHeight
        {
            get => listHeight;
            set
            {
                if (listHeight == value)
                {
                    return;
                }
                listHeight = value;
                RaisePropertyChanged(nameof(ListHeight));
            }
        }

        /// <summary>
        /// True when the filtered list is empty.
        /// </summary>
        public bool DisplayAdditionalHelpText => !DiscoveredEquipment.Any();

        /// <summary>
        /// Acts only on an actual change, so AddVehicleEventHandler is attached once per transition
        /// to true and removed on the transition to false. BLE scans start only if Bluetooth was
        /// last known to be on.
        /// </summary>
        public bool IsPageVisible
        {
            get => isPageVisible;
            set
            {
                if (isPageVisible == value)
                {
                    return;
                }
                isPageVisible = value;
                RaisePropertyChanged(nameof(IsPageVisible));
                if (isPageVisible)
                {
                    // Start device discovery process
                    addNewVehicleWizard.IsManuallyScanningForVehicle = true;
                    addNewVehicleWizard.AddVehicleEvent += AddVehicleEventHandler;
                    // The setter cannot await, so the wizard's device search runs without being
                    // awaited.
                    vehicleDisplayService.SeekForDeviceAndConnect().Forget();

                    if (isBluetoothEnabled)
                    {
                        foreach (var bluetoothLEService in bluetoothLEServices)
                        {
                            StartBLEDeviceScan(bluetoothLEService);
                        }
                    }
                }
                else
                {
                    // Scans are stopped for every service whether or not they were started.
                    foreach (var bluetoothLEService in bluetoothLEServices)
                    {
                        StopBLEDeviceScan(bluetoothLEService);
                    }

                    addNewVehicleWizard.IsManuallyScanningForVehicle = false;
                    addNewVehicleWizard.AddVehicleEvent -= AddVehicleEventHandler;
                }
            }
        }

        /// <summary>
        /// Created once on first read. Taps dispatch by runtime type to the vehicle or generator
        /// flow, and any other item is ignored.
        /// </summary>
        public CommandEx ItemTappedCommand
        {
            get => itemTappedCommand
                ?? (itemTappedCommand = new CommandEx(
                    async (arg) =>
                    {
                        if (arg is Vehicle vehicle)
                        {
                            await AddScannedVehicle(vehicle);
                        }
                        else if (arg is Generator generator)
                        {
                            await AddScannedGenerator(generator);
                        }
                    },
                    null,
                    nameof(ItemTappedCommand)));
        }
        /// <summary>
        /// Opens the details page with no arguments.
        /// </summary>
        public CommandEx EnterVinCommand
        {
            get => enterVinCommand
                ?? (enterVinCommand = new CommandEx(
                    () =>
                    {
                        navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>();
                    },
                    nameof(EnterVinCommand)));
        }

        /// <summary>
        /// Runs OnClosing before going back so that scanning and the Bluetooth subscription stop
        /// first.
        /// </summary>
        public CommandEx BackCommand
        {
            get => navigateBackCommand
                ?? (navigateBackCommand = new CommandEx(
                    async () =>
                    {
                        await OnClosing();
                        await navigationService.GoBack();
                    },
                    null,
                    nameof(BackCommand)));
        }

        /// <summary>
        /// Navigation goes through uiThreadInvocation, so the wizard event can be raised from any
        /// thread.
        /// </summary>
        private void AddVehicleEventHandler(object sender, Vehicle vehicle)
        {
            uiThreadInvocation.BeginInvoke(() =>
            {
                navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(new AddVehiclePageModelArguments { Vehicle = vehicle });
            });
        }

        /// <summary>
        /// Any add, remove or clear in a scanned service's collection re-raises the dependent list
        /// properties.
        /// </summary>
        private void DiscoveredEquipment_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshYouthList();
        }

        private void SubscribeToMessages()
        {
            if (bluetoothMessageToken == null)
            {
                // Each message updates the cached Bluetooth state, starts or stops every service's
                // scan to match, and toggles the enable button.
                bluetoothMessageToken = eventHub.SubscribeOnUiThread<DortabexBluetoothMessage>(msg => {
                    // The enabling state is cleared here only on Android.
                    if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    {
                        IsEnablingBluetooth = false;
                    }

                    isBluetoothEnabled = msg.IsBluetoothOn;
                    foreach (var bluetoothLEService in bluetoothLEServices)
                    {
                        if (!isBluetoothEnabled)
                        {
                            StopBLEDeviceScan(bluetoothLEService);
                        }
                        else
                        {
                            StartBLEDeviceScan(bluetoothLEService);
                        }
                    }
                    ShowBluetoothButton = !msg.IsBluetoothOn;
                    // Raised even when ShowBluetoothButton did not change, because that setter
                    // raises only on a change.
                    RaisePropertyChanged(nameof(ShowSearchingMessage));
                });
            }
        }

        private void UnSubscribeFromMessages()
        {
            if (bluetoothMessageToken != null)
            {
                eventHub.Unsubscribe<DortabexBluetoothMessage>(bluetoothMessageToken);
                bluetoothMessageToken = null;
            }
        }

        /// <summary>
        /// The handler is attached after the scan starts, and a refresh follows so that bindings
        /// reread the list.
        /// </summary>
        private void StartBLEDeviceScan(IBluetoothLEService btleService)
        {
            btleService.StartScanningForDevices();
            btleService.DiscoveredDevices.CollectionChanged += DiscoveredEquipment_CollectionChanged;

            RefreshYouthList();
        }

        /// <summary>
        /// The handler is detached before Clear, so clearing does not trigger an extra refresh.
        /// Clear removes stale devices, and a single refresh follows.
        /// </summary>
        private void StopBLEDeviceScan(IBluetoothLEService btleService)
        {
            btleService.DiscoveredDevices.CollectionChanged -= DiscoveredEquipment_CollectionChanged;
            btleService.StopScanningForDevices();
            btleService.DiscoveredDevices.Clear();
            RefreshYouthList();
        }

        /// <summary>
        /// DiscoveredEquipment recomputes its list and ListHeight when bindings reread it after
        /// these notifications.
        /// </summary>
        private void RefreshYouthList()
        {
            RaisePropertyChanged(nameof(DiscoveredEquipment));
            RaisePropertyChanged(nameof(ShowList));
            RaisePropertyChanged(nameof(DisplayAdditionalHelpText));
        }

        /// <summary>
        /// Acts only when the persisted "SpoofB1GaugeValues" flag is true. It replaces the VIN with
        /// a persisted value and then sets the model group, display type and helmet flag from
        /// persisted settings. The same instance is mutated and returned.
        /// </summary>
        private async Task<Vehicle> SpoofB1GaugeValuesForVehicle(Vehicle scannedBLEVehicle)
        {
            IPersisted<bool> shouldSpoofGaugeValues = await configurationService.GetPersistedProperty<bool>("SpoofB1GaugeValues");

            if (shouldSpoofGaugeValues.Value)
            {
                IPersisted<string> spoofedVIN = await configurationService.GetPersistedProperty<string>("SpoofedVIN");
                scannedBLEVehicle.Vin = spoofedVIN.Value;

                IPersisted<bool> isVehicleRanger150 = await configurationService.GetPersistedProperty<bool>("IsVehicleAddedViaBleRanger150");
                IPersisted<bool> isVehicleRzr200 = await configurationService.GetPersistedProperty<bool>("IsVehicleAddedViaBleRZR200");

                // If both model flags are set, the first flag wins, because each ternary tests it
                // first.
                if (isVehicleRanger150.Value || isVehicleRzr200.Value)
                {
                    scannedBLEVehicle.ModelGroup = isVehicleRanger150.Value ? BluetoothHelper.Ranger150VehicleModelGroup : BluetoothHelper.RZR200VehicleModelGroup;
                    scannedBLEVehicle.DisplayType = isVehicleRanger150.Value ? B1DisplayTypeService.DisplayTypeRanger150B1 : B1DisplayTypeService.DisplayTypeRZR200B1;

                    IPersisted<bool> isVehicleHelmetAware = await configurationService.GetPersistedProperty<bool>("IsVehicleHelmetAware");
                    scannedBLEVehicle.VehicleIntegrationProperties.IsHelmetAware = isVehicleHelmetAware.Value;
                }
                else
                {
	                // With neither model flag set, the model year comes from settings, the model
	                // group is cleared, the full-size display type is used and the helmet flag is
	                // forced to false.
	                IPersisted<int> spoofedModelYear = await configurationService.GetPersistedProperty<int>("SpoofedModelYear");
	                scannedBLEVehicle.ModelYear = spoofedModelYear.Value;
	                scannedBLEVehicle.ModelGroup = null;
	                scannedBLEVehicle.DisplayType = B1DisplayTypeService.DisplayTypeFullsizeB1;
	                scannedBLEVehicle.VehicleIntegrationProperties.IsHelmetAware = false;
                }
            }

            return scannedBLEVehicle;
        }

        private async Task HandleBadVin()
        {
            await dialogService.AlertAsync(StringResources.AddVehicleVinInvalidText, StringResources.AddVehicleVinInvalidHeader, StringResources.OkButtonText);
        }

        private async Task HandleVinRequestError()
        {
            await dialogService.AlertAsync(StringResources.AddVehicleEnterVinPageModelVinLookupErrorMessage, StringResources.AddVehicleEnterVinPageModelVinLookupError, StringResources.OkButtonText);
        }

        /// <summary>
        /// Always returns the same instance, mutated in place only by a successful lookup. The
        /// caller therefore goes on to navigate even after a bad VIN, a null response or an
        /// exception, each of which leaves the vehicle unpopulated.
        /// </summary>
        private async Task<Vehicle> DoVinLookupAndPopulateVehicle(Vehicle vehicle)
        {
            // Null, empty or whitespace VINs and strings failing IsValidVin show an alert before
            // any loading indicator appears.
            if (string.IsNullOrWhiteSpace(vehicle.Vin) || (vehicle.Vin != null && !vehicle.Vin.IsValidVin()))
            {
                await HandleBadVin();
                return vehicle;
            }
            dialogService.ShowLoading(StringResources.AddVehicleEnterVinPageModelLoading);

            // The source is passed to GetVinInfo; the catch block shows the error alert only if
            // cancellation was not requested.
            var cts = new CancellationTokenSource();
            try
            {
                VinResponseDto vinResponse = await vinService.GetVinInfo(vehicle.Vin, cts);
                if (vinResponse == null)
                {
                    dialogService.HideLoading();
                }
                else
                {
                    vinService.PopulateVehicleFromVinResponseDto(vehicle, vinResponse);
                }

                return vehicle;
            }
            catch (Exception)
            {
                if (!cts.IsCancellationRequested)
                {
                    dialogService.HideLoading();
                    await HandleVinRequestError();
                }

                return vehicle;
            }
            finally
            {
                // Hides the indicator on every path after it has been shown.
                dialogService.HideLoading();
            }
        }

        /// <summary>
        /// Asks for confirmation, and cancelling does nothing. On OK, it derives the display type
        /// from the VIN and upserts the vehicle under a loading indicator. A network failure and
        /// any other error get different alerts.
        /// </summary>
        private async Task AssociateNewB1AccessoryWithVehicle(Vehicle existingVehicle)
        {
            string modalTitle = StringResources.BLEAccessoryInstallTitle;
            string modalMessage = StringResources.BLEAccessoryInstallMessage;
            var addAccessory = await dialogService.ConfirmAsync(modalMessage, modalTitle, StringResources.OkString, StringResources.CancelString);

            if (addAccessory)
            {
                existingVehicle.DisplayType = b1DisplayTypeService.GetBLEEnabledB1DisplayTypeFromVIN(existingVehicle.Vin);

                try
                {
                    dialogService.ShowLoading(null);
                    await UpdateVehicle(existingVehicle);
                }
                catch (Exception e)
                {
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

                // Runs after both success and a handled failure, once any alert is dismissed.
                await PopModal();
            }
        }

        /// <summary>
        /// The analytics event is tagged only if the upsert did not throw, with the literal "null"
        /// used for a missing VIN.
        /// </summary>
        private async Task UpdateVehicle(Vehicle vehicle)
        {
            await garageService.UpsertVehicle(vehicle, true, true);

            var tags = new Dictionary<string, string>
            {
                { "VIN", vehicle.Vin ?? "null" }
            };

            App.Localytics.TagEvent(AnalyticsEventTags.NonUIEvents.VehicleB1AccessoryAdded, tags);
        }

        /// <summary>
        /// Outside Prod, persisted overrides are applied first, so garage matching uses the
        /// possibly replaced VIN. A VIN already in the garage leads to the accessory flow;
        /// otherwise the VIN is looked up and the details page opens with the vehicle.
        /// </summary>
        private async Task AddScannedVehicle(Vehicle scannedBLEVehicle)
        {
            if (AppConfig.Environment != AppEnvironment.Prod)
            {
                var scannedBLEVehicleWithSpoofedValues = await SpoofB1GaugeValuesForVehicle(scannedBLEVehicle);
                scannedBLEVehicle = scannedBLEVehicleWithSpoofedValues;
            }

            Vehicle vehicle = equipmentInGarage?.OfType<Vehicle>().FirstOrDefault(v => v.Vin == scannedBLEVehicle.Vin);
            if (vehicle != null)
            {
                await AssociateNewB1AccessoryWithVehicle(vehicle);
            }
            else
            {
                Vehicle vehicleFromVin = await DoVinLookupAndPopulateVehicle(scannedBLEVehicle);

                // Overwrites any display type set by the overrides or the lookup with one derived
                // from the VIN.
                var shortDisplayType = b1DisplayTypeService.GetBLEEnabledB1DisplayTypeFromVIN(vehicleFromVin.Vin);
                vehicleFromVin.DisplayType = shortDisplayType;

                await navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(new AddVehiclePageModelArguments { Vehicle = vehicleFromVin });
            }
        }
        /// <summary>
        /// Sets RiderId from the signed-in profile, or null when no user or profile exists. It then
        /// closes the page, stopping scans and the subscription, before navigating in Add mode.
        /// </summary>
        private async Task AddScannedGenerator(Generator generator)
        {
            var userProfile = authStateService.CurrentAuthenticatedUser;
            generator.RiderId = userProfile?.Profile?.RiderId;

            await OnClosing();
            await navigationService.NavigateTo<AddOrEditGeneratorDetailsPageModel>(
                new AddGeneratorPageModelArguments
                {
                    Generator = generator,
                    PageMode = AddOrEditGeneratorDetailsPageModeValue.Add
                });
        }
    }
}
