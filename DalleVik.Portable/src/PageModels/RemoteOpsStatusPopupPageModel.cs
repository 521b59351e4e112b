/*
 * Fills a remote-operation status popup with a title, message and button label chosen by a
 * notification type, and closes it when the button is pressed. The type arrives as the navigation
 * parameter, either as the enum itself or as text parsed into it. Setting NotificationType
 * triggers ParseNotificationType, which overwrites the displayed texts. The button command only
 * navigates back through the base, which pops the popup.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System.Windows.Input;
using System;

namespace DalleVik.Portable.PageModels
{
    public class RemoteOpsStatusPopupPageModel : RGPopupPageModelBase
    {
        /// <summary>
        /// Labels the switch assigns to ButtonText; each case picks one of these two.
        /// </summary>
        private string okButtonText = StringResources.OkButtonText;
        private string learnMoreButtonText = StringResources.WarrantyExtendedLearnMore;
        private NotificationTypeEnum notificationType;
        /// <summary>
        /// Initial texts, shown when no type is set or the type falls to the switch's default
        /// branch.
        /// </summary>
        private string title = "Not Supported";
        private string message = "The specified NotificationType not yet supported.";
        private string buttonText = StringResources.OkButtonText;
        private ICommand buttonCommand;

        public NotificationTypeEnum NotificationType
        {
            get => notificationType;
            set
            {
                // An equal value raises no change event and does not re-run ParseNotificationType.
                if (notificationType == value) return;

                notificationType = value;
                RaisePropertyChanged(nameof(NotificationType));
                // Called after the field is updated, since ParseNotificationType reads the field
                // rather than the incoming value.
                ParseNotificationType();
            }
        }

        public string Title
        {
            get => title;
            protected set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string Message
        {
            get => message;
            protected set
            {
                if (string.Equals(message, value, StringComparison.Ordinal))
                    return;

                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public string ButtonText
        {
            get => buttonText;
            protected set
            {
                if (string.Equals(buttonText, value, StringComparison.Ordinal))
                    return;

                buttonText = value;
                RaisePropertyChanged(nameof(ButtonText));
            }
        }

        public ICommand ButtonCommand => buttonCommand ?? (buttonCommand = new CommandEx(HandleButtonCommand, null, "ButtonCommand"));

        public RemoteOpsStatusPopupPageModel(INavigationService navigationService) : base(navigationService)
        {
        }

        public override Task OnNavigatingTo(object? parameter)
        {
            // A boxed enum is used directly; any other non-null value is converted with ToString
            // and parsed, so the string "RemoteWakeFailed" gives the same result as the enum
            // member. Null or unparsable parameters leave the current texts unchanged.
            if (parameter is NotificationTypeEnum)
            {
                NotificationTypeEnum notificationTypeEnum = (NotificationTypeEnum)parameter;
                NotificationType = notificationTypeEnum;
            }
            else if(parameter != null && Enum.TryParse(parameter.ToString(), out NotificationTypeEnum notificationTypeEnum))
            {
                NotificationType = notificationTypeEnum;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Parses the Notification Type updates messages within the page model where appropraite.
        /// </summary>
        protected void ParseNotificationType()
        {
            // Each handled case sets all three texts; the default branch changes nothing, so the
            // earlier texts stay.
            switch (notificationType)
            {
                case NotificationTypeEnum.RemoteWakeIsLimited:
                    Title = StringResources.RemoteOpsStatusTitleRemoteWakeIsLimited;
                    Message = StringResources.RemoteOpsStatusMessageRemoteWakeIsLimited;
                    ButtonText = okButtonText;
                    break;
                case NotificationTypeEnum.RemoteWakePreventedByTooManyRequests:
                    Title = "TODO";
                    Message = "This has not yet been defined!";
                    ButtonText = okButtonText;
                    break;
                case NotificationTypeEnum.RemoteWakePreventedByBattery:
                    Title = StringResources.RemoteOpsStatusTitleRemoteWakePreventedByBattery;
                    Message = StringResources.RemoteOpsStatusMessageRemoteWakePreventedByBattery;
                    ButtonText = okButtonText;
                    break;
                case NotificationTypeEnum.RemoteWakePreventedByConnection:
                    Title = StringResources.RemoteOpsStatusTitleRemoteWakePreventedByConnection;
                    Message = StringResources.RemoteOpsStatusMessageRemoteWakePreventedByConnection;
                    ButtonText = okButtonText;
                    break;
                case NotificationTypeEnum.RemoteWakeFailed:
                    // The title is two resources joined with a single space.
                    Title = StringResources.RemoteOpsStatusTitleRemoteWakeFailed + " " + StringResources.RemoteWakeText;
                    Message = StringResources.RemoteOpsStatusMessageOperationFailed;
                    // Only this case shows the learn-more label, though the button still just
                    // closes the popup.
                    ButtonText = learnMoreButtonText;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ignores which label is shown; every button press takes the same back path.
        /// </summary>
        protected async Task HandleButtonCommand()
        {
            await NavigateBackAsync(null);
        }
    }
}
