/*
 * Backs an alert popup whose primary button closes it with an IsHelpAlertActivated result and
 * whose secondary button closes it with no parameters. The IsSendingHelpAlert flag is read from
 * the navigation parameters in OnNavigatingTo, and it decides the value the primary button sends
 * back.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class ShowAlertPopUpPageModel : RGPopupPageModelBase, IEnableLogger
    {
        private bool _IsSendingHelpAlert;

        public bool IsSendingHelpAlert
        {
            get => _IsSendingHelpAlert;
            set
            {
                if (_IsSendingHelpAlert == value)
                    return;

                _IsSendingHelpAlert = value;
                RaisePropertyChanged();
            }
        }

        private ICommand primaryButtonCommand;
        /// <summary>
        /// The command is created on the first read and reused after that, so every binding sees
        /// the same instance.
        /// </summary>
        public ICommand PrimaryButtonCommand => primaryButtonCommand ??= new CommandEx(PrimaryButtonTappedAsync);

        private ICommand secondaryButtonCommand;
        public ICommand SecondaryButtonCommand => secondaryButtonCommand ??= new CommandEx(NavigateBackAsync);

        public ShowAlertPopUpPageModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is INavigationParameters param)
            {
                // If the key is missing, or the argument is not INavigationParameters, the flag
                // keeps its current value, which is false on a new instance.
                if (param.TryGetValue("IsSendingHelpAlert", out bool IsSendingHelpAlert))
                {
                    this.IsSendingHelpAlert = IsSendingHelpAlert;
                }
            }
            return base.OnNavigatingTo(parameter);
        }

        public async Task PrimaryButtonTappedAsync()
        {
            // Both branches send IsHelpAlertActivated equal to IsSendingHelpAlert, so a flag of
            // true sends true back and false sends false.
            if (IsSendingHelpAlert)
            {
                var navigationParameters = new NavigationParameters { { "IsHelpAlertActivated", true } };
                await NavigationService.PopPopupAsync(navigationParameters);
            }
            else
            {
                var navigationParameters = new NavigationParameters { { "IsHelpAlertActivated", false } };
                await NavigationService.PopPopupAsync(navigationParameters);
            }
        }

        /// <summary>
        /// Passes null instead of parameters, so the page underneath receives no
        /// IsHelpAlertActivated value.
        /// </summary>
        protected override async Task NavigateBackAsync(object arg) => await NavigationService.PopPopupAsync(null);
    }
}
