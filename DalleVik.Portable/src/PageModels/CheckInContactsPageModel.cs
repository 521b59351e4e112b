/*
 * Backs the screen that lists one rider's check-in contacts and sends the user to the add, edit
 * and message-template screens. GetCheckInContacts loads the contacts. It runs on navigation, on
 * pull-to-refresh and from a work-poller provider that the page registers when it appears and
 * unregisters when it disappears. The rider id from the navigation parameters decides which stored
 * contacts are shown. While an add, select, edit or remove action runs, CanExecute is cleared,
 * which disables the other commands until that action finishes.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.WorkPoller;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalleVik.Portable.PageModels
{
    public class CheckInContactsPageModel : PageModelBase
    {
        /// <summary>
        /// Identity of the poller provider; the registration check and the unregistration both look
        /// it up through the provider's Id.
        /// </summary>
        public const string CheckInContactsPollerKey = "CheckInContactsPollerKey";
        
        private readonly INavigationService navigationService;
        private readonly IUserDialogs userDialogs;
        private readonly ICheckInContactService checkInContactService;
        private readonly IMessageTemplateService messageTemplateService;
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly IWorkPoller workPoller;
        /// <summary>
        /// Created once on first read, so the refresh binding keeps a single instance, whereas the
        /// other command properties build a new command on every read.
        /// </summary>
        private CommandEx refreshCommand;
        /// <summary>
        /// Rider whose contacts are shown; comes from the "RiderId" navigation parameter and is
        /// passed on to the add-contact page. While it is null, the filter keeps only contacts
        /// whose RiderId is also null.
        /// </summary>
        private string riderId;
        private bool isRefreshing;
        private ObservableCollectionEx<CheckInContact> checkInContact;
        private ObservableCollectionEx<CheckInContact> optedOutContacts;
        private IEnumerable<MessageTemplate> messageTemplates;
        private string checkInContactErrorMessage;
        private WorkPollProvider checkInContactsPollerProvider;
        private ICommand backButtonCommand;
        /// <summary>
        /// Starts true, so the commands are enabled before any action has run.
        /// </summary>
        private bool canExecute = true;

        public CheckInContactsPageModel(
            INavigationService navigationService,
            IUserDialogs userDialogs,
            ICheckInContactService checkInContactService,
            IMessageTemplateService messageTemplateService,
            IThreadInvocationHelper uiThreadInvocation,
            IWorkPoller workPoller)
        {
            this.navigationService = navigationService;
            this.userDialogs = userDialogs;
            this.checkInContactService = checkInContactService;
            this.messageTemplateService = messageTemplateService;
            this.uiThreadInvocation = uiThreadInvocation;
            this.workPoller = workPoller;
            // The provider is built once and kept in a property, so the Id used to register and
            // unregister stays the same across appear and disappear cycles. The app-state flags
            // are combined into one value with bitwise OR.
            CheckInContactsPollerProvider = new WorkPollProvider(
                 CheckInContactsPollerKey,
                 GetCheckInContacts,
                 PollerAppStateValue.AppFocused |
                 PollerAppStateValue.AppPaused |
                 PollerAppStateValue.UserAuthenticated |
                 PollerAppStateValue.HasNetworkConnectivity);
        }

        public WorkPollProvider CheckInContactsPollerProvider
        {
            get => checkInContactsPollerProvider;
            protected set
            {
                if (Equals(checkInContactsPollerProvider, value))
                {
                    return;
                }

                checkInContactsPollerProvider = value;
                RaisePropertyChanged(nameof(CheckInContactsPollerProvider));
            }
        }

        #region properties
        public ObservableCollectionEx<CheckInContact> CheckInContacts
        {
            get => checkInContact;
            private set
            {
                if (Equals(CheckInContacts, value))
                {
                    return;
                }

                checkInContact = value;
                // HasCheckInContact is computed from this collection, so a change is raised for it
                // whenever the collection is replaced.
                RaisePropertyChanged(nameof(HasCheckInContact));
                RaisePropertyChanged(nameof(CheckInContacts));
            }
        }

        public ObservableCollectionEx<CheckInContact> OptedOutCheckInContacts
        {
            get => optedOutContacts;
            private set
            {
                if (Equals(OptedOutCheckInContacts, value))
                {
                    return;
                }

                optedOutContacts = value;
                RaisePropertyChanged(nameof(OptedOutCheckInContacts));
            }
        }

        /// <summary>
        /// Null or empty collections and lists where every contact has opted out all give false;
        /// one active contact is enough for true.
        /// </summary>
        public bool HasCheckInContact => CheckInContacts != null && CheckInContacts.Any(c => c.ContactOptedOut == false);

        public IEnumerable<MessageTemplate> MessageTemplates
        {
            get => messageTemplates;
            private set
            {
                if (Equals(MessageTemplates, value))
                {
                    return;
                }

                messageTemplates = value;
                RaisePropertyChanged(nameof(MessageTemplates));
            }
        }

        public string CheckInContactErrorMessage
        {
            get => checkInContactErrorMessage;
            private set
            {
                // The ordinal comparison skips the notification when identical text is assigned
                // again.
                if (string.Equals(checkInContactErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                checkInContactErrorMessage = value;
                RaisePropertyChanged(nameof(CheckInContactErrorMessage));
            }
        }
        public bool CanExecute
        {
            get => canExecute;
            set
            {
                if (canExecute == value)
                {
                    return;
                }

                canExecute = value;
                // Each command property builds a new CommandEx on every read. Raising their names
                // makes bindings fetch fresh commands whose can-execute check reads the new flag
                // value.
                RaisePropertyChanged(nameof(ShowAddContactsCommand));
                RaisePropertyChanged(nameof(SelectedContactCommand));
                RaisePropertyChanged(nameof(ShowEditContactMessageCommand));
                RaisePropertyChanged(nameof(RemoveContactCommand));
                RaisePropertyChanged(nameof(CanExecute));
            }
        }
        #endregion

        #region commands
        /// <summary>
        /// The can-execute delegate reads CanExecute at the moment it is asked.
        /// </summary>
        public ICommand ShowAddContactsCommand => new CommandEx(NavigateToAddContactsPageAsync, CanExecuteCommand);

        /// <summary>
        /// The command argument is cast to CheckInContact when the command runs, so any other
        /// argument type throws InvalidCastException.
        /// </summary>
        public CommandEx SelectedContactCommand => new CommandEx(arg => SelectedContactAsync((CheckInContact)arg), x => CanExecuteCommand());

        public ICommand BackButtonCommand
        {
            get => backButtonCommand;
            set
            {
                if (Equals(backButtonCommand, value))
                {
                    return;
                }

                backButtonCommand = value;
                RaisePropertyChanged(nameof(BackButtonCommand));
            }
        }

        public ICommand ShowEditContactMessageCommand => new CommandEx(NavigateToEditContactMessagePageAsync, x => CanExecuteCommand());

        /// <summary>
        /// As with selection, the argument is cast to CheckInContact before removal.
        /// </summary>
        public ICommand RemoveContactCommand => new CommandEx(contact => RemoveContactAsync((CheckInContact)contact), x => CanExecuteCommand());

        /// <summary>
        /// Passes RefreshCheckInContactsData to the main-thread invoker instead of calling it on
        /// the caller's thread.
        /// </summary>
        public CommandEx RefreshCommand => refreshCommand ?? (refreshCommand = new CommandEx(() => uiThreadInvocation.InvokeOnMainThreadAsync(RefreshCheckInContactsData)));

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }

                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        #endregion

        #region overrides
        /// <summary>
        /// Reads the rider id and the name of the page model the user came from, then picks a back
        /// command that returns there. Any origin other than More or Notifications, including a
        /// missing one, leads back to garage home. Contacts are loaded afterwards. If the parameter
        /// is not an INavigationParameters, riderId and BackButtonCommand keep their previous
        /// values.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            if (parameter is INavigationParameters navigationParams)
            {
                navigationParams.TryGetValue("RiderId", out string riderId);
                // The rider id is assigned whether or not the key was found, so it replaces any
                // earlier value.
                this.riderId = riderId;
                navigationParams.TryGetValue("FromPageModelType", out string fromPageModelType);

                if (fromPageModelType == nameof(MorePageModel))
                {
                    this.BackButtonCommand = new CommandEx(NavigateBackToMorePageAsync);
                }
                else if (fromPageModelType == nameof(DalleVik.Portable.PageModels.Notifications.NotificationsPageModel))
                {
                    this.BackButtonCommand = new CommandEx(NavigateBackToNotificationsPageAsync);
                }
                else
                {
                    this.BackButtonCommand = new CommandEx(NavigateBackToGarageHomePageAsync);
                }
            }

            await GetCheckInContacts();
        }


        /// <summary>
        /// Unlike first navigation, the rider id is replaced only when the parameter carries one,
        /// and the back command stays as it was.
        /// </summary>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            if (parameter is INavigationParameters navigationParams &&
                navigationParams.TryGetValue("RiderId", out string riderId))
            {
                this.riderId = riderId;
            }

            await GetCheckInContacts();
        }

        /// <summary>
        /// Resets the info message and loads the templates and every stored contact. It keeps only
        /// the current rider's contacts, active ones first (false sorts before true) and then
        /// oldest first. For example, C (active, day 1), A (active, day 2) and B (opted out, day 1)
        /// come out as C, A, B. Any exception is logged as a warning and leaves the existing
        /// collections as they were.
        /// </summary>
        public async Task GetCheckInContacts()
        {
            try
            {
                CheckInContactErrorMessage = StringResources.AddCheckInContactTextInfo;
                this.MessageTemplates = await messageTemplateService.Get();

                var checkInContacts = await checkInContactService.GetCheckInContacts();
                var contactsByRiderId = checkInContacts
                    .Where(c => c.RiderId == this.riderId)
                    .OrderBy(c => c.ContactOptedOut)
                    .ThenBy(c => c.CreationDate)
                    .ToList();



                // The collection update is queued with BeginInvoke and not awaited.
                uiThreadInvocation.BeginInvoke(() =>
                {
                    // With at least one active contact, the whole sorted list goes into
                    // CheckInContacts, opted-out contacts included. Otherwise CheckInContacts
                    // becomes empty and every remaining contact (possibly none) goes into
                    // OptedOutCheckInContacts.
                    if (contactsByRiderId.Count > 0 && contactsByRiderId.Any(c => c.ContactOptedOut == false))
                    {
                        this.CheckInContacts = new ObservableCollectionEx<CheckInContact>(contactsByRiderId);
                    }
                    else
                    {
                        this.CheckInContacts = new ObservableCollectionEx<CheckInContact>();
                        this.OptedOutCheckInContacts = new ObservableCollectionEx<CheckInContact>(contactsByRiderId);
                    }
                });
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "GetCheckInContacts Failed to get CheckIn Contacts");
            }
        }

        /// <summary>
        /// Stops polling while the page is hidden; OnAppearing registers the provider again.
        /// </summary>
        public override async Task OnDisappearing()
        {
            await this.workPoller.UnregisterWorkPollProvider(this.CheckInContactsPollerProvider.Id);
        }

        public override Task OnAppearing()
        {
            try
            {
                // Errors during registration are logged and do not prevent the base appearing
                // logic from running.
                this.UpdateCheckInContactsPolling();
            }
            catch (Exception e)
            {
                this.Log().Error(e, "UpdateCheckInContactsPolling Failed to pull CheckIn Contacts");
            }
            return base.OnAppearing();
        }

        public void UpdateCheckInContactsPolling()
        {
            // Checked first so that repeated appearances do not register the same provider a
            // second time at the passive frequency.
            if (!this.workPoller.HasRegisteredWorkFor(PollerFrequencyValue.Passive, this.CheckInContactsPollerProvider.Id))
            {
                this.workPoller.RegisterWorkPollProvider(this.CheckInContactsPollerProvider, PollerFrequencyValue.Passive, false);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Reloads the stored contacts and opens the editor with the stored instance whose GuidKey
        /// matches, not with the bound item; if none matches, nothing opens. There is no catch, so
        /// service or navigation errors reach the command, but the finally block still restores
        /// CanExecute.
        /// </summary>
        private async Task SelectedContactAsync(CheckInContact arg)
        {
            try
            {
                CanExecute = false;
                var allContacts = await checkInContactService.GetCheckInContacts();
                var checkInContact = allContacts.FirstOrDefault(c => c.GuidKey == arg.GuidKey);
                if (checkInContact != null)
                {
                    await navigationService.NavigateToModal<AddCheckInContactPageModel>(checkInContact);
                }
            }
            finally
            {
                CanExecute = true;
            }
        }

        /// <summary>
        /// Deletes the stored copy if one exists, then removes the item from whichever on-screen
        /// collection holds it, checking the opted-out list first. The on-screen removal happens
        /// even when no stored copy was found.
        /// </summary>
        private async Task RemoveContactAsync(CheckInContact contact)
        {
            try
            {
                CanExecute = false;
                var storedContact = await checkInContactService.GetCheckInContact(contact.GuidKey);
                if (storedContact != null)
                {
                    await checkInContactService.DeleteCheckInContact(storedContact);
                }

                if (this.OptedOutCheckInContacts != null && this.OptedOutCheckInContacts.Any(c => c.GuidKey == contact.GuidKey))
                {
                    this.OptedOutCheckInContacts.Remove(c => c.GuidKey == contact.GuidKey);
                }
                else
                {
                    this.CheckInContacts.Remove(c => c.GuidKey == contact.GuidKey);
                }
            }
            finally
            {
                CanExecute = true;
            }
        }

        /// <summary>
        /// Shows a loading dialog and opens the add-contact modal for the current rider. CanExecute
        /// and the dialog are reset in the finally block, even when navigation throws.
        /// </summary>
        private async Task NavigateToAddContactsPageAsync()
        {
            try
            {
                CanExecute = false;
                userDialogs.ShowLoading(StringResources.LoadingWithDots);
                var navigationParams = new NavigationParameters()
                {
                    { "RiderId", this.riderId }
                };

                var result = await navigationService.NavigateToModal<AddCheckInContactPageModel>(navigationParams);
                if (!result.Success)
                {
                    await HandleNavigationError(null, null, result.Exception);
                }
            }
            catch (Exception ex)
            {
                this.Log().Info(ex, "Error navigation to Add Contact");
            }
            finally
            {
                CanExecute = true;
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Goes back to the More page; a failed result goes to the shared error handler and
        /// exceptions are logged.
        /// </summary>
        private async Task NavigateBackToMorePageAsync()
        {

            try
            {
                var result = await navigationService.GoBackTo<MorePageModel>();
                if (!result.Success)
                {
                    await HandleNavigationError(null, null, result.Exception);
                }
            }
            catch (Exception ex)
            {
                this.Log().Info(ex, "Error navigation to More page");
            }
        }

        /// <summary>
        /// Goes back to garage home and identifies this page as the source by passing the Type
        /// itself rather than a name string. Only a PageNotFoundNavException leads to the fallback
        /// to the home page; other failed results are dropped.
        /// </summary>
        private async Task NavigateBackToGarageHomePageAsync()
        {
            try
            {
                var navigationParams = new NavigationParameters
                {
                    { "IsPresentedModally", false },
                    { "FromPageModelType", typeof(CheckInContactsPageModel) }
                };

                var result = await navigationService.GoBackTo<GarageHomePageModel>(navigationParams);
                if (!result.Success)
                {
                    if (result.Exception is PageNotFoundNavException)
                    {
                        result = await navigationService.GoBackTo<HomePageModel>();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Info(ex, "Error navigation to Garage Home");
            }
        }

        /// <summary>
        /// When the parameter is a MessageTemplate, only the template with the same GuidKey is
        /// marked selected and all others are cleared; any other parameter keeps the current
        /// selection. The MessageTemplates sequence itself is then passed to the message page,
        /// which edits and saves the templates.
        /// </summary>
        private async Task NavigateToEditContactMessagePageAsync(object parameter)
        {
            try
            {
                CanExecute = false;
                userDialogs.ShowLoading(StringResources.LoadingWithDots);
                if (parameter is MessageTemplate messageTemplate)
                {
                    foreach (var template in MessageTemplates)
                    {
                        if (template.GuidKey == messageTemplate.GuidKey)
                        {
                            template.IsSelected = true;
                        }
                        else
                        {
                            template.IsSelected = false;
                        }
                    }
                }

                var result = await navigationService.NavigateToModal<ContactMessagePageModel>(this.MessageTemplates);
                if (!result.Success)
                {
                    await HandleNavigationError(null, null, result.Exception);
                }
            }
            catch (Exception ex)
            {
                this.Log().Info(ex, "Error navigation to Add Contact");
            }
            finally
            {
                CanExecute = true;
                userDialogs.HideLoading();
            }
        }
        private bool CanExecuteCommand()
        {
            return CanExecute;
        }

        /// <summary>
        /// IsRefreshing is cleared in the finally block, so the refresh indicator stops even when
        /// loading throws.
        /// </summary>
        private async Task RefreshCheckInContactsData()
        {
            try
            {
                IsRefreshing = true;
                await GetCheckInContacts();
            }
            catch (Exception e)
            {
                this.Log().Error(e, $"{nameof(CheckInContactsPageModel)} - RefreshData");
            }
            finally
            {
                IsRefreshing = false;
            }
        }
        /// <summary>
        /// Goes back to the notifications page, handling failed results and exceptions the same way
        /// as the other back paths.
        /// </summary>
        private async Task NavigateBackToNotificationsPageAsync()
        {
            try
            {
                var result = await navigationService.GoBackTo<DalleVik.Portable.PageModels.Notifications.NotificationsPageModel>();
                if (!result.Success)
                {
                    await HandleNavigationError(null, null, result.Exception);
                }
            }
            catch (Exception ex)
            {
                this.Log().Info(ex, "Error navigation to Notifications page");
            }
        }
        #endregion

    }
}
