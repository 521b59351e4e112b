/*
 * Presents a check-in or help-alert message in a top map drawer. When navigation passes a
 * CheckInMessage, OnNavigatedTo stores it as the base Model and fills the bound drawer texts: the
 * formatted trigger time, an icon and a title built from the sender's full name. The three string
 * properties and ParentModel raise change notifications only when their value actually changes.
 */
using System;

using Acr.UserDialogs;

using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;

using Splat;

namespace DalleVik.Portable.PageModels
{
    public class CheckInMessageDrawerViewModel : TopDrawerViewModel, IEnableLogger, MapTab.TopDrawerViewModel.IDrawerWithNavigation
    {
        string drawerDetailsName;
        public string DrawerDetailsName
        {
            get => drawerDetailsName;
            set
            {
                // An ordinal comparison with an early return means assigning the same text again
                // raises no PropertyChanged event.
                if (string.Equals(drawerDetailsName, value, StringComparison.Ordinal))
                {
                    return;
                }

                drawerDetailsName = value;
                RaisePropertyChanged(nameof(DrawerDetailsName));
            }
        }

        string drawerSummaryIcon;
        public string DrawerSummaryIcon
        {
            get => drawerSummaryIcon;
            set
            {
                if (string.Equals(drawerSummaryIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                drawerSummaryIcon = value;
                RaisePropertyChanged(nameof(DrawerSummaryIcon));
            }
        }

        string messageDate;
        public string MessageDate
        {
            get => messageDate;
            set
            {
                if (string.Equals(messageDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                messageDate = value;
                RaisePropertyChanged(nameof(MessageDate));
            }
        }

        public CheckInMessageDrawerViewModel(
            IAuthenticationService authenticationService,
            IUserDialogs dialogService,
            IConfigurationService configurationService,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            IFeatureService featureService,
            INavigationService navigationService,
            Extensions.IThreadInvocationHelper threadHelper)
            : base(authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
        }
        public override System.Threading.Tasks.Task OnNavigatedTo(object parameter)
        {
            // Any other parameter type, including null, leaves Model, the texts and
            // ShowingDetailsView as they were.
            if (parameter is CheckInMessage model)
            {
                Model = model;

                // The trigger date is turned into a string and parsed back with the current
                // culture. The format that follows only appends the literal text UTC and does no
                // time-zone conversion. It prints the month without a leading zero, a two-digit
                // day, a two-digit year and 12-hour time with an AM/PM designator.
                DateTime utc = DateTime.Parse(Message.TriggerDate.ToString());
                string pattern = @"M/dd/yy h:mm tt 'UTC'";

                MessageDate = utc.ToString(pattern);

                // IsCheckIn picks both the icon file and the resource format string, so the two
                // always describe the same kind of message.
                if (Message.IsCheckIn)
                {
                    DrawerSummaryIcon = $"IconCheckIn.png";
                    DrawerDetailsName = String.Format(StringResources.CheckInMessageDrawerName, Message.Sender.FullName);
                }
                else
                {
                    DrawerSummaryIcon = $"IconWarning.png";
                    DrawerDetailsName = String.Format(StringResources.HelpAlertMessageDrawerName, Message.Sender.FullName);
                }
                // The details view is switched on only after a message has been loaded.
                ShowingDetailsView = true;
            }
            
            return System.Threading.Tasks.Task.CompletedTask;
        }
        /// <summary>
        /// This is null whenever Model holds something other than a CheckInMessage.
        /// </summary>
        public CheckInMessage Message =>
            Model as CheckInMessage;

        object parentModel;
        public object ParentModel
        {
            get => parentModel;
            set
            {
                if (object.Equals(parentModel, value))
                {
                    return;
                }

                parentModel = value;
                RaisePropertyChanged(nameof(ParentModel));
            }
        }
    }
}
