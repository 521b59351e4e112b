/*
 * Drives a popup that shows a pending ignition security message and lets the user either go on to
 * the passcode flow or dismiss it. OnNavigatingTo requires the vehicle and a pending flag from
 * navigation and stores them. The pending flag selects which message and button text the view
 * shows. ShowIgnitionSecurity closes this popup, then opens the passcode popup when the vehicle's
 * security summary says a passcode is set, or a no-passcode popup otherwise. Ok closes the popup
 * and hands back a flag that asks the caller to update ignition security.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using Splat;
using NavConstants = DalleVik.Portable.Models.NavParamKeys;

namespace DalleVik.Portable.PageModels
{
    public class IgnitionSecurityPendingStatusPopupPageModel : RGPopupPageModelBase
    {
        #region Fields

        private readonly IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService;
        private readonly IConnectedVehicleActiveAlertService connectedVehicleActiveAlertService;

        private Vehicle selectedVehicle;
        private bool isIgnitionSecurityPendingOn;
        private bool isIgnitionSecurityOn;
        private CommandEx showIgnitionSecurityCommand;
        private CommandEx okCommand;

        #endregion Fields

        public bool IsIgnitionSecurityPendingOn
        {
            get => isIgnitionSecurityPendingOn;
            set
            {
                if (isIgnitionSecurityPendingOn == value)
                {
                    return;
                }

                // The setter also raises notifications for the two derived text properties,
                // because their getters read this field directly and would otherwise go stale in
                // the view.
                isIgnitionSecurityPendingOn = value;
                RaisePropertyChanged(nameof(IgnitionSecurityPendingMessage));
                RaisePropertyChanged(nameof(IgnitionSecurityPendingButtonText));
                RaisePropertyChanged(nameof(IsIgnitionSecurityPendingOn));
            }
        }

        public bool IsIgnitionSecurityOn
        {
            get => isIgnitionSecurityOn;
            set
            {
                if (isIgnitionSecurityOn == value)
                {
                    return;
                }

                isIgnitionSecurityOn = value;
                RaisePropertyChanged(nameof(IsIgnitionSecurityOn));
            }
        }

        #region Commands

        // ShowIgnitionSecurityCommand
        public CommandEx ShowIgnitionSecurityCommand
        {
            get => showIgnitionSecurityCommand;
            protected set
            {
                if (Equals(showIgnitionSecurityCommand, value))
                    return;

                showIgnitionSecurityCommand = value;

                RaisePropertyChanged(nameof(ShowIgnitionSecurityCommand));
            }
        }
        /// <summary>
        /// Declared async void so it can be wrapped by the command directly; nothing awaits it, so
        /// exceptions are caught and logged here instead of reaching a caller.
        /// </summary>
        public async void ShowIgnitionSecurity()
        {
            try
            {
                // The popup is popped before the vehicle check, so it closes even when there is no
                // connected vehicle data and nothing further opens.
                await NavigationService.PopPopupAsync();

                if (this.selectedVehicle?.ConnectedVehicleData == null)
                {
                    return;
                }

                VehicleIgnitionSecurityStatus ignitionSecurityStatus = this.selectedVehicle.ConnectedVehicleData.IgnitionSecurityStatus;


              // Recomputed from the vehicle's current status rather than taken from the navigation
              // flag: it is true only for PendingOn, and this value is what the passcode popup
              // receives.
              IsIgnitionSecurityOn = ignitionSecurityStatus.Status == IgnitionSecurityStatus.PendingOn;

                // The == true comparison treats a null summary or a null flag as no passcode,
                // which sends the user to the no-passcode popup.
                if (ignitionSecurityStatus?.Summary?.IsPasscodeSet == true)
                {
                    // Only the vehicle Guid is passed; the passcode popup resolves the vehicle
                    // itself through the garage service.
                    await NavigationService.NavigateToPopup<PasscodePopupPageModel>(
                      new NavigationParameters()
                      {
                        { NavConstants.SelectedVehicleId, selectedVehicle.Guid },
                        { NavConstants.IgnitionSecurityIsPendingOn, IsIgnitionSecurityOn },
                      });
                }
                else
                {
                    await NavigationService.NavigateToPopup<NoPasscodeSetPopupPageModel>(selectedVehicle);
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to show ignition security passcode popup.");
            }
        }
        // OkCommand
        public CommandEx OkCommand
        {
            get => okCommand;
            protected set
            {
                if (Equals(okCommand, value))
                    return;

                okCommand = value;

                RaisePropertyChanged(nameof(OkCommand));
            }
        }
        public async void Ok()
        {
            // The UpdateIgnitionSecurity flag, set to true, goes back to whatever opened this
            // popup.
            await NavigationService.PopPopupAsync(new NavigationParameters()
            {
                { NavConstants.UpdateIgnitionSecurity, true },
            });
        }

        #endregion Commands

        public string IgnitionSecurityPendingMessage
        {
            get
            {
                // Picks one of two resource strings from the pending flag. The button text below
                // maps the other way round: when not pending on, it shows the 'on' text.
                return !isIgnitionSecurityPendingOn ? StringResources.IgnitionSecurityPendingOffMessage : StringResources.IgnitionSecurityPendingOnMessage;
            }
        }

        public string IgnitionSecurityPendingButtonText
        {
            get
            {
                return !isIgnitionSecurityPendingOn ? StringResources.IgnitionSecurityOnText : StringResources.IgnitionSecurityOffText;
            }
        }

        #region Constructors

        public IgnitionSecurityPendingStatusPopupPageModel(INavigationService navigationService, IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService, IConnectedVehicleActiveAlertService connectedVehicleActiveAlertService)
            : base(navigationService)
        {
            this.connectedVehicleIgnitionSecurityService = connectedVehicleIgnitionSecurityService ?? throw new ArgumentNullException(nameof(connectedVehicleIgnitionSecurityService));
            this.connectedVehicleActiveAlertService = connectedVehicleActiveAlertService ?? throw new ArgumentNullException(nameof(connectedVehicleActiveAlertService));

            // Both commands are built once in the constructor, and each wraps the matching public
            // method.
            ShowIgnitionSecurityCommand = new CommandEx(ShowIgnitionSecurity);
            OkCommand = new CommandEx(Ok);
        }

        #endregion Constructors

        #region Methods

        public override async Task OnNavigatingTo(object parameter)
        {
            // Each of the three checks throws MissingNavParamException, so this popup cannot open
            // without navigation parameters, a vehicle and the pending flag.
            if (!(parameter is INavigationParameters parameters))
            {
                throw new MissingNavParamException($"{GetType().Name}: Expected {nameof(INavigationParameters)} navigation parameters");
            }

            if (!parameters.TryGetValue(NavConstants.SelectedVehicle, out Vehicle vehicle))
            {
                throw new MissingNavParamException($"{GetType().Name}: Expected vehicle navigation parameter");
            }

            if (!parameters.TryGetValue(NavConstants.IgnitionSecurityIsPendingOn, out bool isPendingOn))
            {
                throw new MissingNavParamException($"{GetType().Name}: Expected {NavConstants.IgnitionSecurityIsPendingOn} navigation parameter");
            }

            // Set through the property so the message and button text refresh before the view
            // appears.
            this.IsIgnitionSecurityPendingOn = isPendingOn;

            this.selectedVehicle = vehicle;

            // The base handler runs only after the vehicle and the flag are stored.
            await base.OnNavigatingTo(parameter);
        }

        #endregion Methods
    }
}
