/*
 * Holds the passcode the user types and offers two commands that leave the page. One command
 * passes the current Passcode to the navigation service's GoBack, and the other goes back with no
 * argument. Both commands are created on first read and then reused.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class EnterGroupPasscodePageModel : PageModelBase
    {
        private readonly INavigationService navigationService;

        private ICommand passcodeEnteredCommand;
        private ICommand backCommand;

        private string _passcode;

        public EnterGroupPasscodePageModel(INavigationService navigationService) =>
            this.navigationService = navigationService;

        public string Passcode
        {
            get => _passcode;
            set
            {
                // The ordinal comparison skips the change notification when the same text is set
                // again, so bindings are not refreshed when nothing changed.
                if (string.Equals(_passcode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _passcode = value;
                RaisePropertyChanged(nameof(Passcode));
            }
        }


        /// <summary>
        /// Passcode is read when the command runs, not when it is created, so the latest typed
        /// value is the one passed back.
        /// </summary>
        public ICommand PasscodeEnteredCommand => passcodeEnteredCommand ??= new CommandEx(async () => await navigationService.GoBack(Passcode));
        public ICommand BackCommand => backCommand ??= new CommandEx(async () => await navigationService.GoBack());
    }
}
