/*
 * Backs a popup offering two ways to message a group-ride contact: in-app group messaging for the
 * service's active group, or the device SMS client with the contact's phone and message body.
 * OnNavigatingTo must supply the contact before the SMS command runs, because that command reads
 * ContactModel. The three commands are created on first read and cached.
 */
using System.Collections.Generic;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System.Threading.Tasks;
using DalleVik.Portable.Services.GroupRide;

namespace DalleVik.Portable.PageModels
{
    public class GroupMessageOptionsPopupPageModel : RGPopupPageModelBase
    {
        readonly INavigationService navigationService;
        readonly IMessagingService messagingService;
        readonly IGroupRideService groupRideService;
        CommandEx goToGroupMessageCommand;
        public CommandEx GoToGroupMessageCommand =>
            goToGroupMessageCommand
            ?? (goToGroupMessageCommand = new CommandEx(async () => await NavigateToGroupMessageAsync()));

        CommandEx goToSmsCommand;
        public CommandEx GoToSmsCommand =>
            goToSmsCommand
            ?? (goToSmsCommand = new CommandEx(async () => await NavigateToSMSClientAsync()));

        CommandEx backCommand;
        public CommandEx BackCommand =>
             backCommand
             ?? (backCommand = new CommandEx(async (parameter) => await NavigateBackAsync(parameter)));

        public GroupMessageOptionsPopupPageModel(INavigationService navigationService, IMessagingService messagingService,
                                                 IGroupRideService groupRideService)
            : base(navigationService)
        {
            this.navigationService = navigationService;
            this.messagingService = messagingService;
            this.groupRideService = groupRideService;
        }

        private ExternalContactModel contactModel;
        public ExternalContactModel ContactModel
        {
            get => contactModel;
            set
            {
                // Uses Equals, so assigning an equal contact raises no change notification.
                if (Equals(contactModel, value))
                {
                    return;
                }

                contactModel = value;
                RaisePropertyChanged();
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Any parameter that is not an INavigationParameters, including null, fails navigation
            // with an exception.
            if (!(parameter is INavigationParameters parameters))
            {
                throw new MissingNavParamException(GetType().Name + ": Expected INavigationParameters navigation parameters");
            }

            // A missing "GroupRideContact" entry and an entry holding null both throw.
            if (!parameters.TryGetValue("GroupRideContact", out ExternalContactModel contact) || contact is null)
            {
                throw new MissingNavParamException(GetType().Name + ": Expected ExternalContactModel navigation parameter");
            }

            this.ContactModel = contact;
            return Task.CompletedTask;
        }

        async Task NavigateToGroupMessageAsync()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.GroupMessaging.Viewed,
                new Dictionary<string, string>
                {
                    ["Origin"] = "Map Drawer"
                });
            // Carries the group that is active at the moment of the tap and marks the target page
            // as presented modally.
            var navParams = new NavigationParameters()
            {
                { "ActiveGroup", groupRideService.ActiveGroup },
                { "IsPresentedModally", true }
            };

            // The popup is closed before the modal is pushed.
            await navigationService.PopPopupAsync(null);
            await navigationService.NavigateToModal<GroupMessagingPageModel>(navParams, true);
        }

        async Task NavigateToSMSClientAsync()
        {
            // When the device cannot send SMS nothing happens, and the popup stays open.
            if (messagingService.CanDoSMSMessaging())
            {
                string formattedPhone = string.Empty;

                string phone = ContactModel.Phone;
                string message = ContactModel.MessageBody;
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    // Removes every non-digit, e.g. "(555) 123-4567" becomes "5551234567". A null,
                    // empty or whitespace phone leaves the number as an empty string, and the
                    // message body is still passed.
                    formattedPhone = System.Text.RegularExpressions.Regex.Replace(phone, @"[^\d]", string.Empty);
                }

                await navigationService.PopPopupAsync(null);
                messagingService.OpenSMS(formattedPhone, message);
            }
        }
    }
}
