/*
 * Runs the passcode popup used to change a vehicle's ignition security. OnNavigatingTo looks up
 * the vehicle by the Guid it receives, fetches its connected status if that is not yet known, and
 * records the pending flag and a locked indicator for the view. Once the PIN is complete, either
 * ignition command picks a target state from the vehicle's current security status and verifies
 * the passcode with the ignition security service. On success it closes the popup, handing back an
 * update flag, and then sends the remote lock command. Other commands open the info popup or start
 * PIN recovery behind reauthentication.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.Reauth;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using Splat;
using NavConstants = DalleVik.Portable.Models.NavParamKeys;

namespace DalleVik.Portable.PageModels
{
    public class PasscodePopupPageModel : RGPopupPageModelBase
    {
        #region Fields

        private readonly IUserDialogs userDialogs;
        private readonly IRolesService rolesService;
        private readonly IGarageService garageService;
        private readonly INavigationService navigationService;
        private readonly IConnectedVehicleIgnitionSecurityService ignitionsSecurityService;
        private readonly IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService;
        private bool isBusy;
        private CommandEx recoverCommand;
        private CommandEx ignitionSecOnCommand;
        private CommandEx ignitionSecOffCommand;
        private CommandEx infoTappedCommand;
        private bool isIgnitionSecurityPendingOn;
        private bool showDebugInfo;

        private string passcode;
        /// <summary>
        /// Starts at true, not null or false, so before any attempt the view sees a verified state;
        /// VerifyPasscodeAsync overwrites it on each request.
        /// </summary>
        private bool? passcodeVerified = true;
        private bool isPinCompleted;
        private bool canRequestIgnitionCommand;
        private bool isIgnitionLocked;
        private Vehicle selectedVehicle;

        #endregion Fields

        #region Properties

        public ICommand CancelCommand => HardwareBackCommand;
        /// <summary>
        /// Commands are created on first access and cached in their backing fields.
        /// </summary>
        public ICommand RecoverCommand => recoverCommand ?? (recoverCommand = new CommandEx(OnRecoverAsync));
        /// <summary>
        /// Both ignition commands run the same method, which chooses the target state from the
        /// vehicle status, not from which button was pressed.
        /// </summary>
        public ICommand IgnitionSecOnCommand => ignitionSecOnCommand ?? (ignitionSecOnCommand = new CommandEx(() => LaunchRequestIgnitionCommandAsync()));
        public ICommand IgnitionSecOffCommand => ignitionSecOffCommand ?? (ignitionSecOffCommand = new CommandEx(() => LaunchRequestIgnitionCommandAsync()));
        public ICommand InfoTappedCommand => infoTappedCommand ?? (infoTappedCommand = new CommandEx(ShowIgnitionSecurityInfoPopupCommandAsync));

        /// <summary>
        /// Gets or sets the vehicle passcode
        /// </summary>
        public string Passcode
        {
            get => passcode;
            set
            {
                if (string.Equals(passcode, value, StringComparison.Ordinal))
                {
                    return;
                }

                passcode = value;
                RaisePropertyChanged(nameof(Passcode));
            }
        }

        /// <summary>
        /// Gets or sets the indicator if the passcode has been verified
        /// remote ignition service
        /// </summary>
        public bool? PasscodeVerified
        {
            get => passcodeVerified;
            set
            {
                // The nullable values are compared with Equals, so a change from null to false
                // counts as a change and raises notifications.
                if (Equals(PasscodeVerified, value))
                {
                    return;
                }

                passcodeVerified = value;
                // Both PasscodeVerified and IsPinCompleted refresh CanRequestIgnitionCommand,
                // although its value depends only on IsPinCompleted.
                UpdateCanRequestIgnitionCommand();
                RaisePropertyChanged(nameof(PasscodeVerified));
            }
        }

        public bool IsPinCompleted
        {
            get => isPinCompleted;
            set
            {
                if (isPinCompleted == value)
                {
                    return;
                }

                isPinCompleted = value;
                UpdateCanRequestIgnitionCommand();
                RaisePropertyChanged(nameof(IsPinCompleted));
            }
        }

        public bool CanRequestIgnitionCommand
        {
            get => canRequestIgnitionCommand;
            set
            {
                if (canRequestIgnitionCommand == value)
                {
                    return;
                }

                canRequestIgnitionCommand = value;
                RaisePropertyChanged(nameof(CanRequestIgnitionCommand));
            }
        }

        public bool IsIgnitionLocked
        {
            get => isIgnitionLocked;
            set
            {
                if (isIgnitionLocked == value)
                {
                    return;
                }

                isIgnitionLocked = value;
                RaisePropertyChanged(nameof(IsIgnitionLocked));
            }
        }

        public VehicleIgnitionSecurityStatus VehicleIgnitionSecurityStatus => SelectedVehicle?.ConnectedVehicleData?.IgnitionSecurityStatus;

        public Vehicle SelectedVehicle
        {
            get => selectedVehicle;
            set
            {
                if (Equals(selectedVehicle, value))
                {
                    return;
                }

                selectedVehicle = value;
                // VehicleIgnitionSecurityStatus is read through the vehicle, so it is notified
                // whenever the vehicle is replaced.
                RaisePropertyChanged(nameof(VehicleIgnitionSecurityStatus));
                RaisePropertyChanged(nameof(SelectedVehicle));
            }
        }

        #endregion Properties

        #region Constructors

        public PasscodePopupPageModel(
            IUserDialogs userDialogs,
            IRolesService rolesService,
            IGarageService garageService,
            IConnectedVehicleIgnitionSecurityService ignitionsSecurityService,
            IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService,
            INavigationService navigationService)
            : base(navigationService)
        {
            this.userDialogs = userDialogs ?? throw new ArgumentNullException(nameof(userDialogs));
            this.rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.ignitionsSecurityService = ignitionsSecurityService ?? throw new ArgumentNullException(nameof(ignitionsSecurityService));
            this.connectedVehicleDeviceManagementService = connectedVehicleDeviceManagementService ?? throw new ArgumentNullException(nameof(connectedVehicleDeviceManagementService));
        }

        #endregion Constructors

        #region Methods

        public override async Task OnNavigatingTo(object parameter)
        {
            if (!(parameter is INavigationParameters parameters))
            {
                throw new MissingNavParamException($"{GetType().Name}: Expected {nameof(INavigationParameters)} navigation parameters");
            }

            // The vehicle arrives as a Guid and is resolved through the garage service, so the
            // caller must pass a Guid under SelectedVehicleId.
            if (!parameters.TryGetValue(NavConstants.SelectedVehicleId, out Guid selectedVehicleId))
            {
                throw new MissingNavParamException($"{GetType().Name}: Expected {nameof(NavConstants.SelectedVehicleId)} navigation parameter");
            }

            SelectedVehicle = garageService.GetVehicleByGuid(selectedVehicleId);

            // A null IsConnectedEquipment means the connection status has not been fetched yet, so
            // the service is asked to fill it before the rest of the setup reads the vehicle.
            if (SelectedVehicle.IsConnectedEquipment == null)
            {
                await connectedVehicleDeviceManagementService.GetVehicleConnectedStatus(SelectedVehicle);
            }

            if (!parameters.TryGetValue(NavConstants.IgnitionSecurityIsPendingOn, out bool isPendingOn))
            {
                throw new MissingNavParamException($"{GetType().Name}: Expected {NavConstants.IgnitionSecurityIsPendingOn} navigation parameter");
            }

            // No property exposes this flag; it feeds the locked indicator below and is passed on
            // to the info popup.
            this.isIgnitionSecurityPendingOn = isPendingOn;

            if (SelectedVehicle is { } vehicle)
            {
                // Locked when the reported status is On or the caller said it is pending on. For
                // example, status Off with a pending flag of true gives true, and status Off with
                // false gives false.
                this.IsIgnitionLocked = (vehicle.ConnectedVehicleData?.IgnitionSecurityStatus?.Status == IgnitionSecurityStatus.On) || isIgnitionSecurityPendingOn;
            }

            await base.OnNavigatingTo(parameter);
        }

        public async Task ShowIgnitionSecurityInfoPopupCommandAsync()
        {
            // This popup closes first, then the info popup opens with the same vehicle Guid and
            // pending flag so it has the same context.
            await navigationService.PopPopupAsync();
            await navigationService.NavigateToPopup<IgnitionSecurityInfoPopupPageModel>(new NavigationParameters()
            {
                { NavConstants.SelectedVehicleId, SelectedVehicle.Guid },
                { NavConstants.IgnitionSecurityIsPendingOn, isIgnitionSecurityPendingOn },
            });
        }

        public async Task LaunchRequestIgnitionCommandAsync()
        {
            // Nothing is sent until the PIN entry reports completion.
            if (!IsPinCompleted)
            {
                return;
            }

            bool desiredIgnitionSecurityState;

            _ = this.showDebugInfo;

            desiredIgnitionSecurityState = true;

            // The first matching branch sets the requested state. PendingOn asks for false and
            // PendingOff for true. Unknown, On, or a last remote operation of locked or unlocked
            // asks for false. Off or featureDisabled asks for true. Any other case keeps the
            // default of true. For example, status On yields false.
            VehicleIgnitionSecurityStatus ignitionSecurityStatus = SelectedVehicle?.ConnectedVehicleData?.IgnitionSecurityStatus;

            if (ignitionSecurityStatus?.Status == IgnitionSecurityStatus.PendingOn)
            {
                desiredIgnitionSecurityState = false;
            }
            else if (ignitionSecurityStatus?.Status == IgnitionSecurityStatus.PendingOff)
            {
                desiredIgnitionSecurityState = true;
            }
            else if ((ignitionSecurityStatus?.Status == IgnitionSecurityStatus.Unknown)
                || (ignitionSecurityStatus?.Status == IgnitionSecurityStatus.On)
                || (ignitionSecurityStatus?.LastRemoteOperation?.Status.Equals("locked") == true)
                || (ignitionSecurityStatus?.LastRemoteOperation?.Status.Equals("unlocked") == true))
            {
                desiredIgnitionSecurityState = false;
            }
            else if ((ignitionSecurityStatus?.Status == IgnitionSecurityStatus.Off)
                || (ignitionSecurityStatus?.LastRemoteOperation?.Status.Equals("featureDisabled") == true))
            {
                desiredIgnitionSecurityState = true;
            }

            await RequestIgnitionSecurity(desiredIgnitionSecurityState);
        }

        private void UpdateCanRequestIgnitionCommand()
        {
            CanRequestIgnitionCommand = IsPinCompleted;
        }

        private async Task RequestIgnitionSecurity(bool isOn)
        {
            _ = this.showDebugInfo;

            // isBusy stops a second tap from starting another verification while one is running;
            // without a vehicle nothing happens at all.
            if (isBusy || this.SelectedVehicle == null)
            {
                return;
            }

            try
            {
                isBusy = true;

                // Verification sets PasscodeVerified, and only a true result goes on to send the
                // command.
                await VerifyPasscodeAsync();

                App.Localytics.TagEvent(AnalyticsEventTags.IgnitionSecurity.IgnitionSecurityPinTapped);

                if (this.PasscodeVerified == true)
                {
                    var summary = SelectedVehicle.ConnectedVehicleData?.IgnitionSecurityStatus?.Summary;

                    // The summary's loading flag is raised before the popup closes and hands back
                    // UpdateIgnitionSecurity.
                    if (summary != null)
                    {
                        summary.IsLoading = true;
                    }

                    await NavigationService.PopPopupAsync(new NavigationParameters
                    {
                        { NavConstants.UpdateIgnitionSecurity, true },
                    });

                    // The command is sent after the popup has already closed, so a failure here is
                    // only logged, and the catch block clears the loading flag.
                    await ignitionsSecurityService.SendRemoteIgnitionLockCommandAsync(SelectedVehicle.Vin, isOn);
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, $"Failed to send RemoteIgnition command.  {nameof(isOn)}='{isOn}'");

                // On any failure, including an exception from the verification call, the loading
                // flag is cleared again if a summary exists.
                var summary = SelectedVehicle.ConnectedVehicleData?.IgnitionSecurityStatus?.Summary;

                if (summary != null)
                {
                    summary.IsLoading = false;
                }
            }
            finally
            {
                // The dialog action event is tagged on every exit after the busy check, whether
                // the request succeeded or failed.
                App.Localytics.TagEvent(AnalyticsEventTags.IgnitionSecurity.IgnitionSecurityDialogAction);
                isBusy = false;
            }
        }

        private async Task VerifyPasscodeAsync()
        {
            // A missing VIN or an empty passcode marks verification as failed without calling the
            // service.
            if (string.IsNullOrEmpty(SelectedVehicle?.Vin) || string.IsNullOrEmpty(Passcode))
            {
                PasscodeVerified = false;
            }
            else
            {
                var verified = await ignitionsSecurityService.VerifyPasscodeAsync(SelectedVehicle.Vin, Passcode);
                PasscodeVerified = verified;

                // A rejected passcode clears the entry; an accepted one is left in place.
                if (PasscodeVerified == false)
                {
                    Passcode = string.Empty;
                }
            }
        }

        private async Task OnRecoverAsync()
        {
            // The popup is popped before the vehicle check, so it closes even when there is no
            // vehicle to recover for.
            await NavigationService.PopPopupAsync();

            if (SelectedVehicle != null)
            {
                try
                {
                    userDialogs.ShowLoading(StringResources.LoadingWithDots);

                    // The vehicle policy is fetched first; its owner grant supplies the rider id,
                    // which is null if the policy or the grant is missing.
                    var policy = await rolesService.GetVehiclePolicy(SelectedVehicle);

                    // Recovery goes through the reauth page. That page is told to open the
                    // recover-PIN page afterwards, with the policy, rider id and VIN as its
                    // parameters.
                    var result = await NavigationService.NavigateTo<ReauthPageModel>(new NavigationParameters()
                    {
                        { NavConstants.PageTitle, StringResources.GarageHomePageOwnerControlsListViewItem },
                        { NavConstants.NavigationType, typeof(IgnitionSecurityRecoverPinPageModel) },
                        { NavConstants.NavigationTypeParameters, new NavigationParameters()
                            {
                                { NavConstants.VehiclePolicy, policy },
                                { NavConstants.RiderId, policy?.OwnerGrant?.RiderId },
                                { NavConstants.VehicleVin, SelectedVehicle.Vin },
                            }
                        },
                        { NavConstants.ReauthContentType, ReauthContentTypes.CustomControl },
                        { NavConstants.ReauthContentTypeContext, ReauthCustomControlTypes.OwnerControls },
                    });

                    // A failed navigation is handed to the base error handler with only its
                    // exception.
                    if (!result.Success)
                    {
                        await HandleNavigationError(null, null, result.Exception);
                    }
                }
                finally
                {
                    // The loading indicator is hidden even if fetching the policy or navigating
                    // throws.
                    userDialogs.HideLoading();
                }
            }
        }

        #endregion Methods
    }
}
