/*
 * Backs a general-purpose popup whose title, text, icon, button labels, commands and optional link
 * are all supplied by the caller through navigation parameters. OnNavigatingTo copies those values
 * into bindable properties, giving defaults only to the button labels and icon scale, and always
 * creates the command that opens LinkLabelUrl in the system browser. Back handling defers to the
 * caller's CancelCommand when one was passed; otherwise the base pops the popup.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xamarin.Essentials;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// RideCommand+ Default PageModel
    /// </summary>
    public class RideCommandDefaultPopupPageModel : RGPopupPageModelBase
    {
        #region Binding Properties
        /// <summary>
        /// Command run by the confirm button; it comes from the ConfirmCommand parameter and is
        /// never created here.
        /// </summary>
        private System.Windows.Input.ICommand confirmCommand;
        public System.Windows.Input.ICommand ConfirmCommand
        {
            get => confirmCommand;
            set
            {
                if (Equals(confirmCommand, value))
                    return;

                confirmCommand = value;
                RaisePropertyChanged(nameof(ConfirmCommand));
            }
        }

        /// <summary>
        /// When non-null this also becomes the back-button action, see NavigateBackAsync.
        /// </summary>
        private System.Windows.Input.ICommand cancelCommand;
        public System.Windows.Input.ICommand CancelCommand
        {
            get => cancelCommand;
            set
            {
                if (Equals(cancelCommand, value))
                    return;

                cancelCommand = value;
                RaisePropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Replaced with a new command on every OnNavigatingTo.
        /// </summary>
        private System.Windows.Input.ICommand linkLabelCommand;
        public System.Windows.Input.ICommand LinkLabelCommand
        {
            get => linkLabelCommand;
            set
            {
                if (Equals(linkLabelCommand, value))
                    return;

                linkLabelCommand = value;
                RaisePropertyChanged(nameof(LinkLabelCommand));
            }
        }

        private string title;
        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        private string message;
        public string Message
        {
            get => message;
            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal))
                    return;

                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        private string confirmText;
        public string ConfirmText
        {
            get => confirmText;
            set
            {
                if (string.Equals(confirmText, value, StringComparison.Ordinal))
                    return;

                confirmText = value;
                RaisePropertyChanged(nameof(ConfirmText));
            }
        }

        private string cancelText;
        public string CancelText
        {
            get => cancelText;
            set
            {
                if (string.Equals(cancelText, value, StringComparison.Ordinal))
                    return;

                cancelText = value;
                RaisePropertyChanged(nameof(CancelText));
            }
        }

        private string iconSource;
        public string IconSource
        {
            get => iconSource;
            set
            {
                if (string.Equals(iconSource, value, StringComparison.Ordinal))
                    return;

                iconSource = value;
                RaisePropertyChanged(nameof(IconSource));
            }
        }

        private string linkLabelText;
        public string LinkLabelText
        {
            get => linkLabelText;
            set
            {
                if (string.Equals(linkLabelText, value, StringComparison.Ordinal))
                    return;

                linkLabelText = value;
                RaisePropertyChanged(nameof(LinkLabelText));
            }
        }

        private string linkLabelUrl;
        public string LinkLabelUrl
        {
            get => linkLabelUrl;
            set
            {
                if (string.Equals(linkLabelUrl, value, StringComparison.Ordinal))
                    return;

                linkLabelUrl = value;
                RaisePropertyChanged(nameof(LinkLabelUrl));
            }
        }

        /// <summary>
        /// Starts at 1 and changes only when the IconScale parameter is found, so a later
        /// navigation without it keeps the previous scale.
        /// </summary>
        private float iconScale = 1;
        public float IconScale
        {
            get => iconScale;
            set
            {
                if (iconScale == value)
                    return;

                iconScale = value;
                RaisePropertyChanged(nameof(IconScale));
            }
        }
        #endregion

        public RideCommandDefaultPopupPageModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public override Task OnNavigatingTo(object parameter)
        {

            // A parameter of any other type skips all the assignments below, leaving the
            // properties at their previous values.
            if (parameter is INavigationParameters navParams)
            {
                navParams.TryGetValue("PageTitle", out string title);
                navParams.TryGetValue("PageText", out string pageText);
                navParams.TryGetValue("IconSource", out string iconSource);
                navParams.TryGetValue("ConfirmCommand", out System.Windows.Input.ICommand confirmCommand);
                navParams.TryGetValue("CancelCommand", out System.Windows.Input.ICommand cancelCommand);
                navParams.TryGetValue("LinkLabelText", out string linkLabelText);
                navParams.TryGetValue("LinkLabelUrl", out string linkLabelUrl);
                // Read as a float; the property is set only when the lookup succeeds.
                if (navParams.TryGetValue("IconScale", out float iconScale))
                    IconScale = iconScale;

                // Only the two button labels get fallbacks: a missing ConfirmText shows the OK
                // resource and a missing CancelText shows the Cancel resource.
                if (!navParams.TryGetValue("ConfirmText", out string confirmText))
                    confirmText = StringResources.OkButtonText;

                if (!navParams.TryGetValue("CancelText", out string cancelText))
                    cancelText = StringResources.CancelButtonText;

                // The remaining values are assigned whether or not their keys were found, so every
                // navigation overwrites what an earlier one set.
                Title = title;
                Message = pageText;
                IconSource = iconSource;
                ConfirmCommand = confirmCommand;
                CancelCommand = cancelCommand;
                ConfirmText = confirmText;
                CancelText = cancelText;
                LinkLabelText = linkLabelText;
                LinkLabelUrl = linkLabelUrl;
            }

            //Prepare link label command by default on parameters navigation complete
            LinkLabelCommand = new CommandEx(OpenUrl, null, nameof(OnNavigatingTo));

            // Calls the inherited OnNavigatingTo once the properties are in place.
            return base.OnNavigatingTo(parameter);
        }

        /// <summary>
        /// With a CancelCommand, the back button runs it and this method does not pop the popup, so
        /// that command has to handle dismissal; without one the base pops it.
        /// </summary>
        protected override async Task NavigateBackAsync(object arg)
        {
            if (CancelCommand != null)
            {
                // Executed with a null parameter and not awaited, since ICommand.Execute returns
                // nothing.
                CancelCommand.Execute(null);
            }
            else
            {
                await base.NavigateBackAsync(arg);
            }
        }

        private async Task OpenUrl()
        {
            await Launcher.OpenAsync(LinkLabelUrl); // use Xamarin.Essentials for opening default system browser via launcher
        }

    }
}
