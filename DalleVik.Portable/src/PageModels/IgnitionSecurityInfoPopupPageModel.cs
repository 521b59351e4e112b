/*
 * Backs an information popup shown before passcode entry for ignition security. OnNavigatingTo
 * requires a vehicle id and a pending-on flag and restores the saved "don't show" preference from
 * the application properties. OK saves the checkbox state there, closes this popup and opens the
 * passcode popup, passing the same two values on.
 */
using System.Windows.Input;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class IgnitionSecurityInfoPopupPageModel : PageModelBase
    {
        readonly INavigationService navigationService;
        private Guid vehicleId;
        private bool isIgnitionSecurityPendingOn;

        private bool dontShow;
        public bool DontShow
        {
            get => dontShow;
            set
            {
                if (dontShow == value)
                    return;

                dontShow = value;
                // Notifies the checkbox command as well as the flag, so bindings tied to either
                // are refreshed.
                RaisePropertyChanged(() => CheckboxCheckedCommand);
                RaisePropertyChanged(() => DontShow);
            }
        }

        public ICommand OkCommand
            => new CommandEx(
                async () =>
                {
                    // The preference is stored and saved on every OK, whether it is true or false,
                    // so unchecking the box clears an earlier bypass.
                    App.Current.Properties[IgnitionSecurityConstants.BypassIgnitionSecurityInfo] = DontShow;
                    await App.Current.SavePropertiesAsync();

                    // This popup is popped before the passcode popup is pushed, so only one of
                    // them is open at a time.
                    await navigationService.PopPopupAsync();
                    await navigationService.NavigateToPopup<PasscodePopupPageModel>(new NavigationParameters
                    {
                        { "SelectedVehicleId", vehicleId },
                        { "IgnitionSecurityIsPendingOn", isIgnitionSecurityPendingOn },
                    });
                });

        public ICommand CheckboxCheckedCommand
            => new CommandEx(() =>
            {
                DontShow = !DontShow;
            });

        public IgnitionSecurityInfoPopupPageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // param and parameters refer to the same object; the lookups below use param.
            var param = parameter as INavigationParameters;
            if (!(parameter is INavigationParameters parameters))
            {
                throw new MissingNavParamException(GetType().Name + ": Expected INavigationParameters navigation parameters");
            }

            if(!param.TryGetValue<Guid>("SelectedVehicleId", out Guid vehicleId))
            {
                throw new MissingNavParamException(GetType().Name + ": Expected SelectedVehicleId navigation parameter");
            }
            this.vehicleId = vehicleId;

            if (!param.TryGetValue<bool>("IgnitionSecurityIsPendingOn", out bool isIgnitionSecurityPendingOn))
            {
                throw new MissingNavParamException(GetType().Name + ": Expected IgnitionSecurityIsPendingOn navigation parameter");
            }
            this.isIgnitionSecurityPendingOn = isIgnitionSecurityPendingOn;

            // The local DontShow shadows the property, hence this.DontShow below. Only a stored
            // bool overrides the default; a missing entry or a value of another type leaves the
            // checkbox false.
            App.Current.Properties.TryGetValue(IgnitionSecurityConstants.BypassIgnitionSecurityInfo, out var DontShow);
            if (DontShow != null && DontShow is bool)
            {
                this.DontShow = (bool)DontShow;
            }

            return base.OnNavigatingTo(parameter);
        }
    }
}
