/*
 * Page model for the first step of adding a vehicle, offering Bluetooth discovery, manual VIN
 * entry and NFC tag reading. Appearing starts a vehicle display scan (when the motorcycle feature
 * is on), hooks the wizard's AddVehicleEvent and, on Android, NFC tag reads, and disappearing
 * undoes these. OnNavigatingTo decides whether to show the enable-Bluetooth button, stores the
 * originating page type and subscribes to DortabexBluetoothMessage through the event hub, which
 * OnNavigatingFrom cancels. A found vehicle or a read VIN leads to
 * AddOrEditVehicleDetailsPageModel. Text and image properties are chosen from AppConfig.AppSku.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Splat;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Ivi.Dortabex;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Permissions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class AddVehicleStartPageModel : PageModelBase
    {
        private readonly IAddNewVehicleWizard addNewVehicleWizard;
        private readonly IVehicleDisplayService vehicleDisplayService;
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly IFeatureService featureService;
        private readonly IBluetoothService bluetoothService;
        private readonly IUserDialogs dialogService;
        private readonly IEventHub eventHub;
        private readonly IPermissionService permissionService;
        private readonly INavigationService navigationService;
        private readonly INFCService nfcService;

        /// <summary>
        /// Backing fields for the lazily created commands, so each getter returns the same instance
        /// after its first use.
        /// </summary>
        private CommandEx addWithBluetoothCommand;
        private CommandEx enterVinCommand;
        private CommandEx enableBluetoothCommand;
        private CommandEx scanNFCCommand;

        /// <summary>
        /// Token from SubscribeOnUiThread; null means no subscription is active, which
        /// SubscribeToMessages and UnsubscribeFromMessages use to avoid double subscription or a
        /// stray unsubscribe.
        /// </summary>
        private object bluetoothMessageToken;

        /// <summary>
        /// Value of the "FromPageModelType" navigation parameter, passed on by EnterVinCommand; it
        /// stays null if no navigation supplied it.
        /// </summary>
        private string addVehicleFromPage;

        public AddVehicleStartPageModel(
            IAddNewVehicleWizard addNewVehicleWizard,
            IVehicleDisplayService vehicleDisplayService,
            IThreadInvocationHelper uiThreadInvocation,
            IFeatureService featureService,
            IBluetoothService bluetoothService,
            IUserDialogs dialogService,
            IEventHub eventHub,
            IPermissionService permissionService,
            INavigationService navigationService,
            INFCService nfcService)
        {
            this.addNewVehicleWizard = addNewVehicleWizard;
            this.vehicleDisplayService = vehicleDisplayService;
            this.uiThreadInvocation = uiThreadInvocation;
            this.featureService = featureService;
            this.bluetoothService = bluetoothService;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.permissionService = permissionService;
            this.navigationService = navigationService;
            this.nfcService = nfcService;
        }

        /// <summary>
        /// True only when the feature flag is on and the device reports NFC both present and
        /// switched on.
        /// </summary>
        public bool IsNFCFeatureEnabled => featureService.IsNFCScanningEnabled() && nfcService.IsNFCAvailable && nfcService.IsNFCEnabled;

        public CommandEx ScanNFCCommand =>
            this.scanNFCCommand ?? (this.scanNFCCommand = new CommandEx(() =>
            {
                // Removing before adding leaves exactly one handler attached even after repeated
                // presses or an earlier StartNFCScan, so one tag read cannot trigger several
                // navigations.
                nfcService.OnVehicleTagRead -= NfcService_OnVehicleTagRead;
                nfcService.StartListeningForVehicleTag();
                nfcService.OnVehicleTagRead += NfcService_OnVehicleTagRead;
            }, nameof(ScanNFCCommand)));

        /// <summary>
        /// Unlike the other commands, this one is built anew on every get.
        /// </summary>
        public CommandEx BackCommand => new CommandEx(async () => await this.GoBack(), null, nameof(BackCommand));

        /// <summary>
        /// SKUs other than IND and SLG get an empty label.
        /// </summary>
        public string BTSearchingLabelText =>
            this.IsMotorcycle ? StringResources.AddVehicleStartPageBluetoothSearchingIND :
            this.IsSlingshot ? StringResources.AddVehicleStartPageBluetoothSearchingSLG :
            string.Empty;

        public CommandEx AddWithBluetoothCommand => this.addWithBluetoothCommand ??=
            new CommandEx(async () =>
            {
                // Both permission sets are requested one after the other, and navigation needs
                // both to be granted.
                var btStatus = await permissionService.RequestBluetoothPermissions();
                var btleStatus = await permissionService.RequestBluetoothLEPermissions();
                if (btStatus.IsGranted() && btleStatus.IsGranted())
                {
                    await navigationService.NavigateTo<ThreeButtonBluetoothPageModel>();
                }
                else
                {
                    // ConfirmAsync returns true only when the user picks the GoToSettings button;
                    // otherwise the user stays on this page with nothing else done.
                    bool go = await dialogService.ConfirmAsync(StringResources.BluetoothPermissionRationale, null, StringResources.GoToSettings, null);
                    if(go)
                    {
                        AppInfo.ShowSettingsUI();
                    }
                }
            });

        public CommandEx EnterVinCommand => this.enterVinCommand ??=
            new CommandEx(async () =>
            {
                // The stored origin is forwarded as is, including null when none was received.
                var navParams = new NavigationParameters()
                {
                    { "FromPageModelType", this.addVehicleFromPage },
                };
                await navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(navParams);
            });

        private bool showBluetoothButton;
        public bool ShowBluetoothButton
        {
            get => this.showBluetoothButton;

            private set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (this.showBluetoothButton == value)
                {
                    return;
                }

                this.showBluetoothButton = value;
                this.RaisePropertyChanged(nameof(ShowBluetoothButton));
            }
        }

        private bool isEnablingBluetooth;
        public bool IsEnablingBluetooth
        {
            get => this.isEnablingBluetooth;

            private set
            {
                if (this.isEnablingBluetooth == value)
                {
                    return;
                }

                this.isEnablingBluetooth = value;
                this.RaisePropertyChanged(nameof(IsEnablingBluetooth));
            }
        }

        /// <summary>
        /// True for both the ORV and SNO SKUs.
        /// </summary>
        public bool IsORV => AppConfig.AppSku == AppSku.ORV || AppConfig.AppSku == AppSku.SNO;

        public bool IsMotorcycleOrSlingshot => this.IsMotorcycle || this.IsSlingshot;

        public bool IsMotorcycle => AppConfig.AppSku == AppSku.IND;

        public bool IsSlingshot => AppConfig.AppSku == AppSku.SLG;

        public CommandEx EnableBluetoothCommand =>
            this.enableBluetoothCommand ?? (this.enableBluetoothCommand = new CommandEx(
                async () =>
                {
                    // Show waiting message on Android that takes it time to turn Bluetooth on
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On success, the flag stays set until HandleDortabexBluetoothMessage
                        // clears it on Android.
                        this.IsEnablingBluetooth = true;
                    }

                    // EnableBluetooth returns only whether the request succeeded; the adapter's
                    // resulting state arrives later through DortabexBluetoothMessage.
                    bool isSuccess = this.bluetoothService.EnableBluetooth();

                    if (!isSuccess)
                    {
                        // Clears the Android waiting flag, since no Bluetooth message will come to
                        // clear it after a failed request.
                        this.IsEnablingBluetooth = false;
                        await dialogService.AlertAsync(StringResources.AddVehicleErrorEnablingBluetoothMessage, StringResources.AddVehicleErrorEnablingBluetoothTitle, StringResources.OkButtonText);
                    }
                }));

        /// <summary>
        /// The Slingshot branch uses the ORV title, the same text as the default branch.
        /// </summary>
        public string PageTitle =>
            this.IsMotorcycle ? StringResources.AddVehicleStartPageTitleIND.SkuCasing() :
            this.IsSlingshot ? StringResources.AddVehicleStartPageTitleORV.SkuCasing() :
            StringResources.AddVehicleStartPageTitleORV.SkuCasing();

        public string AddVehicle2019Text =>
            this.IsMotorcycle ? StringResources.INDAddVehicle2019Text :
            this.IsSlingshot ? StringResources.SLGAddVehicle2019Text :
            string.Empty;

        public string AddVehicleStartPageManualInstructions =>
            this.IsMotorcycle ? StringResources.AddVehicleStartPageManualInstructionsIND :
            this.IsSlingshot ? StringResources.AddVehicleStartPageManualInstructionsSLG :
            string.Empty;

        /// <summary>
        /// Any SKU other than IND or SLG falls back to the manual vehicles image, as does
        /// VinLocationImageString.
        /// </summary>
        public string AddVehicleImageString =>
            this.IsMotorcycle ? "AddBike2020.png" :
            this.IsSlingshot ? "AddSlingshot2020.png" :
            "addManualVehicles.png";

        public string VinLocationImageString =>
            this.IsMotorcycle ? "BikeVIN.png" :
            this.IsSlingshot ? "SLG_VIN.png" :
            "addManualVehicles.png";

        /// <summary>
        /// Scans are started before the base handler runs, and OnDisappearing stops them in the
        /// same order.
        /// </summary>
        public override Task OnAppearing()
        {
            StartBluetoothScan();
            StartNFCScan();

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            StopBluetoothScan();
            StopNFCScan();

            return base.OnDisappearing();
        }

        /// <summary>
        /// This also runs from OnNavigatedTo, so it can execute more than once for one visit; the
        /// steps below are written to tolerate that.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            if (this.featureService.IsMotorcycleEnabled())
            {
                try
                {
                    // The button is shown only while the adapter is off, for example GetIsEnabled
                    // returning false makes ShowBluetoothButton true; a failure hides it.
                    bool isEnabled = await bluetoothService.GetIsEnabled();
                    ShowBluetoothButton = !isEnabled;
                }
                catch (Exception e)
                {
                    ShowBluetoothButton = false;
                    this.Log().Error(e, $"BluetoothService.{nameof(bluetoothService.GetIsEnabled)}: Failed to show bluetooth");
                }
            }

            // When the argument is not INavigationParameters or lacks a string under the key, the
            // origin from an earlier call is kept.
            if (parameter is INavigationParameters navParameters && navParameters.TryGetValue<string>("FromPageModelType", out var fromPageModelType))
            {
                this.addVehicleFromPage = fromPageModelType;
            }

            this.SubscribeToMessages();

            await base.OnNavigatingTo(parameter);
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Passes the event args as the parameter object, so the Bluetooth check and
            // subscription are repeated here.
            return this.OnNavigatingTo(navEventArgs);
        }

        protected override Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            // Only the message subscription is dropped here; scans are stopped in OnDisappearing.
            this.UnsubscribeFromMessages();

            return Task.CompletedTask;
        }

        private void StartNFCScan()
        {
            try
            {
                // Listening starts automatically only on Android; elsewhere it starts through
                // ScanNFCCommand.
                if (Device.RuntimePlatform == Device.Android && nfcService.IsNFCAvailable && nfcService.IsNFCEnabled)
                {
                    nfcService.StartListeningForVehicleTag();
                    nfcService.OnVehicleTagRead += NfcService_OnVehicleTagRead;
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "StartNFCScan Failed to start");
            }
        }

        private void StopNFCScan()
        {
            try
            {
                // No platform check here, so listening started by ScanNFCCommand on iOS is also
                // stopped when the page disappears.
                if (nfcService.IsNFCAvailable && nfcService.IsNFCEnabled)
                {
                    nfcService.OnVehicleTagRead -= NfcService_OnVehicleTagRead;
                    nfcService.StopListening();
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "StopNFCScan Failed to stop");
            }
        }

        /// <summary>
        /// Fire-and-forget: the exception is caught inside because an async void method has no Task
        /// for a caller to observe failures on.
        /// </summary>
        private async void StartVehicleDisplayScanAndForget()
        {
            try
            {
                await this.vehicleDisplayService.SeekForDeviceAndConnect();
            }
            catch (Exception e)
            {
                this.Log().Error(e, $"{nameof(IVehicleDisplayService)}.{nameof(this.vehicleDisplayService.SeekForDeviceAndConnect)}() Errored.");
            }
        }

        private void StartBluetoothScan()
        {
            try
            {
                if (this.featureService.IsMotorcycleEnabled())
                {
                    // Tells the wizard a manual scan is under way; StopBluetoothScan resets it
                    // under the same feature check.
                    this.addNewVehicleWizard.IsManuallyScanningForVehicle = true;
                    this.StartVehicleDisplayScanAndForget();
                }

                // The wizard event is hooked whether or not the motorcycle feature is on, so the
                // else branch in AddVehicleEventHandler can run.
                this.addNewVehicleWizard.AddVehicleEvent += AddVehicleEventHandler;
            }
            catch (Exception e)
            {
                this.Log().Error(e, "StartBluetoothScan Failed to start");
            }
        }

        private void StopBluetoothScan()
        {
            try
            {
                // Unhooked first so a vehicle found after the page disappears does not trigger
                // navigation.
                this.addNewVehicleWizard.AddVehicleEvent -= AddVehicleEventHandler;
                if (this.featureService.IsMotorcycleEnabled())
                {
                    this.addNewVehicleWizard.IsManuallyScanningForVehicle = false;
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "StopBluetoothScan Failed to stop");
            }
        }

        private async void NfcService_OnVehicleTagRead(object sender, VehicleTagInfo e)
        {
            try
            {
                // On iOS each read ends the session: the handler is removed and listening stops,
                // so ScanNFCCommand must be used again for another tag; Android keeps listening
                // until StopNFCScan.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    nfcService.OnVehicleTagRead -= NfcService_OnVehicleTagRead;
                    nfcService.StopListening();
                }

                // Only the VIN from the tag is passed; no Vehicle object is set, unlike the
                // Bluetooth path.
                var navParams = new AddVehiclePageModelArguments()
                {
                    Vin = e.Vin
                };
                await navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(navParams);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"{nameof(NfcService_OnVehicleTagRead)} Errored");
            }
        }

        private async void AddVehicleEventHandler(object sender, Vehicle vehicle)
        {
            try
            {
                // The wizard event may arrive on any thread, so navigation and the modal pop are
                // run through the main-thread helper.
                await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                {
                    // The feature flag is read again at event time rather than at subscription
                    // time.
                    if (this.featureService.IsMotorcycleEnabled())
                    {
                        // Is a motorcycle in feature mode so proceed with add vehicle
                        // NavigationTo should handle hiding the bluetooth scan page on navigation.
                        await navigationService.NavigateTo<AddOrEditVehicleDetailsPageModel>(new AddVehiclePageModelArguments { Vehicle = vehicle });
                    }
                    else
                    {
                        // There was an unknown vehicle from a manual BT scan, go back to the AddVehicleStart page
                        await this.PopModal(false);
                    }
                });
            }
            catch (Exception e)
            {
                this.Log().Error(e, "AddVehicleEventHandler Errored");
            }
        }

        private async Task HandleDortabexBluetoothMessage(DortabexBluetoothMessage msg)
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Ends the waiting state that EnableBluetoothCommand set on Android.
                    this.IsEnablingBluetooth = false;
                }

                // Mirrors the check in OnNavigatingTo: the button is visible while IsBluetoothOn
                // is false.
                this.ShowBluetoothButton = !msg.IsBluetoothOn;

                // On Android, IsConnectedToIVI represents a pairing between the phone and IVI rather than the hardware Bluetooth connection state.
                // A device being paired implies that it was bonded after the VE has been disconnected.
                //
                // Because of this, if we receive a true IsConnectedToIVI value consider it to be a bonded condition,
                // and fire a forced connection request to the vehicle display. This will advance the user to the next screen
                // and let them know that the device is connected.
                if (msg.IsConnectedToIVI)
                {
                    await this.vehicleDisplayService.PromptToAddVehicleToGarage();
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "HandleDortabexBluetoothMessage Errored");
            }
        }

        private void SubscribeToMessages()
        {
            // The null token check makes repeated calls harmless; the second OnNavigatingTo pass
            // finds the token set and skips subscribing.
            if (this.featureService.IsMotorcycleEnabled() && this.bluetoothMessageToken == null)
            {
                // The handler awaits HandleDortabexBluetoothMessage, which catches and logs its
                // own errors.
                this.bluetoothMessageToken = this.eventHub.SubscribeOnUiThread<DortabexBluetoothMessage>(async msg =>
                {
                    await this.HandleDortabexBluetoothMessage(msg);
                });
            }
        }

        private void UnsubscribeFromMessages()
        {
            // Clearing the token after unsubscribing lets the next OnNavigatingTo subscribe again.
            if (this.featureService.IsMotorcycleEnabled() && this.bluetoothMessageToken != null)
            {
                this.eventHub.Unsubscribe<DortabexBluetoothMessage>(this.bluetoothMessageToken);
                this.bluetoothMessageToken = null;
            }
        }
    }
}
